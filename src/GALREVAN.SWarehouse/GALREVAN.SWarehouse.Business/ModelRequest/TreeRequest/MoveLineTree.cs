/*
 * Flat record of one move line: its own id, an object code and id, a decimal quantity, and a lot
 * id and name.
 */
using System;

namespace GALREVAN.SWarehouse.Business
{
    public class MoveLineTree
    {
        public Guid Id { get; set; }
        public string ObjectCode { get; set; }
        public decimal ProductQty { get; set; }
        public string LotName { get; set; }

        public Guid LotId { get; set; }
        public Guid ObjectId { get; set; }
    }
}
