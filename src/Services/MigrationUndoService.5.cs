using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Data;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services;

/// <summary>
/// Removes records written by a specific migration job. Customers undone by a run get the
/// "UndoneCustomer" generic attribute. Customers who also have orders in this store are
/// soft-deleted only, never hard-deleted.
/// </summary>
public partial class MigrationUndoService
{
    #region Methods

    /// <summary>
    /// Undoes the nop customer linked to a map row, if it is safe to do so.
    /// </summary>
    /// <param name="hardDelete">True for a hard delete, false for a soft delete.</param>
    /// <returns>
    /// <see cref="UndoAction.Unlinked"/> when the customer is kept, otherwise
    /// <see cref="UndoAction.Deleted"/>.
    /// </returns>
    public async Task<UndoAction> UndoCustomerAsync(MigrationMap map, MigrationContext context, bool hardDelete)
    {
        if (map.NopEntityId > 0 && map.EntityType == OpenCartEntityType.Customer)
            await DeleteLegacyPasswordAsync(map.NopEntityId);

        var customer = map.CreatedByPlugin
            ? await _customerService.GetCustomerByIdAsync(map.NopEntityId)
            : null;
        if (customer == null || customer.IsSystemAccount || await IsUsedByOtherStoreAsync(map, _customerTypes))
            return UndoAction.Unlinked;

        if (customer.Id == context.Run.StartedByCustomerId || await _customerService.IsAdminAsync(customer))
        {
            //never sweep the customer who started the run or a store administrator
            await LogAsync(context, MigrationLogLevel.Warning,
                $"Store administrator {customer.Email} was not deleted by undo, left in place.", map: map);
            return UndoAction.Unlinked;
        }

        var email = customer.Email;
        var storeId = map.StoreId;

        if (!string.IsNullOrEmpty(email) && ReadNewsletterFlag(map))
            await _newsLetterSubscriptionRepository.DeleteAsync(s => s.Email == email && s.StoreId == storeId);

        var hasOrders = await _orderRepository.Table.AnyAsync(o => o.CustomerId == customer.Id);

        var wasDeleted = customer.Deleted;
        if (!customer.Deleted)
            await _customerService.DeleteCustomerAsync(customer);

        if (hardDelete && hasOrders)
        {
            await LogAsync(context, MigrationLogLevel.Warning,
                $"Customer {(string.IsNullOrEmpty(email) ? $"#{customer.Id}" : email)} has orders in this store. Unlinked from the migration, but not deleted.", map: map);
        }
        else if (hardDelete)
        {
            try
            {
                await _customerRepository.DeleteAsync(c => c.Id == customer.Id);
                await _genericAttributeRepository.DeleteAsync(a => a.KeyGroup == nameof(Customer)
                    && a.EntityId == customer.Id);
                return UndoAction.Deleted;
            }
            catch (Exception exception)
            {
                //log and carry on rather than abort the run
                await LogAsync(context, MigrationLogLevel.Warning,
                    $"Failed to hard-delete {(string.IsNullOrEmpty(email) ? $"#{customer.Id}" : email)}: {exception.Message}", map: map);
            }
        }

        if (map.EntityType == OpenCartEntityType.Customer && !wasDeleted)
        {
            //mark the customer as undone by this run
            await _genericAttributeRepository.InsertAsync(new GenericAttribute
            {
                KeyGroup = nameof(Customer),
                EntityId = customer.Id,
                Key = OpenCartMigrationDefaults.UndoneCustomerAttribute,
                Value = context.Run.Id.ToString(CultureInfo.InvariantCulture),
                StoreId = 0,
                CreatedOrUpdatedDateUTC = DateTime.UtcNow
            }, false);
        }

        return UndoAction.Deleted;
    }

    #endregion
}
