/*
 * One row links a product in a store to a discount order type.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.DiscountOrder.Domain
{
    public class DiscountOrderProduct : BaseEntity
    {
        public int DiscountOrderTypeId { get; set; }
        public int ProductId { get; set; }
        public int StoreId { get; set; }
    }
}
