// Stand-in for nopCommerce's Nop.Web.Framework.Models: base records of admin models and the DataTables grid helpers.
using Nop.Core;

namespace Nop.Web.Framework.Models
{
    /// <summary>
    /// Unlike nopCommerce's BaseNopModel, this record carries no CustomProperties dictionary.
    /// </summary>
    public record BaseNopModel;

    public record BaseNopEntityModel : BaseNopModel
    {
        public virtual int Id { get; set; }
    }

    /// <summary>A grid request: DataTables posts draw/start/length.</summary>
    public record BaseSearchModel : BaseNopModel
    {
        public string Draw { get; set; }

        public int Start { get; set; }

        public int Length { get; set; } = 15;

        /// <summary>1-based page number</summary>
        public int Page => Length > 0 ? Start / Length + 1 : 1;

        public int PageSize => Length;

        /// <summary>
        /// Here this always resets to the first page with 15 rows, while nopCommerce's
        /// parameterless SetGridPageSize takes the page size and page-size list from the admin area
        /// settings.
        /// </summary>
        public void SetGridPageSize()
        {
            Start = 0;
            Length = 15;
        }
    }

    /// <summary>A grid response in the shape DataTables reads (data, draw, recordsTotal, recordsFiltered).</summary>
    public abstract record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; }

        public string Draw { get; set; }

        public int RecordsFiltered { get; set; }

        public int RecordsTotal { get; set; }
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static class AsyncEnumerableSelectExtensions
    {
        public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, ValueTask<TResult>> selector)
        {
            foreach (var item in source)
                yield return await selector(item);
        }
    }

    public static class PagedListModelExtensions
    {
        public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel,
            BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel>
            where TModel : BaseNopModel
        {
            ArgumentNullException.ThrowIfNull(listModel);

            var data = new List<TModel>();
            if (dataFillFunction is not null)
                await foreach (var model in dataFillFunction())
                    data.Add(model);

            listModel.Data = data;
            listModel.Draw = searchModel?.Draw;
            listModel.RecordsTotal = objectList?.TotalCount ?? 0;
            listModel.RecordsFiltered = objectList?.TotalCount ?? 0;

            return listModel;
        }
    }
}
