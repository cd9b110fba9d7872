using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Data.Builders
{
    public class MigrationStepBuilder : NopEntityBuilder<MigrationStep>
    {
        public override void MapEntity(CreateTableExpressionBuilder table) =>
            table
                .WithColumn(nameof(MigrationStep.ExtractCursor)).AsString(500).Nullable()
                .WithColumn(nameof(MigrationStep.LastError)).AsString(4000).Nullable()
                .WithColumn(nameof(MigrationStep.Message)).AsString(1000).Nullable();
    }
}
