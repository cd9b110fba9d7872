// Stand-in for nopCommerce's settings, log and remaining domain namespaces the plug-in imports.
namespace Nop.Core.Domain.Configuration
{
    public class Setting : Nop.Core.BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Logging
{
    public enum LogLevel
    {
        Debug = 10,
        Information = 20,
        Warning = 30,
        Error = 40,
        Fatal = 50
    }

    public class Log : Nop.Core.BaseEntity
    {
        public int LogLevelId { get; set; }
        public LogLevel LogLevel { get => (LogLevel)LogLevelId; set => LogLevelId = (int)value; }
        public string ShortMessage { get; set; }
        public string FullMessage { get; set; }
        public string IpAddress { get; set; }
        public int? CustomerId { get; set; }
        public string PageUrl { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Security
{
    public class PermissionRecord : Nop.Core.BaseEntity
    {
        public string Name { get; set; }
        public string SystemName { get; set; }
        public string Category { get; set; }
    }

    public class PermissionRecordCustomerRoleMapping : Nop.Core.BaseEntity
    {
        public int PermissionRecordId { get; set; }
        public int CustomerRoleId { get; set; }
    }
}

namespace Nop.Core.Domain.Vendors
{
    public class Vendor : Nop.Core.BaseEntity
    {
        public string Name { get; set; }
    }
}

namespace Nop.Core.Domain.Blogs
{
    public class BlogSettings : Nop.Core.Configuration.ISettings
    {
        public bool Enabled { get; set; }
    }
}

namespace Nop.Core.Domain.News
{
    public class NewsSettings : Nop.Core.Configuration.ISettings
    {
        public bool Enabled { get; set; }
    }
}

namespace Nop.Core.Domain.Forums
{
    public class ForumSettings : Nop.Core.Configuration.ISettings
    {
        public bool ForumsEnabled { get; set; }
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : Nop.Core.Configuration.ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = new();
    }
}
