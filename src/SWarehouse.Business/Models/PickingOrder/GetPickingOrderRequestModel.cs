/*
 * Request that identifies a picking order by Id and by Reference.
 */
using System;

namespace GALREVAN.SWarehouse.Business.Models.PickingOrder
{
    public class GetPickingOrderRequestModel
    {
        public Guid Id { get; set; }
        public string Reference { get; set; }
    }
}
