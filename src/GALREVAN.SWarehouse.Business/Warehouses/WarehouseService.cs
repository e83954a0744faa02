/*
 * Serves warehouse reads and writes by delegating to the warehouse repository and mapping results
 * to view models. It also maintains per-user access lists on warehouses. The paged listing adds
 * each warehouse's racks by calling the rack service once per warehouse on the page. The user
 * methods load one page of up to 1000 warehouses and edit each warehouse's ACLObject items in
 * memory. They then save each changed warehouse through the repository one at a time.
 */
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.SWarehouse.Entities.OldWarehouses;
using GALREVAN.SWarehouse.Models.OldWarehouse;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Warehouses
{
    public class WarehouseService : IWarehouseService
    {
        private const string CachePrefix = "warehouse-";
        private readonly IWarehouseRepository _warehouseRepository;
        private readonly IWarehouseRackService _warehouseRackService;
        private readonly ICacheService _cacheService;

        public WarehouseService(
            IWarehouseRepository warehouseRepository,
            IWarehouseRackService warehouseRackService,
            ICacheService cacheService)
        {
            _warehouseRepository = warehouseRepository;
            _warehouseRackService = warehouseRackService;
            _cacheService = cacheService;
        }

        public virtual async Task<Pagination<WarehouseViewModel>> GetAllAsync(Guid applicationId,
            WarehouseQueryModel queryModel)
        {
            // Missing paging values default to 20 rows on page 1. Only an exactly empty sort skips
            // formatting; null is passed through, and FormatSortInput returns it unchanged.
            queryModel.PageSize = queryModel.PageSize ?? 20;
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;
            if (queryModel.Sort != "")
            {
                queryModel.Sort = FormatSortInput(queryModel.Sort);
            }
            var data = await _warehouseRepository.GetAllAsync(applicationId, queryModel);
            var viewModels = new Pagination<WarehouseViewModel>();
            viewModels.PageSize = data.PageSize;
            viewModels.CurrentPage = data.CurrentPage;
            viewModels.TotalPages = data.TotalPages;
            viewModels.NumberOfRecords = data.NumberOfRecords;
            viewModels.TotalRecords = data.TotalRecords;
            var warehouseViewModels = new List<WarehouseViewModel>();
            foreach (var p in data.Content)
            {
                var warehouseViewModel = AutoMapperUtils.AutoMap<Warehouse, WarehouseViewModel>(p);
                // Racks are fetched with PageSize int.MaxValue so one page holds all of them, and
                // only Name and RackId are kept.
                var warehouseRackResult = await _warehouseRackService.GetFilterAsync(applicationId, new WarehouseRackQueryModel { WarehouseId = p.WarehouseId, PageSize = int.MaxValue });
                warehouseViewModel.WarehouseRacks = warehouseRackResult.Content.Select(q => new WarehouseRackModel { Name = q.Name, RackId = q.RackId }).ToList();
                warehouseViewModels.Add(warehouseViewModel);
            }
            viewModels.Content = warehouseViewModels;
            return viewModels;
        }

        public virtual async Task<WarehouseViewModel> GetAsync(Guid applicationId, Guid id)
        {
            var warehouse = await _warehouseRepository.FindAsync(applicationId, id);
            return AutoMapperUtils.AutoMap<Warehouse, WarehouseViewModel>(warehouse);
        }

        public virtual async Task<WarehouseViewModel> GetAsync(Guid applicationId, string code)
        {
            var warehouse = await _warehouseRepository.FindAsync(applicationId, code);
            return AutoMapperUtils.AutoMap<Warehouse, WarehouseViewModel>(warehouse);
        }

        public virtual async Task<bool> IsCodeExist(Guid applicationId, string warehouseCode, Guid? warehouseId)
        {
            var warehouseCodeExisted = await _warehouseRepository.IsCodeExist(applicationId, warehouseCode, warehouseId);
            return warehouseCodeExisted;
        }

        public virtual async Task<WarehouseViewModel> SaveAsync(Guid applicationId, Warehouse warehouse, Guid actorId)
        {
            var t = await _warehouseRepository.SaveAsync(applicationId, warehouse, actorId);
            return AutoMapperUtils.AutoMap<Warehouse, WarehouseViewModel>(t);
        }

        public virtual async Task<WarehouseViewModel> DeleteAsync(Guid applicationId, Guid id)
        {
            var t = await _warehouseRepository.DeleteAsync(applicationId, id);
            return AutoMapperUtils.AutoMap<Warehouse, WarehouseViewModel>(t);
        }

        public virtual async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            return await _warehouseRepository.DeleteManyAsync(applicationId, deleteIds);
        }

        /// <summary>
        /// Inputs shorter than two characters are returned as is. If the sort starts with a space,
        /// every space becomes "+". Then the second character is upper-cased: " name" becomes
        /// "+Name" and "-code" becomes "-Code".
        /// </summary>
        private string FormatSortInput(string sort)
        {
            if (string.IsNullOrEmpty(sort) || sort.Length < 2)
                return sort;
            sort = sort.IndexOf(" ") == 0 ? sort.Replace(" ", "+") : sort;
            var firstBegin = sort[1].ToString().ToUpper();
            sort = sort.Remove(1, 1);
            sort = sort.Insert(1, firstBegin);
            return sort;
        }

        /// <summary>
        /// Danh sách tất cả các kho mà 1 user có quyền access
        /// </summary>      
        public virtual async Task<Pagination<WarehouseViewModel>> GetAllWarehouseByAnUser(Guid applicationId, Guid userId)
        {
            // The user id string is the only ACL filter. The query goes through GetAllAsync, so
            // racks are included, and only the first 1000 matches are returned.
            var queryModel = new WarehouseQueryModel();
            queryModel.ACLFilters = new List<string> { userId.ToString() };
            queryModel.PageSize = 1000;
            queryModel.CurrentPage = 1;
            var data = await this.GetAllAsync(applicationId, queryModel);
            return data;
        }

        /// <summary>
        /// Thêm 1 user vào danh sách kho được phép xem
        /// </summary>
        public virtual async Task<Pagination<WarehouseViewModel>> AddWarehousesToAnUser(Guid applicationId, Guid userId, List<Guid> warehouseIds, Guid actorId)
        {
            // Loads the requested warehouses by id, using only the first page of up to 1000.
            var queryModel = new WarehouseQueryModel();
            queryModel.WarehouseIds = warehouseIds;
            queryModel.PageSize = 1000;
            queryModel.CurrentPage = 1;
            var data = await this._warehouseRepository.GetAllAsync(applicationId, queryModel);
            foreach (var x in data.Content)
            {
                // A missing ACLObject, or one without an item list, is replaced by an empty one so
                // the Add below cannot hit null.
                if (x.ACLObject == null || x.ACLObject.ACLItems == null)
                {
                    x.ACLObject = new ACLObject();
                    x.ACLObject.ACLItems = new List<ACLItem>();
                }
                // Only warehouses whose ACL does not yet contain the user id get a Full user entry
                // and are saved. The rest are neither changed nor saved.
                if (!x.ACL.Contains(userId.ToString()))
                {
                    x.ACLObject.ACLItems.Add(new ACLItem { ObjectId = userId.ToString(), ObjectName = userId.ToString(), AccessType = AccessType.Full, ObjectType = ObjectType.User });
                    await this._warehouseRepository.SaveAsync(applicationId, x, actorId);
                }
            }
            // The page loaded above is mapped, with its entries as changed in memory.
            return AutoMapperUtils.AutoMap<Warehouse, WarehouseViewModel>(data);
        }

        /// <summary>
        /// Sửa danh sách kho của user
        /// </summary>
        /// <remarks>1 user được thêm vào, hoặc sửa (ADD hoặc REMOVE) danh sách kho có quyền</remarks>
        public virtual async Task<Pagination<WarehouseViewModel>> UpdateWarehousesOfAnUser(Guid applicationId, Guid userId, List<Guid> warehouseIds, Guid actorId)
        {
            // First pass: warehouses found with the user id as ACL filter but not in warehouseIds
            // lose every ACL item whose ObjectId is the user id, and each is saved. An empty
            // warehouseIds strips the user from all of them.
            var queryModel = new WarehouseQueryModel();
            queryModel.ACLFilters = new List<string> { userId.ToString() };
            queryModel.PageSize = 1000;
            queryModel.CurrentPage = 1;
            var data = await this._warehouseRepository.GetAllAsync(applicationId, queryModel);
            foreach (var y in data.Content.Where(x => !warehouseIds.Contains(x.WarehouseId)))
            {
                if (y.ACLObject != null && y.ACLObject.ACLItems != null)
                {
                    y.ACLObject.ACLItems.RemoveAll(x => x.ObjectId == userId.ToString());
                }
                else
                {
                    // A warehouse with no item list gets an empty one and is still saved.
                    y.ACLObject = new ACLObject();
                    y.ACLObject.ACLItems = new List<ACLItem>();
                }
                await this._warehouseRepository.SaveAsync(applicationId, y, actorId);
            }
            // Second pass, the same as AddWarehousesToAnUser: each listed warehouse gets a Full
            // entry for the user if its ACL lacks the user id.
            queryModel = new WarehouseQueryModel();
            queryModel.WarehouseIds = warehouseIds;
            queryModel.PageSize = 1000;
            queryModel.CurrentPage = 1;
            data = await this._warehouseRepository.GetAllAsync(applicationId, queryModel);
            foreach (var z in data.Content)
            {
                if (z.ACLObject == null || z.ACLObject.ACLItems == null)
                {
                    z.ACLObject = new ACLObject();
                    z.ACLObject.ACLItems = new List<ACLItem>();
                }
                if (!z.ACL.Contains(userId.ToString()))
                {
                    z.ACLObject.ACLItems.Add(new ACLItem { ObjectId = userId.ToString(), ObjectName = userId.ToString(), AccessType = AccessType.Full, ObjectType = ObjectType.User });
                    await this._warehouseRepository.SaveAsync(applicationId, z, actorId);
                }
            }
            // Returns only the second page, the warehouses in warehouseIds, not those the user was
            // removed from.
            return AutoMapperUtils.AutoMap<Warehouse, WarehouseViewModel>(data);
            
        }
    }
}
