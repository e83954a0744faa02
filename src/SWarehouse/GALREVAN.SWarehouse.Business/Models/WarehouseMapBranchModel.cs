/*
 * Input row for WarehouseMapBranchService.SaveAsync, giving a branch and an accounting warehouse,
 * each as id, code and name. SaveAsync copies these six values into each new mapping row and fills
 * the warehouse side itself. Both ids are non-nullable and default to Guid.Empty when omitted.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.SWarehouse.Business.Models
{
    public class WarehouseMapBranchModel
    {
        public Guid BranchId { get; set; }
        [MaxLength(256)]
        public string BranchCode { get; set; }
        [MaxLength(512)]
        public string BranchName { get; set; }
        public Guid WarehouseAccountingId { get; set; }
        [MaxLength(256)]
        public string WarehouseAccountingCode { get; set; }
        [MaxLength(512)]
        public string WarehouseAccountingName { get; set; }
    }
}
