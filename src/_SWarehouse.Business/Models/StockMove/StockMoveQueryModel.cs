/*
 * Gathers filter criteria for listing stock moves, with paging fields from PaginationRequest;
 * PickingId names one picking while PickingIds can carry several.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business.Models.StockMove
{
    public class StockMoveQueryModel : PaginationRequest
    {
        public Guid? ObjectId { get; set; }
        public Guid? PickingId { get; set; }
        public IEnumerable<Guid> PickingIds { get; set; }
        public string Origin { get; set; }
        public Guid? LocationSrcId { get; set; }
        public Guid? LocationDestId { get; set; }
        public string Reference { get; set; }
        public string ReferenceType { get; set; }
        public Guid? AccountingObjectId { get; set; }
        public Guid? ProductionId { get; set; }
        public StockStateEnum? StateObj { get; set; }
        /// <summary>
        /// Nullable bool, so a caller can leave it unset instead of choosing true or false.
        /// </summary>
        public bool? IsGetAllDetails { get; set; }
    }
}
