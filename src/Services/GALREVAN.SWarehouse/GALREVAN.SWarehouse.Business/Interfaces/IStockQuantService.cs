using GALREVAN.Framework.Common.Responses;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models;
using GALREVAN.SWarehouse.Models.Stock;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business
{
    /// <summary>
    /// Service contract for stock quants. Every member takes applicationId as its first argument,
    /// so each call is scoped to one application, and only the writing members (SaveAsync,
    /// PatchUpdateAsync, SaveQuantityStockQuant) also take an actorId. Save, PatchUpdate and
    /// SaveQuantityStockQuant each come as a single-item overload and an IEnumerable overload, so a
    /// change to one usually needs the same change in its pair. DeleteManyAsync takes an array and
    /// returns StockQuant entities rather than a count. The lookups by object, by a list of objects
    /// and by location return statistics models that IStockQuantRepository does not declare. The
    /// repository's GetAllByObjectAsync has no counterpart here, so this contract is not a
    /// one-to-one mirror of the repository.
    /// </summary>
    public interface IStockQuantService
    {
        /// <summary>
        /// Lấy tồn kho dựa vào key
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<StockQuant> FindAsync(Guid applicationId, Guid Id);

        /// <summary>
        /// Tìm kiếm tồn kho theo điều kiện phân trang
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<Pagination<StockQuant>> GetAllAsync(Guid applicationId, StockQuantQueryModel model);

        /// <summary>
        /// Lưu tồn kho
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<StockQuant> SaveAsync(Guid applicationId, StockQuant model, Guid actorId);

        /// <summary>
        /// Lưu nhiều tồn kho
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="models"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<StockQuant>> SaveAsync(Guid applicationId, IEnumerable<StockQuant> models, Guid actorId);

        /// <summary>
        /// Cập nhật các thuộc tính của 1 tồn kho
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<StockQuant> PatchUpdateAsync(Guid applicationId, StockQuantPatchUpdateRequest model, Guid actorId);

        /// <summary>
        /// Cập nhật các thuộc tính của nhiều tồn kho
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="models"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<StockQuant>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockQuantPatchUpdateRequest> models, Guid actorId);

        /// <summary>
        /// Ước tính tồn kho (dùng khi in PO)
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<StockQuant>> SaveQuantityStockQuant(Guid applicationId, SaveQuantityStockQuantRequest model, Guid actorId);

        /// <summary>
        /// Ước tính tồn kho (dùng khi in PO)
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="models"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<StockQuant>> SaveQuantityStockQuant(Guid applicationId, IEnumerable<SaveQuantityStockQuantRequest> models, Guid actorId);

        /// <summary>
        /// Xoá nhiều tồn kho
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="deleteIds"></param>
        /// <returns></returns>
        Task<IEnumerable<StockQuant>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);

        /// <summary>
        /// Lấy tồn kho dựa vào objectId
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="objectId"></param>
        /// <returns></returns>
        Task<IEnumerable<StockQuantStatisticsDetailsModel>> GetStockQuantByObject(Guid applicationId, Guid objectId);

        /// <summary>
        /// Lấy tồn kho dựa vào các objectId
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<Pagination<StockQuantStatisticsModel>> GetStockQuantOfListObject(Guid applicationId, StockQuantQueryModel model);

        /// <summary>
        /// Lấy tồn kho dựa vào vị trí
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="locationId"></param>
        /// <returns></returns>
        Task<IEnumerable<StockQuantStatisticsModel>> GetStockQuantByLocation(Guid applicationId, Guid locationId);
    }
}
