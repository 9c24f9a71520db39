/*
 * Tests the service queries that the offer and order jobs depend on, calling the services directly
 * inside one scope per test. All tests in the class share one HostFactory through IClassFixture,
 * so data written by one test stays for the next. To cope with that, each test creates its own
 * account and filters by its Id, and the account ordering test first deletes every account.
 * Timestamps are set relative to the static Now so that due and not-yet-due retries fall on known
 * sides of the cutoff passed to the services.
 */
using MelveVo.Plugin.Marketplace.FnacDarty;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using MelveVo.Plugin.Marketplace.FnacDarty.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Data;
using Nop.Services.Configuration;

namespace FnacDarty.Tests;

/// <summary>
/// The rules of the plugin's services that the offer and order jobs rest on
/// </summary>
public class ServicesTests(HostFactory factory) : IClassFixture<HostFactory>
{
    /// <summary>
    /// Captured once for the whole class; each test passes it as the service's current time, and
    /// offers due for retry are set before or after it.
    /// </summary>
    private static readonly DateTime Now = DateTime.UtcNow;

    /// <summary>
    /// AddAsync lets the insert method be used as an expression that returns the inserted entity.
    /// </summary>
    private Task<FnacDartyAccount> AddAccountAsync(IServiceProvider services, string name = "Shop", bool active = true, int displayOrder = 0) =>
        AddAsync(services.GetRequiredService<FnacDartyAccountService>().InsertAccountAsync,
            new FnacDartyAccount { Name = name, Active = active, DisplayOrder = displayOrder, StoreId = 1, PartnerId = "p", ShopId = "s", ApiKey = "k" });

    private static async Task<T> AddAsync<T>(Func<T, Task> insert, T entity)
    {
        await insert(entity);
        return entity;
    }

    /// <summary>
    /// Every offer gets a fresh GUID EAN and reference to stay unique across the shared host.
    /// Attempts starts at 2 so the retry test can see it reset.
    /// </summary>
    private static async Task<IList<FnacDartyOffer>> AddOffersAsync(IServiceProvider services, int accountId, params (FnacDartyOfferStatus Status, string BatchId, DateTime? NextAttempt)[] offers)
    {
        var offerService = services.GetRequiredService<FnacDartyOfferService>();
        var result = new List<FnacDartyOffer>();
        foreach (var (status, batchId, nextAttempt) in offers)
            result.Add(await AddAsync(offerService.InsertOfferAsync, new FnacDartyOffer
            {
                AccountId = accountId, ProductId = 1, Ean = Guid.NewGuid().ToString(), Reference = Guid.NewGuid().ToString(),
                Status = status, BatchId = batchId, NextAttemptOnUtc = nextAttempt, Attempts = 2
            }));

        return result;
    }

    [Fact]
    public Task Upload_takes_pending_offers_and_errors_due_for_retry() => factory.RunAsync(async services =>
    {
        var account = await AddAccountAsync(services);
        var offers = await AddOffersAsync(services, account.Id,
            (FnacDartyOfferStatus.Pending, null, null),
            (FnacDartyOfferStatus.Error, null, Now.AddMinutes(-1)),
            (FnacDartyOfferStatus.Error, null, Now.AddHours(1)),
            (FnacDartyOfferStatus.Pending, "batch-1", null),
            (FnacDartyOfferStatus.Active, null, null),
            (FnacDartyOfferStatus.Abandoned, null, null));

        // With a limit of 10, only the pending offer without a batch and the error whose retry
        // time has passed are returned, in insert order. The other four are excluded: the retry
        // still an hour ahead, the pending offer in batch-1, the Active one and the Abandoned one.
        var toUpload = await services.GetRequiredService<FnacDartyOfferService>().GetOffersToUploadAsync(account.Id, Now, 10);

        Assert.Equal([offers[0].Id, offers[1].Id], toUpload.Select(offer => offer.Id));
    });

    [Fact]
    public Task Price_and_stock_pass_pages_through_active_offers_without_batch() => factory.RunAsync(async services =>
    {
        var account = await AddAccountAsync(services);
        var offers = await AddOffersAsync(services, account.Id,
            (FnacDartyOfferStatus.Active, null, null),
            (FnacDartyOfferStatus.Active, null, null),
            (FnacDartyOfferStatus.Active, "batch-2", null),
            (FnacDartyOfferStatus.Pending, null, null),
            (FnacDartyOfferStatus.Active, null, null));
        var offerService = services.GetRequiredService<FnacDartyOfferService>();

        // Pages go by Id: after Id 0 with size 1, then after the last Id of that page. For
        // example, the first page returns offers[0], and the next page skips the batch-2 offer and
        // the pending one to return offers[1] and offers[4].
        var firstPage = await offerService.GetPriceStockOffersAsync(account.Id, 0, 1);
        var nextPage = await offerService.GetPriceStockOffersAsync(account.Id, firstPage.Last().Id, 10);

        Assert.Equal([offers[0].Id], firstPage.Select(offer => offer.Id));
        Assert.Equal([offers[1].Id, offers[4].Id], nextPage.Select(offer => offer.Id));
    });

    [Fact]
    public Task Retry_requeues_failed_and_abandoned_offers_only() => factory.RunAsync(async services =>
    {
        var account = await AddAccountAsync(services);
        var offers = await AddOffersAsync(services, account.Id,
            (FnacDartyOfferStatus.Error, null, Now.AddHours(1)),
            (FnacDartyOfferStatus.Abandoned, null, null),
            (FnacDartyOfferStatus.Active, null, null));
        var offerService = services.GetRequiredService<FnacDartyOfferService>();

        // The error and abandoned offers are requeued, so the count is 2; the Active offer is not
        // counted.
        Assert.Equal(2, await offerService.RetryFailedOffersAsync(account.Id));

        var toUpload = await offerService.GetOffersToUploadAsync(account.Id, Now, 10);
        Assert.Equal([offers[0].Id, offers[1].Id], toUpload.Select(offer => offer.Id));
        // Both requeued offers are uploadable at Now, including the one whose retry was an hour
        // away, and their attempts drop from 2 to 0.
        Assert.All(toUpload, offer => Assert.Equal(0, offer.Attempts));
        Assert.Equal(FnacDartyOfferStatus.Active, (await offerService.GetOfferByIdAsync(offers[2].Id)).Status);
    });

    [Fact]
    public Task Accounts_are_listed_in_display_order_and_active_ones_alone_run() => factory.RunAsync(async services =>
    {
        var accountService = services.GetRequiredService<FnacDartyAccountService>();
        // Clears accounts left by other tests in the shared host so the full list holds only the
        // three below.
        foreach (var existing in await accountService.GetAllAccountsAsync())
            await accountService.DeleteAccountAsync(existing);
        var second = await AddAccountAsync(services, "B", displayOrder: 1);
        var first = await AddAccountAsync(services, "A", displayOrder: 1);
        var inactive = await AddAccountAsync(services, "C", active: false, displayOrder: 0);

        // Sorting is by DisplayOrder, then name. C has 0 and comes first. A comes before B
        // although B was inserted first, so equal display orders are not broken by Id.
        Assert.Equal([inactive.Id, first.Id, second.Id], (await accountService.GetAllAccountsAsync()).Select(account => account.Id));
        // Passing true keeps only active accounts.
        Assert.Equal([first.Id, second.Id], (await accountService.GetAllAccountsAsync(true)).Select(account => account.Id));

        // An API key of whitespace counts as missing credentials, and a null account has none
        // either.
        first.ApiKey = " ";
        Assert.False(FnacDartyAccountService.HasCredentials(first));
        Assert.True(FnacDartyAccountService.HasCredentials(second));
        Assert.False(FnacDartyAccountService.HasCredentials(null));
    });

    [Fact]
    public Task Shipments_are_sent_for_imported_orders_pending_or_due_for_retry() => factory.RunAsync(async services =>
    {
        var account = await AddAccountAsync(services);
        var orderService = services.GetRequiredService<FnacDartyOrderService>();
        var records = new List<FnacDartyOrder>();
        foreach (var (import, shipment, orderId, next) in new (FnacDartyOrderImportStatus, FnacDartyShipmentStatus, int, DateTime?)[]
        {
            (FnacDartyOrderImportStatus.Imported, FnacDartyShipmentStatus.Pending, 1, null),
            (FnacDartyOrderImportStatus.Imported, FnacDartyShipmentStatus.Failed, 1, Now.AddMinutes(-5)),
            (FnacDartyOrderImportStatus.Imported, FnacDartyShipmentStatus.Failed, 1, Now.AddMinutes(5)),
            (FnacDartyOrderImportStatus.Imported, FnacDartyShipmentStatus.Shipped, 1, null),
            (FnacDartyOrderImportStatus.Accepted, FnacDartyShipmentStatus.Pending, 0, null)
        })
            records.Add(await AddAsync(orderService.InsertAsync, new FnacDartyOrder
            {
                AccountId = account.Id, FnacOrderId = Guid.NewGuid().ToString(), OrderId = orderId,
                ImportStatus = import, ShipmentStatus = shipment, NextShipmentAttemptOnUtc = next
            }));

        // Only imported records that are pending, or failed with a retry time already past, are
        // sent. The failed one due in five minutes, the shipped one and the merely Accepted one
        // are not.
        var toShip = await orderService.GetOrdersForShipmentAsync(account.Id, Now, 10);

        Assert.Equal([records[0].Id, records[1].Id], toShip.Select(record => record.Id));
    });

    [Fact]
    public Task Order_records_are_found_by_marketplace_id_and_deleted_with_their_lines() => factory.RunAsync(async services =>
    {
        var account = await AddAccountAsync(services);
        var orderService = services.GetRequiredService<FnacDartyOrderService>();
        var record = await AddAsync(orderService.InsertAsync, new FnacDartyOrder { AccountId = account.Id, FnacOrderId = "FNAC-42" });
        await orderService.InsertLineAsync(new FnacDartyOrderLine { FnacDartyOrderId = record.Id, OrderDetailId = 2 });
        await orderService.InsertLineAsync(new FnacDartyOrderLine { FnacDartyOrderId = record.Id, OrderDetailId = 1 });

        // The search trims and ignores case: " FNAC-42 " finds the record, and the returned
        // dictionary answers the lowercase key. "other" matches nothing.
        var found = await orderService.GetByFnacOrderIdsAsync(account.Id, [" FNAC-42 ", "other"]);
        Assert.Equal(record.Id, found["fnac-42"].Id);
        // The lines come back ordered by OrderDetailId, 1 then 2, though they were inserted as 2
        // then 1.
        Assert.Equal([1, 2], (await orderService.GetLinesAsync(record.Id)).Select(line => line.OrderDetailId));

        // Deleting the record also removes its lines, checked below directly on the line table.
        await orderService.DeleteAsync(record);

        Assert.Empty(await orderService.GetByIdsAsync([record.Id]));
        Assert.DoesNotContain(services.GetRequiredService<IRepository<FnacDartyOrderLine>>().Table, line => line.FnacDartyOrderId == record.Id);
    });

    [Fact]
    public Task Log_keeps_entries_of_the_configured_level_and_finds_them_by_filter() => factory.RunAsync(async services =>
    {
        var account = await AddAccountAsync(services);
        var logService = services.GetRequiredService<FnacDartyLogService>();
        var settingService = services.GetRequiredService<ISettingService>();
        var settings = await settingService.LoadSettingAsync<FnacDartyMarketplaceSettings>();
        // With WarningsAndErrors the Information entry below is not kept. The setting is saved, so
        // it stays for later tests in the shared host.
        settings.LogModeId = (int)FnacDartyLogMode.WarningsAndErrors;
        await settingService.SaveSettingAsync(settings);

        await logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Information, "skipped");
        await logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Error, "offer failed", "x", productId: 3, ean: "4006381333931");
        await logService.LogAsync(account, FnacDartyLogType.Shipment, FnacDartyLogLevel.Warning, "late shipment", orderId: 7);
        // An entry with no account is kept but falls outside the account filter below.
        await logService.LogAsync(null, FnacDartyLogType.Offer, FnacDartyLogLevel.Error, "no account");

        var offers = await logService.SearchLogsAsync(accountId: account.Id, logTypeId: (int)FnacDartyLogType.Offer);
        Assert.Equal(["offer failed"], offers.Select(log => log.Message));
        // The EAN given to the log call is returned in the Sku field.
        Assert.Equal("4006381333931", offers[0].Sku);
        Assert.Equal(1, await logService.CountByOrderAsync(7));
        Assert.Equal(["late shipment"], (await logService.SearchLogsAsync(accountId: account.Id, searchText: "late")).Select(log => log.Message));

        // A cutoff one second ahead removes every entry written so far.
        await logService.DeleteOlderThanAsync(DateTime.UtcNow.AddSeconds(1));
        Assert.Empty(await logService.SearchLogsAsync(accountId: account.Id));
    });
}
