// Stand-in for nopCommerce's Nop.Data.Mapping.Builders: per-entity column rules applied when its table is created.
using FluentMigrator.Builders.Create.Table;
using Nop.Core;

namespace Nop.Data.Mapping.Builders;

public interface IEntityBuilder
{
    void MapEntity(CreateTableExpressionBuilder table);
}

public abstract class NopEntityBuilder<TEntity> : IEntityBuilder where TEntity : BaseEntity
{
    public abstract void MapEntity(CreateTableExpressionBuilder table);
}
