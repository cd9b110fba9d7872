using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Data.Builders
{
    public class MigrationMapBuilder : NopEntityBuilder<MigrationMap>
    {
        public override void MapEntity(CreateTableExpressionBuilder table) =>
            table
                .WithColumn(nameof(MigrationMap.SourceKey)).AsString(255).NotNullable()
                .WithColumn(nameof(MigrationMap.Keyword)).AsString(400).Nullable()
                .WithColumn(nameof(MigrationMap.SourceId)).AsInt64().NotNullable().WithDefaultValue(0)
                .WithColumn(nameof(MigrationMap.NopEntityName)).AsString(100).NotNullable()
                .WithColumn(nameof(MigrationMap.ContentHash)).AsString(64).Nullable()
                .WithColumn(nameof(MigrationMap.NopEntityId)).AsInt32().NotNullable().WithDefaultValue(0)
                .WithColumn(nameof(MigrationMap.ExtraJson)).AsString(int.MaxValue).Nullable();
    }
}
