// Stand-in for nopCommerce (Nop.Services.Catalog): products, combinations, categories over the in-memory store.
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Data;

namespace Nop.Services.Catalog;

public interface IProductService
{
    Task<Product> GetProductByIdAsync(int productId);
    Task<IList<Product>> GetProductsByIdsAsync(int[] productIds);
    Task<Product> GetProductBySkuAsync(string sku);
    Task InsertProductAsync(Product product);
    Task DeleteProductAsync(Product product);
    Task<int> GetTotalStockQuantityAsync(Product product, bool useReservedQuantity = true, int warehouseId = 0);
    Task AdjustInventoryAsync(Product product, int quantityToChange, string attributesXml = "", string message = "");
    Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null, string keywords = null, bool showHidden = false);
}

public class ProductService(IRepository<Product> productRepository, IRepository<ProductAttributeCombination> combinationRepository,
    IRepository<ProductCategory> productCategoryRepository, IEventPublisher eventPublisher) : IProductService
{
    public Task<Product> GetProductByIdAsync(int productId) => productRepository.GetByIdAsync(productId);

    public Task<IList<Product>> GetProductsByIdsAsync(int[] productIds) =>
        Task.FromResult<IList<Product>>(productRepository.Table.Where(p => productIds.Contains(p.Id)).ToList());

    public Task<Product> GetProductBySkuAsync(string sku) =>
        Task.FromResult(string.IsNullOrWhiteSpace(sku) ? null
            : productRepository.Table.OrderBy(p => p.Id).FirstOrDefault(p => !p.Deleted && p.Sku == sku.Trim()));

    public Task InsertProductAsync(Product product) => productRepository.InsertAsync(product);

    public async Task DeleteProductAsync(Product product)
    {
        product.Deleted = true;
        await productRepository.UpdateAsync(product);
        await eventPublisher.PublishAsync(new EntityDeletedEvent<Product>(product));
    }

    /// <summary>
    /// useReservedQuantity and warehouseId are ignored here. nopCommerce uses them when a product
    /// is stocked in several warehouses.
    /// </summary>
    public Task<int> GetTotalStockQuantityAsync(Product product, bool useReservedQuantity = true, int warehouseId = 0) =>
        Task.FromResult(product.ManageInventoryMethod == ManageInventoryMethod.ManageStockByAttributes
            ? combinationRepository.Table.Where(c => c.ProductId == product.Id).Sum(c => c.StockQuantity)
            : product.StockQuantity);

    /// <summary>
    /// message is ignored here and no stock quantity history is written. nopCommerce records each
    /// change, with that message, in the product's stock quantity history.
    /// </summary>
    public async Task AdjustInventoryAsync(Product product, int quantityToChange, string attributesXml = "", string message = "")
    {
        if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStock)
        {
            product.StockQuantity += quantityToChange;
            await productRepository.UpdateAsync(product);
        }
        else if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStockByAttributes)
        {
            var combination = combinationRepository.Table.FirstOrDefault(c => c.ProductId == product.Id && c.AttributesXml == (attributesXml ?? ""));
            if (combination == null)
                return;
            combination.StockQuantity += quantityToChange;
            await combinationRepository.UpdateAsync(combination);
        }
    }

    public Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null,
        string keywords = null, bool showHidden = false)
    {
        var query = productRepository.Table.Where(p => !p.Deleted && (showHidden || p.Published));
        if (categoryIds?.Any(id => id > 0) == true)
        {
            var productIds = productCategoryRepository.Table.Where(pc => categoryIds.Contains(pc.CategoryId)).Select(pc => pc.ProductId).ToHashSet();
            query = query.Where(p => productIds.Contains(p.Id));
        }
        if (!string.IsNullOrWhiteSpace(keywords))
            query = query.Where(p => (p.Name ?? "").Contains(keywords, StringComparison.OrdinalIgnoreCase)
                || p.Sku == keywords || p.Gtin == keywords || p.ManufacturerPartNumber == keywords);

        return query.OrderBy(p => p.Name).ThenBy(p => p.Id).ToPagedListAsync(pageIndex, pageSize);
    }
}

public interface IProductAttributeService
{
    Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync(int productId);
    Task<ProductAttributeCombination> GetProductAttributeCombinationByIdAsync(int productAttributeCombinationId);
    Task<ProductAttributeCombination> GetProductAttributeCombinationBySkuAsync(string sku);
}

public class ProductAttributeService(IRepository<ProductAttributeCombination> combinationRepository) : IProductAttributeService
{
    public Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync(int productId) =>
        Task.FromResult<IList<ProductAttributeCombination>>(combinationRepository.Table.Where(c => c.ProductId == productId).OrderBy(c => c.Id).ToList());

    public Task<ProductAttributeCombination> GetProductAttributeCombinationByIdAsync(int productAttributeCombinationId) =>
        combinationRepository.GetByIdAsync(productAttributeCombinationId);

    public Task<ProductAttributeCombination> GetProductAttributeCombinationBySkuAsync(string sku) =>
        Task.FromResult(string.IsNullOrWhiteSpace(sku) ? null : combinationRepository.Table.OrderBy(c => c.Id).FirstOrDefault(c => c.Sku == sku.Trim()));
}

/// <summary>Attribute XML is not modelled here: no attribute values, so no price adjustment</summary>
public interface IProductAttributeParser
{
    Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml, int productAttributeMappingId = 0);
}

public class ProductAttributeParser : IProductAttributeParser
{
    public Task<IList<ProductAttributeValue>> ParseProductAttributeValuesAsync(string attributesXml, int productAttributeMappingId = 0) =>
        Task.FromResult<IList<ProductAttributeValue>>(new List<ProductAttributeValue>());
}

public interface IProductAttributeFormatter
{
    Task<string> FormatAttributesAsync(Product product, string attributesXml, Customer customer, Store store, string separator = "<br />",
        bool htmlEncode = true, bool renderPrices = true, bool renderProductAttributes = true, bool renderGiftCardAttributes = true, bool allowHyperlinks = true);
}

/// <summary>Attribute XML is not modelled here: the description is empty</summary>
public class ProductAttributeFormatter : IProductAttributeFormatter
{
    public Task<string> FormatAttributesAsync(Product product, string attributesXml, Customer customer, Store store, string separator = "<br />",
        bool htmlEncode = true, bool renderPrices = true, bool renderProductAttributes = true, bool renderGiftCardAttributes = true, bool allowHyperlinks = true) =>
        Task.FromResult(string.Empty);
}

public interface ICategoryService
{
    Task<IList<Category>> GetAllCategoriesAsync(bool showHidden = false);
}

public class CategoryService(IRepository<Category> categoryRepository) : ICategoryService
{
    /// <summary>
    /// Here categories are ordered by name only. nopCommerce orders them by parent category,
    /// display order and id, then arranges the list as a tree.
    /// </summary>
    public Task<IList<Category>> GetAllCategoriesAsync(bool showHidden = false) =>
        Task.FromResult<IList<Category>>(categoryRepository.Table.Where(c => !c.Deleted && (showHidden || c.Published)).OrderBy(c => c.Name).ToList());
}
