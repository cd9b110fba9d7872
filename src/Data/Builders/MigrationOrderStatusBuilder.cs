using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Data.Builders
{
    public class MigrationOrderStatusBuilder : NopEntityBuilder<MigrationOrderStatus>
    {
        public override void MapEntity(CreateTableExpressionBuilder table) =>
            table.WithColumn(nameof(MigrationOrderStatus.OpenCartStatusName)).AsString(255).Nullable();
    }
}
