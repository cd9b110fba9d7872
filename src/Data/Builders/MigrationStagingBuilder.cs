using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Data.Builders
{
    public class MigrationStagingBuilder : NopEntityBuilder<MigrationStaging>
    {
        public override void MapEntity(CreateTableExpressionBuilder table) =>
            table
                .WithColumn(nameof(MigrationStaging.SourceKey)).AsString(255).NotNullable()
                .WithColumn(nameof(MigrationStaging.ParentKey)).AsString(255).Nullable()
                .WithColumn(nameof(MigrationStaging.Json)).AsString(int.MaxValue).NotNullable()
                .WithColumn(nameof(MigrationStaging.Error)).AsString(4000).Nullable();
    }
}
