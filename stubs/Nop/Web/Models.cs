// Stand-in for nopCommerce (Nop.Web.Framework.Models): model bases (records) and DataTables grid paging.
namespace Nop.Web.Framework.Models;

public record BaseNopModel;

public record BaseNopEntityModel : BaseNopModel
{
    public int Id { get; set; }
}

/// <summary>Search model of a grid: DataTables posts draw/start/length</summary>
public record BaseSearchModel : BaseNopModel
{
    public string Draw { get; set; }
    public int Start { get; set; }
    public int Length { get; set; }
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 15;

    /// <summary>Zero-based page asked for</summary>
    public int PageIndex => Length > 0 ? Start / Length : Math.Max(Page - 1, 0);

    /// <summary>Rows per page asked for</summary>
    public int EffectivePageSize => Length > 0 ? Length : Math.Max(PageSize, 1);

    public void SetGridPageSize(int pageSize = 15)
    {
        Page = 1;
        PageSize = Length = pageSize;
    }
}

public record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
{
    public IEnumerable<T> Data { get; set; } = [];
    public string Draw { get; set; }
    public int RecordsTotal { get; set; }
    public int RecordsFiltered { get; set; }
}
