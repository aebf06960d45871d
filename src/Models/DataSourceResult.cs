/*
 * Grid response holding one page of rows, the total row count, errors and extra data.
 */
using System.Collections;

namespace MelveVo.Plugin.Misc.DiscountOrder.Models
{
    public class DataSourceResult
    {
        public object ExtraData { get; set; }

        public IEnumerable Data { get; set; }

        public object Errors { get; set; }

        public int Total { get; set; }
    }
}
