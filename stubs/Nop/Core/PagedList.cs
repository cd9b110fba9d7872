// Stand-in for nopCommerce's Nop.Core paged list: one page of a query plus the full match count.
namespace Nop.Core;

public interface IPagedList<T> : IList<T>
{
    int TotalCount { get; }
    bool HasNextPage { get; }
}

public class PagedList<T> : List<T>, IPagedList<T>
{
    /// <param name="items">the page's items</param>
    public PagedList(IList<T> items, int pageIndex, int pageSize, int totalCount)
    {
        TotalCount = totalCount;
        HasNextPage = (pageIndex + 1L) * pageSize < totalCount;
        AddRange(items);
    }

    public int TotalCount { get; }
    public bool HasNextPage { get; }
}
