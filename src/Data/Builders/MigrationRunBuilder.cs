using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Data.Builders
{
    public class MigrationRunBuilder : NopEntityBuilder<MigrationRun>
    {
        public override void MapEntity(CreateTableExpressionBuilder table) =>
            table
                .WithColumn(nameof(MigrationRun.Description)).AsString(255).Nullable()
                .WithColumn(nameof(MigrationRun.Steps)).AsString(int.MaxValue).Nullable()
                .WithColumn(nameof(MigrationRun.Log)).AsString(4000).Nullable()
                .WithColumn(nameof(MigrationRun.FileLog)).AsString(int.MaxValue).Nullable()
                .WithColumn(nameof(MigrationRun.Status)).AsString(100).Nullable();
    }
}
