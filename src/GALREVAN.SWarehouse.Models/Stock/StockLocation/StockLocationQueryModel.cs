/*
 * Paging request for stock locations with optional filters: usage as text or as an enum list, type
 * as text or as a list, management and status ids, labels, an active flag, and parent by id, path,
 * code or name.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Models.Stock.StockLocation
{
    public class StockLocationQueryModel : PaginationRequest
    {
        public string Usage { get; set; }
        public List<StockLocationUsage> UsageObjs { get; set; }
        public string Type { get; set; }
        public List<string> Types { get; set; }
        public string ManagementId { get; set; }
        public string StatusId { get; set; }
        public List<string> Labels { get; set; }
        public bool? IsActive { get; set; }
        public Guid? ParentId { get; set; }
        public string ParentPath { get; set; }
        public string ParentCode { get; set; }
        public string ParentName { get; set; }
    }
}
