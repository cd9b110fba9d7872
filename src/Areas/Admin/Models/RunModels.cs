using Nop.Services.Plugins;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models;

/// <summary>Represents the posted run form of the dashboard (steps, order date window, dry run).</summary>
public record StartRunModel : BaseNopModel
{
    public DateTime? OrdersFromDate { get; set; }
    public DateTime? OrdersToDate { get; set; }
    public IList<int> Steps { get; set; }
    public bool DryRun { get; set; }
}

/// <summary>Represents the runs grid search model.</summary>
public record RunSearchModel : BaseSearchModel
{
    public int StoreId { get; set; }
}

/// <summary>Represents the runs grid list model.</summary>
public record RunListModel : BasePagedListModel<RunModel>;

/// <summary>Represents a row of the runs grid.</summary>
public record RunModel : BaseNopEntityModel
{
    public string StoreName { get; set; }
    public int ModeId { get; set; }
    public string Mode { get; set; }
    public int StatusId { get; set; }
    public string Status { get; set; }
    public string SourceName { get; set; }
    public string StepsSummary { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? StartedOn { get; set; }
    public DateTime? FinishedOn { get; set; }
    public string MachineName { get; set; }
    public bool CanUndo { get; set; }
    public bool CanDelete { get; set; }
}

/// <summary>Represents the progress of one run: the run details page and its status polling.</summary>
public record RunProgressModel : BaseNopEntityModel
{
    public int StatusId { get; set; }
    public string Status { get; set; }
    public int ModeId { get; set; }
    public string Mode { get; set; }
    public string SourceName { get; set; }
    public string SchemaFamily { get; set; }
    public string StoreName { get; set; }
    public string CurrentStep { get; set; }
    public string CreatedOn { get; set; }
    public string StartedOn { get; set; }
    public string FinishedOn { get; set; }
    public string Elapsed { get; set; }
    public string LastError { get; set; }
    public bool IsStale { get; set; }
    public bool IsFinal { get; set; }
    public bool PauseRequested { get; set; }
    public bool CancelRequested { get; set; }
    public bool CanPause { get; set; }
    public bool CanResume { get; set; }
    public bool CanCancel { get; set; }
    public bool CanUndo { get; set; }
    public bool CanDelete { get; set; }
    public string SummaryJson { get; set; }
    public int StagingRows { get; set; }
    public IList<StepProgressModel> Steps { get; set; } = new List<StepProgressModel>();
    public IList<LogLineModel> LastLogs { get; set; } = new List<LogLineModel>();
    public IList<TopErrorModel> TopErrors { get; set; } = new List<TopErrorModel>();
}

/// <summary>Represents the progress of one step of a run.</summary>
public record StepProgressModel : BaseNopModel
{
    public int StepTypeId { get; set; }
    public string Name { get; set; }
    public int StatusId { get; set; }
    public string Status { get; set; }
    public int? Expected { get; set; }
    public int Extracted { get; set; }
    public int Processed { get; set; }
    public int Succeeded { get; set; }
    public int Updated { get; set; }
    public int Skipped { get; set; }
    public int Failed { get; set; }
    public int Percent { get; set; }
    public string Message { get; set; }
    public string LastError { get; set; }
}

/// <summary>Represents one of the last log lines of a run.</summary>
public record LogLineModel : BaseNopModel
{
    public int Id { get; set; }
    public string CreatedOn { get; set; }
    public int LevelId { get; set; }
    public string Level { get; set; }
    public string Message { get; set; }
}

/// <summary>Represents a grouped error of a finished run.</summary>
public record TopErrorModel : BaseNopModel
{
    public string Message { get; set; }
    public int Count { get; set; }
}

/// <summary>Represents the readme page: the plugin descriptor and the run's steps.</summary>
public record ReadmeModel : BaseNopModel
{
    public PluginDescriptor Descriptor { get; set; }
    public IList<StepSelectionModel> Steps { get; set; } = new List<StepSelectionModel>();
}
