using System;
using System.Collections.Generic;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Data;

public class BaseNameCompatibility : INameCompatibility
{
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(MigrationRun), "solvitra_ocmt_migration_run" },
        { typeof(MigrationStep), "solvitra_ocmt_migration_step" },
        { typeof(MigrationStaging), "solvitra_ocmt_migration_staging" },
        { typeof(MigrationMap), "solvitra_ocmt_migration_map" },
        { typeof(MigrationRedirect), "solvitra_ocmt_migration_redirect" },
        { typeof(MigrationLog), "solvitra_ocmt_migration_log" },
        { typeof(MigrationOrderStatus), "solvitra_ocmt_migration_order_status" }
    };

    public Dictionary<(Type, string), string> ColumnName => new();
}
