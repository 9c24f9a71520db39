// Stand-in for nopCommerce (Nop.Core.Domain.Catalog): catalog entities and enums.
namespace Nop.Core.Domain.Catalog;

/// <summary>
/// Only SimpleProduct is defined here; nopCommerce also has GroupedProduct (10).
/// </summary>
public enum ProductType { SimpleProduct = 5 }
public enum ManageInventoryMethod { DontManageStock = 0, ManageStock = 1, ManageStockByAttributes = 2 }
/// <summary>
/// Unpublish (2) is missing here, unlike nopCommerce.
/// </summary>
public enum LowStockActivity { Nothing = 0, DisableBuyButton = 1 }

public class Product : BaseEntity
{
    public string Name { get; set; }
    public string Sku { get; set; }
    public string Gtin { get; set; }
    public string ManufacturerPartNumber { get; set; }
    public int ProductTypeId { get; set; } = (int)ProductType.SimpleProduct;
    public ProductType ProductType { get => (ProductType)ProductTypeId; set => ProductTypeId = (int)value; }
    public bool VisibleIndividually { get; set; } = true;
    public bool Published { get; set; }
    public bool Deleted { get; set; }
    public bool DisableBuyButton { get; set; }
    public bool IsShipEnabled { get; set; }
    public decimal Price { get; set; }
    public decimal ProductCost { get; set; }
    public decimal Weight { get; set; }
    public int TaxCategoryId { get; set; }
    public int StockQuantity { get; set; }
    public int OrderMinimumQuantity { get; set; } = 1;
    public int OrderMaximumQuantity { get; set; } = 10000;
    public int ManageInventoryMethodId { get; set; }
    public ManageInventoryMethod ManageInventoryMethod { get => (ManageInventoryMethod)ManageInventoryMethodId; set => ManageInventoryMethodId = (int)value; }
    public int LowStockActivityId { get; set; }
    public LowStockActivity LowStockActivity { get => (LowStockActivity)LowStockActivityId; set => LowStockActivityId = (int)value; }
    public DateTime? AvailableStartDateTimeUtc { get; set; }
    public DateTime? AvailableEndDateTimeUtc { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
}

public class ProductAttributeCombination : BaseEntity
{
    public int ProductId { get; set; }
    public string AttributesXml { get; set; }
    public string Sku { get; set; }
    public string Gtin { get; set; }
    public string ManufacturerPartNumber { get; set; }
    public decimal? OverriddenPrice { get; set; }
    public int StockQuantity { get; set; }
}

public class ProductAttributeValue : BaseEntity
{
    public decimal PriceAdjustment { get; set; }
    public bool PriceAdjustmentUsePercentage { get; set; }
}

public class ProductCategory : BaseEntity
{
    public int ProductId { get; set; }
    public int CategoryId { get; set; }
}

public class Category : BaseEntity
{
    public string Name { get; set; }
    public bool Published { get; set; } = true;
    public bool Deleted { get; set; }
}
