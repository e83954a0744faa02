/*
 * Returns a list of picking ids, which stays null unless a caller assigns it.
 */
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business
{
    public class CreateTreePickingResponse
    {
        public List<Guid> PickingIds { get; set; }
    }
}
