/*
 * Tracks one product or combination offered under an account. It holds its EAN, reference and
 * marketplace ids, a status kept as an int id, batch submission data, a data hash with the last
 * price and stock, and retry counters with error and timestamps.
 */
using System;
using Nop.Core;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Domain;

public class FnacDartyOffer : BaseEntity
{
    public int AccountId { get; set; }

    public int ProductId { get; set; }

    public int CombinationId { get; set; }

    public string Ean { get; set; }

    public string Reference { get; set; }

    public string OfferFnacId { get; set; }

    public string ProductFnacId { get; set; }

    public string ProductUrl { get; set; }

    public int StatusId { get; set; }

    /// <summary>
    /// Reading Status casts StatusId without checking it, and assigning Status overwrites StatusId.
    /// </summary>
    public FnacDartyOfferStatus Status
    {
        get => (FnacDartyOfferStatus)StatusId;
        set => StatusId = (int)value;
    }

    public string BatchId { get; set; }

    public DateTime? BatchSentOnUtc { get; set; }

    public string DataHash { get; set; }

    public decimal? LastPrice { get; set; }

    public int? LastStock { get; set; }

    public string LastError { get; set; }

    public int Attempts { get; set; }

    public DateTime? NextAttemptOnUtc { get; set; }

    public DateTime? SubmittedOnUtc { get; set; }

    public DateTime? LastStatusCheckUtc { get; set; }

    public DateTime CreatedOnUtc { get; set; }

    public DateTime UpdatedOnUtc { get; set; }
}
