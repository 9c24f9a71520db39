using System;
using System.Collections.Generic;
using System.Globalization;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;

namespace MelveVo.Plugin.Marketplace.FnacDarty;

/// <summary>
/// Represents plugin constants
/// </summary>
public class FnacDartyDefaults
{
    #region Plugin

    /// <summary>
    /// System name of the plugin
    /// </summary>
    public static string SystemName => h.a("", 61266);

    /// <summary>
    /// Resource prefix of the plugin
    /// </summary>
    public static string ResourcePrefix => h.a("", 57679);

    /// <summary>
    /// Route name of the configuration page
    /// </summary>
    public static string ConfigurationRouteName => h.a("", 57381);

    /// <summary>
    /// Task details of the order import task, tuple of (system name, type, period in seconds)
    /// </summary>
    public static (string SystemName, string Type, int Period) ImportOrdersTask =>
        (h.a("", 58724) + SystemName + h.a("", 60674), h.a("", 59063), 600);

    /// <summary>
    /// Task details of the shipment sending task, tuple of (system name, type, period in seconds)
    /// </summary>
    public static (string SystemName, string Type, int Period) SendShipmentsTask =>
        (h.a("", 59820) + SystemName + h.a("", 63391), h.a("", 62776), 600);

    /// <summary>
    /// Task details of the offer upload task, tuple of (system name, type, period in seconds)
    /// </summary>
    public static (string SystemName, string Type, int Period) UploadOffersTask =>
        (h.a("", 59574) + SystemName + h.a("", 59960), h.a("", 58489), 1800);

    /// <summary>
    /// Task details of the price and stock synchronization task, tuple of (system name, type, period in seconds)
    /// </summary>
    public static (string SystemName, string Type, int Period) SyncPriceStockTask =>
        (h.a("", 61084) + SystemName + h.a("", 59512), h.a("", 60710), 900);

    /// <summary>
    /// System name of the virtual payment method
    /// </summary>
    public static string PaymentMethodSystemName => SystemName;

    /// <summary>
    /// System name of the virtual shipping rate computation method
    /// </summary>
    public static string ShippingRateComputationMethodSystemName => SystemName;

    /// <summary>
    /// Path of the admin views of the plugin
    /// </summary>
    public static string ViewPath => "~/Plugins/Marketplace.FnacDarty/Areas/Admin/Views";

    /// <summary>
    /// Root of the admin views shared by the panels (with a trailing slash)
    /// </summary>
    public static string CommonAdminViewsRoot => ViewPath + "/";

    /// <summary>
    /// System name of the permission to manage the offers
    /// </summary>
    public static string Permission => FnacDartyPermissionProvider.ManageOffers;

    #endregion

    #region XML

    /// <summary>
    /// XML namespace of the API messages
    /// </summary>
    public static string XmlNamespace => h.a("", 59703);

    #endregion

    #region API

    /// <summary>
    /// URL of the Fnac API
    /// </summary>
    public static string FnacApiUrl => h.a("", 63055);

    /// <summary>
    /// URL of the Fnac sandbox API
    /// </summary>
    public static string FnacSandboxApiUrl => h.a("", 63523);

    /// <summary>
    /// URL of the Darty API
    /// </summary>
    public static string DartyApiUrl => h.a("", 57410);

    /// <summary>
    /// URL of the Darty sandbox API
    /// </summary>
    public static string DartySandboxApiUrl => h.a("", 58401);

    /// <summary>
    /// Gets a marketplace API base URL
    /// </summary>
    /// <param name="marketplace">Marketplace</param>
    /// <param name="sandbox">Use sandbox</param>
    /// <returns>URL</returns>
    public static string GetApiUrl(FnacDartyMarketplace marketplace, bool sandbox)
    {
        return marketplace switch
        {
            FnacDartyMarketplace.Darty => sandbox ? DartySandboxApiUrl : DartyApiUrl,
            _ => sandbox ? FnacSandboxApiUrl : FnacApiUrl,
        };
    }

    /// <summary>
    /// Service of the Fnac API authentication endpoint
    /// </summary>
    public static string ServiceAuth => h.a("", 63345);

    /// <summary>
    /// Service of the Fnac API offers update endpoint
    /// </summary>
    public static string ServiceOffersUpdate => h.a("", 61360);

    /// <summary>
    /// Service of the Fnac API batch status endpoint
    /// </summary>
    public static string ServiceBatchStatus => h.a("", 59335);

    /// <summary>
    /// Service of the Fnac API batch queries endpoint
    /// </summary>
    public static string ServiceBatchQuery => h.a("", 61107);

    /// <summary>
    /// Service of the Fnac API offers query endpoint
    /// </summary>
    public static string ServiceOffersQuery => h.a("", 61950);

    /// <summary>
    /// Service of the Fnac API orders query endpoint
    /// </summary>
    public static string ServiceOrdersQuery => h.a("", 62058);

    /// <summary>
    /// Service of the Fnac API orders update endpoint
    /// </summary>
    public static string ServiceOrdersUpdate => h.a("", 60416);

    /// <summary>
    /// Service of the Fnac API carriers query endpoint
    /// </summary>
    public static string ServiceCarriersQuery => h.a("", 58789);

    /// <summary>
    /// Query services
    /// </summary>
    public static string[] QueryServices { get; } =
    {
        h.a("", 62090),
        h.a("", 61946),
        h.a("", 63486),
        h.a("", 58205),
        h.a("", 58316),
        h.a("", 58954),
    };

    /// <summary>
    /// Value of the Content-Type header of the Fnac API requests
    /// </summary>
    public static string ContentType => h.a("", 61991);

    /// <summary>
    /// Value of the User-Agent header of the Fnac API requests
    /// </summary>
    public static string UserAgent => string.Format(CultureInfo.InvariantCulture,
        h.a("", 60610), SystemName, decimal.One, h.a("", 62189));

    /// <summary>
    /// Timeout, in seconds, of a single Fnac API request
    /// </summary>
    public static int RequestTimeoutSeconds => 60;

    /// <summary>
    /// Maximum number of attempts for a single API call
    /// </summary>
    public static int MaxAttemptsPerRequest => 3;

    /// <summary>
    /// Upper bound of a computed retry delay
    /// </summary>
    public static TimeSpan MaxRetryDelay => TimeSpan.FromSeconds(20);

    /// <summary>
    /// Safety margin by which an access token is considered expired before its announced expiration
    /// </summary>
    public static TimeSpan TokenRenewalMargin => TimeSpan.FromMinutes(5);

    /// <summary>
    /// Lifetime assumed for an access token without an announced expiration
    /// </summary>
    public static TimeSpan DefaultTokenLifetime => TimeSpan.FromHours(1);

    /// <summary>
    /// Minimum accepted lifetime of an access token
    /// </summary>
    public static TimeSpan MinTokenLifetime => TimeSpan.FromMinutes(1);

    /// <summary>
    /// Maximum number of characters of a response body kept in the activity log
    /// </summary>
    public static int MaxLoggedBodyLength => 100000;

    #endregion

    #region API errors

    /// <summary>
    /// Error code: invalid credentials
    /// </summary>
    public static string ErrorAuthentication => h.a("", 58495);

    /// <summary>
    /// Error code: the product doesn't exist
    /// </summary>
    public static string ErrorProductNotFound => h.a("", 62104);

    /// <summary>
    /// Error code: the marketplace doesn't allow the creation of an offer
    /// </summary>
    public static string ErrorCannotCreateOffer => h.a("", 63275);

    #endregion

    #region Offer constants

    /// <summary>
    /// State code of a new product
    /// </summary>
    public static int ProductStateNew => 11;

    /// <summary>
    /// Currency code sent with the offers
    /// </summary>
    public static string CurrencyCode => h.a("", 63366);

    /// <summary>
    /// Minimum accepted offer price
    /// </summary>
    public static decimal MinPrice => 0.90M;

    /// <summary>
    /// Maximum accepted offer price
    /// </summary>
    public static decimal MaxPrice => 20000M;

    /// <summary>
    /// Maximum accepted offer quantity
    /// </summary>
    public static int MaxQuantity => 9999;

    /// <summary>
    /// Maximum number of characters of the offer description
    /// </summary>
    public static int MaxDescriptionLength => 255;

    /// <summary>
    /// Maximum number of characters of a SellerSku or product reference
    /// </summary>
    public static int MaxReferenceLength => 100;

    /// <summary>
    /// Type code of the EAN product reference
    /// </summary>
    public static string ProductReferenceTypeEan => h.a("", 59303);

    /// <summary>
    /// Type code of the SellerSku offer reference
    /// </summary>
    public static string OfferReferenceTypeSellerSku => h.a("", 59193);

    /// <summary>
    /// Treatment type of an offer deletion
    /// </summary>
    public static string TreatmentDelete => h.a("", 58667);

    #endregion

    #region Batch statuses and catalogue queue

    /// <summary>
    /// Status of a batch which is still to be processed
    /// </summary>
    public static string BatchStatusActive => h.a("", 58607);

    /// <summary>
    /// Status of a batch which is being processed
    /// </summary>
    public static string BatchStatusRunning => h.a("", 59321);

    /// <summary>
    /// Status of a batch which was processed completely
    /// </summary>
    public static string BatchStatusOk => h.a("", 61222);

    /// <summary>
    /// Status of a batch which was processed, but some rows were invalid
    /// </summary>
    public static string BatchStatusWarning => h.a("", 63207);

    /// <summary>
    /// Status of a badly formatted batch
    /// </summary>
    public static string BatchStatusError => h.a("", 60713);

    /// <summary>
    /// Status of a batch which ended in a fatal error
    /// </summary>
    public static string BatchStatusFatal => h.a("", 58392);

    /// <summary>
    /// Statuses of the batches
    /// </summary>
    public static string[] BatchStatuses { get; } =
    {
        h.a("", 59099),
        h.a("", 60104),
        h.a("", 58371),
        h.a("", 60360),
        h.a("", 59906),
        h.a("", 57499),
    };

    /// <summary>
    /// Age after which a pending batch is considered lost; its reserved products then return to the queue
    /// </summary>
    public static TimeSpan PendingBatchTimeout => TimeSpan.FromHours(24);

    /// <summary>
    /// Maximum number of batch status checks per run
    /// </summary>
    public static int MaxBatchChecksPerRun => 20;

    #endregion

    #region Offers catalogue export

    /// <summary>
    /// Number of offers requested per page of the offers export
    /// </summary>
    public static int OffersPageSize => 100;

    /// <summary>
    /// Maximum number of consecutive offers export pages per run
    /// </summary>
    public static int MaxOfferPagesPerPass => 100;

    /// <summary>
    /// Minimum interval between two catalogue synchronization passes
    /// </summary>
    public static TimeSpan CataloguePassInterval => TimeSpan.FromHours(24);

    /// <summary>
    /// Period during which a new Fnac&Darty offer is not mistaken for a missing one
    /// </summary>
    public static TimeSpan NewOfferGracePeriod => TimeSpan.FromHours(1);

    /// <summary>
    /// Minimum configurable interval between two catalogue synchronization passes
    /// </summary>
    public static TimeSpan MinCataloguePassInterval => TimeSpan.FromHours(1);

    /// <summary>
    /// Number of products enqueued per run during the automatic detection of new products
    /// </summary>
    public static int AutoEnqueuePerRun => 1000;

    /// <summary>
    /// Prefix of the offer code used to mark a product definitely skipped during export
    /// </summary>
    public static string SkippedProductMarkerPrefix => h.a("", 61981);

    #endregion

    #region Offers linked to a product

    /// <summary>
    /// Prefix of the offer code of an offer linked to a list of EANs
    /// </summary>
    public static string LinkedEanPrefix => h.a("", 57374);

    /// <summary>
    /// Number of linked offers whose status is reconsidered per run
    /// </summary>
    public static int StatusRefreshPerRun => 200;

    /// <summary>
    /// Maximum number of rows displayed per administration request
    /// </summary>
    public static int MaxRowsPerAdminRequest => 50;

    #endregion

    #region Orders states

    /// <summary>
    /// Order state code: the order was created by the marketplace
    /// </summary>
    public static string OrderStateCreated => h.a("", 62182);

    /// <summary>
    /// Order state code: the order was accepted by the plugin
    /// </summary>
    public static string OrderStateAccepted => h.a("", 57574);

    /// <summary>
    /// Order state code: the order was refused by the plugin
    /// </summary>
    public static string OrderStateRefused => h.a("", 62086);

    /// <summary>
    /// Order state code: the order is to be shipped by the seller
    /// </summary>
    public static string OrderStateToShip => h.a("", 61749);

    /// <summary>
    /// Order state code: the order was shipped by the seller
    /// </summary>
    public static string OrderStateShipped => h.a("", 60781);

    /// <summary>
    /// Order state code: the order was not received by the customer
    /// </summary>
    public static string OrderStateNotReceived => h.a("", 57430);

    /// <summary>
    /// Order state code: the order was received by the customer
    /// </summary>
    public static string OrderStateReceived => h.a("", 58579);

    /// <summary>
    /// Order state code: the order was cancelled
    /// </summary>
    public static string OrderStateCancelled => h.a("", 59445);

    /// <summary>
    /// Order state code: the order was refunded
    /// </summary>
    public static string OrderStateRefunded => h.a("", 58597);

    /// <summary>
    /// Order state code: the order is in error
    /// </summary>
    public static string OrderStateError => h.a("", 62083);

    #endregion

    #region Order lines and actions

    /// <summary>
    /// Line state code: the line is waiting for a seller decision
    /// </summary>
    public static string LineStateToAccept => h.a("", 62861);

    /// <summary>
    /// Line state code: the line is waiting for the seller decision after Fnac&Darty auto acceptance
    /// </summary>
    public static string LineStateToAcceptByFnacDarty => h.a("", 61162);

    /// <summary>
    /// Line state code: the line is waiting for the shipment set by Fnac&Darty after auto acceptance
    /// </summary>
    public static string LineStateToShipByFnacDarty => h.a("", 63673);

    /// <summary>
    /// Line state code: the line was accepted
    /// </summary>
    public static string LineStateAccepted => h.a("", 60959);

    /// <summary>
    /// Line state code: the line was refused
    /// </summary>
    public static string LineStateRefused => h.a("", 60561);

    /// <summary>
    /// Line state code: the line is to be shipped
    /// </summary>
    public static string LineStateToShip => h.a("", 59099);

    /// <summary>
    /// Line state code: the line was shipped
    /// </summary>
    public static string LineStateShipped => h.a("", 57612);

    /// <summary>
    /// Line state code: the line was not received by the customer
    /// </summary>
    public static string LineStateNotReceived => h.a("", 61531);

    /// <summary>
    /// Line state code: the line was received by the customer
    /// </summary>
    public static string LineStateReceived => h.a("", 60515);

    /// <summary>
    /// Line state code: the line was refunded
    /// </summary>
    public static string LineStateRefunded => h.a("", 58963);

    /// <summary>
    /// Line state code: the line was cancelled
    /// </summary>
    public static string LineStateCancelled => h.a("", 57836);

    /// <summary>
    /// Order action: accept an order (or its lines)
    /// </summary>
    public static string OrderActionAccept => h.a("", 58773);

    /// <summary>
    /// Order action: confirm that an accepted order is to be sent
    /// </summary>
    public static string OrderActionConfirmToSend => h.a("", 63122);

    /// <summary>
    /// Order action: update the shipment of an order
    /// </summary>
    public static string OrderActionUpdate => h.a("", 58581);

    /// <summary>
    /// Order action: request a refund of an order
    /// </summary>
    public static string OrderActionRefund => h.a("", 62417);

    /// <summary>
    /// Order line action: the line was accepted
    /// </summary>
    public static string LineActionAccepted => h.a("", 60266);

    /// <summary>
    /// Order line action: the line was refused
    /// </summary>
    public static string LineActionRefused => h.a("", 60755);

    /// <summary>
    /// Order line action: the line was shipped
    /// </summary>
    public static string LineActionShipped => h.a("", 63500);

    /// <summary>
    /// Order line action: the line was updated
    /// </summary>
    public static string LineActionUpdated => h.a("", 60857);

    /// <summary>
    /// Order line action: the line was refunded
    /// </summary>
    public static string LineActionRefunded => h.a("", 59632);

    /// <summary>
    /// Status code of a successful operation of the API
    /// </summary>
    public static string StatusOk => h.a("", 57970);

    /// <summary>
    /// Default refund reason sent to Fnac&Darty
    /// </summary>
    public static string DefaultRefundReason => h.a("", 59456);

    /// <summary>
    /// Delivery mode of a pickup point order
    /// </summary>
    public static int PickupPointDeliveryMode => 55;

    #endregion

    #region Orders import and update

    /// <summary>
    /// Number of orders requested per page of the orders import
    /// </summary>
    public static int OrdersPageSize => 100;

    /// <summary>
    /// Maximum number of paginated orders imports per run
    /// </summary>
    public static int MaxOrderPagesPerRun => 25;

    /// <summary>
    /// Overlap used with the Fnac query parameter of the last modification date of the orders
    /// </summary>
    public static TimeSpan OrdersOverlap => TimeSpan.FromDays(2);

    /// <summary>
    /// Maximum age of the last modification date of the orders imported without cursor
    /// </summary>
    public static TimeSpan MaxOrdersAge => TimeSpan.FromDays(90);

    /// <summary>
    /// Maximum number of orders sent per order update call
    /// </summary>
    public static int MaxOrdersPerUpdate => 25;

    /// <summary>
    /// Maximum number of Fnac order ids sent per order query call
    /// </summary>
    public static int MaxOrderIdsPerQuery => 50;

    /// <summary>
    /// Maximum number of orders reconciled per run
    /// </summary>
    public static int MaxReconciliationsPerRun => 100;

    /// <summary>
    /// Minimum age of a nopCommerce order coming from Fnac/Darty before it is reconciled
    /// </summary>
    public static TimeSpan ReconciliationAge => TimeSpan.FromDays(1);

    /// <summary>
    /// Maximum number of characters of the tracking number sent to Fnac
    /// </summary>
    public static int MaxTrackingNumberLength => 32;

    /// <summary>
    /// Template of the order note of an imported order: {0} marketplace order id, {1} marketplace name, {2} fees, {3} VAT rate
    /// </summary>
    public static string ImportNoteTemplate => "Imported from {1}, order {0}, fees {2:0.00} EUR, VAT rate {3}";

    /// <summary>
    /// Text shown in place of a missing value
    /// </summary>
    public static string NotAvailable => "n/a";

    /// <summary>
    /// Format of the dates written in the order notes (UTC)
    /// </summary>
    public static string DateFormat => "yyyy-MM-dd HH:mm 'UTC'";

    #endregion

    #region Customers and products

    /// <summary>
    /// E-mail address of the default virtual customer used when the order customer email is not configured
    /// </summary>
    public static string DefaultVirtualCustomerEmail => h.a("", 59507);

    /// <summary>
    /// System name of the virtual customer role
    /// </summary>
    public static string CustomerRoleSystemName => h.a("", 58317);

    /// <summary>
    /// Name of the virtual customer role
    /// </summary>
    public static string CustomerRoleName => h.a("", 61451);

    /// <summary>
    /// SKU of the virtual product representing the unknown products of the marketplaces
    /// </summary>
    public static string VirtualProductSku => h.a("", 58805);

    /// <summary>
    /// Name of the virtual product representing the unknown products of the marketplaces
    /// </summary>
    public static string VirtualProductName => h.a("", 58675);

    /// <summary>
    /// Prefix of the SKU of the unknown products representations
    /// </summary>
    public static string UnknownProductSkuPrefix => h.a("", 61387);

    /// <summary>
    /// Text written to anonymized personal data fields
    /// </summary>
    public static string PiiRemovedText => h.a("", 59295);

    /// <summary>
    /// Number of orders cleaned of their personal data per run
    /// </summary>
    public static int PiiCleanupBatchSize => 500;

    #endregion

    #region Shipments and carriers

    /// <summary>
    /// Neutral carrier code sent when the shipping method is not mapped to a carrier
    /// </summary>
    public static string DefaultCarrierCode => h.a("", 58969);

    /// <summary>
    /// Number of shipped orders sent per run
    /// </summary>
    public static int ShipmentBatchSize => 100;

    /// <summary>
    /// Seller country code used as a fallback in the carriers query
    /// </summary>
    public static string DefaultCountryCode => h.a("", 59277);

    /// <summary>
    /// Delay before running the tasks manually
    /// </summary>
    public static TimeSpan ManualRunWait => TimeSpan.FromSeconds(60);

    #endregion

    #region Generic attributes

    /// <summary>
    /// Prefix of the generic attribute keys of this plugin
    /// </summary>
    public static string GenericAttributePrefix => h.a("", 58664);

    /// <summary>
    /// Key of the shipment sent date
    /// </summary>
    public static string ShipmentSentAttribute => h.a("", 59592);

    #endregion

    #region Display

    /// <summary>
    /// Key which hides the general block
    /// </summary>
    public static string HideGeneralBlock => h.a("", 62545);

    /// <summary>
    /// Key which hides the tasks block
    /// </summary>
    public static string HideTasksBlock => h.a("", 60389);

    /// <summary>
    /// Key which hides the license block
    /// </summary>
    public static string HideLicenseBlock => h.a("", 61698);

    /// <summary>
    /// Key which hides the search block of the offers grid
    /// </summary>
    public static string HideOfferSearchBlock => h.a("", 62498);

    /// <summary>
    /// Key which hides the search block of the orders grid
    /// </summary>
    public static string HideOrderSearchBlock => h.a("", 62889);

    /// <summary>
    /// Key which hides the search block of the batch logs grid
    /// </summary>
    public static string HideLogSearchBlock => h.a("", 61613);

    /// <summary>
    /// Key which hides the Fnac&Darty block of the nopCommerce product page
    /// </summary>
    public static string HideProductBlock => h.a("", 63672);

    /// <summary>
    /// Key which hides the Fnac&Darty block of the nopCommerce order page
    /// </summary>
    public static string HideOrderBlock => h.a("", 58485);

    #endregion

    #region Reference tables

    /// <summary>
    /// Known product state codes
    /// </summary>
    public static IReadOnlyDictionary<int, string> ProductStates { get; } = new Dictionary<int, string>
    {
        [11] = h.a("", 57854),
        [10] = h.a("", 62491),
        [1] = h.a("", 58607),
        [2] = h.a("", 61698),
        [3] = h.a("", 58289),
        [4] = h.a("", 58710),
    };

    /// <summary>
    /// Known refund reason codes
    /// </summary>
    public static string[] RefundReasons { get; } =
    {
        h.a("", 57423),
        h.a("", 62320),
        h.a("", 58427),
        h.a("", 61739),
        h.a("", 58461),
        h.a("", 58863),
        h.a("", 58242),
        h.a("", 63723),
    };

    /// <summary>
    /// Known delivery mode codes
    /// </summary>
    public static IReadOnlyDictionary<int, string> DeliveryModes { get; } = new Dictionary<int, string>
    {
        [20] = h.a("", 62125),
        [21] = h.a("", 59811),
        [22] = h.a("", 60582),
        [50] = h.a("", 62093),
        [51] = h.a("", 62727),
        [52] = h.a("", 59852),
        [53] = h.a("", 58305),
        [54] = h.a("", 58244),
        [55] = h.a("", 62597),
    };

    /// <summary>
    /// Delivery modes which require the tracking number and the carrier name when confirming a shipment
    /// </summary>
    public static int[] TrackingRequiredModes { get; } = { 21, 22, 50 };

    /// <summary>
    /// Delays between the attempts of a failed request
    /// </summary>
    public static TimeSpan[] RetryDelays { get; } =
    {
        TimeSpan.FromMinutes(5),
        TimeSpan.FromMinutes(15),
        TimeSpan.FromMinutes(30),
        TimeSpan.FromHours(1),
        TimeSpan.FromHours(2),
        TimeSpan.FromHours(4),
        TimeSpan.FromHours(8),
        TimeSpan.FromHours(12),
        TimeSpan.FromHours(24),
    };

    /// <summary>
    /// Line break characters
    /// </summary>
    public static char[] LineSeparators { get; } = { '\r', '\n' };

    #endregion
}
