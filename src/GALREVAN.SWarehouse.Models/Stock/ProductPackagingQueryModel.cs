/*
 * Paging request for product packagings, with an added filter by labels.
 */
using GALREVAN.Framework.Common;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Models.Stock
{
    public class ProductPackagingQueryModel : PaginationRequest
    {
        public List<string> Labels { get; set; }
    }
}
