/*
 * Pages stock inventory lines by a set of reference ids and by metadata filters, and either of
 * these may be null.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Metadata.Models.Query;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business
{
    public class StockInventoryLineQueryModel:PaginationRequest,IListMetadataFilterQuery
    {
        public IEnumerable<Guid> ReferenceId { get; set; }
        public List<MetadataFilterQuery> MetaDataQueries { get; set; }
    }
}
