/*
 * Describes the columns of the order table for the FnacDartyOrder entity.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Data;

/// <summary>
/// Schéma de la table Commande.
/// </summary>
public class FnacDartyOrderEntityBuilder : NopEntityBuilder<FnacDartyOrder>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Adds three string columns: a required one of up to 20 characters, an optional one of 20,
        // and an optional one of up to 4000.
        table
            .WithColumn(h.a("", 59071)).AsString(20).NotNullable()
            .WithColumn(h.a("", 60210)).AsString(20).Nullable()
            .WithColumn(h.a("", 62790)).AsString(4000).Nullable();
    }
}
