using FluentMigrator;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Data;

/// <summary>
/// Ajoute, si absentes, les colonnes introduites en 2.6 aux tables déjà existantes.
/// Exists() protège de toute double création. Idempotente.
/// </summary>
[NopMigration("2026/10/13 09:00:00:0000000", "MelveVo.FnacDartyMarketplace 2.6 columns")]
public class Api26ColumnsMigration : Migration
{
    public override void Up()
    {
        if (Schema.Table(h.a("", 59444)).Column(h.a("", 61962)).Exists() && !Schema.Table(h.a("", 59444)).Column(h.a("", 60111)).Exists())
            Alter.Table(h.a("", 59444)).AddColumn(h.a("", 60111)).AsString(3).Nullable();
        if (Schema.Table(h.a("", 63219)).Column(h.a("", 61962)).Exists() && !Schema.Table(h.a("", 63219)).Column(h.a("", 57931)).Exists())
            Alter.Table(h.a("", 63219)).AddColumn(h.a("", 57931)).AsString(100).Nullable();
    }

    public override void Down()
    {
    }
}
