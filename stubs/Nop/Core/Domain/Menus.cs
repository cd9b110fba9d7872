// Stand-in for nopCommerce's Nop.Core.Domain.Menus types used by the plug-in.
namespace Nop.Core.Domain.Menus;

public class Menu : BaseEntity
{
    public bool Deleted { get; set; }
    public bool DisplayAllCategories { get; set; }
    public bool Published { get; set; }
    public int DisplayOrder { get; set; }
    public int MenuTypeId { get; set; }
    public string Name { get; set; }
}

public class MenuItem : BaseEntity
{
    public int TemplateId { get; set; }
    public MenuItemTemplate Template { get => (MenuItemTemplate)TemplateId; set => TemplateId = (int)value; }
    public MenuItemType MenuItemType { get => (MenuItemType)MenuItemTypeId; set => MenuItemTypeId = (int)value; }
    public bool LimitedToStores { get; set; }
    public bool Published { get; set; }
    public bool SubjectToAcl { get; set; }
    public int DisplayOrder { get; set; }
    public int MenuId { get; set; }
    public int MenuItemTypeId { get; set; }
    public int ParentId { get; set; }
    public int? EntityId { get; set; }
    public string Title { get; set; }
}

public enum MenuItemTemplate
{
    Simple = 10
}

public enum MenuItemType
{
    Category = 1
}

public enum MenuType
{
    Main = 10
}
