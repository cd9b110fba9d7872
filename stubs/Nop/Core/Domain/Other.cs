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
    /// <summary>
    /// Only Warning and Error are defined in this stub; nopCommerce's LogLevel also has Debug,
    /// Information and Fatal.
    /// </summary>
    public enum LogLevel
    {
        Warning = 30,
        Error = 40
    }

    public class Log : Nop.Core.BaseEntity
    {
        public int LogLevelId { get; set; }
        public LogLevel LogLevel { get => (LogLevel)LogLevelId; set => LogLevelId = (int)value; }
        public string ShortMessage { get; set; }
        public string FullMessage { get; set; }
        public int? CustomerId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Security
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Nop.Core.Domain.Vendors
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Nop.Core.Domain.Blogs
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Nop.Core.Domain.News
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Nop.Core.Domain.Forums
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Nop.Core.Domain.Cms
{
    internal static class NamespacePlaceholder
    {
    }
}
