// Stand-in for nopCommerce's Nop.Core.Domain.Messages types used by the plug-in.
namespace Nop.Core.Domain.Messages;

public class NewsLetterSubscription : BaseEntity
{
    public DateTime CreatedOnUtc { get; set; }
    public Guid NewsLetterSubscriptionGuid { get; set; }
    public bool Active { get; set; }
    public int LanguageId { get; set; }
    public int StoreId { get; set; }
    public int TypeId { get; set; }
    public string Email { get; set; }
}

public class NewsLetterSubscriptionType : BaseEntity
{
    public string Name { get; set; }
    public int DisplayOrder { get; set; }
}

public class QueuedEmail : BaseEntity
{
    public string To { get; set; }
    public string ToName { get; set; }
    public string Subject { get; set; }
    public string Body { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}

public class MessageTemplate : BaseEntity
{
    public string Name { get; set; }
    public string Subject { get; set; }
    public string Body { get; set; }
    public bool IsActive { get; set; }
}
