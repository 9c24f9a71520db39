using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core.Domain.Orders;
using System.Globalization;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

public partial class FnacDartyManager
{
    protected static bool IsPaidLineState(string state) =>
        state == FnacDartyDefaults.LineStateToShip
        || IsFulfilledByFnacDartyLineState(state)
        || IsShippedLineState(state);

    protected static bool IsFulfilledByFnacDartyLineState(string state) =>
        state == FnacDartyDefaults.LineStateToShipByFnacDarty ||
        state == FnacDartyDefaults.LineStateToAcceptByFnacDarty;

    protected static bool IsShippedLineState(string state) =>
        state == FnacDartyDefaults.LineStateShipped ||
        state == FnacDartyDefaults.LineStateNotReceived ||
        state == FnacDartyDefaults.LineStateReceived;

    protected static bool IsClosedLineState(string state) =>
        state == FnacDartyDefaults.LineStateRefused ||
        state == FnacDartyDefaults.LineStateCancelled ||
        state == FnacDartyDefaults.LineStateRefunded;

    /// <summary>
    /// Rounds a money amount to 2 decimals (as the offer prices are).
    /// </summary>
    protected static decimal RoundAmount(decimal amount) =>
        Math.Round(amount, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Indicates whether a line waits for a postal address that the order export lacks.
    /// A line alone does not carry its delivery address, so no line is reported.
    /// </summary>
    protected static bool IsWaitingForPostalAddress(OrderLineInfo line) => false;

    /// <summary>
    /// Readable summary of FnacDarty lines for order notes.
    /// </summary>
    protected static string FormatLines(IEnumerable<FnacDartyOrderLine> lines) => string.Join(", ",
        lines.Select(line => $"#{line.OrderDetailId} {line.Reference} x{line.Quantity}"));

    /// <summary>
    /// Human-readable shipping method for an order update (marketplace-prefixed delivery mode).
    /// </summary>
    protected static string GetShippingMethod(FnacDartyAccount account, int? code)
    {
        var marketplaceName = GetMarketplaceName(account);

        if (!code.HasValue)
            return marketplaceName;

        return FnacDartyDefaults.DeliveryModes.TryGetValue(code.Value, out var mode)
            ? $"{marketplaceName} - {mode}"
            : $"{marketplaceName} - {code.Value.ToString(CultureInfo.InvariantCulture)}";
    }
}
