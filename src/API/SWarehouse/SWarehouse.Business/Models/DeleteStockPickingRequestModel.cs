/*
 * Request shape carrying an origin string and an array of ids to delete.
 */
using System;

namespace GALREVAN.SWarehouse.Business
{
    public class DeleteStockPickingRequestModel
    {
        public string Origin { get; set; }
        public Guid[] DeleteIds { get; set; }
    }
}
