using System.Linq;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Infrastructure;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Forums;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Tax;
using Nop.Core.Domain.Vendors;
using Nop.Data;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services
{
    public partial class MigrationUndoService
    {
        private async System.Threading.Tasks.Task DeleteLegacyPasswordAsync(int customerId)
        {
            await _genericAttributeRepository.DeleteAsync(attribute =>
                attribute.KeyGroup == "Customer"
                && attribute.EntityId == customerId
                && new[] { OpenCartMigrationDefaults.PasswordHashAttribute, OpenCartMigrationDefaults.PasswordSaltAttribute, OpenCartMigrationDefaults.PasswordSchemeAttribute, OpenCartMigrationDefaults.PasswordImportedUtcAttribute }.Contains(attribute.Key));
        }

        private async System.Threading.Tasks.Task DeleteTracesAsync(string entityName, int entityId, bool hardDelete)
        {
            await _urlRecordRepository.DeleteAsync(entity => entity.EntityName == entityName && entity.EntityId == entityId);

            if (!hardDelete)
                return;

            await _localizedPropertyRepository.DeleteAsync(entity =>
                entity.LocaleKeyGroup == entityName && entity.EntityId == entityId);
            await _storeMappingRepository.DeleteAsync(entity =>
                entity.EntityName == entityName && entity.EntityId == entityId);
        }

        private async System.Threading.Tasks.Task<bool> IsUsedByOtherStoreAsync(
            MigrationMap map,
            params OpenCartEntityType[] entityTypes)
        {
            var typeIds = (entityTypes.Any() ? entityTypes : [map.EntityType])
                .Select(type => (int)type)
                .ToArray();

            return await _dataProvider.GetTable<MigrationMap>()
                .AnyAsync(entity =>
                    entity.StoreId != map.StoreId
                    && typeIds.Contains(entity.EntityTypeId)
                    && entity.NopEntityId == map.NopEntityId
                    && entity.NopEntityName == map.NopEntityName);
        }
    }
}
