/*
 * Maps each plugin entity type to the table name the data layer should use for it, through the
 * INameCompatibility contract.
 */
using System;
using System.Collections.Generic;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Data;

/// <summary>
/// Correspondance type d'entité (C#) -> nom de table SQL.
/// </summary>
public class BaseNameCompatibility : INameCompatibility
{
    /// <summary>
    /// This is an expression-bodied property, so every read builds a new dictionary, covering five
    /// entity types.
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(FnacDartyAccount), h.a("", 58301) },
        { typeof(FnacDartyOffer), h.a("", 59308) },
        { typeof(FnacDartyOrder), h.a("", 61931) },
        { typeof(FnacDartyOrderLine), h.a("", 60544) },
        { typeof(FnacDartyLog), h.a("", 61098) }
    };

    /// <summary>
    /// It is left empty, so no column of these entities is renamed here.
    /// </summary>
    public Dictionary<(Type, string), string> ColumnName => new()
    {
    };
}
