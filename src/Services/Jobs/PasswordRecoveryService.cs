using System.Globalization;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;

/// <summary>
/// Queued password-recovery sender.
/// Sends nopCommerce's own recovery email for pending rows and removes them.
/// <para>
/// A row is deleted after a send only when wfm.SendCustomerPasswordRecoveryMessageAsync returns a queued email id.
/// If that returns empty (template missing or inactive), the row is left in place for a retry and the run stops.
/// </para>
/// </summary>
public class PasswordRecoveryService
{
    protected readonly ICustomerService _customerService;
    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly ILanguageService _languageService;
    protected readonly ILogger _logger;
    protected readonly IRepository<GenericAttribute> _genericAttributeRepository;
    protected readonly IWorkflowMessageService _workflowMessageService;

    public PasswordRecoveryService(
        ICustomerService customerService,
        IGenericAttributeService genericAttributeService,
        ILanguageService languageService,
        ILogger logger,
        IRepository<GenericAttribute> genericAttributeRepository,
        IWorkflowMessageService workflowMessageService)
    {
        _customerService = customerService;
        _genericAttributeService = genericAttributeService;
        _languageService = languageService;
        _logger = logger;
        _genericAttributeRepository = genericAttributeRepository;
        _workflowMessageService = workflowMessageService;
    }

    protected const int MaxFailures = 2;

    /// <summary>
    /// Counter bookkeeping for one failed send.
    /// </summary>
    /// <param name="attribute">
    /// The queued GenericAttribute row, whose value carries the failure count.
    /// </param>
    /// <returns>
    /// A task that completes once the row is removed or
    /// rewritten.
    /// </returns>
    protected async Task CountFailureAsync(GenericAttribute attribute)
    {
        // Extract the failure count from the queued row's value, which holds the pending marker and the counter.
        var parts = (attribute.Value ?? string.Empty).Split('|');
        int failures = parts.Length > 1 && int.TryParse(parts[1], NumberStyles.Integer,
            CultureInfo.InvariantCulture, out var parsed) ? parsed : 0;

        failures++;

        if (failures >= MaxFailures)
        {
            // The second failed attempt removes the row.
            await _genericAttributeService.DeleteAttributeAsync(attribute);
            return;
        }

        attribute.Value = parts[0] + "|" + failures.ToString(CultureInfo.InvariantCulture);
        await _genericAttributeService.UpdateAttributeAsync(attribute);
    }

    /// <summary>
    /// Sends queued recovery emails for pending rows and removes each row
    /// when its email is queued.
    /// </summary>
    /// <param name="batchSize">
    /// Maximum number of pending rows to process in one call.
    /// </param>
    /// <returns>
    /// A task that returns the number of rows removed after a successful send.
    /// </returns>
    /// <remarks>
    /// Rows of customers who cannot receive the email, or who were already emailed, are removed without sending.
    /// </remarks>
    public virtual async Task<int> SendPendingAsync(int batchSize)
    {
        var removed = 0;

        // Fetch up to batchSize pending attribute rows for this migration.
        var items = await _genericAttributeRepository.Table.Where(x =>
                x.KeyGroup == nameof(Customer) && x.Key == OpenCartMigrationDefaults.PasswordRecoveryPendingAttribute)
            .OrderBy(x => x.Id).Take(Math.Max(1, batchSize))
            .ToListAsync();

        // Return 0 if no rows are pending.
        if (!items.Any())
            return 0;

        var languages = await _languageService.GetAllLanguagesAsync();
        var languageId = languages.FirstOrDefault()?.Id ?? 0;

        // Send the recovery email for each pending row and remove it on success.
        foreach (var item in items)
        {
            var customer = await _customerService.GetCustomerByIdAsync(item.EntityId);

            // Drop the row of a customer who cannot receive the email or was already emailed — never send twice.
            if (customer == null || customer.Deleted || !customer.Active ||
                string.IsNullOrEmpty(customer.Email) ||
                customer.Email.EndsWith("@" + OpenCartMigrationDefaults.PlaceholderEmailDomain, StringComparison.OrdinalIgnoreCase) ||
                await _genericAttributeService.GetAttributeAsync<DateTime?>(customer,
                    OpenCartMigrationDefaults.PasswordRecoverySentAttribute) is not null)
            {
                await _genericAttributeService.DeleteAttributeAsync(item);
                continue;
            }

            try
            {
                // Generate and store the recovery token and date, then queue the email. Only remove the pending row once a queue row exists.
                // If none is queued (store has no such template, or it is inactive), the pending row stays put for the next run.
                await _genericAttributeService.SaveAttributeAsync(customer,
                    NopCustomerDefaults.PasswordRecoveryTokenAttribute, Guid.NewGuid().ToString());
                await _genericAttributeService.SaveAttributeAsync(customer,
                    NopCustomerDefaults.PasswordRecoveryTokenDateGeneratedAttribute, DateTime.UtcNow);

                var queued = await _workflowMessageService.SendCustomerPasswordRecoveryMessageAsync(
                    customer, customer.LanguageId ?? languageId);

                if (queued.Any())
                {
                    // Flag the customer as emailed, then remove the queued row.
                    await _genericAttributeService.SaveAttributeAsync(customer,
                        OpenCartMigrationDefaults.PasswordRecoverySentAttribute, DateTime.UtcNow);
                    await _genericAttributeService.DeleteAttributeAsync(item);
                    removed++;
                }
                else
                {
                    // A missing or inactive template affects every row, so the run stops here.
                    await _logger.WarningAsync(OpenCartMigrationDefaults.SystemName +
                        " could not send password-recovery email (template missing or inactive); remaining rows left pending for retry.");
                    break;
                }
            }
            catch (Exception ex)
            {
                // The error is reported to the log without raising, and the failure is counted.
                await _logger.ErrorAsync($"{OpenCartMigrationDefaults.SystemName} could not queue password-recovery email for {customer.Email}; left pending for retry: {ex.Message}", ex, customer);
                await CountFailureAsync(item);
            }
        }

        return removed;
    }
}
