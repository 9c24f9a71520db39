/*
 * Shared part of the manager that connects a nopCommerce store to the Fnac/Darty marketplace API.
 * The constructor stores injected services, and the helpers here cover debug logging gated by
 * settings, private order notes, license checks, filtering active accounts, retry delay lookup,
 * carrier code mapping, log cleanup and offer and product checks. TestConnectionAsync
 * authenticates, then queries carriers, saves the account, then queries offers and batches,
 * collecting non-fatal failures as warnings. Two static fields hold state shared by every instance
 * in the process.
 */
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Marketplace.FnacDarty.Api;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using MelveVo.Plugin.Marketplace.FnacDarty.Logger;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Services.Tax;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services;

/// <summary>
/// Represents the FnacDarty manager
/// </summary>
public partial class FnacDartyManager
{
    #region Fields

    protected readonly AddressSettings _addressSettings;
    protected readonly CurrencySettings _currencySettings;
    protected readonly CustomerSettings _customerSettings;
    protected readonly ZENDATRALogger _zendatraLogger;
    protected readonly IAddressService _addressService;
    protected readonly ICountryService _countryService;
    protected readonly ICurrencyService _currencyService;
    protected readonly ICustomerService _customerService;
    protected readonly ICustomNumberFormatter _customNumberFormatter;
    protected readonly IEncryptionService _encryptionService;
    protected readonly IEventPublisher _eventPublisher;
    protected readonly IGenericAttributeService _genericAttributeService;
    protected readonly ILanguageService _languageService;
    protected readonly ILogger _logger;
    protected readonly IOrderProcessingService _orderProcessingService;
    protected readonly IOrderService _orderService;
    protected readonly IProductAttributeFormatter _productAttributeFormatter;
    protected readonly IProductAttributeService _productAttributeService;
    protected readonly IProductService _productService;
    protected readonly IRepository<Product> _productRepository;
    protected readonly IRepository<ProductAttributeCombination> _productAttributeCombinationRepository;
    protected readonly ISettingService _settingService;
    protected readonly IShipmentService _shipmentService;
    protected readonly IStateProvinceService _stateProvinceService;
    protected readonly IStoreMappingService _storeMappingService;
    protected readonly IStoreService _storeService;
    protected readonly ITaxService _taxService;
    protected readonly TaxSettings _taxSettings;
    protected readonly FnacDartyAccountService _accountService;
    protected readonly FnacDartyHttpClient _fnacDartyHttpClient;
    protected readonly FnacDartyLogService _logService;
    protected readonly FnacDartyOfferBuilder _offerBuilder;
    protected readonly FnacDartyOfferService _offerService;
    protected readonly FnacDartyOrderService _fnacDartyOrderService;
    protected readonly TestDataPlugin _vsn;

    /// <summary>
    /// Static, so every manager instance in the process shares one map from int keys to timestamps.
    /// ConcurrentDictionary lets parallel tasks read and write it without extra locking.
    /// </summary>
    private static readonly ConcurrentDictionary<int, DateTime> ShippedStateSent = new();

    /// <summary>
    /// Static semaphore with one slot, so at most one holder at a time across all instances. A
    /// holder must release it, or every later WaitAsync caller blocks.
    /// </summary>
    private static readonly SemaphoreSlim BatchyInvoiceQueryGate = new(1, 1);

    #endregion

    #region Ctor

    /// <summary>
    /// Dependencies are stored as given, with no null checks and no I/O, so a missing service only
    /// shows up when a method uses it.
    /// </summary>
    public FnacDartyManager(AddressSettings addressSettings,
        CurrencySettings currencySettings,
        CustomerSettings customerSettings,
        ZENDATRALogger zendatraLogger,
        IAddressService addressService,
        ICountryService countryService,
        ICurrencyService currencyService,
        ICustomerService customerService,
        ICustomNumberFormatter customNumberFormatter,
        IEncryptionService encryptionService,
        IEventPublisher eventPublisher,
        IGenericAttributeService genericAttributeService,
        ILanguageService languageService,
        ILogger logger,
        IOrderProcessingService orderProcessingService,
        IOrderService orderService,
        IProductAttributeFormatter productAttributeFormatter,
        IProductAttributeService productAttributeService,
        IProductService productService,
        IRepository<Product> productRepository,
        IRepository<ProductAttributeCombination> productAttributeCombinationRepository,
        ISettingService settingService,
        IShipmentService shipmentService,
        IStateProvinceService stateProvinceService,
        IStoreMappingService storeMappingService,
        IStoreService storeService,
        ITaxService taxService,
        TaxSettings taxSettings,
        FnacDartyAccountService accountService,
        FnacDartyHttpClient fnacDartyHttpClient,
        FnacDartyLogService logService,
        FnacDartyOfferBuilder offerBuilder,
        FnacDartyOfferService offerService,
        FnacDartyOrderService fnacDartyOrderService,
        TestDataPlugin vsn)
    {
        _addressSettings = addressSettings;
        _currencySettings = currencySettings;
        _customerSettings = customerSettings;
        _zendatraLogger = zendatraLogger;
        _addressService = addressService;
        _countryService = countryService;
        _currencyService = currencyService;
        _customerService = customerService;
        _customNumberFormatter = customNumberFormatter;
        _encryptionService = encryptionService;
        _eventPublisher = eventPublisher;
        _genericAttributeService = genericAttributeService;
        _languageService = languageService;
        _logger = logger;
        _orderProcessingService = orderProcessingService;
        _orderService = orderService;
        _productAttributeFormatter = productAttributeFormatter;
        _productAttributeService = productAttributeService;
        _productService = productService;
        _productRepository = productRepository;
        _productAttributeCombinationRepository = productAttributeCombinationRepository;
        _settingService = settingService;
        _shipmentService = shipmentService;
        _stateProvinceService = stateProvinceService;
        _storeMappingService = storeMappingService;
        _storeService = storeService;
        _taxService = taxService;
        _taxSettings = taxSettings;
        _accountService = accountService;
        _fnacDartyHttpClient = fnacDartyHttpClient;
        _logService = logService;
        _offerBuilder = offerBuilder;
        _offerService = offerService;
        _fnacDartyOrderService = fnacDartyOrderService;
        _vsn = vsn;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Settings are loaded on every call rather than cached in this class. When showDebugInfo is
    /// off, the message is dropped entirely.
    /// </summary>
    protected async Task LogMessageAsync(string message)
    {
        if ((await LoadSettingsAsync()).showDebugInfo)
            await _zendatraLogger.LogMessageAsync(message);
    }

    protected async Task AddOrderNoteAsync(int orderId, string note)
    {
        // Non-positive ids are ignored silently, so callers without a saved order need no guard of
        // their own.
        if (orderId <= 0)
            return;

        // The prefix marks the note as coming from the marketplace integration, and
        // DisplayToCustomer false keeps it visible to admins only.
        await _orderService.InsertOrderNoteAsync(new OrderNote
        {
            OrderId = orderId,
            Note = "Fnac-Darty MP: " + note,
            DisplayToCustomer = false,
            CreatedOnUtc = DateTime.UtcNow
        });
    }

    /// <summary>
    /// Returns null when the license is usable, and the license message when it is expired or the
    /// trial has expired. Any exception during the check yields its message instead, so a failed
    /// check also gives a non-null result rather than throwing.
    /// </summary>
    protected async Task<string> CheckLicenseAsync()
    {
        try
        {
            var status = await _vsn.GetLicenseStatusAsync();
            if (status == LicenseStatus.Expired || status == LicenseStatus.TrialExpired)
                return await _vsn.GetMessageAboutLicenceAsync();

            return null;
        }
        catch (Exception exception)
        {
            return exception.Message;
        }
    }

    protected async Task<IList<FnacDartyAccount>> GetActiveAccountsAsync(int? accountId = null,
        Func<FnacDartyAccount, bool> predicate = null)
    {
        // Loads active accounts once, then filters them in memory.
        var accounts = await _accountService.GetAllAccountsAsync(true);
        // A null or non-positive accountId disables the id filter, because the lifted comparison
        // null > 0 is false. Example: accountId 0 returns all accounts, while 5 returns only
        // account 5, or an empty list if no account has that id.
        return accounts
            .Where(account => !(accountId > 0) || account.Id == accountId.Value)
            .Where(account => predicate == null || predicate(account))
            .ToList();
    }

    protected static TimeSpan GetRetryDelay(int attempts)
    {
        // Clamps attempts into 1..Length, then subtracts 1 to get an index. With four delays,
        // attempts 0 and 1 give the first delay, 3 gives the third, and 9 gives the last.
        // RetryDelays must be non-empty, because Math.Clamp throws when max is below min.
        return FnacDartyDefaults.RetryDelays[Math.Clamp(attempts, 1, FnacDartyDefaults.RetryDelays.Length) - 1];
    }

    /// <summary>
    /// Matches a reference ending in "-v" plus digits, capturing the part before it as key. The
    /// greedy key makes "ABC-v1-v23" yield key "ABC-v1" and combinationId "23". References without
    /// the suffix do not match.
    /// </summary>
    [GeneratedRegex(@"^(?<key>.+)-v(?<combinationId>[0-9]+)$")]
    private static partial Regex VariantReferenceRegex();

    public static string GetMarketplaceName(FnacDartyAccount account)
    {
        // Only the Darty value maps to "Fnac-Darty". Any other value, and a null account, give
        // "Fnac Market".
        return account?.Marketplace == FnacDartyMarketplace.Darty ? "Fnac-Darty" : "Fnac Market";
    }

    public static string GetCarrierCode(FnacDartyAccount account, Order order)
    {
        // CarrierMapping holds one "source=code" entry per line. The first entry whose source
        // appears, ignoring case, in the order's shipping rate method system name or shipping
        // method wins, so line order sets priority. Example: "Colissimo=COL" with shipping method
        // "Colissimo Home" returns "COL". The account must be non-null, although the order may be
        // null.
        foreach (var line in (account.CarrierMapping ?? string.Empty).Split(FnacDartyDefaults.LineSeparators,
                     StringSplitOptions.RemoveEmptyEntries))
        {
            // A limit of 2 keeps any further '=' inside the code part. Lines without '=' are
            // skipped.
            var parts = line.Split('=', 2);
            if (parts.Length != 2)
                continue;

            var source = parts[0].Trim();
            var code = parts[1].Trim();
            // An empty source must be skipped because Contains with an empty string would match
            // every order.
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(code))
                continue;

            // A null order or null name counts as no match, so the loop moves on to the next line.
            if (!(order?.ShippingRateComputationMethodSystemName?.Contains(source, StringComparison.InvariantCultureIgnoreCase) ?? false) &&
                !(order?.ShippingMethod?.Contains(source, StringComparison.InvariantCultureIgnoreCase) ?? false))
            {
                continue;
            }

            return code;
        }

        // Without a match, the trimmed account default is used, or the library default when the
        // account default is blank.
        return !string.IsNullOrWhiteSpace(account.DefaultCarrierCode) ? account.DefaultCarrierCode.Trim() : FnacDartyDefaults.DefaultCarrierCode;
    }

    public virtual async Task<FnacDartyMarketplaceSettings> LoadSettingsAsync()
    {
        // Store id 0 loads the settings shared by all stores.
        return await _settingService.LoadSettingAsync<FnacDartyMarketplaceSettings>(0);
    }

    /// <summary>
    /// Only missing credentials or failed authentication return an Error with null Info. Failures
    /// of the carrier, offer and batch queries are logged as warnings and joined into Warning,
    /// while Info is still returned.
    /// </summary>
    public virtual async Task<(FnacDartyConnectionInfo Info, string Error, string Warning)> TestConnectionAsync(FnacDartyAccount account)
    {
        ArgumentNullException.ThrowIfNull(account);

        if (!FnacDartyAccountService.HasCredentials(account))
            return (null, "Unable to connect to the marketplace. Credentials are not specified.", null);

        var marketplace = GetMarketplaceName(account);
        var (authResponse, auth) = await _fnacDartyHttpClient.AuthenticateAsync(account);
        if (!authResponse.IsSuccess)
        {
            var error = $"Unable to connect to the marketplace {marketplace}: {authResponse.Error}";
            await _logService.LogAsync(account, FnacDartyLogType.Connection, FnacDartyLogLevel.Error, error, authResponse.FormatDetails());

            return (null, error, null);
        }

        // The trimmed API version from authentication is written to the account and persisted by
        // the UpdateAccountAsync call below.
        account.ApiVersion = auth.Version?.Trim();

        var warnings = new List<string>();

        var (carriersResponse, carriers) = await _fnacDartyHttpClient.QueryCarriersAsync(account);
        if (carriersResponse.IsSuccess)
        {
            // Replaces the stored carrier list with one "code → name" line per carrier.
            account.CarrierCodes = string.Join(Environment.NewLine, carriers.Select(carrier => carrier.Code + " → " + carrier.Name));

            var defaultCarrierCode = string.IsNullOrWhiteSpace(account.DefaultCarrierCode)
                ? FnacDartyDefaults.DefaultCarrierCode
                : account.DefaultCarrierCode.Trim();

            // Warns only when the list is non-empty and no code matches the effective default,
            // ignoring case. An empty list produces no warning.
            if (carriers.Any() && carriers.All(carrier => !string.Equals(carrier.Code, defaultCarrierCode, StringComparison.InvariantCultureIgnoreCase)))
                warnings.Add($"Carrier code '{defaultCarrierCode}' was not found in carrier list.");
        }
        else
        {
            warnings.Add($"Unable to query carriers: {carriersResponse.Error}");
            await _logService.LogAsync(account, FnacDartyLogType.Connection, FnacDartyLogLevel.Warning, warnings.Last(), carriersResponse.FormatDetails());
        }

        // Saved even when the carrier query failed, so the API version is still persisted. In that
        // case CarrierCodes keeps its previous value.
        await _accountService.UpdateAccountAsync(account);

        var offersCount = 0;
        // One result per page is enough, because only the total count NbTotalResult is used.
        var (offersResponse, offers) = await _fnacDartyHttpClient.QueryOffersAsync(account, page: 1, resultsCount: 1);
        if (offersResponse.IsSuccess)
            offersCount = offers.NbTotalResult;
        else
        {
            warnings.Add($"Unable to query offers: {offersResponse.Error}");
            await _logService.LogAsync(account, FnacDartyLogType.Connection, FnacDartyLogLevel.Warning, warnings.Last(), offersResponse.FormatDetails());
        }

        // A failed batch query only adds a warning, and the returned running and active counts go
        // into Info as they are.
        var (batchResponse, running, active) = await _fnacDartyHttpClient.QueryBatchAsync(account);
        if (!batchResponse.IsSuccess)
        {
            warnings.Add($"Unable to query active batches: {batchResponse.Error}");
            await _logService.LogAsync(account, FnacDartyLogType.Connection, FnacDartyLogLevel.Warning, warnings.Last(), batchResponse.FormatDetails());
        }

        var info = new FnacDartyConnectionInfo
        {
            Marketplace = account.UseSandbox ? marketplace + " (sandbox)" : marketplace,
            ApiVersion = account.ApiVersion,
            OffersCount = offersCount,
            CarriersCount = carriers.Count,
            RunningBatches = running,
            QueuedBatches = active
        };

        // Logged at information level with the authentication details, even when warnings were
        // collected.
        await _logService.LogAsync(account, FnacDartyLogType.Connection, FnacDartyLogLevel.Information,
            $"Successfully authenticated to {info.Marketplace}, API {info.ApiVersion}, offers {info.OffersCount}, carriers {info.CarriersCount}, running batches {info.RunningBatches}, queued batches {info.QueuedBatches}",
            authResponse.FormatDetails());

        // Warning is null when every optional query succeeded.
        return (info, null, warnings.Any() ? string.Join(" ", warnings) : null);
    }

    public virtual async Task DeleteOldLogRecordsAsync()
    {
        var settings = await LoadSettingsAsync();
        // A retention of zero or less disables cleanup.
        if (settings.LogRetentionDays <= 0)
            return;

        // Example: 30 days deletes records older than the current UTC time minus 30 days.
        await _logService.DeleteOlderThanAsync(DateTime.UtcNow.AddDays(-settings.LogRetentionDays));
    }

    /// <summary>
    /// Checks run in a fixed order and return the first failing reason. Null means the product is
    /// eligible. The store mapping check runs last and is the only awaited call.
    /// </summary>
    protected virtual async Task<string> GetIneligibilityReasonAsync(FnacDartyAccount account, Product product)
    {
        if (product == null || product.Deleted)
            return "Product does not exist.";

        if (product.ProductType != ProductType.SimpleProduct)
            return "Product type is not simple.";

        if (!product.Published)
            return "Product is not published.";

        if (!product.VisibleIndividually)
            return "Product is not visible individually.";

        // Authorizes against the store bound to the account, not the current store.
        if (!await _storeMappingService.AuthorizeAsync(product, account.StoreId))
            return "Product is not available in the account store.";

        return null;
    }

    protected static string GetOfferText(FnacDartyOffer offer)
    {
        // Short identifier for log and note texts, built from EAN and reference.
        return $"EAN={offer.Ean}, reference={offer.Reference}";
    }

    protected static bool IsSkippedProductMarker(FnacDartyOffer offer)
    {
        // True only for a non-null offer with no Fnac offer id whose EAN starts with the skip
        // prefix, ignoring case. A null EAN gives false.
        return offer != null && string.IsNullOrEmpty(offer.OfferFnacId) &&
               (offer.Ean?.StartsWith(FnacDartyDefaults.SkippedProductMarkerPrefix, StringComparison.InvariantCultureIgnoreCase) ?? false);
    }

    protected static bool IsOfferedOnFnacDarty(FnacDartyOffer offer)
    {
        // An offer counts as present if any one of these holds: it has a Fnac offer id, its status
        // is Submitted or Active, or it has a batch id. The offer must be non-null.
        return !string.IsNullOrEmpty(offer.OfferFnacId) ||
               offer.Status is FnacDartyOfferStatus.Submitted or FnacDartyOfferStatus.Active ||
               !string.IsNullOrEmpty(offer.BatchId);
    }

    #endregion
}
