/*
 * Identifies a picking order by Id and an optional Reference string.
 */
using System;
namespace GALREVAN.SWarehouse.Business
{
    public class GetPickingOrderRequestModel
    {
        public Guid Id { get; set; }
        public string Reference { get; set; }
    }
}
