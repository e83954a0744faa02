/*
 * Report shape for one product attribute: a decimal total and a list of per-value rows, each with
 * an optional quantity and a unit string.
 */
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business
{
    public class ReportProductAttributeModel
    {
        public string ProductAttributeName { get; set; }
        public decimal TotalProductTemp { get; set; }
        public List<ProductAttributeValueReport> ProductAttributeValueReports { get; set; }
    }

    public class ProductAttributeValueReport
    {
        public string ProductAttributeValue { get; set; }
        public decimal? Quantity { get; set; }
        public string Unit { get; set; }
    }
}
