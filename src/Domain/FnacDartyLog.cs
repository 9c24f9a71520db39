/*
 * One log record tied to an account and a store. LogType and LogLevel are kept as int ids behind
 * casting enum properties, next to plain order and product ids, a SKU, a message, details and its
 * creation time.
 */
using System;
using Nop.Core;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Domain;

public class FnacDartyLog : BaseEntity
{
    public int AccountId { get; set; }

    public int StoreId { get; set; }

    public int LogTypeId { get; set; }

    public FnacDartyLogType LogType
    {
        get => (FnacDartyLogType)LogTypeId;
        set => LogTypeId = (int)value;
    }

    public int LogLevelId { get; set; }

    public FnacDartyLogLevel LogLevel
    {
        get => (FnacDartyLogLevel)LogLevelId;
        set => LogLevelId = (int)value;
    }

    public int OrderId { get; set; }

    public int ProductId { get; set; }

    public string Sku { get; set; }

    public string Message { get; set; }

    public string Details { get; set; }

    public DateTime CreatedOnUtc { get; set; }
}
