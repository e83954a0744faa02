/*
 * Filters for listing stock move lines, added to the PaginationRequest paging fields; each filter
 * is nullable or a reference and may be left out.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business
{
    public class StockMoveLineQueryModel : PaginationRequest
    {
        public string ReferenceType { get; set; }
        public Guid? LocationSrcId { get; set; }

        public Guid? ReferenceDestId { get; set; }
        public Guid? LocationDestId { get; set; }

        /// <summary>
        /// ObjectId and ListObjectId are strings here, while the location, picking and move filters
        /// are Guids.
        /// </summary>
        public string ObjectId { get; set; }

        public Guid? PickingId { get; set; }
        public Guid? MoveId { get; set; }
        public List<Guid?> MoveIds {  get; set; }

        public StockStateEnum? StateObj { get; set; }
        public string ObjectCode { get; set; }
        public List<Guid> LotIds { get; set; }

        public List<string> ListObjectId { get; set; }
        public bool? IsDistinctObject { get; set; }
        public string Reference { get;set; }
    }
}
