using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Nop.Web.Framework;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Areas.Admin.Models
{
    /// <summary>
    /// One row of the step panel.
    /// </summary>
    public record StepSelectionModel : BaseNopModel
    {
        public int StepTypeId { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public bool Selected { get; set; }
        public int? Expected { get; set; }
        public bool AtLeast { get; set; }
        public bool Disabled { get; set; }
        public string? DisabledReason { get; set; }
    }
}
