using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.DiscountOrder.Models
{
    /// <summary>
    /// Represents a discount product list model
    /// </summary>
    public record DiscountOrderProductListModel : BasePagedListModel<DiscountOrderProductModel>
    {
    }
}
