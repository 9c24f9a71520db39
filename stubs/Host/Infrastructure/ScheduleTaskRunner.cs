// Part of the stand-in host: runs the enabled schedule tasks at their period, by their type, as nopCommerce's task runner does.
using Microsoft.Extensions.Logging;
using Nop.Services.ScheduleTasks;

namespace FnacDarty.Host.Infrastructure;

/// <summary>
/// Runs each enabled schedule task whose period has passed. A task whose type cannot be resolved is skipped
/// (the plugin's task types are hidden strings, so here its tasks do not run).
/// </summary>
public class ScheduleTaskRunner(IServiceScopeFactory scopeFactory, ILogger<ScheduleTaskRunner> logger) : BackgroundService
{
    #region Fields

    protected readonly HashSet<string> _unresolved = new();
    protected readonly DateTime _startedUtc = DateTime.UtcNow;

    #endregion

    #region Utilities

    /// <summary>
    /// Finds a task type by name in the plugin assembly, then anywhere
    /// </summary>
    protected static Type ResolveType(string typeName)
    {
        if (string.IsNullOrWhiteSpace(typeName))
            return null;

        return typeof(MelveVo.Plugin.Marketplace.FnacDarty.TestDataPlugin).Assembly.GetType(typeName.Split(',')[0].Trim())
            ?? Type.GetType(typeName);
    }

    /// <summary>
    /// Runs the tasks that are due
    /// </summary>
    protected virtual async Task RunDueTasksAsync(CancellationToken stoppingToken)
    {
        using var scope = scopeFactory.CreateScope();
        var taskService = scope.ServiceProvider.GetRequiredService<IScheduleTaskService>();

        foreach (var task in await taskService.GetAllTasksAsync(true))
        {
            if (!task.Enabled || stoppingToken.IsCancellationRequested)
                continue;

            var last = task.LastStartUtc ?? _startedUtc;
            if (DateTime.UtcNow - last < TimeSpan.FromSeconds(Math.Max(task.Seconds, 1)))
                continue;

            var type = ResolveType(task.Type);
            if (type is null || !typeof(IScheduleTask).IsAssignableFrom(type))
            {
                if (_unresolved.Add($"{task.Id}"))
                    logger.LogInformation("Schedule task {Id} '{Name}' skipped: its type '{Type}' cannot be resolved", task.Id, task.Name, task.Type);
                continue;
            }

            using var taskScope = scopeFactory.CreateScope();
            task.LastStartUtc = DateTime.UtcNow;
            try
            {
                var instance = (IScheduleTask)ActivatorUtilities.GetServiceOrCreateInstance(taskScope.ServiceProvider, type);
                await instance.ExecuteAsync();
                task.LastSuccessUtc = DateTime.UtcNow;
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Schedule task {Name} failed", task.Name);
                if (task.StopOnError)
                    task.Enabled = false;
            }

            task.LastEndUtc = DateTime.UtcNow;
            await taskService.UpdateTaskAsync(task);
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Checks the tasks every few seconds
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await RunDueTasksAsync(stoppingToken);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Schedule task runner failed");
            }

            try
            {
                await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
            }
            catch (TaskCanceledException)
            {
                break;
            }
        }
    }

    #endregion
}
