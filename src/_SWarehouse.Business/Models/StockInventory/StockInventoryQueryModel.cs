/*
 * Collects filter criteria for listing stock inventory records, on top of the paging fields
 * inherited from PaginationRequest. Criteria are nullable or reference types, so each can be left
 * unset, except GetStockInventoryLines, a plain bool that defaults to false.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business.Models.StockInventory
{
    public class StockInventoryQueryModel : PaginationRequest
    {
        public string VoucherType { get; set; }
        public string Origin { get; set; }
        public string Reference { get; set; }
        public string BusinessType { get; set; }
        public string Name { get; set; }
        public Guid? ReferenceId { get; set; }
        public DateTime? VoucherDate { get; set; }
        public Guid? AccountingObjectId { get; set; }
        /// <summary>
        /// FromDate and ToDate give a range separate from the single VoucherDate field.
        /// </summary>
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public StockStateEnum? StateObj { get; set; }
        public Guid? LocationDestId { get; set; }
        public Guid? LocationSrcId { get; set; }
        public Guid? ObjectId { get; set; }
        public string State { get; set; }
        public List<Guid> ListUserId { get; set; }
        public bool GetStockInventoryLines { get; set; }
        public List<string> ACLObjectIds { get; set; }
    }
}
