// Stand-in for nopCommerce (Nop.Services.ScheduleTasks): task contract and stored schedule tasks.
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;

namespace Nop.Services.ScheduleTasks;

public interface IScheduleTask
{
    Task ExecuteAsync();
}

public interface IScheduleTaskService
{
    Task<ScheduleTask> GetTaskByTypeAsync(string type);
    Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false);
    Task InsertTaskAsync(ScheduleTask task);
    Task UpdateTaskAsync(ScheduleTask task);
    Task DeleteTaskAsync(ScheduleTask task);
}

public class ScheduleTaskService(IRepository<ScheduleTask> taskRepository) : IScheduleTaskService
{
    public Task<ScheduleTask> GetTaskByTypeAsync(string type) =>
        Task.FromResult(string.IsNullOrWhiteSpace(type) ? null
            : taskRepository.Table.OrderByDescending(t => t.Id).FirstOrDefault(t => string.Equals(t.Type, type.Trim(), StringComparison.OrdinalIgnoreCase)));

    /// <summary>All tasks; only the enabled ones unless showHidden</summary>
    public Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false) =>
        Task.FromResult<IList<ScheduleTask>>(taskRepository.Table.Where(t => showHidden || t.Enabled).OrderByDescending(t => t.Seconds).ToList());

    /// <summary>
    /// Unlike nopCommerce, which stamps LastEnabledUtc with the current time when an enabled task
    /// has none, this stub inserts the task as given.
    /// </summary>
    public Task InsertTaskAsync(ScheduleTask task) => taskRepository.InsertAsync(task);
    public Task UpdateTaskAsync(ScheduleTask task) => taskRepository.UpdateAsync(task);
    public Task DeleteTaskAsync(ScheduleTask task) => taskRepository.DeleteAsync(task);
}
