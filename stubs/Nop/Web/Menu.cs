// Stand-in for nopCommerce (Nop.Web.Framework.Menu): the admin menu tree.
namespace Nop.Web.Framework.Menu;

public class AdminMenuItem
{
    public string SystemName { get; set; }
    public string Title { get; set; }
    public string Url { get; set; }
    public string IconClass { get; set; }
    public bool Visible { get; set; }
    public IList<string> PermissionNames { get; set; } = new List<string>();
    public IList<AdminMenuItem> ChildNodes { get; set; } = new List<AdminMenuItem>();

    /// <summary>This item or the first descendant with that system name (depth first), or null</summary>
    public AdminMenuItem GetItemBySystemName(string systemName)
    {
        if (string.IsNullOrEmpty(systemName))
            return null;
        if (string.Equals(SystemName, systemName, StringComparison.OrdinalIgnoreCase))
            return this;
        return ChildNodes.Select(child => child.GetItemBySystemName(systemName)).FirstOrDefault(item => item != null);
    }

    /// <summary>Inserts a child right after the child with that system name (at the end when absent)</summary>
    public void InsertAfter(string itemSystemName, AdminMenuItem newItem) => Insert(itemSystemName, newItem, 1);

    protected void Insert(string itemSystemName, AdminMenuItem newItem, int offset)
    {
        ArgumentNullException.ThrowIfNull(newItem);
        var index = ChildNodes.ToList().FindIndex(child => string.Equals(child.SystemName, itemSystemName, StringComparison.OrdinalIgnoreCase));
        if (index < 0)
            ChildNodes.Add(newItem);
        else
            ChildNodes.Insert(index + offset, newItem);
    }
}
