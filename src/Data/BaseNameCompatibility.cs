/*
 * Tells the nopCommerce data layer which table names to use for the two plugin entities, taken
 * from Constants, and remaps no column names.
 */
using MelveVo.Plugin.Misc.DiscountOrder.Domain;

using Nop.Data.Mapping;

using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.DiscountOrder.Data
{
    public class BaseNameCompatibility : INameCompatibility
    {
        /// <summary>
        /// Each read builds a new dictionary.
        /// </summary>
        public Dictionary<System.Type, string> TableNames => new Dictionary<System.Type, string>
        {
            { typeof(DiscountOrderProduct), Constants.DiscountOrderProductTableName },
            { typeof(DiscountOrderCategory), Constants.DiscountOrderCategoryTableName }
        };

        public Dictionary<(System.Type, string), string> ColumnName => new Dictionary<(System.Type, string), string>();
    }
}
