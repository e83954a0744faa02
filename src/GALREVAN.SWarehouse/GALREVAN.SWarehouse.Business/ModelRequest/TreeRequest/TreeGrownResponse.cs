/*
 * Returns two pickings, each as an id and a name string: PickingId with PickingName, and
 * PickingReverseId with PickingReverse.
 */
using System;

namespace GALREVAN.SWarehouse.Business
{
    public class TreeGrownResponse
    {
        public Guid PickingId { get; set; }
        public string PickingName { get; set; }
        public Guid PickingReverseId { get; set; }
        public string PickingReverse { get; set; }
    }
}
