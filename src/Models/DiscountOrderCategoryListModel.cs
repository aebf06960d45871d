using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.DiscountOrder.Models
{
    /// <summary>
    /// Represents a discount category list model
    /// </summary>
    public record DiscountOrderCategoryListModel : BasePagedListModel<DiscountOrderCategoryModel>
    {
    }
}
