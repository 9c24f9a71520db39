using System.Xml.Linq;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Api;

/// <summary>
/// Represents one page of a query response of the API
/// </summary>
/// <typeparam name="T">Item type</typeparam>
public class PagedResult<T>
{
    /// <summary>
    /// Gets or sets the items of the page
    /// </summary>
    public IList<T> Items { get; set; } = new List<T>();

    /// <summary>
    /// Gets or sets the page number
    /// </summary>
    public int Page { get; set; }

    /// <summary>
    /// Gets or sets the number of pages
    /// </summary>
    public int TotalPaging { get; set; }

    /// <summary>
    /// Gets or sets the number of items per page
    /// </summary>
    public int NbTotalPerPage { get; set; }

    /// <summary>
    /// Gets or sets the total number of items
    /// </summary>
    public int NbTotalResult { get; set; }

    /// <summary>
    /// Reads a page from a response
    /// </summary>
    /// <param name="root">Root element of the response; may be null</param>
    /// <param name="itemPath">Path of the items below the root, element local names separated by '/'</param>
    /// <param name="parse">Item parser</param>
    /// <returns>Page; empty when the root or the elements are missing</returns>
    public static PagedResult<T> FromXml(XElement root, string itemPath, Func<XElement, T> parse)
    {
        var result = new PagedResult<T>
        {
            Page = FnacXml.Int(root, nameof(Page)) ?? 0,
            TotalPaging = FnacXml.Int(root, nameof(TotalPaging)) ?? 0,
            NbTotalPerPage = FnacXml.Int(root, nameof(NbTotalPerPage)) ?? 0,
            NbTotalResult = FnacXml.Int(root, nameof(NbTotalResult)) ?? 0
        };

        if (root == null || string.IsNullOrEmpty(itemPath))
            return result;

        var names = itemPath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        IEnumerable<XElement> elements = new[] { root };
        foreach (var name in names)
            elements = elements.SelectMany(element => FnacXml.Children(element, name));

        result.Items = elements.Select(parse).ToList();

        return result;
    }
}
