/*
 * Paged query for stock inventory lines that inherits pagination and adds filters by a set of
 * reference ids, an optional done flag and metadata filter queries.
 */
using GALREVAN.Framework.Common;
using System.Collections.Generic;
using System;
using GALREVAN.Metadata.Models.Query;

namespace GALREVAN.SWarehouse.Business.Models.StockInventoryLine
{
    public class StockInventoryLineQueryModel : PaginationRequest, IListMetadataFilterQuery
    {
        public IEnumerable<Guid> ReferenceId { get; set; }
        public List<MetadataFilterQuery> MetaDataQueries { get; set; }
        public bool? IsDone { get; set; }
    }
}
