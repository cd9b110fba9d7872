using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Data.Builders
{
    public class MigrationRunBuilder : NopEntityBuilder<MigrationRun>
    {
        public override void MapEntity(CreateTableExpressionBuilder table) =>
            table
                .WithColumn(nameof(MigrationRun.SourceName)).AsString(255).Nullable()
                .WithColumn(nameof(MigrationRun.OptionsJson)).AsString(int.MaxValue).Nullable()
                .WithColumn(nameof(MigrationRun.LastError)).AsString(4000).Nullable()
                .WithColumn(nameof(MigrationRun.SummaryJson)).AsString(int.MaxValue).Nullable()
                .WithColumn(nameof(MigrationRun.MachineName)).AsString(100).Nullable();
    }
}
