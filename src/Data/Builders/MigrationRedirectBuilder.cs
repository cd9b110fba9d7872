using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Data.Builders
{
    public class MigrationRedirectBuilder : NopEntityBuilder<MigrationRedirect>
    {
        public override void MapEntity(CreateTableExpressionBuilder table) =>
            table
                .WithColumn(nameof(MigrationRedirect.SourcePath)).AsString(2000).NotNullable()
                .WithColumn(nameof(MigrationRedirect.SourcePathHash)).AsString(64).NotNullable()
                .WithColumn(nameof(MigrationRedirect.TargetUrl)).AsString(2000).NotNullable()
                .WithColumn(nameof(MigrationRedirect.NopEntityName)).AsString(100).Nullable()
                .WithColumn(nameof(MigrationRedirect.HitCount)).AsInt32().NotNullable().WithDefaultValue(0);
    }
}
