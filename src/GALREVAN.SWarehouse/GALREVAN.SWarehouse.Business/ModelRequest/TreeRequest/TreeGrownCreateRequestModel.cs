/*
 * Request for a growth operation on one source location and reference, naming a product template
 * and attribute value. The affected lines are given directly as StockMoveLine entities rather than
 * as a request model.
 */
using GALREVAN.SWarehouse.Entities;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business
{
    public class TreeGrownCreateRequestModel
    {
        public Guid LocationSrcId { get; set; }
        public string LocationSrcName { get; set; }
        public Guid ParentLocationSrcId { get; set; }
        public string ParentLocationSrcName { get; set; }
        public string ParentPath { get; set; }
        public Guid ProductAttributeValue { get; set; }
        public string ProductAttributeName { get; set; }
        public Guid ProductTmpId { get; set; }
        public string ProductTmpName { get; set; }
        public Guid ReferenceSrcId { get; set; }
        public string ReferenceSrc { get; set; }
        public Guid ObjectId { get; set; }
        /// <summary>
        /// Null unless assigned, and since it holds entity objects, callers pass StockMoveLine
        /// instances as they are.
        /// </summary>
        public List<StockMoveLine> MovelineDetails { get; set; }
    }
}
