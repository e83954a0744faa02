/*
 * Request shape with an optional picking id plus a reference and its type.
 */
using System;

namespace GALREVAN.SWarehouse.Business.Models
{
    public class StockMoveUpdateStateRequestModel
    {
        public Guid? PickingId { get; set; }
        public string Reference { get; set; }
       
        public string ReferenceType { get; set; }
    }
}
