// Stand-in for nopCommerce's admin menu (Nop.Web.Framework.Menu) and the event that lets plug-ins extend it (Nop.Web.Framework.Events).
namespace Nop.Web.Framework.Menu
{
    public class AdminMenuItem
    {
        public string SystemName { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }

        public string IconClass { get; set; }

        public bool Visible { get; set; } = true;

        public List<AdminMenuItem> ChildNodes { get; set; } = new();
    }
}

namespace Nop.Web.Framework.Events
{
    using Nop.Web.Framework.Menu;

    /// <summary>Published by the host after it built the admin menu; consumers add their items.</summary>
    public class AdminMenuCreatedEvent
    {
        public AdminMenuCreatedEvent(AdminMenuItem rootMenuItem)
        {
            RootMenuItem = rootMenuItem;
        }

        public AdminMenuItem RootMenuItem { get; }
    }
}
