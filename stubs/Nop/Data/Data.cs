// Stand-in for nopCommerce (Nop.Data): repositories over one in-memory store, async IQueryable helpers.
// nopCommerce runs the plugin's queries as SQL, where a string test on a NULL column is false and a string function of
// NULL is NULL; the stand-in's queryable (SqlNullQuery) rewrites each query so that LINQ-to-objects does the same.
using System.Collections;
using System.Linq.Expressions;
using Nop.Core;

namespace Nop.Data;

public interface IRepository<TEntity> where TEntity : BaseEntity
{
    IQueryable<TEntity> Table { get; }
    Task<TEntity> GetByIdAsync(int? id);
    Task<IList<TEntity>> GetByIdsAsync(IList<int> ids);
    Task InsertAsync(TEntity entity);
    Task UpdateAsync(TEntity entity);
    Task UpdateAsync(IList<TEntity> entities);
    Task DeleteAsync(TEntity entity);
    Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate);
}

/// <summary>The in-memory data of the stand-in: one list of entities per type, ids given per type</summary>
public class MemoryDataStore
{
    protected readonly Dictionary<Type, (List<BaseEntity> Rows, int LastId)> _tables = new();

    /// <summary>Runs an action on the rows of one entity type under the store lock</summary>
    public TResult Use<TEntity, TResult>(Func<List<BaseEntity>, Func<int>, TResult> action) where TEntity : BaseEntity
    {
        lock (_tables)
        {
            if (!_tables.TryGetValue(typeof(TEntity), out var table))
                table = (new List<BaseEntity>(), 0);
            var lastId = table.LastId;
            var result = action(table.Rows, () => ++lastId);
            _tables[typeof(TEntity)] = (table.Rows, lastId);
            return result;
        }
    }

    /// <summary>Stores rows directly (start-up data), giving each the next id</summary>
    public void Seed<TEntity>(params TEntity[] rows) where TEntity : BaseEntity => Use<TEntity, int>((table, nextId) =>
    {
        foreach (var row in rows)
        {
            row.Id = nextId();
            table.Add(row);
        }
        return rows.Length;
    });
}

/// <summary>Repository of one entity type over the shared MemoryDataStore</summary>
public class EntityRepository<TEntity>(MemoryDataStore store) : IRepository<TEntity> where TEntity : BaseEntity
{
    protected TResult Use<TResult>(Func<List<BaseEntity>, Func<int>, TResult> action) => store.Use<TEntity, TResult>(action);

    /// <summary>A snapshot of the stored entities (the entities themselves are shared)</summary>
    public IQueryable<TEntity> Table => new SqlNullQuery<TEntity>(Use((rows, _) => rows.Cast<TEntity>().ToList()).AsQueryable().Expression);

    public Task<TEntity> GetByIdAsync(int? id) =>
        Task.FromResult(id is > 0 ? Use((rows, _) => rows.FirstOrDefault(row => row.Id == id) as TEntity) : null);

    public Task<IList<TEntity>> GetByIdsAsync(IList<int> ids) =>
        Task.FromResult<IList<TEntity>>(Table.Where(entity => ids.Contains(entity.Id)).ToList());

    public Task InsertAsync(TEntity entity) => InsertAsync(new List<TEntity> { entity });

    public Task InsertAsync(IList<TEntity> entities)
    {
        ArgumentNullException.ThrowIfNull(entities);
        return Use((rows, nextId) =>
        {
            foreach (var entity in entities)
            {
                ArgumentNullException.ThrowIfNull(entity);
                entity.Id = nextId();
                rows.Add(entity);
            }
            return Task.CompletedTask;
        });
    }

    public Task UpdateAsync(TEntity entity) => UpdateAsync(new List<TEntity> { entity });

    public Task UpdateAsync(IList<TEntity> entities)
    {
        ArgumentNullException.ThrowIfNull(entities);
        return Use((rows, _) =>
        {
            foreach (var entity in entities)
            {
                var index = rows.FindIndex(row => row.Id == entity.Id);
                if (index < 0)
                    throw new InvalidOperationException($"{typeof(TEntity).Name} #{entity.Id} is not stored");
                rows[index] = entity;
            }
            return Task.CompletedTask;
        });
    }

    public Task DeleteAsync(TEntity entity) => DeleteAsync(new List<TEntity> { entity });

    public Task DeleteAsync(IList<TEntity> entities)
    {
        ArgumentNullException.ThrowIfNull(entities);
        var ids = entities.Select(entity => entity.Id).ToHashSet();
        return Use((rows, _) => { rows.RemoveAll(row => ids.Contains(row.Id)); return Task.CompletedTask; });
    }

    public Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate)
    {
        var match = SqlNullQuery<TEntity>.AsSql(predicate).Compile();
        return Task.FromResult(Use((rows, _) => rows.RemoveAll(row => match((TEntity)row))));
    }
}

/// <summary>A LINQ-to-objects query whose string member calls on a null value give null (false for a test), as in SQL</summary>
public class SqlNullQuery<T>(Expression expression) : IOrderedQueryable<T>, IQueryProvider
{
    public Type ElementType => typeof(T);
    public Expression Expression => expression;
    public IQueryProvider Provider => this;

    /// <summary>Rewrites every instance call on a string into "value == null ? default : call"</summary>
    public static TExpression AsSql<TExpression>(TExpression query) where TExpression : Expression => (TExpression)new NullStringCalls().Visit(query);

    public IQueryable<TElement> CreateQuery<TElement>(Expression query) => new SqlNullQuery<TElement>(query);
    public IQueryable CreateQuery(Expression query) =>
        (IQueryable)Activator.CreateInstance(typeof(SqlNullQuery<>).MakeGenericType(query.Type.GetGenericArguments()[0]), query);
    public TResult Execute<TResult>(Expression query) => ((IQueryProvider)new EnumerableQuery<T>(query)).Execute<TResult>(AsSql(query));
    public object Execute(Expression query) => ((IQueryProvider)new EnumerableQuery<T>(query)).Execute(AsSql(query));
    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)new EnumerableQuery<T>(AsSql(expression))).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private class NullStringCalls : ExpressionVisitor
    {
        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            node = (MethodCallExpression)base.VisitMethodCall(node);
            return node.Object?.Type == typeof(string)
                ? Expression.Condition(Expression.Equal(node.Object, Expression.Constant(null, typeof(string))), Expression.Default(node.Type), node)
                : node;
        }
    }
}

/// <summary>Async forms of the LINQ operators, run over LINQ-to-objects</summary>
public static class AsyncQueryableExtensions
{
    public static Task<List<T>> ToListAsync<T>(this IQueryable<T> source) => Task.FromResult(source.ToList());

    public static Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate = null) =>
        Task.FromResult(predicate == null ? source.FirstOrDefault() : source.FirstOrDefault(predicate));

    public static Task<bool> AnyAsync<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate = null) =>
        Task.FromResult(predicate == null ? source.Any() : source.Any(predicate));

    public static Task<IPagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageIndex, int pageSize, bool getOnlyTotalCount = false)
    {
        var total = source.Count();
        var rows = getOnlyTotalCount ? new List<T>()
            : source.Skip((int)Math.Min((long)Math.Max(pageIndex, 0) * Math.Max(pageSize, 1), int.MaxValue)).Take(Math.Max(pageSize, 1)).ToList();
        return Task.FromResult<IPagedList<T>>(new PagedList<T>(rows, pageIndex, pageSize, total));
    }
}
