/*
 * Tests of FileNameUtil and of ConstantValues lookups on a small ConstantValue type.
 */
using BrideMex.Common.Util;

namespace BrideMex.Common.Tests;

public class Color : ConstantValue
{
    public Color(string value) : base(value)
    {
    }

    public static readonly Color Red = new("red");
    public static readonly Color Blue = new("Blue");
}

public class FileNameAndConstantTests
{
    [Theory]
    [InlineData("quarterly-financial-report.pdf", 20, "~", "quarterly-finan~.pdf")]
    [InlineData("dir/quarterly-financial-report.pdf", 20, "..", "dir_quarterly-...pdf")]
    [InlineData("a/b\0c.txt", 20, "~", "a_b_c.txt")]
    [InlineData("no-extension-at-all-here", 12, "~", "no-extensio~")]
    [InlineData("short.txt", 10, "~", "short.txt")]
    [InlineData("", 1, "~", "")]
    public void FileNameUtil_TruncatesKeepingTheExtensionAndReplacesInvalidChars(string name, int max, string ellipsis, string expected)
    {
        Assert.Equal(expected, FileNameUtil.TruncateAndReplaceInvalidChars(name, max, ellipsis));
    }

    public static TheoryData<Type, Action> BadTruncations => new()
    {
        { typeof(ArgumentOutOfRangeException), () => FileNameUtil.Truncate("a-long-file-name.txt", 9) },
        { typeof(ArgumentOutOfRangeException), () => FileNameUtil.Truncate("a-long-file-name.txt", 10, "0123456789") },
        { typeof(ArgumentOutOfRangeException), () => FileNameUtil.Truncate("a.long-extension", 10) },
        { typeof(ArgumentOutOfRangeException), () => FileNameUtil.Truncate("abcdefghijkl.abcdefg", 10, "~~~") },
        { typeof(ArgumentNullException), () => FileNameUtil.Truncate("a", 10, null) },
        { typeof(ArgumentException), () => FileNameUtil.TruncateAndReplaceInvalidChars("a", 10, replaceChar: '/') },
    };

    [Theory]
    [MemberData(nameof(BadTruncations))]
    public void FileNameUtil_RejectsImpossibleLimits(Type exception, Action call)
    {
        Assert.Throws(exception, call);
    }

    [Fact]
    public void FileNameUtil_UrlEncodesAndDecodesTheNameOnly()
    {
        Assert.True(FileNameUtil.TryUrlEncode("my report&.pdf", out var encoded));
        Assert.Equal("my+report%26.pdf", encoded);
        Assert.True(FileNameUtil.TryUrlDecode(encoded, out var decoded));
        Assert.Equal("my report&.pdf", decoded);
        Assert.True(FileNameUtil.TryDecodeMime("\"=?utf-8?B?aMOpbGxvIHfDtnJsZA==?=\"", out var mime));
        Assert.Equal("héllo wörld", mime);
    }

    [Theory]
    [InlineData("noextension")]
    [InlineData("")]
    public void FileNameUtil_UrlCodingNeedsANameAndAnExtension(string value)
    {
        Assert.False(FileNameUtil.TryUrlEncode(value, out _));
        Assert.False(FileNameUtil.TryUrlDecode(value, out _));
    }

    [Theory]
    [InlineData("=?utf-8?B?aGVsbG8=?=")]
    [InlineData("\"=?utf-8?Q?aGVsbG8=?=\"")]
    [InlineData("\"=?no-such-set?B?aGVsbG8=?=\"")]
    [InlineData("\"=?utf-8?B?a!GVsbG8=?=\"")]
    [InlineData("\"=?utf-8?B?aGVs?bG8=?=\"")]
    [InlineData("\"x?utf-8?B?aGVsbG8=?=\"")]
    [InlineData("\"=?a?B?\"")]
    public void FileNameUtil_MimeDecodingRejectsOtherForms(string value)
    {
        Assert.False(FileNameUtil.TryDecodeMime(value, out var output));
        Assert.Null(output);
    }

    [Fact]
    public void ConstantValues_FindsDeclaredValuesIgnoringCase()
    {
        Assert.Same(Color.Red, ConstantValues.GetValue<Color>("RED"));
        Assert.Same(Color.Blue, ConstantValues.FindValue<Color>("blue"));
        Assert.True(ConstantValues.IsExist<Color>("Red"));
        Assert.Equal(2, ConstantValues.Get<Color>().Count);
        Assert.Same(Color.Blue, ConstantValues.GetFindValueMethod(typeof(Color))!.Invoke(null, ["BLUE"]));

        var green = ConstantValues.FindValue<Color>("green");
        Assert.Equal("green", green!.Value);
        Assert.Null(ConstantValues.GetValue<Color>("green"));
    }

    [Theory]
    [InlineData("")]
    [InlineData("purple")]
    public void ConstantValues_MissesGiveNothing(string value)
    {
        Assert.Null(ConstantValues.GetValue<Color>(value));
        Assert.False(ConstantValues.IsExist<Color>(value));
        Assert.Null(ConstantValues.GetFindValueMethod(typeof(string)));
    }
}
