using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Data.Builders
{
    public class MigrationStagingBuilder : NopEntityBuilder<MigrationStaging>
    {
        public override void MapEntity(CreateTableExpressionBuilder table) =>
            table
                .WithColumn(nameof(MigrationStaging.TableName)).AsString(255).NotNullable()
                .WithColumn(nameof(MigrationStaging.OldPrimaryKey)).AsString(255).Nullable()
                .WithColumn(nameof(MigrationStaging.RawData)).AsString(int.MaxValue).NotNullable()
                .WithColumn(nameof(MigrationStaging.ErrorMessage)).AsString(4000).Nullable();
    }
}
