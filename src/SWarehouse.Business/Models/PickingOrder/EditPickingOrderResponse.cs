/*
 * Result of a picking order edit, holding only a completion flag.
 */
namespace GALREVAN.SWarehouse.Business.Models.PickingOrder
{
    public class EditPickingOrderResponse
    {
        public bool isComplete { get; set; }
    }
}
