using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Nop.Web.Framework;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models
{
    /// <summary>
    /// Top-level model for the migration dashboard: the configuration picker (store scope +
    /// target store), source-connection status, the run form, and the step-selection state.
    /// </summary>
    public record DashboardModel : BaseNopModel
    {
        public DashboardModel()
        {
            Steps = new List<StepSelectionModel>();
            RunSearch = new RunSearchModel();
        }

        #region Configuration

        public int ActiveStoreScopeConfiguration { get; set; }

        /// <summary>
        /// The resolved target store for this admin's current scope.
        /// </summary>
        public int TargetStoreId { get; set; }
        public string? TargetStoreName { get; set; }

        /// <summary>
        /// Set when the page could not use the current scope as the target store and
        /// the admin should select one.
        /// </summary>
        public bool ChooseStoreWarning { get; set; }

        public bool Enabled { get; set; }
        public bool IsConfigured { get; set; }

        /// <summary>
        /// Source identity for display.
        /// </summary>
        public string? SourceName { get; set; }

        #endregion

        #region Connection test

        /// <summary>
        /// Connection facts for the configuration panel's test tab.
        /// </summary>
        public ConnectionInfoModel? Connection { get; set; }
        public string? ConnectionError { get; set; }

        #endregion

        #region Steps / date window / run

        public IList<StepSelectionModel> Steps { get; set; }

        [UIHint("DateNullable")]
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Dashboard.OrdersFrom")]
        public DateTime? OrdersFromDate { get; set; }

        [UIHint("DateNullable")]
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Dashboard.OrdersTo")]
        public DateTime? OrdersToDate { get; set; }

        #endregion

        #region Results area ambient state

        /// <summary>
        /// Id of the latest run for this scope - 0 when there are no runs yet.
        /// </summary>
        public int LatestRunId { get; set; }

        /// <summary>
        /// Whether some other run is currently executing.
        /// </summary>
        public bool OtherRunExecuting { get; set; }

        /// <summary>
        /// Search model for the runs grid.
        /// </summary>
        public RunSearchModel RunSearch { get; set; }

        #endregion
    }
}
