/*
 * Base for hosted services that pass a derived class's ProcessAsync to a ScheduleActionBlock
 * created with the given interval. Starting disposes any earlier block and creates a new one;
 * stopping disposes the block, then calls FlushAsync once so pending work is written after
 * scheduling ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace Portal.Core.Utils;

public abstract class ScheduleService : IHostedService
{
	private readonly int _processIntervalMs;
	private ScheduleActionBlock _actionBlock;

	protected abstract Task ProcessAsync();
	protected abstract Task FlushAsync();

    protected ScheduleService(int processIntervalMs)
    {
        _processIntervalMs = processIntervalMs;
    }

	public async Task StartAsync(CancellationToken cancellationToken)
	{
		_actionBlock?.Dispose();
		_actionBlock = new(ProcessAsync, _processIntervalMs);

		await Task.CompletedTask;
	}

	public async Task StopAsync(CancellationToken cancellationToken)
	{
		_actionBlock?.Dispose();
		_actionBlock = null;

		await FlushAsync();
	}
}
