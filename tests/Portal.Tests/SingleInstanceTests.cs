/*
 * Tests of the single-instance lock (AppSingleInstanceHelper).
 */
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Portal.Core;
using Portal.Core.AppIpc;

namespace Portal.Tests;

public class SingleInstanceTests
{
    private static AppSingleInstanceHelper Create(bool techMode)
    {
        Assert.True(AppCommands.TryParse(out var commands, ["https://portal.bridemex.com/a"]));
        var options = Options.Create(new AppSettings { TechPortalMode = techMode });
        return new AppSingleInstanceHelper(commands, options, new AppMessageSender(options, NullLogger<AppMessageSender>.Instance));
    }

    [Fact]
    public async Task SecondLaunchInSameModeGetsNoLock()
    {
        using (var first = await Create(true).TryLaunchAsync())
        {
            Assert.NotNull(first);
            Assert.Null(await Create(true).TryLaunchAsync());

            using var otherMode = await Create(false).TryLaunchAsync();
            Assert.NotNull(otherMode);
        }

        using var afterExit = await Create(true).TryLaunchAsync();
        Assert.NotNull(afterExit);
    }
}
