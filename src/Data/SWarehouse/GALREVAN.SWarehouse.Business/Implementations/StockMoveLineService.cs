/*
 * Maps between the stock move line repository and view models. Each method passes its arguments
 * straight to the matching repository call and converts the StockMoveLine entities it gets back
 * into StockMoveLineViewModel with AutoMapperUtils. SaveAsync maps in both directions: the request
 * model becomes an entity before the call, and the saved entity is mapped back after it. No checks
 * or filtering happen here, and applicationId is only passed on.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Responses;
using GALREVAN.SWarehouse.Business.Interfaces;
using GALREVAN.SWarehouse.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Implementations
{
  public class StockMoveLineService : IStockMoveLineService
  {
    private IStockMoveLineRepository _StockMoveLineRepository;

    public StockMoveLineService(IStockMoveLineRepository stockMoveLineRepository)
    {
      _StockMoveLineRepository = stockMoveLineRepository;
    }

    public virtual async Task<StockMoveLineViewModel> DeleteAsync(Guid applicationId, Guid id)
    {
      return AutoMapperUtils.AutoMap<StockMoveLine, StockMoveLineViewModel>(await _StockMoveLineRepository.DeleteAsync(applicationId, id));
    }
    public virtual async Task<List<StockMoveLineViewModel>> DeleteManyAsync(Guid applicationId, DeleteStockMoveLineRequestModel request)
    {
      // Gives one view model per returned entity, in the repository's order. An empty result gives
      // an empty list.
      var result = await _StockMoveLineRepository.DeleteManyAsync(applicationId, request);
      var objects = new List<StockMoveLineViewModel>();
      foreach (var item in result)
      {
        objects.Add(AutoMapperUtils.AutoMap<StockMoveLine, StockMoveLineViewModel>(item));
      }
      return objects;
    }

    public virtual async Task<StockMoveLineViewModel> FindAsync(Guid applicationId, Guid Id)
    {
      return AutoMapperUtils.AutoMap<StockMoveLine, StockMoveLineViewModel>(await _StockMoveLineRepository.FindAsync(applicationId, Id));
    }

    public virtual async Task<Pagination<StockMoveLineViewModel>> GetFilterAsync(Guid applicationId, StockMoveLineQueryModel model)
    {
      var result = await _StockMoveLineRepository.GetFilterAsync(applicationId, model);
      var viewModels = new System.Collections.Generic.List<StockMoveLineViewModel>();
      // The paging figures are copied unchanged, and only Content is remapped. For example, a page
      // with TotalRecords 45, PageSize 20 and CurrentPage 3 keeps those numbers and maps its 5
      // entities.
      var page = new Pagination<StockMoveLineViewModel>
      {
        TotalPages = result.TotalPages,
        TotalRecords = result.TotalRecords,
        CurrentPage = result.CurrentPage,
        PageSize = result.PageSize,
        NumberOfRecords = result.NumberOfRecords,
      };
      foreach (var item in result.Content)
      {
        viewModels.Add(AutoMapperUtils.AutoMap<StockMoveLine, StockMoveLineViewModel>(item));
      }
      page.Content = viewModels;
      return page;
    }

    public virtual async Task<StockMoveLineViewModel> SaveAsync(Guid applicationId, StockMoveLineRequestModel model, Guid actorId)
    {
      // Despite its name, this variable holds a StockMoveLine entity. The value returned to the
      // caller is built from what the repository returns, not from the incoming request.
      var viewModel = AutoMapperUtils.AutoMap<StockMoveLineRequestModel, StockMoveLine>(model);
      return AutoMapperUtils.AutoMap<StockMoveLine, StockMoveLineViewModel>(await _StockMoveLineRepository.SaveAsync(applicationId, viewModel, actorId));
    }
  }
}
