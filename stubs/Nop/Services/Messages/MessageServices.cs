// Stand-in for nopCommerce's Nop.Services.Messages: e-mails are only queued (QueuedEmail rows, nothing is sent), admin notifications ride in TempData, newsletter subscriptions.
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Data;
using Nop.Services.Common;

namespace Nop.Services.Messages;

public interface IWorkflowMessageService
{
    /// <returns>Ids of the queued e-mails; empty when the template is missing or inactive</returns>
    Task<IList<int>> SendCustomerPasswordRecoveryMessageAsync(Customer customer, int languageId);
}

public enum NotifyType
{
    Success,
    Error,
    Warning
}

public class NotifyData
{
    public NotifyType Type { get; set; }
    public string Message { get; set; }
}

public interface INotificationService
{
    void SuccessNotification(string message, bool encode = true);

    void WarningNotification(string message, bool encode = true);

    void ErrorNotification(string message, bool encode = true);

    /// <summary>Returns and forgets the pending notifications (the host's layout shows them).</summary>
    IList<NotifyData> TakeNotifications();
}

public interface INewsLetterSubscriptionService
{
    Task InsertNewsLetterSubscriptionAsync(NewsLetterSubscription newsLetterSubscription, bool publishSubscriptionEvents = true);

    Task UpdateNewsLetterSubscriptionAsync(NewsLetterSubscription newsLetterSubscription, bool publishSubscriptionEvents = true);

    Task<IList<NewsLetterSubscription>> GetNewsLetterSubscriptionsByEmailAsync(string email, int storeId = 0, int? subscriptionTypeId = null);
}

public interface INewsLetterSubscriptionTypeService
{
    Task<IList<NewsLetterSubscriptionType>> GetAllNewsLetterSubscriptionTypesAsync(int storeId = 0);
}

public static class MessageTemplateSystemNames
{
    public const string CUSTOMER_PASSWORD_RECOVERY_MESSAGE = "Customer.PasswordRecovery";
}

public class WorkflowMessageService : IWorkflowMessageService
{
    protected readonly IRepository<MessageTemplate> _messageTemplateRepository;
    protected readonly IRepository<QueuedEmail> _queuedEmailRepository;
    protected readonly IGenericAttributeService _genericAttributeService;

    public WorkflowMessageService(IRepository<MessageTemplate> messageTemplateRepository, IRepository<QueuedEmail> queuedEmailRepository,
        IGenericAttributeService genericAttributeService)
    {
        _messageTemplateRepository = messageTemplateRepository;
        _queuedEmailRepository = queuedEmailRepository;
        _genericAttributeService = genericAttributeService;
    }

    /// <summary>
    /// languageId is ignored and the template's subject and body are used as stored, whereas
    /// nopCommerce picks localized template values and the store's e-mail account before queuing.
    /// </summary>
    public virtual async Task<IList<int>> SendCustomerPasswordRecoveryMessageAsync(Customer customer, int languageId)
    {
        ArgumentNullException.ThrowIfNull(customer);

        var template = await _messageTemplateRepository.Table
            .FirstOrDefaultAsync(t => t.Name == MessageTemplateSystemNames.CUSTOMER_PASSWORD_RECOVERY_MESSAGE && t.IsActive);
        if (template is null)
            return new List<int>();

        var fullName = $"{customer.FirstName} {customer.LastName}".Trim();
        var tokens = new Dictionary<string, string>
        {
            ["%Customer.Email%"] = customer.Email,
            ["%Customer.FullName%"] = fullName,
            ["%Customer.PasswordRecoveryToken%"] =
                await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.PasswordRecoveryTokenAttribute)
        };
        string replace(string text) => tokens.Aggregate(text ?? string.Empty, (current, token) => current.Replace(token.Key, token.Value ?? string.Empty));

        var email = new QueuedEmail
        {
            To = customer.Email,
            ToName = fullName,
            Subject = replace(template.Subject),
            Body = replace(template.Body),
            CreatedOnUtc = DateTime.UtcNow
        };
        await _queuedEmailRepository.InsertAsync(email);

        return new List<int> { email.Id };
    }
}

public class NotificationService : INotificationService
{
    protected const string TempDataKey = "NopNotifications";

    protected readonly IHttpContextAccessor _httpContextAccessor;
    protected readonly ITempDataDictionaryFactory _tempDataDictionaryFactory;

    public NotificationService(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataDictionaryFactory)
    {
        _httpContextAccessor = httpContextAccessor;
        _tempDataDictionaryFactory = tempDataDictionaryFactory;
    }

    protected virtual ITempDataDictionary GetTempData() =>
        _httpContextAccessor.HttpContext is { } context ? _tempDataDictionaryFactory.GetTempData(context) : null;

    protected virtual void Notify(NotifyType type, string message, bool encode)
    {
        // background runs have no request: there is nobody to show the message to
        if (GetTempData() is not { } tempData)
            return;

        var list = tempData.Peek(TempDataKey) is string json ? JsonSerializer.Deserialize<List<NotifyData>>(json) : new List<NotifyData>();
        list.Add(new NotifyData { Type = type, Message = encode ? WebUtility.HtmlEncode(message) : message });
        tempData[TempDataKey] = JsonSerializer.Serialize(list);
    }

    public virtual void SuccessNotification(string message, bool encode = true) => Notify(NotifyType.Success, message, encode);

    public virtual void WarningNotification(string message, bool encode = true) => Notify(NotifyType.Warning, message, encode);

    public virtual void ErrorNotification(string message, bool encode = true) => Notify(NotifyType.Error, message, encode);

    public virtual IList<NotifyData> TakeNotifications() =>
        GetTempData()?[TempDataKey] is string json ? JsonSerializer.Deserialize<List<NotifyData>>(json) : new List<NotifyData>();
}

public class NewsLetterSubscriptionService : INewsLetterSubscriptionService
{
    protected readonly IRepository<NewsLetterSubscription> _subscriptionRepository;

    public NewsLetterSubscriptionService(IRepository<NewsLetterSubscription> subscriptionRepository)
    {
        _subscriptionRepository = subscriptionRepository;
    }

    /// <summary>
    /// publishSubscriptionEvents is ignored and the e-mail is only trimmed, whereas nopCommerce
    /// also validates the address, throwing on a bad one, and publishes subscribe events.
    /// </summary>
    public virtual async Task InsertNewsLetterSubscriptionAsync(NewsLetterSubscription newsLetterSubscription, bool publishSubscriptionEvents = true)
    {
        newsLetterSubscription.Email = newsLetterSubscription.Email?.Trim();
        await _subscriptionRepository.InsertAsync(newsLetterSubscription);
    }

    /// <summary>
    /// As with insert, the e-mail is only trimmed and no subscribe or unsubscribe events are
    /// published, whatever publishSubscriptionEvents says.
    /// </summary>
    public virtual async Task UpdateNewsLetterSubscriptionAsync(NewsLetterSubscription newsLetterSubscription, bool publishSubscriptionEvents = true)
    {
        newsLetterSubscription.Email = newsLetterSubscription.Email?.Trim();
        await _subscriptionRepository.UpdateAsync(newsLetterSubscription);
    }

    public virtual async Task<IList<NewsLetterSubscription>> GetNewsLetterSubscriptionsByEmailAsync(string email, int storeId = 0,
        int? subscriptionTypeId = null)
    {
        var query = _subscriptionRepository.Table.Where(s => s.Email == email);
        if (storeId > 0)
            query = query.Where(s => s.StoreId == storeId);
        if (subscriptionTypeId.HasValue)
            query = query.Where(s => s.TypeId == subscriptionTypeId.Value);

        return await query.OrderBy(s => s.Id).ToListAsync();
    }
}

public class NewsLetterSubscriptionTypeService : INewsLetterSubscriptionTypeService
{
    protected readonly IRepository<NewsLetterSubscriptionType> _typeRepository;

    public NewsLetterSubscriptionTypeService(IRepository<NewsLetterSubscriptionType> typeRepository)
    {
        _typeRepository = typeRepository;
    }

    public virtual async Task<IList<NewsLetterSubscriptionType>> GetAllNewsLetterSubscriptionTypesAsync(int storeId = 0) =>
        await _typeRepository.Table.OrderBy(t => t.DisplayOrder).ThenBy(t => t.Id).ToListAsync();
}
