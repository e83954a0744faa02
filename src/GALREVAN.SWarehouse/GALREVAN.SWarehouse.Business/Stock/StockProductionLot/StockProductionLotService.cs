/*
 * Exposes production lot operations to callers by forwarding each call unchanged to the injected
 * repository and awaiting its result. It adds no validation, caching or mapping of its own.
 * Application scoping, the choice between insert and update, and cache clearing all happen in
 * whichever repository is injected.
 */
#region Using Directives

using GALREVAN.SWarehouse.Entities;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GALREVAN.Framework.Common;
using GALREVAN.Framework.Business;
using Microsoft.Extensions.Configuration;
using GALREVAN.Framework.Cache;
using GALREVAN.SWarehouse.Business.Stock.StockProductionLot.Models;

#endregion

namespace GALREVAN.SWarehouse.Business.Stock.StockProductionLot
{

  

    public class StockProductionLotService
    {

        private readonly IStockProductionLotRepository _stockProductionLotRepository;

        public StockProductionLotService(IStockProductionLotRepository stockProductionLotRepository)
        {
            _stockProductionLotRepository = stockProductionLotRepository;
        }

    

        public virtual async Task<IEnumerable<Entities.StockProductionLot>> GetFilterAsync(Guid applicationId, StockProductionLotQueryModel model)
        {
            return await _stockProductionLotRepository.GetFilterAsync(applicationId, model);
        }

        public virtual async Task<Entities.StockProductionLot> FindAsync(Guid applicationId, Guid id)
        {
            return await _stockProductionLotRepository.FindAsync(applicationId, id);
        }

        /// <summary>
        /// With StockProductionLotRepository behind the interface, this returns the instance passed
        /// in with Id, ApplicationId and tracking fields set; on insert, its Id may differ from the
        /// one sent.
        /// </summary>
        public virtual async Task<Entities.StockProductionLot> SaveAsync(Guid applicationId, Entities.StockProductionLot model, Guid actorId)
        {
            return await _stockProductionLotRepository.SaveAsync(applicationId, model, actorId);
        }

        /// <summary>
        /// With StockProductionLotRepository behind the interface, this throws ArgumentException
        /// when the id is not found for this application.
        /// </summary>
        public virtual async Task<Entities.StockProductionLot> DeleteAsync(Guid applicationId, Guid id)
        {
            return await _stockProductionLotRepository.DeleteAsync(applicationId, id);
        }

        /// <summary>
        /// Unknown ids are skipped rather than reported, so the result may be shorter than
        /// deleteIds.
        /// </summary>
        public virtual async Task<IEnumerable<Entities.StockProductionLot>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            return await _stockProductionLotRepository.DeleteManyAsync(applicationId, deleteIds);
        }
    }
}
