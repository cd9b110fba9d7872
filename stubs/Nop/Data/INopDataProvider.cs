// Stand-in for nopCommerce's Nop.Data data provider: linq2db over MySqlConnector (MariaDB), a context per operation.
using System.Linq.Expressions;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.MySql;
using Nop.Core;
using Nop.Data.Mapping;

namespace Nop.Data;

public interface INopDataProvider
{
    IQueryable<TEntity> GetTable<TEntity>() where TEntity : BaseEntity;

    Task<TEntity> InsertEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity;

    Task BulkInsertEntitiesAsync<TEntity>(IEnumerable<TEntity> entities) where TEntity : BaseEntity;

    Task UpdateEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity;

    Task UpdateEntitiesAsync<TEntity>(IEnumerable<TEntity> entities) where TEntity : BaseEntity;

    Task DeleteEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity;

    Task<int> BulkDeleteEntitiesAsync<TEntity>(IList<TEntity> entities) where TEntity : BaseEntity;

    Task<int> BulkDeleteEntitiesAsync<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : BaseEntity;
}

public class MySqlNopDataProvider : INopDataProvider
{
    /// <summary>
    /// Takes the connection string directly, where nopCommerce's provider reads it from its data
    /// settings.
    /// </summary>
    public MySqlNopDataProvider(string connectionString)
    {
        Options = new DataOptions()
            .UseMySql(connectionString, MySqlVersion.MariaDB10, MySqlProvider.MySqlConnector)
            .UseMappingSchema(NopMappingSchema.Instance);
    }

    public DataOptions Options { get; }

    /// <summary>A connection for one operation; dispose it after use.</summary>
    public virtual DataConnection CreateDataConnection() => new(Options);

    public virtual IQueryable<TEntity> GetTable<TEntity>() where TEntity : BaseEntity
    {
        // a light context that opens a connection per query, so the query can be composed and run later
        return new DataContext(Options).GetTable<TEntity>();
    }

    public virtual async Task<TEntity> InsertEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity
    {
        await using var connection = CreateDataConnection();
        entity.Id = await connection.InsertWithInt32IdentityAsync(entity);
        return entity;
    }

    /// <summary>
    /// Runs one INSERT per entity on a shared connection, each setting that entity's Id, where
    /// nopCommerce's provider uses a bulk copy.
    /// </summary>
    public virtual async Task BulkInsertEntitiesAsync<TEntity>(IEnumerable<TEntity> entities) where TEntity : BaseEntity
    {
        await using var connection = CreateDataConnection();
        foreach (var entity in entities)
            entity.Id = await connection.InsertWithInt32IdentityAsync(entity);
    }

    public virtual async Task UpdateEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity
    {
        await using var connection = CreateDataConnection();
        await connection.UpdateAsync(entity);
    }

    public virtual async Task UpdateEntitiesAsync<TEntity>(IEnumerable<TEntity> entities) where TEntity : BaseEntity
    {
        await using var connection = CreateDataConnection();
        foreach (var entity in entities)
            await connection.UpdateAsync(entity);
    }

    public virtual async Task DeleteEntityAsync<TEntity>(TEntity entity) where TEntity : BaseEntity
    {
        await using var connection = CreateDataConnection();
        await connection.DeleteAsync(entity);
    }

    public virtual async Task<int> BulkDeleteEntitiesAsync<TEntity>(IList<TEntity> entities) where TEntity : BaseEntity
    {
        var ids = entities.Select(e => e.Id).ToList();
        if (ids.Count == 0)
            return 0;

        await using var connection = CreateDataConnection();
        return await connection.GetTable<TEntity>().Where(e => ids.Contains(e.Id)).DeleteAsync();
    }

    public virtual async Task<int> BulkDeleteEntitiesAsync<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : BaseEntity
    {
        await using var connection = CreateDataConnection();
        return await connection.GetTable<TEntity>().Where(predicate).DeleteAsync();
    }
}
