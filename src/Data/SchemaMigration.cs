/*
 * Builds the plugin's database schema when the plugin is installed. Up creates five tables from
 * their entity mappings, then adds unique and lookup indexes, and Down drops the tables. Every
 * create step first checks whether its table or index already exists, so running Up again leaves
 * existing objects untouched. Most indexes go through two private helpers that differ only in the
 * unique option. Up creates all tables before any index, since each index needs its table.
 */
using System.Collections.Generic;
using FluentMigrator;
using MelveVo.Plugin.Marketplace.FnacDarty.Domain;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace MelveVo.Plugin.Marketplace.FnacDarty.Data
{
    /// <summary>
    /// The timestamp string orders this migration among the others, and the Installation type ties
    /// it to plugin installation.
    /// </summary>
    [NopMigration("2026/10/12 14:00:00:0000000",
        "MelveVo.FnacDartyMarketplace base schema",
        MigrationProcessType.Installation)]
    public class SchemaMigration : Migration
    {
        #region Constants

        /// <summary>
        /// Up checks existence by these names but creates through TableFor, so they must match the
        /// names the entity mappings produce, or a rerun would try to create the table again.
        /// </summary>
        public const string AccountTableName = "ZENDATRA_FnacDartyMarketplace_Account";
        public const string OfferTableName = "ZENDATRA_FnacDartyMarketplace_Offer";
        public const string OrderTableName = "ZENDATRA_FnacDartyMarketplace_Order";
        public const string OrderLineTableName = "ZENDATRA_FnacDartyMarketplace_OrderLine";
        public const string LogTableName = "ZENDATRA_FnacDartyMarketplace_Log";

        /// <summary>
        /// The helpers look up indexes by name only, so renaming one of these makes a rerun create
        /// a second index instead of skipping it.
        /// </summary>
        private const string IdxOfferAccountEan = "IX_ZENDATRA_FnacDartyMarketplace_Offer_AccountId_Ean";
        private const string IdxOfferAccountReference = "IX_ZENDATRA_FnacDartyMarketplace_Offer_AccountId_Reference";
        private const string IdxOfferAccountStatus = "IX_ZENDATRA_FnacDartyMarketplace_Offer_AccountId_StatusId";
        private const string IdxOfferProduct = "IX_ZENDATRA_FnacDartyMarketplace_Offer_ProductId";
        private const string IdxOfferAccountBatch = "IX_ZENDATRA_FnacDartyMarketplace_Offer_AccountId_BatchId";
        private const string IdxOrderAccountFnacOrderId = "IX_ZENDATRA_FnacDartyMarketplace_Order_AccountId_FnacOrderId";
        private const string IdxOrderOrder = "IX_ZENDATRA_FnacDartyMarketplace_Order_OrderId";
        private const string IdxOrderAccountShipment = "IX_ZENDATRA_FnacDartyMarketplace_Order_AccountId_ShipmentStatusId";
        private const string IdxOrderAccountImport = "IX_ZENDATRA_FnacDartyMarketplace_Order_AccountId_ImportStatusId";
        private const string IdxOrderLineOrderDetail = "IX_ZENDATRA_FnacDartyMarketplace_OrderLine_FnacDartyOrderId_OrderDetailId";
        private const string IdxOrderLineOrderItem = "IX_ZENDATRA_FnacDartyMarketplace_OrderLine_OrderItemId";
        private const string IdxLogCreatedOn = "IX_ZENDATRA_FnacDartyMarketplace_Log_CreatedOnUtc";
        private const string IdxLogOrder = "IX_ZENDATRA_FnacDartyMarketplace_Log_OrderId";
        private const string IdxLogProduct = "IX_ZENDATRA_FnacDartyMarketplace_Log_ProductId";

        #endregion

        #region Migration

        public override void Up()
        {
            //tables are skipped when they already exist
            if (!Schema.Table(AccountTableName).Exists())
            {
                // A table that already exists is kept as it is, even if its columns no longer
                // match the entity.
                Create.TableFor<FnacDartyAccount>();
            }
            if (!Schema.Table(OfferTableName).Exists())
            {
                Create.TableFor<FnacDartyOffer>();
            }
            if (!Schema.Table(OrderTableName).Exists())
            {
                Create.TableFor<FnacDartyOrder>();
            }
            if (!Schema.Table(OrderLineTableName).Exists())
            {
                Create.TableFor<FnacDartyOrderLine>();
            }
            if (!Schema.Table(LogTableName).Exists())
            {
                Create.TableFor<FnacDartyLog>();
            }

            // AccountId comes first, so an EAN may repeat across accounts but not within one
            // account; the index can also serve filters on AccountId alone. Creation fails if
            // existing rows already repeat a pair.
            CreateUniqueIndex(OfferTableName, IdxOfferAccountEan,
                nameof(FnacDartyOffer.AccountId), nameof(FnacDartyOffer.Ean));
            CreateUniqueIndex(OfferTableName, IdxOfferAccountReference,
                nameof(FnacDartyOffer.AccountId), nameof(FnacDartyOffer.Reference));
            CreateIndex(OfferTableName, IdxOfferAccountStatus,
                nameof(FnacDartyOffer.AccountId), nameof(FnacDartyOffer.StatusId));
            CreateIndex(OfferTableName, IdxOfferProduct, nameof(FnacDartyOffer.ProductId));
            CreateIndex(OfferTableName, IdxOfferAccountBatch,
                nameof(FnacDartyOffer.AccountId), nameof(FnacDartyOffer.BatchId));

            // Allows one row per account and marketplace order id, so the database rejects a
            // second insert of the same pair.
            CreateUniqueIndex(OrderTableName, IdxOrderAccountFnacOrderId,
                nameof(FnacDartyOrder.AccountId), nameof(FnacDartyOrder.FnacOrderId));
            CreateIndex(OrderTableName, IdxOrderOrder, nameof(FnacDartyOrder.OrderId));
            CreateIndex(OrderTableName, IdxOrderAccountShipment,
                nameof(FnacDartyOrder.AccountId), nameof(FnacDartyOrder.ShipmentStatusId));
            CreateIndex(OrderTableName, IdxOrderAccountImport,
                nameof(FnacDartyOrder.AccountId), nameof(FnacDartyOrder.ImportStatusId));

            // Each line of a stored order must have a distinct OrderDetailId within that order.
            CreateUniqueIndex(OrderLineTableName, IdxOrderLineOrderDetail,
                nameof(FnacDartyOrderLine.FnacDartyOrderId), nameof(FnacDartyOrderLine.OrderDetailId));
            CreateIndex(OrderLineTableName, IdxOrderLineOrderItem, nameof(FnacDartyOrderLine.OrderItemId));

            // This index is built inline rather than through CreateIndex because that helper
            // always sorts ascending, while this one sorts CreatedOnUtc descending.
            if (!Schema.Table(LogTableName).Index(IdxLogCreatedOn).Exists())
            {
                Create.Index(IdxLogCreatedOn).OnTable(LogTableName)
                    .OnColumn(nameof(FnacDartyLog.CreatedOnUtc)).Descending()
                    .WithOptions().NonClustered();
            }
            CreateIndex(LogTableName, IdxLogOrder, nameof(FnacDartyLog.OrderId));
            CreateIndex(LogTableName, IdxLogProduct, nameof(FnacDartyLog.ProductId));
        }

        public override void Down()
        {
            // Tables are dropped in this list order, with order lines before orders and accounts
            // last. Dropping a table also drops its indexes, so Down removes no index itself.
            var tables = new List<string>
            {
                OrderLineTableName, OrderTableName, LogTableName, OfferTableName, AccountTableName
            };

            foreach (var table in tables)
            {
                // Tables that are already gone are skipped, so Down can run after a partial
                // install.
                if (Schema.Table(table).Exists())
                {
                    Delete.Table(table);
                }
            }
        }

        /// <summary>
        /// Each OnColumn call adds the next key column to the same index, so columns keep the order
        /// they are passed in. An index that already has this name is left alone, whatever its
        /// columns.
        /// </summary>
        private void CreateIndex(string tableName, string indexName, params string[] columns)
        {
            if (Schema.Table(tableName).Index(indexName).Exists())
                return;

            var syntax = Create.Index(indexName).OnTable(tableName);
            foreach (var column in columns)
            {
                syntax.OnColumn(column).Ascending();
            }
            syntax.WithOptions().NonClustered();
        }

        /// <summary>
        /// Works the same as CreateIndex, but also marks the index unique, so the listed columns
        /// together may not repeat.
        /// </summary>
        private void CreateUniqueIndex(string tableName, string indexName, params string[] columns)
        {
            if (Schema.Table(tableName).Index(indexName).Exists())
                return;

            var syntax = Create.Index(indexName).OnTable(tableName);
            foreach (var column in columns)
            {
                syntax.OnColumn(column).Ascending();
            }
            // Unique and NonClustered are set through two WithOptions calls on the same builder.
            syntax.WithOptions().Unique().WithOptions().NonClustered();
        }

        #endregion
    }
}
