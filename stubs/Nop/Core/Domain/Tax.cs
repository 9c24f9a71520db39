// Stand-in for nopCommerce (Nop.Core.Domain.Tax).
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Tax;

/// <summary>
/// ExcludingTax is missing here, unlike nopCommerce.
/// </summary>
public enum TaxDisplayType { IncludingTax = 0 }

public class TaxSettings : ISettings
{
    public TaxDisplayType TaxDisplayType { get; set; } = TaxDisplayType.IncludingTax;
}
