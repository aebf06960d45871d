using FluentMigrator.Builders.Create.Table;

using MelveVo.Plugin.Misc.DiscountOrder.Domain;

using Nop.Data.Mapping.Builders;

namespace MelveVo.Plugin.Misc.DiscountOrder.Data
{
    /// <summary>
    /// Represents a discountOrderCategory entity builder
    /// </summary>
    public class DiscountOrderCategoryBuilder : NopEntityBuilder<DiscountOrderCategory>
    {
        #region Methods

        /// <summary>
        /// Apply entity configuration
        /// </summary>
        /// <param name="table">Create table expression builder</param>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table
            .WithColumn(nameof(DiscountOrderCategory.DiscountOrderTypeId)).AsInt32().Indexed("IX_DiscountOrderCategoryId_DiscountOrderTypeId");
        }

        #endregion
    }
}
