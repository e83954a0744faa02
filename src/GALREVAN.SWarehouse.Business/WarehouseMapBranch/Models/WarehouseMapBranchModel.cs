/*
 * Carries one branch-to-accounting-warehouse pairing as sent to the mapping save, which copies
 * each property onto a stored mapping. Codes are capped at 256 characters and names at 512.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.SWarehouse.Business.WarehouseMapBranch.Models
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
