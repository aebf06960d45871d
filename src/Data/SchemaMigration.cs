/*
 * Sets up the plugin schema. Up drops any existing plugin tables, then has the migration manager
 * build the product and category link tables from their entity mappings. Down only drops them.
 */
using FluentMigrator;

using MelveVo.Plugin.Misc.DiscountOrder.Domain;

using Nop.Data.Migrations;

namespace MelveVo.Plugin.Misc.DiscountOrder.Data
{
    [SkipMigrationOnUpdate]
    [NopMigration("2020/09/11 18:35:23:6451431", "MelveVo.DiscountOrder base schema")]
    public class SchemaMigration : Migration
    {
        protected IMigrationManager _migrationManager;

        public SchemaMigration(IMigrationManager migrationManager)
        {
            _migrationManager = migrationManager;
        }

        public override void Up()
        {
            // Dropping first lets Up run where the tables already exist without the new tables
            // clashing.
            DeleteTables();
            _migrationManager.BuildTable<DiscountOrderProduct>(Create);
            _migrationManager.BuildTable<DiscountOrderCategory>(Create);
        }

        public override void Down()
        {
            DeleteTables();
        }

        /// <summary>
        /// A table is dropped only when it has a DiscountOrderTypeId column, so a table lacking
        /// that column is kept.
        /// </summary>
        private void DeleteTables()
        {
            if (Schema.Table(Constants.TableCategoryName).Column("DiscountOrderTypeId").Exists())
            {
                Delete.Table(Constants.TableCategoryName);
            }

            if (Schema.Table(Constants.TableProductName).Column("DiscountOrderTypeId").Exists())
            {
                Delete.Table(Constants.TableProductName);
            }
        }
    }
}
