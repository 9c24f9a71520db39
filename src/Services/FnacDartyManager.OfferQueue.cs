/*
 * Builds and maintains the local offer queue. A product is turned into one offer row for the
 * product itself or one row per attribute combination, keyed by EAN and reference.
 * SaveOfferRowAsync keeps EANs and references unique within an account and decides how an existing
 * row is reset when it is requeued. Automatic runs take a batch of product ids per account and
 * enqueue them without requeuing. When a product yields no offer, they store a skipped-product
 * marker row, which a later successful enqueue deletes again. FailOfferAsync and SkipOfferAsync
 * record failed and skipped offers, with retry scheduling and a move to Abandoned once the attempt
 * limit is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Services
{
    /// <summary>
    /// Coordinates offer queue processing and integration operations
    /// </summary>
    public partial class FnacDartyManager
    {
        #region Methods

        /// <summary>
        /// The marker is a Skipped row at combination 0 whose EAN and reference are both the prefix
        /// followed by the product id, with the errors joined by " | " in LastError. Nothing is
        /// inserted if the product already has a combination 0 row or the marker value is taken, so
        /// repeated runs never duplicate it.
        /// </summary>
        protected virtual async Task SaveSkippedProductMarkerAsync(FnacDartyAccount account, Product product, IList<string> errors)
        {
            var marker = $"{FnacDartyDefaults.SkippedProductMarkerPrefix}{product.Id}";
            if (await _offerService.GetOfferAsync(account.Id, product.Id, 0) != null ||
                await _offerService.GetOfferByEanAsync(account.Id, marker) != null ||
                await _offerService.GetOfferByReferenceAsync(account.Id, marker) != null)
            {
                return;
            }

            var utcNow = DateTime.UtcNow;
            await _offerService.InsertOfferAsync(new FnacDartyOffer
            {
                AccountId = account.Id,
                ProductId = product.Id,
                CombinationId = 0,
                Ean = marker,
                Reference = marker,
                Status = FnacDartyOfferStatus.Skipped,
                LastError = CommonHelper.EnsureMaximumLength(string.Join(" | ", errors) + " / Set an EAN on the product or on each attribute combination.", 4000),
                CreatedOnUtc = utcNow,
                UpdatedOnUtc = utcNow
            });
        }

        /// <summary>
        /// Deletes the combination 0 row only when it is a marker, so a real product-level offer is
        /// kept.
        /// </summary>
        protected virtual async Task DeleteSkippedProductMarkerAsync(FnacDartyAccount account, int productId)
        {
            var marker = await _offerService.GetOfferAsync(account.Id, productId, 0);
            if (IsSkippedProductMarker(marker))
            {
                await _offerService.DeleteOfferAsync(marker);
            }
        }

        /// <summary>
        /// Returns either the saved offer or an error message, never both. A new row needs both its
        /// EAN and its reference to be unused within the account. Only an existing row's EAN can
        /// change, and its reference is never updated here.
        /// </summary>
        protected virtual async Task<(FnacDartyOffer Offer, string Error)> SaveOfferRowAsync(
            FnacDartyAccount account,
            int productId,
            int combinationId,
            string ean,
            string reference,
            bool requeue)
        {
            var utcNow = DateTime.UtcNow;
            var offer = await _offerService.GetOfferAsync(account.Id, productId, combinationId);
            if (offer == null)
            {
                var eanOwner = await _offerService.GetOfferByEanAsync(account.Id, ean);
                if (eanOwner != null)
                {
                    return (null, $"EAN {ean} already assigned to offer {GetOfferText(eanOwner)}");
                }

                var referenceOwner = await _offerService.GetOfferByReferenceAsync(account.Id, reference);
                if (referenceOwner != null)
                {
                    return (null, $"Reference {reference} already assigned to offer {GetOfferText(referenceOwner)}");
                }

                offer = new FnacDartyOffer
                {
                    AccountId = account.Id,
                    ProductId = productId,
                    CombinationId = combinationId,
                    Ean = ean,
                    Reference = reference,
                    Status = FnacDartyOfferStatus.Pending,
                    CreatedOnUtc = utcNow,
                    UpdatedOnUtc = utcNow
                };
                await _offerService.InsertOfferAsync(offer);
                return (offer, null);
            }

            var updated = false;
            // The EAN may only change while the offer has not been offered on FnacDarty, and the
            // new EAN must not belong to another row. Once the offer is live, the stored EAN is
            // kept.
            if (!IsOfferedOnFnacDarty(offer) && !string.Equals(offer.Ean, ean, StringComparison.InvariantCultureIgnoreCase))
            {
                var eanOwner = await _offerService.GetOfferByEanAsync(account.Id, ean);
                if (eanOwner != null && eanOwner.Id != offer.Id)
                {
                    return (null, $"EAN {ean} already assigned to offer {GetOfferText(eanOwner)}");
                }

                offer.Ean = ean;
                updated = true;
            }

            // When requeuing, an Active row keeps its status and only loses its hash and submit
            // date. Any other status except Submitted returns to Pending with a clean retry state.
            // A Submitted row is left alone so that its in-flight submission is not disturbed.
            if (requeue && offer.Status == FnacDartyOfferStatus.Active)
            {
                offer.DataHash = null;
                offer.SubmittedOnUtc = null;
                updated = true;
            }
            else if (requeue && offer.Status != FnacDartyOfferStatus.Submitted)
            {
                offer.Status = FnacDartyOfferStatus.Pending;
                offer.Attempts = 0;
                offer.NextAttemptOnUtc = null;
                offer.LastError = null;
                updated = true;
            }

            if (updated)
            {
                // Saved only if the EAN or the queue state actually changed.
                await _offerService.UpdateOfferAsync(offer);
            }

            return (offer, null);
        }

        protected virtual async Task<(IList<FnacDartyOffer> Offers, IList<string> Errors)> EnqueueProductAsync(
            FnacDartyAccount account,
            Product product,
            bool requeue)
        {
            var offers = new List<FnacDartyOffer>();
            var errors = new List<string>();

            // Eligibility is checked first, and the message tolerates a null product through the
            // null-conditional operators.
            var ineligibilityReason = await GetIneligibilityReasonAsync(account, product);
            if (!string.IsNullOrEmpty(ineligibilityReason))
            {
                errors.Add($"Product {product?.Name} (#{product?.Id}) is not eligible for offering on FNAC Darty: {ineligibilityReason}");
                return (offers, errors);
            }

            var productFullName = $"Product {product.Name} (#{product.Id})";
            var combinations = await _productAttributeService.GetAllProductAttributeCombinationsAsync(product.Id);
            // A product without combinations gets a single row at combination 0, built from the
            // product-level EAN.
            if (!combinations.Any())
            {
                var ean = _offerBuilder.GetEan(product, null);
                if (string.IsNullOrEmpty(ean))
                {
                    // The message tells apart a product with no Gtin at all from one whose Gtin
                    // GetEan does not accept.
                    errors.Add(string.IsNullOrWhiteSpace(product.Gtin)
                        ? productFullName + " has no product level EAN."
                        : productFullName + " has product level Gtin '" + product.Gtin + "' but it is not a valid EAN.");
                    return (offers, errors);
                }

                var reference = _offerBuilder.GetReference(account, product, null);
                if (string.IsNullOrEmpty(reference))
                {
                    errors.Add(productFullName + " has no reference. Enable the product SKU field or the template field " + account.ProductKey + ".");
                    return (offers, errors);
                }

                // The marker is deleted before saving. Otherwise SaveOfferRowAsync would look up
                // (account, product, 0), find the marker and treat it as the existing offer.
                await DeleteSkippedProductMarkerAsync(account, product.Id);
                var (offer, saveError) = await SaveOfferRowAsync(account, product.Id, 0, ean, reference, requeue);
                if (offer == null)
                    errors.Add(productFullName + " - " + saveError);
                else
                    offers.Add(offer);

                return (offers, errors);
            }

            // Once combinations exist, the product is rejected with nothing saved unless at least
            // one combination yields an EAN.
            if (!combinations.Any(combination => !string.IsNullOrEmpty(_offerBuilder.GetEan(product, combination))))
            {
                errors.Add(productFullName + " - no EAN matched variant. Open product > All combinations and set EAN/Gtin (suggestions are computed from product GTIN).");
                return (offers, errors);
            }

            // The marker is removed as soon as one combination has an EAN, even if every save
            // below then fails.
            await DeleteSkippedProductMarkerAsync(account, product.Id);
            // A combination without an EAN or reference adds an error and is skipped while the
            // others are still saved. The result can therefore hold both offers and errors.
            foreach (var combination in combinations)
            {
                var ean = _offerBuilder.GetEan(product, combination);
                if (string.IsNullOrEmpty(ean))
                {
                    errors.Add(productFullName + " - combination #" + combination.Id + " has no EAN.");
                    continue;
                }

                var reference = _offerBuilder.GetReference(account, product, combination);
                if (string.IsNullOrEmpty(reference))
                {
                    errors.Add(productFullName + " - combination #" + combination.Id + " has no reference. Enable the product SKU field or the template field " + account.ProductKey + ".");
                    continue;
                }

                var (offer, saveError) = await SaveOfferRowAsync(account, product.Id, combination.Id, ean, reference, requeue);
                if (offer == null)
                    errors.Add(productFullName + " - combination #" + combination.Id + " - " + saveError);
                else
                    offers.Add(offer);
            }

            return (offers, errors);
        }

        protected virtual async Task EnqueueAutomaticAsync(FnacDartyAccount account)
        {
            // Takes at most AutoEnqueuePerRun product ids for this account per run.
            var productIds = await _offerService.GetProductIdsToListAsync(account, FnacDartyDefaults.AutoEnqueuePerRun);
            if (!productIds.Any())
            {
                return;
            }

            var queued = 0;
            var errors = new List<string>();
            foreach (var product in await _productService.GetProductsByIdsAsync(productIds.ToArray()))
            {
                // Without requeue, existing rows keep their queue state and can only have their
                // EAN updated.
                var (offers, enqueueErrors) = await EnqueueProductAsync(account, product, false);
                queued += offers.Any() ? 1 : 0;
                errors.AddRange(enqueueErrors);

                // The marker is stored only when the product produced no offer at all. A product
                // with only some valid combinations gets no marker.
                if (!offers.Any())
                {
                    await SaveSkippedProductMarkerAsync(account, product, enqueueErrors);
                }
            }

            // One summary entry is written per run that had products: a warning with the error
            // lines if there were any errors, otherwise an information entry.
            await _logService.LogAsync(account, FnacDartyLogType.Offer,
                errors.Any() ? FnacDartyLogLevel.Warning : FnacDartyLogLevel.Information,
                $"Automatically queued {queued} product(s) for FNAC Darty offers" + (errors.Any() ? $" ({errors.Count} product(s) skipped with errors)." : string.Empty),
                errors.Any() ? string.Join(Environment.NewLine, errors) : null);
        }

        protected virtual async Task FailOfferAsync(FnacDartyAccount account, FnacDartyOffer offer, string error, string details, bool log = true)
        {
            // MaxAttempts is raised to at least 1. With MaxAttempts 3, attempts 1 and 2 become
            // Error with a retry at now plus GetRetryDelay(attempts), and attempt 3 becomes
            // Abandoned. A setting of 0 abandons the offer on its first failure.
            var maxAttempts = Math.Max(1, (await LoadSettingsAsync()).MaxAttempts);
            offer.Attempts++;
            offer.LastError = CommonHelper.EnsureMaximumLength(error, 4000);
            // The offer is detached from its batch, so batch result processing no longer picks it
            // up.
            offer.BatchId = null;
            offer.BatchSentOnUtc = null;

            if (offer.Attempts >= maxAttempts)
            {
                offer.Status = FnacDartyOfferStatus.Abandoned;
                offer.NextAttemptOnUtc = null;
            }
            else
            {
                offer.Status = FnacDartyOfferStatus.Error;
                offer.NextAttemptOnUtc = DateTime.UtcNow.Add(GetRetryDelay(offer.Attempts));
            }

            await _offerService.UpdateOfferAsync(offer);
            if (log)
            {
                await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Error,
                    $"Offer {GetOfferText(offer)} failed, attempt {offer.Attempts}/{maxAttempts}: {error}", details,
                    productId: offer.ProductId, ean: offer.Ean);
            }
        }

        /// <summary>
        /// Marks the offer Skipped with no retry scheduled and its attempt count unchanged, and
        /// always writes a warning log entry.
        /// </summary>
        protected virtual async Task SkipOfferAsync(FnacDartyAccount account, FnacDartyOffer offer, string reason)
        {
            offer.Status = FnacDartyOfferStatus.Skipped;
            offer.LastError = CommonHelper.EnsureMaximumLength(reason, 4000);
            offer.NextAttemptOnUtc = null;
            await _offerService.UpdateOfferAsync(offer);
            await _logService.LogAsync(account, FnacDartyLogType.Offer, FnacDartyLogLevel.Warning,
                $"Offer {GetOfferText(offer)} skipped: {reason}", productId: offer.ProductId, ean: offer.Ean);
        }

        #endregion
    }
}
