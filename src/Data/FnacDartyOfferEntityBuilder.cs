/*
 * Describes the columns of the offer table that the data layer creates for the FnacDartyOffer
 * entity.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Data;

/// <summary>
/// Schéma de la table Offre.
/// </summary>
public class FnacDartyOfferEntityBuilder : NopEntityBuilder<FnacDartyOffer>
{
    /// <summary>
    /// Adds eight string columns to the table being built.
    /// </summary>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // The first two columns are required, at 50 and 100 characters; the remaining six may be
        // null, and the widest holds up to 4000 characters.
        table
            .WithColumn(h.a("", 62604)).AsString(50).NotNullable()
            .WithColumn(h.a("", 62599)).AsString(100).NotNullable()
            .WithColumn(h.a("", 58706)).AsString(50).Nullable()
            .WithColumn(h.a("", 58482)).AsString(50).Nullable()
            .WithColumn(h.a("", 62036)).AsString(400).Nullable()
            .WithColumn(h.a("", 57693)).AsString(50).Nullable()
            .WithColumn(h.a("", 60497)).AsString(64).Nullable()
            .WithColumn(h.a("", 60899)).AsString(4000).Nullable();
    }
}
