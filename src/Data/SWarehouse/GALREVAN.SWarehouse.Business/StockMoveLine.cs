/*
 * Request and view models for stock move lines. DeleteStockMoveLineRequestModel carries the ids
 * for one DeleteManyAsync call together with a reference string. StockMoveLineViewModel is the
 * flat shape the service returns from every operation.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.SWarehouse.Business
{
  public class DeleteStockMoveLineRequestModel
  {
    /// <summary>
    /// Null until assigned; one repository call receives all ids in the array.
    /// </summary>
    public Guid[] DeleteIds { get; set; }
    public string Reference { get; set; }
  }

  public class StockMoveLineViewModel {

    public Guid Id { get; set; }

    public string Reference { get; set; }

    public string ReferenceType { get; set; }

    public string Note { get; set; }

    public Guid? PickingId { get; set; }

    public Guid? MoveId { get; set; }

    public Guid? ItemId { get; set; }

    public string ItemName { get; set; }

    public Guid? ObjectDetailId { get; set; }

    public Guid? UnitId { get; set; }

    public string Unit { get; set; }

    public decimal? ProductQty { get; set; }

    public decimal? QuantityConvert { get; set; }

    public decimal? QtyDone { get; set; }

    public Guid? LocationSrcId { get; set; }

    /// <summary>
    /// The display name for the source location is spelled LocatatSrcName here, while the matching
    /// property in StockMoveViewModel is LocationSrcName.
    /// </summary>
    public string LocatatSrcName { get; set; }

    public Guid? LocationDestId { get; set; }

    public string LocationDestName { get; set; }

    public string State { get; set; }

    public Guid? PackageId { get; set; }

    public int? PackageLevelId { get; set; }

    public Guid? LotId { get; set; }

    public string LotName { get; set; }

    public Guid? ProductionId { get; set; }

    public string ProductionNo { get; set; }

    public decimal? LotProducedQty { get; set; }

    public bool IsDone { get; set; }

    /// <summary>
    /// IsDone and TotalAmount are non-nullable, so they read false and 0 when not set.
    /// </summary>
    public decimal TotalAmount { get; set; }
  }
}
