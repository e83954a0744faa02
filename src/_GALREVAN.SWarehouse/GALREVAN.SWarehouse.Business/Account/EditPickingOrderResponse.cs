/*
 * Returns one flag, isComplete, which reads false unless set.
 */
namespace GALREVAN.SWarehouse.Business
{
    public class EditPickingOrderResponse
    {
        public bool isComplete { get; set; }
    }
}
