/*
 * Paging input for grid queries; new instances default to page 1 with 10 items.
 */
namespace MelveVo.Plugin.Misc.DiscountOrder.Models
{
    public class DataSourceRequest
    {
        public DataSourceRequest()
        {
            Page = 1;
            PageSize = 10;
        }

        public int Page { get; set; }

        public int PageSize { get; set; }
    }
}
