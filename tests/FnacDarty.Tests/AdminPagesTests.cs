/*
 * Exercises the plugin's admin pages over HTTP the way an admin uses them, then checks both the
 * returned page and what was stored. Accounts are inserted directly through the account service in
 * a scope of their own. Forms are posted without following redirects. A redirect means the save
 * was accepted, while an OK response with the error message in its body means validation refused
 * it. Grid actions answer JSON, which is read into the Row and Grid records, and edit and list
 * pages are checked as HTML strings.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using MelveVo.Plugin.Marketplace.FnacDarty;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using MelveVo.Plugin.Marketplace.FnacDarty.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;

namespace FnacDarty.Tests;

/// <summary>
/// The admin pages of the plugin, through the host's routes as an admin uses them.
/// Each test starts its own host: the engine (EngineContext) is one per process, so a host started
/// beside a class fixture would leave the fixture resolving from a disposed host.
/// </summary>
public class AdminPagesTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance of this class for each test, so every test gets its own host,
    /// disposed after it by Dispose below.
    /// </summary>
    private readonly HostFactory factory = new();

    public void Dispose() => factory.Dispose();

    /// <summary>
    /// One shape covers the account, offer and log grids. Each grid fills the properties it sends,
    /// and a property a grid lacks stays at its default.
    /// </summary>
    private record Row(int Id, string Name, int ProductId, int StatusId, string Message);

    /// <summary>
    /// Matches the grid's JSON object, whose rows sit in a data array; the Web serializer defaults
    /// below make the name match ignore case.
    /// </summary>
    private record Grid(List<Row> Data);

    /// <summary>
    /// Unique GUID partner and shop IDs keep several accounts apart within one host. The returned
    /// account carries the Id the insert assigned, which the tests use in URLs and form fields.
    /// </summary>
    private Task<FnacDartyAccount> AddAccountAsync(string name, bool active = true) => factory.RunAsync(async services =>
    {
        var account = new FnacDartyAccount
        {
            Name = name, Active = active, StoreId = 1, PartnerId = Guid.NewGuid().ToString(), ShopId = Guid.NewGuid().ToString(), ApiKey = "key",
            ProductKey = ProductKey.Sku, ProductState = FnacDartyDefaults.ProductStateNew, CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow
        };
        await services.GetRequiredService<FnacDartyAccountService>().InsertAccountAsync(account);
        return account;
    });

    /// <summary>
    /// EnsureSuccessStatusCode turns a redirect or an error status into a test failure here, rather
    /// than a confusing JSON parse error. This matters because PostFormAsync does not follow
    /// redirects.
    /// </summary>
    private async Task<List<Row>> GridAsync(string url, params (string Name, string Value)[] fields)
    {
        var response = await factory.PostFormAsync(url, fields);
        response.EnsureSuccessStatusCode();
        // JsonSerializerDefaults.Web gives camel-case, case-insensitive property matching, so Id
        // binds to id and Data binds to data.
        return (await response.Content.ReadFromJsonAsync<Grid>(new JsonSerializerOptions(JsonSerializerDefaults.Web))).Data;
    }

    /// <summary>
    /// Reads through a new scope so the value comes from storage rather than from an instance held
    /// by the test. It returns null once the account is deleted, as checked further down.
    /// </summary>
    private Task<FnacDartyAccount> StoredAccountAsync(int id) =>
        factory.RunAsync(services => services.GetRequiredService<FnacDartyAccountService>().GetAccountByIdAsync(id));

    [Fact]
    public async Task Account_is_listed_edited_and_deleted()
    {
        var account = await AddAccountAsync("Listed shop");
        // The same account must appear in the grid and on its edit page before the failed edit is
        // tried.
        Assert.Contains(await GridAsync("/Admin/FnacDartyAccount/AccountList"), row => row.Id == account.Id && row.Name == "Listed shop");
        Assert.Contains("Listed shop", await factory.CreateClient().GetStringAsync($"/Admin/FnacDartyAccount/Edit/{account.Id}"));

        //the edit form posts the refund reason, whose values are hidden strings (empty here): the save stops there
        var edit = await factory.PostFormAsync("/Admin/FnacDartyAccount/Edit", ("Id", account.Id.ToString()), ("Name", "Renamed shop"),
            ("StoreId", "1"), ("PartnerId", account.PartnerId), ("ShopId", account.ShopId), ("HasApiKey", "true"), ("ProductState", "11"),
            ("VirtualCustomerEmail", "fnac@example.com"), ("DefaultCarrierCode", "COL"), ("RefundReason", ""), ("save", ""));
        // A refused save re-renders the form with status 200 instead of redirecting. The stored
        // name still being the old one shows that nothing was written.
        Assert.Equal(HttpStatusCode.OK, edit.StatusCode);
        Assert.Contains("The refund reason is invalid.", await edit.Content.ReadAsStringAsync());
        Assert.Equal("Listed shop", (await StoredAccountAsync(account.Id)).Name);

        // A delete redirects on success; the account is then gone both from storage and from the
        // grid.
        var delete = await factory.PostFormAsync($"/Admin/FnacDartyAccount/Delete/{account.Id}");
        Assert.Equal(HttpStatusCode.Redirect, delete.StatusCode);
        Assert.Null(await StoredAccountAsync(account.Id));
        Assert.DoesNotContain(await GridAsync("/Admin/FnacDartyAccount/AccountList"), row => row.Id == account.Id);
    }

    [Fact]
    public async Task Account_without_a_name_is_refused_with_its_message()
    {
        // A create with an empty name and otherwise valid fields, posted to an otherwise empty
        // host.
        var response = await factory.PostFormAsync("/Admin/FnacDartyAccount/Create", ("Name", ""), ("StoreId", "1"),
            ("PartnerId", Guid.NewGuid().ToString()), ("ShopId", Guid.NewGuid().ToString()), ("ApiKey", "key"), ("save", ""));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("The name is required.", await response.Content.ReadAsStringAsync());
        // This test's host starts with no accounts, so an empty grid proves the refused create
        // inserted nothing.
        Assert.Empty(await GridAsync("/Admin/FnacDartyAccount/AccountList"));
    }

    [Fact]
    public async Task Configuration_saves_valid_settings_and_refuses_zero_attempts()
    {
        (string, string)[] Form(string maxAttempts) => [("LogModeId", "10"), ("LogRetentionDays", "12"), ("PiiRetentionDays", "60"),
            ("MaxAttempts", maxAttempts), ("OffersPerRun", "123"), ("PriceStockPerRun", "456"), ("save", "")];
        // Loads settings in a fresh scope so the values come from the setting store, not from a
        // cached form model.
        Task<FnacDartyMarketplaceSettings> LoadAsync() =>
            factory.RunAsync(services => services.GetRequiredService<ISettingService>().LoadSettingAsync<FnacDartyMarketplaceSettings>());

        // A valid save redirects, and all five numeric fields round-trip, compared as one tuple:
        // 7, 123, 456, 12 and 60.
        var saved = await factory.PostFormAsync("/Admin/FnacDartyConfiguration/Configure", Form("7"));
        Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
        var settings = await LoadAsync();
        Assert.Equal((7, 123, 456, 12, 60), (settings.MaxAttempts, settings.OffersPerRun, settings.PriceStockPerRun, settings.LogRetentionDays, settings.PiiRetentionDays));

        // The same form with MaxAttempts set to 0 is refused with its message, and the stored
        // value stays at 7 from the previous save.
        var refused = await factory.PostFormAsync("/Admin/FnacDartyConfiguration/Configure", Form("0"));
        Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
        Assert.Contains("The maximum number of attempts must be at least 1.", await refused.Content.ReadAsStringAsync());
        Assert.Equal(7, (await LoadAsync()).MaxAttempts);
    }

    [Fact]
    public async Task Added_products_are_queued_pending_and_a_product_without_ean_is_not()
    {
        var account = await AddAccountAsync("Offer shop");

        // Repeating the SelectedProductIds field binds the three values as one list; products 1, 2
        // and 4 are submitted.
        var response = await factory.PostFormAsync("/Admin/FnacDartyOffer/AddProducts", ("AccountId", account.Id.ToString()),
            ("SelectedProductIds", "1"), ("SelectedProductIds", "2"), ("SelectedProductIds", "4"));

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        var offers = await GridAsync("/Admin/FnacDartyOffer/OfferList", ("AccountId", account.Id.ToString()));
        // Only products 1 and 2 get offers, and they are sorted because the grid's row order is
        // not what is being tested.
        Assert.Equal([1, 2], offers.Select(offer => offer.ProductId).Order());
        Assert.All(offers, offer => Assert.Equal((int)FnacDartyOfferStatus.Pending, offer.StatusId));

        //neither offer has a marketplace offer ID yet: the text search matches the product name and skips the empty ID
        Task<List<Row>> SearchAsync(string text) => GridAsync("/Admin/FnacDartyOffer/OfferList", ("AccountId", account.Id.ToString()), ("SearchText", text));
        // Of the two queued products only product 2 matches "Espresso", so the search goes by
        // product name.
        Assert.Equal([2], (await SearchAsync("Espresso")).Select(offer => offer.ProductId));
        Assert.Empty(await SearchAsync("no such product"));
        // The offer list page for the account renders the product name server-side as well.
        Assert.Contains("Espresso machine", await factory.CreateClient().GetStringAsync($"/Admin/FnacDartyOffer/List?accountId={account.Id}"));
    }

    [Fact]
    public async Task Log_search_returns_only_the_records_of_the_chosen_type_and_level()
    {
        var account = await AddAccountAsync("Log shop");
        // Writes two offer entries at different levels and one shipment entry, so both the type
        // filter and the level filter have something to exclude.
        await factory.RunAsync(async services =>
        {
            var logService = services.GetRequiredService<FnacDartyLogService>();
            await logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Error, "offer error");
            await logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Information, "offer info");
            await logService.LogAsync(account, FnacDartyLogType.Shipment, FnacDartyLogLevel.Error, "shipment error");
        });
        // A null level is sent as 0, which the first assertion shows the grid treats as no level
        // filter.
        Task<List<Row>> SearchAsync(FnacDartyLogType type, FnacDartyLogLevel? level = null) => GridAsync("/Admin/FnacDartyLog/LogList",
            ("AccountId", account.Id.ToString()), ("LogTypeId", ((int)type).ToString()), ("LogLevelId", ((int?)level ?? 0).ToString()));

        Assert.Equal(["offer error", "offer info"], (await SearchAsync(FnacDartyLogType.Offer)).Select(row => row.Message).Order());
        Assert.Equal(["offer error"], (await SearchAsync(FnacDartyLogType.Offer, FnacDartyLogLevel.Error)).Select(row => row.Message));
        Assert.Equal(["shipment error"], (await SearchAsync(FnacDartyLogType.Shipment)).Select(row => row.Message));
    }

    [Fact]
    public async Task Product_and_order_pages_show_the_panels_once_an_active_account_exists()
    {
        var client = factory.CreateClient();
        const string productPanel = "id=\"fnacdarty-product-panel\"", orderPanel = "id=\"fnacdarty-order-panel\"";

        // An inactive account hides the product panel, yet the order list still offers it in its
        // account selector, marked inactive.
        var account = await AddAccountAsync("Panel shop", active: false);
        Assert.DoesNotContain(productPanel, await client.GetStringAsync("/Admin/Product/Edit/1"));
        Assert.Contains("Panel shop (Fnac Market) - inactive</option>", await client.GetStringAsync("/Admin/FnacDartyOrder/List"));

        await factory.RunAsync(async services =>
        {
            // Reuses the account object from the insert, activates it, and links Fnac order
            // FNAC-ORDER-1 to store order 1 in the same scope.
            account.Active = true;
            await services.GetRequiredService<FnacDartyAccountService>().UpdateAccountAsync(account);
            await services.GetRequiredService<FnacDartyOrderService>().InsertAsync(new FnacDartyOrder
            {
                AccountId = account.Id, StoreId = 1, OrderId = 1, FnacOrderId = "FNAC-ORDER-1", CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow
            });
        });

        // Once the account is active, the product page shows the panel with the account name, and
        // order 1's page shows its linked Fnac order ID.
        var productPage = await client.GetStringAsync("/Admin/Product/Edit/1");
        Assert.Contains(productPanel, productPage);
        Assert.Contains("Panel shop", productPage);
        var orderPage = await client.GetStringAsync("/Admin/Order/Edit/1");
        Assert.Contains(orderPanel, orderPage);
        Assert.Contains("FNAC-ORDER-1", orderPage);
        // Order 2 has no Fnac record, so its page carries no order panel.
        Assert.DoesNotContain(orderPanel, await client.GetStringAsync("/Admin/Order/Edit/2"));
    }
}
