using System;
using System.Linq;
using System.Threading.Tasks;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Infrastructure {

    public class AdminMenuCreatedEventConsumer : IConsumer<AdminMenuCreatedEvent> {
        private readonly ILocalizationService _localizationService;
        private readonly IPermissionService   _permissionService;

        public AdminMenuCreatedEventConsumer(
            ILocalizationService localizationService,
            IPermissionService permissionService) {
            _localizationService = localizationService;
            _permissionService   = permissionService;
        }

        public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage) {
            if (eventMessage.RootMenuItem == null)
                return;

            var permissionResult = await _permissionService.AuthorizeAsync(Plugin.Permissions.ConfigurationPage);
            if (!permissionResult)
                return;

            var rootMenu   = eventMessage.RootMenuItem;
            var companyNode = rootMenu.ChildNodes.FirstOrDefault(x => x.SystemName == "Misc");

            if (companyNode == null) {
                companyNode = new AdminMenuItem {
                    Visible      = true,
                    SystemName   = "Misc",
                    Title        = "Misc",
                    IconClass    = "fas fa-puzzle-piece",
                };
                rootMenu.ChildNodes.Add(companyNode);
            }

            var pluginMenuItem = new AdminMenuItem {
                Title      = await _localizationService.GetResourceAsync(Plugin.Label),
                Visible    = true,
                SystemName = Plugin.SystemName,
                IconClass  = "fab fa-connectdevelop",
            };

            companyNode.ChildNodes.Add(pluginMenuItem);
            companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();

            var menuItems = new[] {
                ("Settings", "/Admin/OpenCartMigrationToolkit/Configure",  "OpenCart.Configuration"),
                ("Map",      "/Admin/OpenCartMigrationMap/List",      "OpenCart.Map"),
                ("Log",      "/Admin/OpenCartMigrationLog/List",      "OpenCart.Logs"),
                ("Redirect", "/Admin/OpenCartMigrationRedirect/List", "OpenCartMigration.NameRedirect"),
                ("Other",    "/Admin/OpenCartMigrationToolkit/Other",    "OpenCartMigration.Other"),
                ("Readme",   "/Admin/OpenCartMigrationToolkit/Readme",   "OpenCartMigration.ToReadme")
            };

            foreach (var (title, url, systemName) in menuItems) {
                pluginMenuItem.ChildNodes.Add(new AdminMenuItem {
                    Title     = await _localizationService.GetResourceAsync($"_OC_Migration_Nav_{title}"),
                    Url       = url,
                    Visible   = true,
                    SystemName = systemName,
                    IconClass  = "far fa-dot-circle"
                });
            }
        }
    }
}
