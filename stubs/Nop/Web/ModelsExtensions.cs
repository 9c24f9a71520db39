// Stand-in for nopCommerce (Nop.Web.Framework.Models.Extensions): paging a list for a grid and filling the grid model.
using Nop.Core;

namespace Nop.Web.Framework.Models.Extensions;

public static class ModelExtensions
{
    /// <summary>The page of the list the search model asks for</summary>
    public static IPagedList<T> ToPagedList<T>(this IEnumerable<T> list, BaseSearchModel searchModel) =>
        new PagedList<T>(list, searchModel.PageIndex, searchModel.EffectivePageSize);

    public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel, BaseSearchModel searchModel,
        IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
        where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
    {
        var data = new List<TModel>();
        await foreach (var item in dataFillFunction())
            data.Add(item);
        return Fill(listModel, searchModel, objectList, data);
    }

    private static TListModel Fill<TListModel, TModel, TObject>(TListModel listModel, BaseSearchModel searchModel, IPagedList<TObject> objectList, List<TModel> data)
        where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
    {
        ArgumentNullException.ThrowIfNull(listModel);
        listModel.Data = data;
        listModel.Draw = searchModel?.Draw;
        // When objectList is null this stub counts the filled rows, whereas nopCommerce reports 0.
        listModel.RecordsTotal = objectList?.TotalCount ?? data.Count;
        listModel.RecordsFiltered = listModel.RecordsTotal;
        return listModel;
    }
}
