using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Entities;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business.Models.StockInventory
{
    /// <summary>
    /// Model response StockInventoryResponseModelV2
    /// </summary>
    public class StockInventoryResponseModelV2 : Entities.StockInventory, IMetadataContentObjs
    {
        /// <summary>
        /// Danh sách chi tiết sản phẩm
        /// </summary>
        public List<Entities.StockInventoryLine> StockInventoryLines { get; set; }

        /// <summary>
        /// Danh sách chi tiết sản phẩm
        /// </summary>
        public List<StockMoveModel> StockMoves { get; set; }
    }
}
