/*
 * Groups report detail rows under one reference status string. Each detail carries attribute name,
 * value and id as strings, with an optional decimal quantity, a unit and a reference.
 */
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business
{
    public class ReportDistributedTree
    {
        public string ReferenceStatus { get; set; }
        public List<ReportDistributedTreeDetail> Details { get; set; }
    }

    public class ReportDistributedTreeDetail
    {
        public string ProductAttributeValue { get; set; }
        public string ProductAttributeName { get; set; }
        public string ProductAttributeId { get; set; }
        /// <summary>
        /// Nullable, so a row can exist without a quantity.
        /// </summary>
        public decimal? Quantity { get; set; }

        public string UnitName { get; set; }
        public string Reference { get; set; }
    }
}
