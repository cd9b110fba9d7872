// Stand-in for nopCommerce's async IQueryable extensions (global namespace: callers import different namespaces), run through linq2db.
using System.Linq.Expressions;
using LinqToDB.Async;
using Nop.Core;

public static class AsyncIQueryableExtensions
{
    public static Task<bool> AnyAsync<TSource>(this IQueryable<TSource> source, Expression<Func<TSource, bool>> predicate = null)
    {
        return predicate == null ? AsyncExtensions.AnyAsync(source) : AsyncExtensions.AnyAsync(source, predicate);
    }

    public static Task<int> CountAsync<TSource>(this IQueryable<TSource> source, Expression<Func<TSource, bool>> predicate = null)
    {
        return predicate == null ? AsyncExtensions.CountAsync(source) : AsyncExtensions.CountAsync(source, predicate);
    }

    public static Task<TSource> FirstOrDefaultAsync<TSource>(this IQueryable<TSource> source, Expression<Func<TSource, bool>> predicate = null)
    {
        return predicate == null ? AsyncExtensions.FirstOrDefaultAsync(source) : AsyncExtensions.FirstOrDefaultAsync(source, predicate);
    }

    public static Task<List<TSource>> ToListAsync<TSource>(this IQueryable<TSource> source)
    {
        return AsyncExtensions.ToListAsync(source);
    }

    public static Task<TSource[]> ToArrayAsync<TSource>(this IQueryable<TSource> source)
    {
        return AsyncExtensions.ToArrayAsync(source);
    }

    /// <param name="pageIndex">0-based page</param>
    public static async Task<IPagedList<TSource>> ToPagedListAsync<TSource>(this IQueryable<TSource> source, int pageIndex, int pageSize)
    {
        // nopCommerce's version also takes getOnlyTotalCount, which loads only the count and no
        // page; this stub has no such option.
        pageSize = Math.Max(pageSize, 1);
        pageIndex = Math.Max(pageIndex, 0);
        var count = await AsyncExtensions.CountAsync(source);
        var skip = (int)Math.Min((long)pageIndex * pageSize, int.MaxValue);
        var items = skip >= count ? new List<TSource>() : await AsyncExtensions.ToListAsync(source.Skip(skip).Take(pageSize));

        return new PagedList<TSource>(items, pageIndex, pageSize, count);
    }
}
