using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business.Models.PickingOrder
{
    /// <summary>
    /// Model StockModel
    /// </summary>
    public class StockModel : IMetadataContentObjs
    {
        /// <summary>
        /// Id is nullable, so a missing Id stays null rather than Guid.Empty. StateObj is a
        /// non-nullable enum and falls back to its zero member when omitted. TotalAmount and
        /// TotalPicking fall back to 0, and IsLocked, ImmediateTransfer and Printed fall back to
        /// false. CarrierPrice and Volume are float while Weight and the totals are decimal. C# has
        /// no implicit conversion between float and decimal, so combining them needs an explicit
        /// cast.
        /// </summary>
        public Guid? Id { get; set; }

        /// <summary>
        /// Tên phiếu
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Nguồn phiếu
        /// </summary>
        public string Origin { get; set; }

        /// <summary>
        /// Type Phiếu
        /// </summary>
        public string VoucherType { get; set; }

        /// <summary>
        /// Ghi chú
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Loại phiếu
        /// </summary>
        public string MoveType { get; set; }

        /// <summary>
        /// Trạng thái phiếu
        /// </summary>
        public StockStateEnum StateObj { get; set; }

        /// <summary>
        /// Thứ tự
        /// </summary>
        public int? Order { get; set; }

        /// <summary>
        /// Ngày hiệu lực
        /// </summary>
        public DateTime? EffectiveDate { get; set; }

        /// <summary>
        /// Ngày hoàn thành
        /// </summary>
        public DateTime? DateDone { get; set; }

        /// <summary>
        /// Vị trí nguồn
        /// </summary>
        public Guid? LocationSrcId { get; set; }

        /// <summary>
        /// Tên vị trí nguồn
        /// </summary>
        public string LocationSrcName { get; set; }

        /// <summary>
        /// Vị trí đích
        /// </summary>
        public Guid? LocationDestId { get; set; }

        /// <summary>
        /// Kho nguồn
        /// </summary>
        public Guid? OriginWarehouseId { get; set; }

        /// <summary>
        /// Tên kho nguồn
        /// </summary>
        public string OriginWarehouseName { get; set; }

        /// <summary>
        /// Tên vị trí đích
        /// </summary>
        public string LocationDestName { get; set; }

        /// <summary>
        /// Id Đối tượng kế toán
        /// </summary>
        public Guid? AccountingObjectId { get; set; }

        /// <summary>
        /// Tên đối tượng kế toán
        /// </summary>
        public string AccoungtingObjectName { get; set; }

        /// <summary>
        /// Id chi nhánh
        /// </summary>
        public Guid? CompanyId { get; set; }

        /// <summary>
        /// Tên chi nhánh
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// Đã xác nhận
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Nhập xuất nhanh
        /// </summary>
        public bool ImmediateTransfer { get; set; }

        /// <summary>
        /// Đã in phiếu
        /// </summary>
        public bool Printed { get; set; }

        /// <summary>
        /// Nhóm phiếu
        /// </summary>
        public Guid? GroupId { get; set; }

        /// <summary>
        /// Giá vận chuyển
        /// </summary>
        public float? CarrierPrice { get; set; }

        /// <summary>
        /// Id người vận chuyển
        /// </summary>
        public Guid? CarrierId { get; set; }

        /// <summary>
        /// Tên người vận chuyển
        /// </summary>
        public string CarrierName { get; set; }

        /// <summary>
        /// Khối lượng tịnh
        /// </summary>
        public float? Volume { get; set; }

        /// <summary>
        /// Khối lượng bì
        /// </summary>
        public decimal? Weight { get; set; }

        /// <summary>
        /// Số nguồn
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// Số nguồn Id
        /// </summary>
        public Guid? ReferenceId { get; set; }

        /// <summary>
        /// Tổng số tiền
        /// </summary>
        public decimal TotalAmount { get; set; }

        /// <summary>
        /// Tổng số tiền đã xác nhận
        /// </summary>
        public decimal TotalPicking { get; set; }

        /// <summary>
        /// WorkflowState - trạng thái phát triển theo nghiệp vụ
        /// (New,InitComplete,Confirming,Aprroved,Rejected,Delivering,Delivered,Canceled,Closed)
        /// </summary>
        public string WorkflowState { get; set; }

        /// <summary>
        /// WorkflowState - trạng thái phát triển theo nghiệp vụ,đảm bảo dữ liệu được mapping khi thao tác
        /// </summary>
        public string WorkflowStatus { get; set; }

        /// <summary>
        /// SME-2227
        /// Chỉ hỗ trợ success hoặc error
        /// </summary>
        public string IntegratedStatus { get; set; }

        /// <summary>
        /// SME-2227
        /// Lý do integration thất bại
        /// </summary>
        public string IntergratedMessage { get; set; }

        /// <summary>
        /// Nothing here initialises this list, so it is null until assigned. Callers must tell null
        /// apart from an empty list.
        /// </summary>
        public List<StockPickingDetail> StockPickingDetails { get; set; }
        /// <summary>
        /// Required by IMetadataContentObjs. It is also null until assigned.
        /// </summary>
        public List<MetadataValue> MetadataContentObjs { get; set; }
    }
}
