// Stand-in for nopCommerce's Nop.Services.ScheduleTasks: the task contract and the ScheduleTask table (the host runs enabled rows).
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;

namespace Nop.Services.ScheduleTasks;

public interface IScheduleTask
{
    Task ExecuteAsync();
}

public static class NopTaskDefaults
{
    public static string ScheduleTaskPath => "scheduletask/runtask";
}

public interface IScheduleTaskService
{
    Task<ScheduleTask> GetTaskByTypeAsync(string type);

    /// <summary>The enabled tasks.</summary>
    Task<IList<ScheduleTask>> GetAllTasksAsync();

    Task InsertTaskAsync(ScheduleTask task);

    Task UpdateTaskAsync(ScheduleTask task);

    Task DeleteTaskAsync(ScheduleTask task);
}

public class ScheduleTaskService : IScheduleTaskService
{
    protected readonly IRepository<ScheduleTask> _taskRepository;

    public ScheduleTaskService(IRepository<ScheduleTask> taskRepository)
    {
        _taskRepository = taskRepository;
    }

    public virtual async Task<ScheduleTask> GetTaskByTypeAsync(string type)
    {
        if (string.IsNullOrWhiteSpace(type))
            return null;

        type = type.Trim();
        return await _taskRepository.Table.Where(t => t.Type == type).OrderByDescending(t => t.Id).FirstOrDefaultAsync();
    }

    /// <summary>
    /// This takes no showHidden argument, so disabled tasks can never be listed here; nopCommerce's
    /// takes one and returns them as well when it is true.
    /// </summary>
    public virtual async Task<IList<ScheduleTask>> GetAllTasksAsync() =>
        await _taskRepository.Table.Where(t => t.Enabled).OrderByDescending(t => t.Seconds).ToListAsync();

    public virtual async Task InsertTaskAsync(ScheduleTask task) => await _taskRepository.InsertAsync(task);

    public virtual async Task UpdateTaskAsync(ScheduleTask task) => await _taskRepository.UpdateAsync(task);

    public virtual async Task DeleteTaskAsync(ScheduleTask task) => await _taskRepository.DeleteAsync(task);
}
