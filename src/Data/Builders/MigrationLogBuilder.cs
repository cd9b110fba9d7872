using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Data.Builders
{
    public class MigrationLogBuilder : NopEntityBuilder<MigrationLog>
    {
        public override void MapEntity(CreateTableExpressionBuilder table) =>
            table
                .WithColumn(nameof(MigrationLog.SourceKey)).AsString(255).Nullable()
                .WithColumn(nameof(MigrationLog.Message)).AsString(4000).NotNullable()
                .WithColumn(nameof(MigrationLog.Details)).AsString(int.MaxValue).Nullable();
    }
}
