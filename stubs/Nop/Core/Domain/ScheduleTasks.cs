// Stand-in for nopCommerce's Nop.Core.Domain.ScheduleTasks types used by the plug-in.
namespace Nop.Core.Domain.ScheduleTasks;

public class ScheduleTask : BaseEntity
{
    public DateTime? LastEnabledUtc { get; set; }
    public bool Enabled { get; set; }
    public bool StopOnError { get; set; }
    public int Seconds { get; set; }
    public string Name { get; set; }
    public string Type { get; set; }
}
