using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Data.Builders
{
    public class MigrationRedirectBuilder : NopEntityBuilder<MigrationRedirect>
    {
        public override void MapEntity(CreateTableExpressionBuilder table) =>
            table
                .WithColumn(nameof(MigrationRedirect.OldSourceValue)).AsString(2000).NotNullable()
                .WithColumn(nameof(MigrationRedirect.OldSourceType)).AsString(64).NotNullable()
                .WithColumn(nameof(MigrationRedirect.OldTarget)).AsString(2000).NotNullable()
                .WithColumn(nameof(MigrationRedirect.NewTargetType)).AsString(100).Nullable()
                .WithColumn(nameof(MigrationRedirect.Processed)).AsInt32().NotNullable().WithDefaultValue(0);
    }
}
