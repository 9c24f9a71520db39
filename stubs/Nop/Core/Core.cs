// Stand-in for nopCommerce (Nop.Core): base entity, helpers, paged list, work context.
using System.Text.RegularExpressions;
using Nop.Data;
using Nop.Core.Domain.Customers;

namespace Nop.Core;

/// <summary>Base class of every stored entity</summary>
public abstract class BaseEntity
{
    public int Id { get; set; }
}

public class NopException : Exception
{
    public NopException(string message) : base(message) { }
}

public static partial class CommonHelper
{
    [GeneratedRegex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$")]
    private static partial Regex EmailRegex();

    public static string EnsureMaximumLength(string str, int maxLength, string postfix = null)
    {
        if (string.IsNullOrEmpty(str) || str.Length <= maxLength)
            return str;
        var length = maxLength - (postfix?.Length ?? 0);
        return length <= 0 ? str[..maxLength] : str[..length] + postfix;
    }

    public static bool IsValidEmail(string email) =>
        !string.IsNullOrWhiteSpace(email) && EmailRegex().IsMatch(email.Trim());

    /// <summary>Invariant text of a value (dates round-trip with their kind)</summary>
    public static string ToInvariantString(object value) => value switch
    {
        null => null,
        DateTime date => date.ToString("O", System.Globalization.CultureInfo.InvariantCulture),
        _ => System.ComponentModel.TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value)
    };

    /// <summary>Value of a type read from its invariant text</summary>
    public static object FromInvariantString(string text, Type type)
    {
        var underlying = Nullable.GetUnderlyingType(type);
        if (string.IsNullOrEmpty(text) && (underlying != null || !type.IsValueType))
            return type == typeof(string) ? text : null;
        if ((underlying ?? type) == typeof(DateTime))
            return DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
        return System.ComponentModel.TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
    }

    public static string GenerateRandomDigitCode(int length) =>
        string.Concat(Enumerable.Range(0, length).Select(_ => Random.Shared.Next(10).ToString()));
}

public interface IPagedList<T> : IList<T>
{
    int PageIndex { get; }
    int PageSize { get; }
    int TotalCount { get; }
    int TotalPages { get; }
}

/// <summary>One page of a list, with the total count of the whole list</summary>
public class PagedList<T> : List<T>, IPagedList<T>
{
    public PagedList(IEnumerable<T> source, int pageIndex, int pageSize, int? totalCount = null)
    {
        pageSize = Math.Max(pageSize, 1);
        var all = source as IList<T> ?? source.ToList();
        TotalCount = totalCount ?? all.Count;
        PageIndex = Math.Max(pageIndex, 0);
        PageSize = pageSize;
        TotalPages = (int)Math.Ceiling(TotalCount / (double)pageSize);
        AddRange(totalCount.HasValue ? all : all.Skip((int)Math.Min((long)PageIndex * pageSize, int.MaxValue)).Take(pageSize));
    }

    public int PageIndex { get; }
    public int PageSize { get; }
    public int TotalCount { get; }
    public int TotalPages { get; }
}

/// <summary>
/// Only the current customer is offered here; nopCommerce's IWorkContext also exposes the working
/// language, currency and vendor.
/// </summary>
public interface IWorkContext
{
    Task<Customer> GetCurrentCustomerAsync();
}

/// <summary>The current customer is the first customer in the Administrators role</summary>
public class WorkContext(IRepository<Customer> customers, IRepository<CustomerRole> roles, IRepository<CustomerCustomerRoleMapping> mappings) : IWorkContext
{
    /// <summary>
    /// This stub returns the lowest-id non-deleted customer in the Administrators role, or null
    /// when there is none; nopCommerce instead identifies the customer of the current request and
    /// creates a guest when there is none.
    /// </summary>
    public Task<Customer> GetCurrentCustomerAsync()
    {
        var admin = roles.Table.FirstOrDefault(role => role.SystemName == NopCustomerDefaults.AdministratorsRoleName);
        var adminIds = admin == null ? [] : mappings.Table.Where(m => m.CustomerRoleId == admin.Id).Select(m => m.CustomerId).ToHashSet();
        var customer = customers.Table.Where(c => !c.Deleted && adminIds.Contains(c.Id)).OrderBy(c => c.Id).FirstOrDefault();
        return Task.FromResult(customer);
    }
}

public static class NopAsyncEnumerableExtensions
{
    /// <summary>Projects each element with an asynchronous selector, in order</summary>
    public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, ValueTask<TResult>> selector)
    {
        foreach (var item in source)
            yield return await selector(item);
    }
}
