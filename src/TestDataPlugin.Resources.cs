/*
 * Builds the plugin's English locale texts as one dictionary from resource key to text. Keys are
 * built from the four prefixes declared here and from FnacDartyDefaults.ResourcePrefix, which is
 * used both with and without a following dot. Most entries are fixed strings. Enum texts are
 * generated by reflection: Humanize splits each member name into words, and AddEnumResources
 * writes one key per member unless an override text is given. Placeholders such as {0} are left
 * for the callers to fill in.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;

namespace MelveVo.Plugin.Marketplace.FnacDarty;

/// <summary>
/// Locale resources of the plugin (English), installed by <see cref="TestDataPlugin.InstallAsync"/>
/// </summary>
public partial class TestDataPlugin
{
    #region Constants

    /// <summary>
    /// Prefix of the model display names and of the admin pages' texts
    /// </summary>
    public const string AdminResourcePrefix = "Admin.MelveVo.Plugin.Marketplace.FnacDarty.";

    /// <summary>
    /// Prefix of the validator messages
    /// </summary>
    public const string ValidatorResourcePrefix = "Admin.FnacDarty.";

    /// <summary>
    /// Prefix of the product panel's texts
    /// </summary>
    public const string PanelResourcePrefix = "Plugins.Marketplace.FnacDarty.";

    /// <summary>
    /// Prefix of the enum texts of the plugin
    /// </summary>
    public const string EnumResourcePrefix = "Enums.MelveVo.Plugin.Marketplace.FnacDarty.";

    #endregion

    #region Utilities

    /// <summary>
    /// Splits a member name into words ("TrialExpired" → "Trial expired")
    /// </summary>
    /// <param name="name">Member name</param>
    /// <returns>Text</returns>
    protected static string Humanize(string name)
    {
        // Inserts a space between a lower-case letter or digit and an upper-case letter, and
        // between two capitals when the second starts a word. "ManageStockByAttributes" becomes
        // "Manage Stock By Attributes", and "SKUCode" becomes "SKU Code".
        var words = Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
        // Keeps the first character and lower-cases the rest, so "SKUCode" ends as "Sku code" and
        // "Gtin" stays "Gtin". This is why acronyms need override texts. A name of one character,
        // or an empty one, is returned as is.
        return words.Length > 1 ? words[0] + words[1..].ToLowerInvariant() : words;
    }

    /// <summary>
    /// Adds the texts of every member of an enum, under nopCommerce's key "Enums.{FullTypeName}.{Member}"
    /// </summary>
    /// <param name="resources">Resources</param>
    /// <param name="enumType">Enum type</param>
    /// <param name="texts">Texts that differ from the member name split into words</param>
    protected static void AddEnumResources(IDictionary<string, string> resources, Type enumType, IDictionary<string, string> texts)
    {
        // Overrides are looked up by member name only, so one override applies to every enum that
        // has a member of that name. Enum.GetNames yields each name once, so there is one key per
        // member.
        foreach (var name in Enum.GetNames(enumType))
            resources[$"Enums.{enumType.FullName}.{name}"] = texts.TryGetValue(name, out var text) ? text : Humanize(name);
    }

    /// <summary>
    /// Gets the locale resources of the plugin
    /// </summary>
    /// <returns>Resource key → English text</returns>
    public static IDictionary<string, string> GetLocaleResources()
    {
        // Keys are compared case-insensitively, so two keys that differ only in case are one
        // entry, and the later assignment replaces the earlier one.
        var r = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        const string a = AdminResourcePrefix;
        // Validator keys take the form "Admin.FnacDarty.Fields.<Field>.<Rule>", for example
        // "Admin.FnacDarty.Fields.ApiKey.Required".
        const string v = ValidatorResourcePrefix + "Fields.";
        // This prefix is read from FnacDartyDefaults rather than declared here, so changing that
        // value renames every key built on it below.
        var prefix = FnacDartyDefaults.ResourcePrefix;

        #region Model display names

        r[a + "Account.Fields.Active"] = "Active";
        r[a + "Account.Fields.ApiKey"] = "API key";
        r[a + "Account.Fields.ApiVersion"] = "API version";
        r[a + "Account.Fields.AutoAcceptOrders"] = "Accept orders automatically";
        r[a + "Account.Fields.CarrierCodes"] = "Carrier codes";
        r[a + "Account.Fields.CarrierMapping"] = "Carrier mapping";
        r[a + "Account.Fields.CustomApiUrl"] = "Custom API URL";
        r[a + "Account.Fields.DefaultCarrierCode"] = "Default carrier code";
        // GetStockAsync sends this value when the product's stock is not tracked.
        r[a + "Account.Fields.DefaultStock"] = "Default stock";
        r[a + "Account.Fields.DispatchCountryCode"] = "Dispatch country code";
        r[a + "Account.Fields.DisplayOrder"] = "Display order";
        r[a + "Account.Fields.ImportOrders"] = "Import orders";
        r[a + "Account.Fields.ImportOrdersFrom"] = "Import orders from";
        r[a + "Account.Fields.LastOrdersSync"] = "Last orders synchronization";
        r[a + "Account.Fields.LogisticTypeId"] = "Logistic type";
        r[a + "Account.Fields.Marketplace"] = "Marketplace";
        // GetStockAsync caps stock at this value only when it is above zero.
        r[a + "Account.Fields.MaxStock"] = "Maximum stock";
        r[a + "Account.Fields.Name"] = "Name";
        // GetDescription trims this text and cuts it to the maximum description length; blank text
        // sends no description.
        r[a + "Account.Fields.OfferDescription"] = "Offer description";
        r[a + "Account.Fields.OfferMode"] = "Offer mode";
        r[a + "Account.Fields.PartnerId"] = "Partner ID";
        // The value is a percentage: GetPriceAsync multiplies the price by 1 + value / 100.
        r[a + "Account.Fields.PriceMarkupPercent"] = "Price markup (%)";
        // Selects which product field, or the product id, becomes the offer reference after the
        // reference prefix.
        r[a + "Account.Fields.ProductKey"] = "Product key";
        // A state that is not a known product state is replaced by the "new" state when the offer
        // is built.
        r[a + "Account.Fields.ProductState"] = "Product state";
        r[a + "Account.Fields.ReferencePrefix"] = "Reference prefix";
        r[a + "Account.Fields.RefundOnCancel"] = "Refund on cancellation";
        r[a + "Account.Fields.RefundReason"] = "Refund reason";
        r[a + "Account.Fields.RefuseWhenOutOfStock"] = "Refuse orders when out of stock";
        r[a + "Account.Fields.ShopId"] = "Shop ID";
        // GetStockAsync subtracts this from the stock and ignores negative values.
        r[a + "Account.Fields.StockReserve"] = "Stock reserve";
        r[a + "Account.Fields.StoreId"] = "Store";
        r[a + "Account.Fields.TimeToShip"] = "Time to ship (days)";
        r[a + "Account.Fields.UnknownProductBehaviour"] = "Unknown product behaviour";
        r[a + "Account.Fields.UploadPrices"] = "Upload prices";
        // A tracking number is sent only when this is on, the account is active and it has
        // credentials.
        r[a + "Account.Fields.UploadShipments"] = "Upload shipments";
        r[a + "Account.Fields.UploadStock"] = "Upload stock";
        r[a + "Account.Fields.UseOneCustomerForAllOrders"] = "Use one customer for all orders";
        r[a + "Account.Fields.UseSandbox"] = "Use sandbox";
        r[a + "Account.Fields.VirtualCustomerEmail"] = "Virtual customer email";

        // The lower-case "s" does not matter, because the dictionary's case-insensitive comparer
        // matches the key in any casing.
        r[a + "Settings.showDebugInfo"] = "Write the debug trace file";
        r[a + "Settings.SerialNumber"] = "Serial number";
        r[a + "Settings.StoreUrl"] = "Store URL";

        // These general settings sit directly under the admin prefix, apart from the per-account
        // "Account.Fields." keys.
        r[a + "Fields.LogMode"] = "Log mode";
        r[a + "Fields.LogRetentionDays"] = "Log retention (days)";
        r[a + "Fields.PiiRetentionDays"] = "Personal data retention (days)";
        r[a + "Fields.MaxAttempts"] = "Maximum attempts";
        r[a + "Fields.OffersPerRun"] = "Offers per run";
        r[a + "Fields.PriceStockPerRun"] = "Price/stock updates per run";

        // Grid column labels. The "Log.Search." keys below are separate keys for the search form,
        // even where the text is the same.
        r[a + "Log.Account"] = "Account";
        r[a + "Log.Store"] = "Store";
        r[a + "Log.LogType"] = "Type";
        r[a + "Log.LogLevel"] = "Level";
        r[a + "Log.OrderId"] = "Order";
        r[a + "Log.ProductId"] = "Product";
        r[a + "Log.Sku"] = "SKU";
        r[a + "Log.Message"] = "Message";
        r[a + "Log.Details"] = "Details";
        r[a + "Log.CreatedOn"] = "Created on";
        r[a + "Log.Search.CreatedFrom"] = "Created from";
        r[a + "Log.Search.CreatedTo"] = "Created to";
        r[a + "Log.Search.Account"] = "Account";
        r[a + "Log.Search.LogType"] = "Type";
        r[a + "Log.Search.LogLevel"] = "Level";
        r[a + "Log.Search.OrderId"] = "Order ID";
        r[a + "Log.Search.ProductId"] = "Product ID";
        r[a + "Log.Search.SearchText"] = "Search text";

        // Offer grid columns and search-form labels, built on the same admin prefix.
        r[a + "Offer.Product"] = "Product";
        r[a + "Offer.Ean"] = "EAN";
        r[a + "Offer.Reference"] = "Reference";
        r[a + "Offer.OfferFnacId"] = "Marketplace offer ID";
        r[a + "Offer.Status"] = "Status";
        r[a + "Offer.BatchId"] = "Batch ID";
        r[a + "Offer.LastPrice"] = "Last price";
        r[a + "Offer.LastStock"] = "Last stock";
        r[a + "Offer.LastError"] = "Last error";
        r[a + "Offer.UpdatedOn"] = "Updated on";
        r[a + "Offer.Search.Account"] = "Account";
        r[a + "Offer.Search.Status"] = "Status";
        r[a + "Offer.Search.SearchText"] = "Search text";
        r[a + "Offer.Search.Category"] = "Category";

        // Order grid columns, followed by the labels of the order search form.
        r[a + "Order.Account"] = "Account";
        r[a + "Order.FnacOrderId"] = "Marketplace order ID";
        r[a + "Order.OrderId"] = "Store order";
        r[a + "Order.Store"] = "Store";
        r[a + "Order.Marketplace"] = "Marketplace";
        r[a + "Order.FnacState"] = "Marketplace state";
        r[a + "Order.OrderPlaced"] = "Placed on";
        r[a + "Order.AcceptedOn"] = "Accepted on";
        r[a + "Order.ImportStatus"] = "Import status";
        r[a + "Order.ShipmentStatus"] = "Shipment status";
        r[a + "Order.LastError"] = "Last error";
        r[a + "Order.DeliveryMode"] = "Delivery mode";
        r[a + "Order.PickupStoreRef"] = "Pickup store";
        r[a + "Order.PiiDeletedOn"] = "Personal data removed on";
        r[a + "Order.Search.Account"] = "Account";
        r[a + "Order.Search.ImportStatus"] = "Import status";
        r[a + "Order.Search.ShipmentStatus"] = "Shipment status";
        r[a + "Order.Search.FnacOrderId"] = "Marketplace order ID";
        r[a + "Order.Search.OrderId"] = "Store order ID";
        r[a + "Order.Search.PlacedFrom"] = "Placed from";
        r[a + "Order.Search.PlacedTo"] = "Placed to";

        //standard nopCommerce keys the models use
        r["Admin.Catalog.Products.List.SearchProductName"] = "Product name";
        r["Admin.Catalog.Products.List.SearchCategory"] = "Category";

        #endregion

        #region Validator messages

        // Unlike the messages below, this key is not built on the validator prefix.
        r["Admin.Fields.Name.Required"] = "The name is required.";
        r[v + "StoreId.Required"] = "The store is required.";
        // The shop ID message below asks for a GUID in the same way.
        r[v + "PartnerId.Required"] = "A valid partner ID (GUID) is required.";
        r[v + "ShopId.Required"] = "A valid shop ID (GUID) is required.";
        r[v + "ApiKey.Required"] = "The API key is required.";
        r[v + "ApiKey.MaxLength"] = "The API key is too long.";
        // The 400-character limit exists only in this text; it has to match the rule that enforces
        // it.
        r[v + "CustomApiUrl.MaxLength"] = "The custom API URL must be a valid http(s) URL of at most 400 characters.";
        r[v + "ReferencePrefix.MaxLength"] = "The reference prefix is too long.";
        r[v + "ProductState.Invalid"] = "The product state is invalid.";
        r[v + "OfferDescription.MaxLength"] = "The offer description is too long.";
        r[v + "LogisticTypeId.MaxLength"] = "The logistic type is too long.";
        r[v + "TimeToShip.Invalid"] = "The time to ship is invalid.";
        r[v + "PriceMarkupPercent.Range"] = "The price markup is out of range.";
        r[v + "StockReserve.Range"] = "The stock reserve is out of range.";
        r[v + "MaxStock.Range"] = "The maximum stock is out of range.";
        r[v + "DefaultStock.Range"] = "The default stock is out of range.";
        r[v + "VirtualCustomerEmail.Required"] = "A valid email address is required for the virtual customer.";
        r[v + "RefundReason.Invalid"] = "The refund reason is invalid.";
        r[v + "DispatchCountryCode.Invalid"] = "The dispatch country code is invalid.";
        r[v + "DefaultCarrierCode.Required"] = "The default carrier code is required.";
        r[v + "LogMode.Invalid"] = "The log mode is invalid.";
        // Both retention messages accept 0 days, while the three per-run messages below require at
        // least 1.
        r[v + "LogRetentionDays.Range"] = "The log retention must be 0 or more days.";
        r[v + "PiiRetentionDays.Range"] = "The personal data retention must be 0 or more days.";
        r[v + "MaxAttempts.Range"] = "The maximum number of attempts must be at least 1.";
        r[v + "OffersPerRun.Range"] = "The number of offers per run must be at least 1.";
        r[v + "PriceStockPerRun.Range"] = "The number of price/stock updates per run must be at least 1.";
        r[v + "StoreUrl.Invalid"] = "The store URL must be a valid http(s) URL.";

        #endregion

        #region Keys built on FnacDartyDefaults.ResourcePrefix (as the callers build them)

        //account controller (with a dot after the prefix)
        foreach (var (state, label) in FnacDartyDefaults.ProductStates)
            r[$"{prefix}.ProductState.{state}"] = string.IsNullOrEmpty(label) ? $"Product state {state}" : label;
        // Each refund reason is both the key segment and the text. An empty reason gets "Refund
        // reason" as its text.
        foreach (var reason in FnacDartyDefaults.RefundReasons)
            r[$"{prefix}.RefundReason.{reason}"] = string.IsNullOrEmpty(reason) ? "Refund reason" : reason;
        // {0} receives the failure message.
        r[$"{prefix}.AccountEdit.ConnectionFailed"] = "The connection test failed: {0}";
        // Five placeholders in this order: target, API version, offer count, carrier count and
        // running batch count.
        r[$"{prefix}.AccountEdit.ConnectionSuccess"] = "Connected to {0} (API {1}): {2} offers, {3} carriers, {4} running batches.";
        r[$"{prefix}.Account.StoreRequired"] = "The store is required.";
        r[$"{prefix}.Account.Created"] = "The account has been created.";
        r[$"{prefix}.Account.Updated"] = "The account has been updated.";
        r[$"{prefix}.Account.Deleted"] = "The account has been deleted.";

        //model factory (no dot after the prefix)
        r[$"{prefix}Accounts.StatusInactive"] = "inactive";
        r[$"{prefix}Account.UseSandboxEnv"] = "sandbox";
        // A delivery mode without a label gets the text "Delivery mode <code>".
        foreach (var (code, label) in FnacDartyDefaults.DeliveryModes)
            r[$"{prefix}DeliveryMode.{code}"] = string.IsNullOrEmpty(label) ? $"Delivery mode {code}" : label;
        // Shown when a manual run finds another run already in progress.
        r[$"{prefix}StatusPage.RunBusy"] = "A run is already in progress; try again in a moment.";

        //admin menu (no dot after the prefix)
        r[prefix + "Offers"] = "Fnac & Darty offers";
        // Menu keys are the prefix joined directly to the page name, for example prefix +
        // "Orders".
        r[prefix + "Accounts"] = "Accounts";
        r[prefix + "Orders"] = "Orders";
        r[prefix + "Log"] = "Activity log";
        r[prefix + "Configure"] = "Configuration";
        // This key is built from the plugin system name rather than a page name.
        r[prefix + FnacDartyDefaults.SystemName] = "Fnac & Darty";

        #endregion

        #region Product panel eligibility reasons

        // These keys join the panel prefix to a path that itself starts with "Admin.Catalog.",
        // giving one long dotted key.
        r[PanelResourcePrefix + "Admin.Catalog.Offer.Eligibility.Type"] = "Only simple products can be offered.";
        r[PanelResourcePrefix + "Admin.Catalog.Offer.Eligibility.Store"] = "The product is not available in the account's store.";
        r[PanelResourcePrefix + "Admin.Catalog.Offer.Eligibility.Ean"] = "The product has no valid EAN (GTIN).";
        // This is the combination-level counterpart of the product EAN reason above.
        r[PanelResourcePrefix + "Admin.Catalog.Offer.Eligibility.EanCustomAttribute"] = "A combination of the product has no valid EAN (GTIN).";

        #endregion

        #region Enums

        // Overrides are matched by exact member name, so a member spelled "SKU" would not pick up
        // the "Sku" entry.
        var texts = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["Sku"] = "SKU",
            ["Gtin"] = "GTIN",
            ["Id"] = "ID",
            ["Fnac"] = "Fnac",
            ["Darty"] = "Darty",
            ["TrialExpired"] = "Trial period over",
            ["Trial"] = "Trial period",
        };
        // Every enum in the plugin assembly whose namespace equals the account entity's namespace
        // is included, and LicenseStatus is added explicitly. If LicenseStatus also matches the
        // filter, its second pass writes the same texts again.
        var enumTypes = typeof(TestDataPlugin).Assembly.GetTypes()
            .Where(type => type.IsEnum && type.Namespace == typeof(FnacDartyAccount).Namespace)
            .Append(typeof(LicenseStatus));
        // Enum keys take the form "Enums.<full type name>.<member>", so renaming or moving an enum
        // changes its keys.
        foreach (var enumType in enumTypes)
            AddEnumResources(r, enumType, texts);

        #endregion

        #region Licence

        // Both licence texts take the same two arguments: {0} appears in each, and {1} only in the
        // trial text.
        r[PanelResourcePrefix + "Licence.Expired"] = "The licence is not valid: no marketplace run takes place. Enter a valid serial number on the configuration page ({0}).";
        r[PanelResourcePrefix + "Licence.TrialExpired"] = "The trial period ended on {1}: no marketplace run takes place. Enter a serial number on the configuration page ({0}).";

        #endregion

        #region Run results

        //format of FnacDartyModelFactory.FormatRunResultAsync: {0} processed, {1} succeeded, {2} failed, {3} skipped
        const string counts = "{0} processed, {1} succeeded, {2} failed, {3} skipped.";
        // Every run-result text is a label plus the shared counts sentence, so callers pass the
        // four counts in the same order for each.
        r[a + "RunResult.ImportOrders"] = "Order import: " + counts;
        r[a + "RunResult.SendShipments"] = "Shipment confirmation: " + counts;
        r[a + "RunResult.UploadOffers"] = "Offer upload: " + counts;
        r[a + "RunResult.SyncPriceStock"] = "Price and stock synchronization: " + counts;
        r[a + "RunResult.UploadSelected"] = "Upload of the selected offers: " + counts;
        r[a + "RunResult.RefreshSelected"] = "Refresh of the selected offers: " + counts;
        r[a + "RunResult.RemoveSelected"] = "Removal of the selected offers: " + counts;
        r[a + "RunResult.SyncPriceStockSelected"] = "Price and stock of the selected offers: " + counts;
        r[a + "RunResult.UploadProduct"] = "Upload of the product's offers: " + counts;
        r[a + "RunResult.CataloguePass"] = "Catalogue synchronization: " + counts;
        r[a + "RunResult.RetryImport"] = "Order imports queued again: " + counts;
        r[a + "RunResult.SendShipmentsSelected"] = "Shipments of the selected orders: " + counts;

        #endregion

        #region Admin pages

        //views and controllers of the admin pages (with a dot after the prefix)
        r[$"{prefix}.Common.All"] = "All";
        r[$"{prefix}.Common.AddNew"] = "Add new";
        r[$"{prefix}.Common.Delete"] = "Delete";
        r[$"{prefix}.Common.Edit"] = "Edit";
        r[$"{prefix}.Common.Hide"] = "Hide";
        r[$"{prefix}.Common.Show"] = "Show";
        r[$"{prefix}.Common.Yes"] = "Yes";
        r[$"{prefix}.Common.No"] = "No";
        r[$"{prefix}.Common.NoData"] = "No data";
        // Three placeholders: the current page, the page count and the record count.
        r[$"{prefix}.Common.Pager"] = "Page {0} of {1} ({2} records)";
        r[$"{prefix}.Common.Previous"] = "Previous";
        r[$"{prefix}.Common.Next"] = "Next";
        r[$"{prefix}.Common.Save"] = "Save";
        r[$"{prefix}.Common.SaveContinue"] = "Save and continue";
        r[$"{prefix}.Common.Search"] = "Search";
        // {0} is filled in by the page that shows this link.
        r[$"{prefix}.Common.ViewLog"] = "Activity log ({0})";
        r[$"{prefix}.Accounts.Title"] = "Fnac & Darty accounts";
        r[$"{prefix}.Accounts.Create"] = "Add an account";
        r[$"{prefix}.Accounts.Edit"] = "Edit the account";
        r[$"{prefix}.Accounts.BackToList"] = "back to the account list";
        r[$"{prefix}.Accounts.DeleteConfirm"] = "Delete this account?";
        r[$"{prefix}.Accounts.OfferCounts"] = "Offers";
        r[$"{prefix}.Accounts.SaveTest"] = "Save and test the connection";
        r[$"{prefix}.Offers.Title"] = "Fnac & Darty offers";
        r[$"{prefix}.Offers.AddProducts"] = "Add products";
        // {0} is the number of products added to the offer list.
        r[$"{prefix}.Offers.AddProducts.Done"] = "{0} product(s) queued.";
        r[$"{prefix}.Offers.AddSelectedProducts"] = "Add the selected products";
        r[$"{prefix}.Offers.BackToList"] = "back to the offer list";
        r[$"{prefix}.Offers.RetryFailed"] = "Retry failed offers";
        r[$"{prefix}.Offers.RetryFailed.Done"] = "{0} offer(s) queued again.";
        r[$"{prefix}.Offers.CataloguePass"] = "Synchronize the catalogue";
        // Four counts in order: refreshed, linked, removed and unknown offers.
        r[$"{prefix}.Offers.CataloguePass.Done"] = "Catalogue synchronized: {0} refreshed, {1} linked, {2} removed, {3} unknown.";
        r[$"{prefix}.Offers.UploadSelected"] = "Upload selected";
        r[$"{prefix}.Offers.RefreshSelected"] = "Refresh selected";
        r[$"{prefix}.Offers.SyncPriceStockSelected"] = "Send price and stock of selected";
        r[$"{prefix}.Offers.RemoveSelected"] = "Remove selected";
        r[$"{prefix}.AddProducts.Name"] = "Name";
        r[$"{prefix}.AddProducts.Sku"] = "SKU";
        r[$"{prefix}.AddProducts.Gtin"] = "GTIN";
        r[$"{prefix}.AddProducts.Published"] = "Published";
        r[$"{prefix}.AddProducts.IsOffered"] = "Already offered";
        r[$"{prefix}.Orders.Title"] = "Fnac & Darty orders";
        r[$"{prefix}.Orders.ImportNow"] = "Import orders now";
        r[$"{prefix}.Orders.RetryImport"] = "Retry the import of selected";
        // {0} is the number of orders queued for another import attempt.
        r[$"{prefix}.Orders.RetryImport.Done"] = "{0} order(s) queued for import again.";
        r[$"{prefix}.Orders.SendShipments"] = "Send shipments of selected";
        r[$"{prefix}.Log.Title"] = "Fnac & Darty activity log";
        r[$"{prefix}.Log.Clear"] = "Clear the log";
        r[$"{prefix}.Log.Cleared"] = "The activity log has been cleared.";
        r[$"{prefix}.Log.Details"] = "Details";
        r[$"{prefix}.Log.BackToList"] = "back to the log";
        r[$"{prefix}.Configuration.Title"] = "Fnac & Darty configuration";
        r[$"{prefix}.Configuration.General"] = "General settings";
        // {0} is the total number of accounts and {1} the number of active ones.
        r[$"{prefix}.Configuration.Accounts"] = "{0} account(s), {1} active.";
        r[$"{prefix}.Configuration.ManageAccounts"] = "Manage the accounts";
        r[$"{prefix}.Configuration.Saved"] = "The settings have been saved.";
        r[$"{prefix}.Configuration.License"] = "Licence";
        r[$"{prefix}.Configuration.License.Status"] = "Licence status";
        r[$"{prefix}.Configuration.License.TrialPeriodEnd"] = "End of the trial period";
        // {0} receives the licence status text.
        r[$"{prefix}.Configuration.License.Checked"] = "Licence checked: {0}.";
        r[$"{prefix}.Configuration.LogFile"] = "Debug trace file";
        r[$"{prefix}.Configuration.LogFile.Download"] = "Download";
        r[$"{prefix}.Configuration.LogFile.Clear"] = "Clear";
        r[$"{prefix}.Configuration.LogFile.Cleared"] = "The debug trace file has been cleared.";
        r[$"{prefix}.Configuration.LogFile.Empty"] = "The debug trace file is empty.";
        r[$"{prefix}.Configuration.Tasks"] = "Schedule tasks";
        r[$"{prefix}.Configuration.Tasks.Name"] = "Task";
        r[$"{prefix}.Configuration.Tasks.Enabled"] = "Enabled";
        r[$"{prefix}.Configuration.Tasks.Interval"] = "Interval (minutes)";
        r[$"{prefix}.Configuration.Tasks.LastStart"] = "Last start";
        r[$"{prefix}.Configuration.Tasks.LastSuccess"] = "Last success";
        r[$"{prefix}.Configuration.Tasks.Missing"] = "Not installed";
        r[$"{prefix}.Configuration.Tasks.RunNow"] = "Run now";
        r[$"{prefix}.Configuration.Tasks.ImportOrders"] = "Import orders";
        r[$"{prefix}.Configuration.Tasks.SendShipments"] = "Send shipments";
        r[$"{prefix}.Configuration.Tasks.UploadOffers"] = "Upload offers";
        r[$"{prefix}.Configuration.Tasks.SyncPriceStock"] = "Synchronize prices and stock";
        r[$"{prefix}.ProductPanel.Title"] = "Fnac & Darty";
        r[$"{prefix}.ProductPanel.UploadNow"] = "Upload now";
        r[$"{prefix}.OrderPanel.Title"] = "Fnac & Darty";
        r[$"{prefix}.OrderPanel.Reference"] = "Reference";
        r[$"{prefix}.OrderPanel.Product"] = "Product";
        r[$"{prefix}.OrderPanel.Quantity"] = "Quantity";
        r[$"{prefix}.OrderPanel.UnitPrice"] = "Unit price";
        r[$"{prefix}.OrderPanel.State"] = "State";
        r[$"{prefix}.OrderPanel.Tracking"] = "Tracking";
        r[$"{prefix}.OrderPanel.Plugin"] = "Plugin";
        r[$"{prefix}.OrderPanel.ShippedByPlugin"] = "shipped";
        r[$"{prefix}.OrderPanel.RefundedByPlugin"] = "refunded";
        r[$"{prefix}.OrderPanel.SendShipments"] = "Send the shipments now";

        #endregion

        // Each call builds and returns a new dictionary, so callers may change it freely.
        return r;
    }

    #endregion
}
