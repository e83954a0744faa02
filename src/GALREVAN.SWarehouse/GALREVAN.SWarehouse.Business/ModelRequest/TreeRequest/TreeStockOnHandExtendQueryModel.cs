/*
 * Optional filters for stock on hand: the ids are nullable Guids, while Owner and ParentPath are
 * strings that stay null when not supplied.
 */
using System;

namespace GALREVAN.SWarehouse.Business
{
    public class TreeStockOnHandExtendQueryModel
    {
        public Guid? LocationId { get; set; }
        public Guid? ProductAttributeId { get; set; }
        public Guid? ReferenceId { get; set; }
        public Guid? ObjectId { get; set; }
        public string Owner { get; set; }
        public Guid? ProductTmpId { get; set; }
        public string ParentPath { get; set; }
    }
}
