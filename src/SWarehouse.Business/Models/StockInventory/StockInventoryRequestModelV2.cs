using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GALREVAN.SWarehouse.Business.Models.StockInventory
{
    /// <summary>
    /// Model StockInventoryRequestModelV2
    /// </summary>
    public class StockInventoryRequestModelV2
    {
        /// <summary>
        /// Khóa chính
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Tên phiếu
        /// Length = (MaxLength: 512)
        /// </summary>
        [MaxLength(512)]
        public string Name { get; set; }

        /// <summary>
        /// Origin is the only text field in this model without a MaxLength attribute, so attribute
        /// validation puts no bound on its length. The other limits are 512 for names, 256 for
        /// Reference, 100 for VoucherType and RelatedObjectType, 1000 for Description and 50 for
        /// the two workflow fields. StateObj is nullable here, unlike in StockModel. IsDone falls
        /// back to false.
        /// </summary>
        public string Origin { get; set; }

        /// <summary>
        /// Số nguồn
        /// Length = (MaxLength: 256)
        /// </summary>
        [MaxLength(256)]
        public string Reference { get; set; }

        /// <summary>
        /// Số nguồn Id
        /// </summary>
        public Guid? ReferenceId { get; set; }

        /// <summary>
        /// Type Phiếu
        /// Length = (MaxLength: 100)
        /// </summary>
        [MaxLength(100)]
        public string VoucherType { get; set; }

        /// <summary>
        /// Ghi chú
        /// Length = (MaxLength: 1000)
        /// </summary>
        [MaxLength(1000)]
        public string Description { get; set; }

        /// <summary>
        /// Ngày hạch toán
        /// </summary>
        public DateTime? VoucherDate { get; set; }

        /// <summary>
        /// Loại đối tượng liên quan
        /// Length = (MaxLength: 100)
        /// </summary>
        [MaxLength(100)]
        public string RelatedObjectType { get; set; }

        /// <summary>
        /// ID đối tượng liên quan
        /// </summary>
        public Guid? RelatedObjectId { get; set; }

        /// <summary>
        /// Tên đối tượng liên quan
        /// Length = (MaxLength: 512)
        /// </summary>
        [MaxLength(512)]
        public string RelatedObjectName { get; set; }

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
        /// Id Đối tượng kế toán
        /// </summary>
        public Guid? AccountingObjectId { get; set; }

        /// <summary>
        /// Tên đối tượng kế toán
        /// Length = (MaxLength: 512)
        /// </summary>
        [MaxLength(512)]
        public string AccoungtingObjectName { get; set; }

        /// <summary>
        /// Trạng thái phiếu
        /// </summary>
        public StockStateEnum? StateObj { get; set; }

        /// <summary>
        /// Đã kiểm kê
        /// </summary>
        public bool IsDone { get; set; }

        /// <summary>
        /// Thứ tự
        /// </summary>
        public int? Order { get; set; }

        /// <summary>
        /// WorkflowState - trạng thái phát triển theo nghiệp vụ
        /// (New,InitComplete,Confirming,Aprroved,Rejected,Delivering,Delivered,Canceled,Closed)
        /// </summary>
        [MaxLength(50)]
        public string WorkflowState { get; set; }

        /// <summary>
        /// WorkflowState - trạng thái phát triển theo nghiệp vụ,đảm bảo dữ liệu được mapping khi thao tác
        /// </summary>
        [MaxLength(50)]
        public string WorkflowStatus { get; set; }

        /// <summary>
        /// Thuộc tính metadata
        /// </summary>
        [NotMapped]
        public List<MetadataValue> MetadataContentObjs { get; set; }

        /// <summary>
        /// Lines use the entity type directly, while moves below use StockMoveRequestModel. Neither
        /// list is initialised, so both are null when the request leaves them out.
        /// </summary>
        public List<Entities.StockInventoryLine> StockInventoryLines { get; set; }

        public List<StockMoveRequestModel> StockMoves { get; set; }

        /// <summary>
        /// Null unless the caller supplies it.
        /// </summary>
        public ACLObject ACLObject { get; set; }
    }
}
