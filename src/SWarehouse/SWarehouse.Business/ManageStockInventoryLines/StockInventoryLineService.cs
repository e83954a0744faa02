/*
 * Gives callers stock inventory line operations in terms of response models. Each method forwards
 * to IStockInventoryLineRepository and maps the returned entities one by one with AutoMapperUtils.
 * Paging keeps the repository's counters and maps only the page content, and a null result from a
 * lookup or a single patch is passed on as null.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;

namespace GALREVAN.SWarehouse.Business;

public class StockInventoryLineService : IStockInventoryLineService
{
    private readonly IStockInventoryLineRepository _stockInventoryLineRepository;

    public StockInventoryLineService(
        IStockInventoryLineRepository stockInventoryLineRepository)
    {
        _stockInventoryLineRepository = stockInventoryLineRepository;
    }

    /// <summary>
    /// Copies the paging counters exactly as the repository computed them; only Content is
    /// converted from entities to response models.
    /// </summary>
    public virtual async Task<Pagination<Models.StockInventoryLine.StockInventoryLineResponseModel>> GetFilterAsync(Guid applicationId, StockInventoryLineQueryModel queryModel)
    {
        var pagination = await _stockInventoryLineRepository.GetFilterAsync(applicationId, queryModel);

        var modelPagination = new Pagination<Models.StockInventoryLine.StockInventoryLineResponseModel>
        {
            TotalPages = pagination.TotalPages,
            TotalRecords = pagination.TotalRecords,
            CurrentPage = pagination.CurrentPage,
            PageSize = pagination.PageSize,
            NumberOfRecords = pagination.NumberOfRecords
        };

        var data = new List<Models.StockInventoryLine.StockInventoryLineResponseModel>();

        foreach (var entity in pagination.Content)
        {
            data.Add(AutoMapperUtils.AutoMap<StockInventoryLine, Models.StockInventoryLine.StockInventoryLineResponseModel>(entity));
        }

        modelPagination.Content = data;

        return modelPagination;
    }

    /// <summary>
    /// Returns an empty list when the inventory has no lines, and keeps the order in which the
    /// repository returned them.
    /// </summary>
    public virtual async Task<IEnumerable<Models.StockInventoryLine.StockInventoryLineResponseModel>> ListByInventoryIdAsync(Guid applicationId, Guid inventoryId)
    {
        var entities = await _stockInventoryLineRepository.ListByInventoryIdAsync(applicationId, inventoryId);
        var data = new List<Models.StockInventoryLine.StockInventoryLineResponseModel>();

        foreach (var entity in entities)
        {
            data.Add(AutoMapperUtils.AutoMap<StockInventoryLine, Models.StockInventoryLine.StockInventoryLineResponseModel>(entity));
        }

        return data;
    }

    /// <summary>
    /// Returns null, not an error, when the line does not exist in this application.
    /// </summary>
    public async Task<Models.StockInventoryLine.StockInventoryLineResponseModel> FindAsync(Guid applicationId, Guid id)
    {
        var entity = await _stockInventoryLineRepository.FindAsync(applicationId, id);

        if (entity == null)
        {
            return null;
        }

        return AutoMapperUtils.AutoMap<StockInventoryLine, Models.StockInventoryLine.StockInventoryLineResponseModel>(entity);
    }

    /// <summary>
    /// The repository deletes the inventory's existing lines and stores these as new ones; the
    /// mapped results reflect the ids and header fields it assigned.
    /// </summary>
    public async Task<IEnumerable<Models.StockInventoryLine.StockInventoryLineResponseModel>> SaveAsync(Guid applicationId, StockInventory stockInventory, IEnumerable<StockInventoryLine> stockInventoryLines, Guid actorId)
    {
        var entities = await _stockInventoryLineRepository.SaveAsync(applicationId, stockInventory, stockInventoryLines, actorId);
        var data = new List<Models.StockInventoryLine.StockInventoryLineResponseModel>();

        foreach (var entity in entities)
        {
            data.Add(AutoMapperUtils.AutoMap<StockInventoryLine, Models.StockInventoryLine.StockInventoryLineResponseModel>(entity));
        }

        return data;
    }

    /// <summary>
    /// Yields null only if the repository returns no entity; otherwise it maps the line that was
    /// inserted or updated.
    /// </summary>
    public async Task<Models.StockInventoryLine.StockInventoryLineResponseModel> PatchUpdateAsync(Guid applicationId, Models.StockInventoryLine.StockInventoryLinePatchUpdateModel stockInventoryLine, Guid actorId)
    {
        var entity = await _stockInventoryLineRepository.PatchUpdateAsync(applicationId, stockInventoryLine, actorId);

        if (entity == null)
        {
            return null;
        }

        return AutoMapperUtils.AutoMap<StockInventoryLine, Models.StockInventoryLine.StockInventoryLineResponseModel>(entity);
    }

    /// <summary>
    /// Results follow the order of the input models, because the repository adds each upserted line
    /// to its result as it goes.
    /// </summary>
    public async Task<IEnumerable<Models.StockInventoryLine.StockInventoryLineResponseModel>> PatchUpdateAsync(Guid applicationId, IEnumerable<Models.StockInventoryLine.StockInventoryLinePatchUpdateModel> stockInventoryLines, Guid actorId)
    {
        var entities = await _stockInventoryLineRepository.PatchUpdateAsync(applicationId, stockInventoryLines, actorId);
        var data = new List<Models.StockInventoryLine.StockInventoryLineResponseModel>();

        foreach (var entity in entities)
        {
            data.Add(AutoMapperUtils.AutoMap<StockInventoryLine, Models.StockInventoryLine.StockInventoryLineResponseModel>(entity));
        }

        return data;
    }
}
