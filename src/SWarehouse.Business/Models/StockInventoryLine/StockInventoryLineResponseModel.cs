using System;
using System.ComponentModel.DataAnnotations;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business.Models.StockInventoryLine
{
    /// <summary>
    /// StockInventoryLineCustomModel
    /// </summary>
    public class StockInventoryLineResponseModel
    {
        /// <summary>
        /// Khóa chính
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Số nguồn
        /// Length = (MaxLength: 256)
        /// </summary>
        [MaxLength(256)]
        public string Reference { get; set; }
        /// <summary>
        /// Số nguồn Id
        /// </summary>
        public Guid ReferenceId { get; set; }

        /// <summary>
        /// Kiểu mặt hàng
        /// Length = (MaxLength: 100)
        /// </summary>
        [MaxLength(100)]
        public string ObjectType { get; set; }

        /// <summary>
        /// ID mặt hàng
        /// Length = (MaxLength: 100)
        /// </summary>
        [MaxLength(100)]
        public string ObjectId { get; set; }

        /// <summary>
        /// Mã mặt hàng
        /// Length = (MaxLength: 100)
        /// </summary>
        [MaxLength(100)]
        public string ObjectCode { get; set; }

        /// <summary>
        /// Tên mặt hàng
        /// Length = (MaxLength: 512)
        /// </summary>
        [MaxLength(512)]
        public string ObjectName { get; set; }

        /// <summary>
        /// Đơn vị
        /// Length = (MaxLength: 100)
        /// </summary>
        [MaxLength(100)]
        public string Unit { get; set; }

        /// <summary>
        /// Đơn vị tính
        /// </summary>
        public Guid? UnitId { get; set; }

        /// <summary>
        /// Diễn giải
        /// Length = (MaxLength: 1000)
        /// </summary>
        [MaxLength(1000)]
        public string Description { get; set; }

        /// <summary>
        /// Số lượng
        /// </summary>
        public decimal ProductQuantity { get; set; }
        /// <summary>
        /// Số lượng ĐVT
        /// </summary>
        public decimal ProductUnitQuantity { get; set; }

        /// <summary>
        /// Số lượng thực hiện
        /// </summary>
        public decimal QuantityDone { get; set; }

        /// <summary>
        /// Số lượng lý thuyết
        /// </summary>
        public decimal TheoreticalQuantity { get; set; }

        /// <summary>
        /// Vị trí nguồn
        /// </summary>
        public Guid? LocationSrcId { get; set; }

        /// <summary>
        /// Tên vị trí nguồn
        /// Length = (MaxLength: 512)
        /// </summary>
        [MaxLength(512)]
        public string LocationSrcName { get; set; }

        /// <summary>
        /// Vị trí đích
        /// </summary>
        public Guid? LocationDestId { get; set; }

        /// <summary>
        /// Tên vị trí đích
        /// Length = (MaxLength: 512)
        /// </summary>
        [MaxLength(512)]
        public string LocationDestName { get; set; }

        /// <summary>
        /// Id Kiện hàng
        /// </summary>
        public Guid? PackageId { get; set; }

        /// <summary>
        /// Tên kiện hàng
        /// Length = (MaxLength: 512)
        /// </summary>
        [MaxLength(512)]
        public string PackageName { get; set; }

        /// <summary>
        /// Id Lô hàng
        /// </summary>
        public Guid? LotId { get; set; }

        /// <summary>
        /// Tên lô hàng
        /// Length = (MaxLength: 512)
        /// </summary>
        [MaxLength(512)]
        public string LotName { get; set; }

        /// <summary>
        /// Đã xử lý
        /// </summary>
        public bool IsDone { get; set; }

        /// <summary>
        /// Thứ tự
        /// </summary>
        public int? Order { get; set; }

        /// <summary>
        /// Trạng thái phát triển theo nghiệp vụ
        /// (CREATED,SIGNED, CANCEL...)
        /// </summary>
        [MaxLength(100)]
        public string WorkflowState { get; set; }

        /// <summary>
        /// WorkflowState - trạng thái phát triển theo nghiệp vụ,đảm bảo dữ liệu được mapping khi thao tác
        /// </summary>
        [MaxLength(100)]
        public string WorkflowStatus { get; set; }

        /// <summary>
        /// Dữ liệu cấu hình cho từng đối tượng
        /// </summary>
        public List<MetadataValue> MetadataContentObjs { get; set; }
    }
}
