/*
 * Drives the plugin's order and offer jobs through the host's admin actions and checks the
 * records, logs and order notes they leave. The actions used are shipping, cancelling, deleting a
 * product, retrying an import and running a task. Each test creates and disposes its own
 * HostFactory, so checks such as a single entry in the whole log table see only what that test
 * produced. Helpers insert accounts and order records, each in a scope of its own. Where a job
 * goes on to a marketplace HTTP call, the test expects it to stop there. It then asserts on the
 * logged error naming the FnacDartyHttpClient method, which shows the job reached that call.
 */
using MelveVo.Plugin.Marketplace.FnacDarty;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using MelveVo.Plugin.Marketplace.FnacDarty.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Logging;
using Nop.Data;
using Nop.Services.Orders;

namespace FnacDarty.Tests;

/// <summary>
/// The offer and order jobs started by the store's actions and the orders page, up to their first hidden value
/// </summary>
public class JobsTests
{
    /// <summary>
    /// UploadShipments is on for every account. ImportOrders and RefundOnCancel are left at their
    /// defaults, and the tests that need them switch them on with an update.
    /// </summary>
    private static Task<FnacDartyAccount> AddAccountAsync(HostFactory factory) => factory.RunAsync(async services =>
    {
        var account = new FnacDartyAccount { Name = "Fnac", Active = true, StoreId = 1, PartnerId = "p", ShopId = "s", ApiKey = "k", UploadShipments = true, CreatedOnUtc = DateTime.UtcNow };
        await services.GetRequiredService<FnacDartyAccountService>().InsertAccountAsync(account);
        return account;
    });

    /// <summary>
    /// Inserts the record first so it has an Id, then adds lines whose OrderDetailId runs from 1 to
    /// the given count. For example, lines: 2 gives details 1 and 2.
    /// </summary>
    private static Task<FnacDartyOrder> AddRecordAsync(HostFactory factory, FnacDartyOrder record, int lines = 0) => factory.RunAsync(async services =>
    {
        var orderService = services.GetRequiredService<FnacDartyOrderService>();
        await orderService.InsertAsync(record);
        for (var line = 1; line <= lines; line++)
            await orderService.InsertLineAsync(new FnacDartyOrderLine { FnacDartyOrderId = record.Id, OrderDetailId = line });
        return record;
    });

    /// <summary>
    /// FirstOrDefault makes this return null when the record was deleted, which the retry test
    /// relies on.
    /// </summary>
    private static Task<FnacDartyOrder> GetRecordAsync(HostFactory factory, int id) =>
        factory.RunAsync(async services => (await services.GetRequiredService<FnacDartyOrderService>().GetByIdsAsync([id])).FirstOrDefault());

    [Fact]
    public async Task Shipping_an_imported_order_queues_its_marketplace_shipment()
    {
        using var factory = new HostFactory();
        var account = await AddAccountAsync(factory);
        // Starting at 3 attempts lets the test see that queuing the shipment resets the counter.
        var imported = await AddRecordAsync(factory, new FnacDartyOrder
        {
            AccountId = account.Id, FnacOrderId = "F1", OrderId = 1, ImportStatus = FnacDartyOrderImportStatus.Imported,
            ShipmentStatus = FnacDartyShipmentStatus.WaitingForShipment, ShipmentAttempts = 3
        });
        var notRequired = await AddRecordAsync(factory, new FnacDartyOrder
        {
            AccountId = account.Id, FnacOrderId = "F2", OrderId = 2, ImportStatus = FnacDartyOrderImportStatus.Imported,
            ShipmentStatus = FnacDartyShipmentStatus.NotRequired
        });

        // Responses are not checked; the effect on the Fnac records is.
        await factory.PostFormAsync("/Admin/Order/Ship/1", ("trackingNumber", "TRACK-1"));
        await factory.PostFormAsync("/Admin/Order/Ship/2", ("trackingNumber", "TRACK-2"));

        var queued = await GetRecordAsync(factory, imported.Id);
        // The shipped record moves from WaitingForShipment to Pending with 0 attempts, while the
        // record marked NotRequired keeps its status.
        Assert.Equal((FnacDartyShipmentStatus.Pending, 0), (queued.ShipmentStatus, queued.ShipmentAttempts));
        Assert.Equal(FnacDartyShipmentStatus.NotRequired, (await GetRecordAsync(factory, notRequired.Id)).ShipmentStatus);
    }

    [Fact]
    public async Task Retrying_an_import_deletes_failed_and_skipped_records_with_their_lines()
    {
        using var factory = new HostFactory();
        var account = await AddAccountAsync(factory);
        // The failed record has two lines and the imported one has one, so the line table shows
        // which records lost their lines.
        var failed = await AddRecordAsync(factory, new FnacDartyOrder { AccountId = account.Id, FnacOrderId = "F1", ImportStatus = FnacDartyOrderImportStatus.Failed }, lines: 2);
        var skipped = await AddRecordAsync(factory, new FnacDartyOrder { AccountId = account.Id, FnacOrderId = "F2", ImportStatus = FnacDartyOrderImportStatus.Skipped });
        var imported = await AddRecordAsync(factory, new FnacDartyOrder { AccountId = account.Id, FnacOrderId = "F3", OrderId = 1, ImportStatus = FnacDartyOrderImportStatus.Imported }, lines: 1);

        // All three records are selected, but only failed and skipped ones are meant to be
        // deleted.
        await factory.PostFormAsync("/Admin/FnacDartyOrder/RetryImport",
            ("selectedIds", failed.Id.ToString()), ("selectedIds", skipped.Id.ToString()), ("selectedIds", imported.Id.ToString()));

        Assert.Null(await GetRecordAsync(factory, failed.Id));
        Assert.Null(await GetRecordAsync(factory, skipped.Id));
        Assert.NotNull(await GetRecordAsync(factory, imported.Id));
        // Table is queried synchronously, so its list is wrapped in a completed task. The only
        // remaining line belongs to the imported record, so the failed record's two lines went
        // with it.
        var lines = await factory.RunAsync(services => Task.FromResult(services.GetRequiredService<IRepository<FnacDartyOrderLine>>().Table.ToList()));
        Assert.Equal([imported.Id], lines.Select(line => line.FnacDartyOrderId));
    }

    [Fact]
    public async Task Deleting_a_product_withdraws_its_offers_up_to_the_marketplace_request()
    {
        using var factory = new HostFactory();
        var account = await AddAccountAsync(factory);
        var offers = await factory.RunAsync(async services =>
        {
            var offerService = services.GetRequiredService<FnacDartyOfferService>();
            var result = new List<FnacDartyOffer>();
            // Three offers for product 4 with different statuses; only the Active one has a
            // marketplace offer ID.
            foreach (var (status, offerFnacId) in new[] { (FnacDartyOfferStatus.Active, "OF-1"), (FnacDartyOfferStatus.Submitted, null), (FnacDartyOfferStatus.Pending, null) })
            {
                // Deriving EAN and reference from the status name keeps the three offers distinct.
                var offer = new FnacDartyOffer { AccountId = account.Id, ProductId = 4, Ean = "E" + status, Reference = "R" + status, Status = status, OfferFnacId = offerFnacId };
                await offerService.InsertOfferAsync(offer);
                result.Add(offer);
            }
            return result;
        });

        await factory.PostFormAsync("/Admin/Product/Delete/4");

        await factory.RunAsync(async services =>
        {
            var offerService = services.GetRequiredService<FnacDartyOfferService>();
            var (online, submitted, pending) = (await offerService.GetOfferByIdAsync(offers[0].Id),
                await offerService.GetOfferByIdAsync(offers[1].Id), await offerService.GetOfferByIdAsync(offers[2].Id));
            // The Submitted offer becomes Removed, and the Pending one is left as is. The Active
            // offer, which has a marketplace ID, keeps its status because its withdrawal request
            // does not get through.
            Assert.Equal(FnacDartyOfferStatus.Active, online.Status);
            Assert.Equal(FnacDartyOfferStatus.Removed, submitted.Status);
            Assert.Equal(FnacDartyOfferStatus.Pending, pending.Status);

            //the withdrawal stops at the marketplace request, whose element names are hidden strings
            var error = Assert.Single(services.GetRequiredService<IRepository<NopLogEntry>>().Table);
            // The test host starts with an empty store log, so the single entry must be the failed
            // withdrawal. It names the product and the UpdateOffersAsync call.
            Assert.Contains("deleted product 4", error.ShortMessage);
            Assert.Contains(nameof(FnacDartyHttpClient.UpdateOffersAsync), error.FullMessage);
        });
    }

    [Fact]
    public async Task Upload_run_withdraws_an_uploaded_offer_whose_product_was_deleted()
    {
        using var factory = new HostFactory();
        var account = await AddAccountAsync(factory);
        // An offer in Error that already carries a marketplace ID is one that was uploaded before.
        // Its product is deleted before the run.
        var offer = new FnacDartyOffer { AccountId = account.Id, ProductId = 4, Ean = "E", Reference = "R", Status = FnacDartyOfferStatus.Error, OfferFnacId = "OF-1" };
        await factory.RunAsync(services => services.GetRequiredService<FnacDartyOfferService>().InsertOfferAsync(offer));
        await factory.PostFormAsync("/Admin/Product/Delete/4");

        // runButtonName picks which job RunTask starts, here the offer upload.
        await factory.PostFormAsync("/Admin/FnacDartyConfiguration/RunTask", ("runButtonName", "UploadOffers"));

        //the removal is sent, and stops at the marketplace request, whose element names are hidden strings
        var errors = await factory.RunAsync(services => services.GetRequiredService<FnacDartyLogService>()
            .SearchLogsAsync(logTypeId: (int)FnacDartyLogType.Offer, logLevelId: (int)FnacDartyLogLevel.Error));
        // Exactly one offer error is logged, and its details name UpdateOffersAsync, showing the
        // run tried to send the removal.
        Assert.Contains(nameof(FnacDartyHttpClient.UpdateOffersAsync), Assert.Single(errors).Details);
        // The offer is not left Active even though the request failed.
        Assert.NotEqual(FnacDartyOfferStatus.Active, (await factory.RunAsync(services =>
            services.GetRequiredService<FnacDartyOfferService>().GetOfferByIdAsync(offer.Id))).Status);
    }

    [Fact]
    public async Task Import_run_reaches_the_marketplace_request_for_each_importing_account()
    {
        using var factory = new HostFactory();
        var importing = await AddAccountAsync(factory);
        // A second account that keeps ImportOrders off, so the run must skip it.
        var notImporting = await AddAccountAsync(factory);
        await factory.RunAsync(services =>
        {
            importing.ImportOrders = true;
            return services.GetRequiredService<FnacDartyAccountService>().UpdateAccountAsync(importing);
        });

        await factory.PostFormAsync("/Admin/FnacDartyConfiguration/RunTask", ("runButtonName", "ImportOrders"));

        //the run stops at the authentication request, whose element name is a hidden string
        var errors = await factory.RunAsync(services => services.GetRequiredService<FnacDartyLogService>()
            .SearchLogsAsync(logTypeId: (int)FnacDartyLogType.OrderImport, logLevelId: (int)FnacDartyLogLevel.Error));
        // A single error that belongs to the importing account shows the run skipped the other
        // account before any request.
        var error = Assert.Single(errors);
        Assert.Equal(importing.Id, error.AccountId);
        Assert.Contains(nameof(FnacDartyHttpClient.AuthenticateAsync), error.Details);
    }

    [Fact]
    public async Task Cancelling_an_imported_order_refunds_it_or_leaves_the_refund_to_the_seller()
    {
        using var factory = new HostFactory();
        // Two accounts that differ only in RefundOnCancel, which is switched on just for the
        // first.
        var refunding = await AddAccountAsync(factory);
        var manual = await AddAccountAsync(factory);
        await factory.RunAsync(services =>
        {
            refunding.RefundOnCancel = true;
            return services.GetRequiredService<FnacDartyAccountService>().UpdateAccountAsync(refunding);
        });
        // Store order 1 goes to the refunding account and order 2 to the manual one. The
        // FnacOrderId is derived from it, for example F1.
        foreach (var (account, orderId) in new[] { (refunding, 1), (manual, 2) })
        {
            var record = await AddRecordAsync(factory, new FnacDartyOrder
            {
                AccountId = account.Id, FnacOrderId = "F" + orderId, OrderId = orderId, ImportStatus = FnacDartyOrderImportStatus.Imported,
                ShipmentStatus = FnacDartyShipmentStatus.WaitingForShipment
            });
            // One line per record, in the to-ship state, whose OrderItemId equals the store order
            // Id.
            await factory.RunAsync(services => services.GetRequiredService<FnacDartyOrderService>().InsertLineAsync(new FnacDartyOrderLine
            {
                FnacDartyOrderId = record.Id, OrderDetailId = 1, OrderItemId = orderId, FnacState = FnacDartyDefaults.LineStateToShip
            }));
            await factory.PostFormAsync($"/Admin/Order/Cancel/{orderId}");
            // Either way, cancelling the store order ends the marketplace shipment as NotRequired.
            Assert.Equal(FnacDartyShipmentStatus.NotRequired, (await GetRecordAsync(factory, record.Id)).ShipmentStatus);
        }

        await factory.RunAsync(async services =>
        {
            // For the manual account, order 2 gets a note telling that the refund is left to the
            // seller.
            var notes = await services.GetRequiredService<IOrderService>().GetOrderNotesByOrderIdAsync(2);
            Assert.Contains(notes, note => note.Note.Contains("refunded by the seller on the Fnac backoffice"));

            //the refund stops at the marketplace request, whose element names are hidden strings
            var error = Assert.Single(services.GetRequiredService<IRepository<NopLogEntry>>().Table);
            // Only order 1 tries a refund, and it logs one error at UpdateOrdersAsync. The single
            // log entry also shows that order 2 logged nothing.
            Assert.Contains("refunding order 1", error.ShortMessage);
            Assert.Contains(nameof(FnacDartyHttpClient.UpdateOrdersAsync), error.FullMessage);
        });
    }
}
