/*
 * Carries an edit request for a picking order: its Id, State, source and destination locations by
 * id and name, description, effective date and detail lines. It holds data only, with no
 * validation attributes on its properties.
 */
using GALREVAN.Framework.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.SWarehouse.Business.Models.PickingOrder
{
    /// <summary>
    /// Model EditPickingOrderModel
    /// </summary>
    public class EditPickingOrderModel
    {
        public Guid Id { get; set; }

        public string State { get; set; }

        public Guid? LocationSrcId { get; set; }
        public string LocationSrcName { get; set; }
        public Guid? LocationDestId { get; set; }
        public string LocationDestName { get; set; }
        public string Description { get; set; }
        public DateTime? EffectiveDate { get; set; }

        public List<StockPickingDetail> StockPickingDetails { get; set; }
    }
}
