using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Data.Builders
{
    public class MigrationMapBuilder : NopEntityBuilder<MigrationMap>
    {
        public override void MapEntity(CreateTableExpressionBuilder table) =>
            table
                .WithColumn(nameof(MigrationMap.EntityType)).AsString(255).NotNullable()
                .WithColumn(nameof(MigrationMap.OldValue)).AsString(400).Nullable()
                .WithColumn(nameof(MigrationMap.OldId)).AsInt32().NotNullable().WithDefaultValue(0)
                .WithColumn(nameof(MigrationMap.EntityName)).AsString(100).NotNullable()
                .WithColumn(nameof(MigrationMap.NewGuid)).AsString(64).Nullable()
                .WithColumn(nameof(MigrationMap.NewId)).AsInt32().NotNullable().WithDefaultValue(0)
                .WithColumn(nameof(MigrationMap.Extra)).AsString(int.MaxValue).Nullable();
    }
}
