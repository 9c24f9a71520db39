/*
 * Describes the columns of the account table that the data layer creates for the FnacDartyAccount
 * entity, giving each column's string length and whether it may be null.
 */
using FluentMigrator.Builders.Create.Table;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Data;

/// <summary>
/// Schéma de la table des comptes.
/// </summary>
public class FnacDartyAccountEntityBuilder : NopEntityBuilder<FnacDartyAccount>
{
    /// <summary>
    /// Receives the table expression under construction; each WithColumn call chains onto the same
    /// builder, so the column order follows the chain.
    /// </summary>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Only the first column is required, NOT NULL with up to 400 characters; the other twelve
        // are optional strings with lengths from 3 to 400.
        table
            .WithColumn(h.a("", 61032)).AsString(400).NotNullable()
            .WithColumn(h.a("", 63276)).AsString(50).Nullable()
            .WithColumn(h.a("", 59167)).AsString(50).Nullable()
            .WithColumn(h.a("", 58013)).AsString(100).Nullable()
            .WithColumn(h.a("", 60733)).AsString(400).Nullable()
            .WithColumn(h.a("", 61331)).AsString(20).Nullable()
            .WithColumn(h.a("", 59452)).AsString(50).Nullable()
            .WithColumn(h.a("", 58734)).AsString(255).Nullable()
            .WithColumn(h.a("", 63177)).AsString(255).Nullable()
            .WithColumn(h.a("", 59816)).AsString(255).Nullable()
            .WithColumn(h.a("", 60778)).AsString(50).Nullable()
            .WithColumn(h.a("", 58018)).AsString(3).Nullable()
            .WithColumn(h.a("", 62145)).AsString(50).Nullable();
    }
}
