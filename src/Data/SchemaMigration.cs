using FluentMigrator;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Data;

/// <summary>
/// Base schema for the migration plugin: runs, steps, staging, ID maps, redirects, order statuses, logs.
/// </summary>
[NopMigration("2026/10/21 09:23:58:1637094", "MelveVo.OpenCartMigrationToolkit base schema", MigrationProcessType.Installation)]
public class SchemaMigration : Migration
{
    private const string RunTable = "solvitra_ocmt_migration_run";
    private const string StepTable = "solvitra_ocmt_migration_step";
    private const string StagingTable = "solvitra_ocmt_migration_staging";
    private const string MapTable = "solvitra_ocmt_migration_map";
    private const string RedirectTable = "solvitra_ocmt_migration_redirect";
    private const string LogTable = "solvitra_ocmt_migration_log";
    private const string OrderStatusTable = "solvitra_ocmt_migration_order_status";

    private bool IndexExists(string tableName, string indexName)
    {
        return Schema.Table(tableName).Index(indexName).Exists();
    }

    public override void Up()
    {
        if (!Schema.Table(RunTable).Column("Id").Exists())
            Create.TableFor<MigrationRun>();

        if (!Schema.Table(StepTable).Column("Id").Exists())
            Create.TableFor<MigrationStep>();

        if (!Schema.Table(StagingTable).Column("Id").Exists())
            Create.TableFor<MigrationStaging>();

        if (!Schema.Table(MapTable).Column("Id").Exists())
            Create.TableFor<MigrationMap>();

        if (!Schema.Table(RedirectTable).Column("Id").Exists())
            Create.TableFor<MigrationRedirect>();

        if (!Schema.Table(LogTable).Column("Id").Exists())
            Create.TableFor<MigrationLog>();

        if (!Schema.Table(OrderStatusTable).Column("Id").Exists())
            Create.TableFor<MigrationOrderStatus>();

        // Run indexes.
        if (!IndexExists(RunTable, "IX_ZENDATRA_OpenCartMigration_Run_Status_StartedOn"))
        {
            Create.Index("IX_ZENDATRA_OpenCartMigration_Run_Status_StartedOn").OnTable(RunTable)
                .OnColumn(nameof(MigrationRun.StatusId)).Ascending()
                .OnColumn(nameof(MigrationRun.StartedOnUtc)).Ascending()
                .WithOptions().NonClustered();
        }

        if (!IndexExists(RunTable, "IX_ZENDATRA_OpenCartMigration_Run_CreatedOn"))
        {
            Create.Index("IX_ZENDATRA_OpenCartMigration_Run_CreatedOn").OnTable(RunTable)
                .OnColumn(nameof(MigrationRun.CreatedOnUtc)).Descending()
                .WithOptions().NonClustered();
        }

        // Step indexes.
        if (!IndexExists(StepTable, "UQ_ZENDATRA_OpenCartMigration_Step_RunId_EntityType"))
        {
            Create.Index("UQ_ZENDATRA_OpenCartMigration_Step_RunId_EntityType").OnTable(StepTable)
                .OnColumn(nameof(MigrationStep.RunId)).Ascending()
                .OnColumn(nameof(MigrationStep.StepTypeId)).Ascending()
                .WithOptions().Unique().WithOptions().NonClustered();
        }

        // Staging indexes.
        if (!IndexExists(StagingTable, "UQ_ZENDATRA_OpenCartMigration_Staging_RunId_EntityType_SourceId_Version_IsLatest"))
        {
            Create.Index("UQ_ZENDATRA_OpenCartMigration_Staging_RunId_EntityType_SourceId_Version_IsLatest").OnTable(StagingTable)
                .OnColumn(nameof(MigrationStaging.RunId)).Ascending()
                .OnColumn(nameof(MigrationStaging.EntityTypeId)).Ascending()
                .OnColumn(nameof(MigrationStaging.SourceKey)).Ascending()
                .OnColumn(nameof(MigrationStaging.StatusId)).Ascending()
                .WithOptions().NonClustered();
        }

        if (!IndexExists(StagingTable, "IX_ZENDATRA_OpenCartMigration_Staging_RunId_EntityType_IsLatest_NotValid"))
        {
            Create.Index("IX_ZENDATRA_OpenCartMigration_Staging_RunId_EntityType_IsLatest_NotValid").OnTable(StagingTable)
                .OnColumn(nameof(MigrationStaging.RunId)).Ascending()
                .OnColumn(nameof(MigrationStaging.EntityTypeId)).Ascending()
                .WithOptions().NonClustered();
        }

        if (!IndexExists(StagingTable, "IX_ZENDATRA_OpenCartMigration_Staging_RunId_EntityType_IsLatest_IsValid"))
        {
            Create.Index("IX_ZENDATRA_OpenCartMigration_Staging_RunId_EntityType_IsLatest_IsValid").OnTable(StagingTable)
                .OnColumn(nameof(MigrationStaging.RunId)).Ascending()
                .OnColumn(nameof(MigrationStaging.EntityTypeId)).Ascending()
                .WithOptions().NonClustered();
        }

        // Map indexes.
        if (!IndexExists(MapTable, "UQ_ZENDATRA_OpenCartMigration_Map_RunId_EntityType_OldId"))
        {
            Create.Index("UQ_ZENDATRA_OpenCartMigration_Map_RunId_EntityType_OldId").OnTable(MapTable)
                .OnColumn(nameof(MigrationMap.RunId)).Ascending()
                .OnColumn(nameof(MigrationMap.EntityTypeId)).Ascending()
                .OnColumn(nameof(MigrationMap.SourceKey)).Ascending()
                .WithOptions().Unique().WithOptions().NonClustered();
        }

        if (!IndexExists(MapTable, "IX_ZENDATRA_OpenCartMigration_Map_RunId_EntityType_NewId"))
        {
            Create.Index("IX_ZENDATRA_OpenCartMigration_Map_RunId_EntityType_NewId").OnTable(MapTable)
                .OnColumn(nameof(MigrationMap.RunId)).Ascending()
                .OnColumn(nameof(MigrationMap.EntityTypeId)).Ascending()
                .WithOptions().NonClustered();
        }

        if (!IndexExists(MapTable, "IX_ZENDATRA_OpenCartMigration_Map_RunId_EntityType"))
        {
            Create.Index("IX_ZENDATRA_OpenCartMigration_Map_RunId_EntityType").OnTable(MapTable)
                .OnColumn(nameof(MigrationMap.RunId)).Ascending()
                .OnColumn(nameof(MigrationMap.EntityTypeId)).Ascending()
                .OnColumn(nameof(MigrationMap.SourceKey)).Ascending()
                .WithOptions().NonClustered();
        }

        if (!IndexExists(MapTable, "IX_ZENDATRA_OpenCartMigration_Map_RunId"))
        {
            Create.Index("IX_ZENDATRA_OpenCartMigration_Map_RunId").OnTable(MapTable)
                .OnColumn(nameof(MigrationMap.RunId)).Ascending()
                .WithOptions().NonClustered();
        }

        // Redirect indexes.
        if (!IndexExists(RedirectTable, "UQ_ZENDATRA_OpenCartMigration_Redirect_RunId_OldPath"))
        {
            Create.Index("UQ_ZENDATRA_OpenCartMigration_Redirect_RunId_OldPath").OnTable(RedirectTable)
                .OnColumn(nameof(MigrationRedirect.RunId)).Ascending()
                .OnColumn(nameof(MigrationRedirect.SourcePathHash)).Ascending()
                .WithOptions().Unique().WithOptions().NonClustered();
        }

        if (!IndexExists(RedirectTable, "IX_ZENDATRA_OpenCartMigration_Redirect_RunId_Status"))
        {
            Create.Index("IX_ZENDATRA_OpenCartMigration_Redirect_RunId_Status").OnTable(RedirectTable)
                .OnColumn(nameof(MigrationRedirect.RunId)).Ascending()
                .WithOptions().NonClustered();
        }

        // Order status mapping.
        if (!IndexExists(OrderStatusTable, "UQ_ZENDATRA_OpenCartMigration_OrderStatus_RunId_OcStatusId"))
        {
            Create.Index("UQ_ZENDATRA_OpenCartMigration_OrderStatus_RunId_OcStatusId").OnTable(OrderStatusTable)
                .OnColumn(nameof(MigrationOrderStatus.StoreId)).Ascending()
                .OnColumn(nameof(MigrationOrderStatus.OpenCartStatusId)).Ascending()
                .WithOptions().Unique().WithOptions().NonClustered();
        }

        // Log indexes.
        if (!IndexExists(LogTable, "IX_ZENDATRA_OpenCartMigration_Log_RunId_CreatedOn"))
        {
            Create.Index("IX_ZENDATRA_OpenCartMigration_Log_RunId_CreatedOn").OnTable(LogTable)
                .OnColumn(nameof(MigrationLog.RunId)).Ascending()
                .OnColumn(nameof(MigrationLog.CreatedOnUtc)).Ascending()
                .WithOptions().NonClustered();
        }

        if (!IndexExists(LogTable, "IX_ZENDATRA_OpenCartMigration_Log_CreatedOn"))
        {
            Create.Index("IX_ZENDATRA_OpenCartMigration_Log_CreatedOn").OnTable(LogTable)
                .OnColumn(nameof(MigrationLog.CreatedOnUtc)).Descending()
                .WithOptions().NonClustered();
        }
    }

    public override void Down()
    {
        foreach (var table in new[] { LogTable, RedirectTable, MapTable, StagingTable, StepTable, RunTable, OrderStatusTable })
        {
            if (Schema.Table(table).Column("Id").Exists())
                Delete.Table(table);
        }
    }
}
