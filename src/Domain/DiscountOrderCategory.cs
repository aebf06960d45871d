/*
 * One row links a category in a store to a discount order type.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.DiscountOrder.Domain
{
    public class DiscountOrderCategory : BaseEntity
    {
        public int DiscountOrderTypeId { get; set; }
        public int CategoryId { get; set; }
        public int StoreId { get; set; }
    }
}
