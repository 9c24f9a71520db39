// Stand-in for nopCommerce (Nop.Services.Tax): no tax computed, the price is returned unchanged.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;

namespace Nop.Services.Tax;

public interface ITaxService
{
    Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, int taxCategoryId, decimal price, bool includingTax,
        Customer customer, bool priceIncludesTax);
}

public class TaxService : ITaxService
{
    /// <summary>
    /// The rate is always 0 and includingTax is ignored, unlike nopCommerce.
    /// </summary>
    public Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, int taxCategoryId, decimal price, bool includingTax,
        Customer customer, bool priceIncludesTax) => Task.FromResult((price, 0m));
}
