/*
 * Serves warehouse reads and writes for one application by passing storage work to the warehouse
 * repository and turning results into view models. Paged listing fills in paging defaults and
 * normalizes the sort text first. It then makes one rack query per returned warehouse to attach
 * rack names and ids. The user-assignment methods edit each warehouse's ACL item list in memory,
 * adding or removing a FullControl user entry keyed by the user id string. They then save the
 * affected warehouses through the repository one at a time.
 */
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Interfaces;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Implementations
{
    public class WarehouseService : IWarehouseService
    {
        private const string CachePrefix = "warehouse-";
        private readonly IWarehouseRepository _warehouseRepository;
        private readonly IWarehouseRackService _warehouseRackService;
        private readonly ICacheService _cacheService;
        public WarehouseService(IWarehouseRepository warehouseRepository, IWarehouseRackService warehouseRackService, ICacheService cacheService)
        {
            _warehouseRepository = warehouseRepository;
            _warehouseRackService = warehouseRackService;
            _cacheService = cacheService;
        }
        public virtual async Task<Pagination<WarehouseViewModel>> GetAllAsync(Guid applicationId, WarehouseQueryModel queryModel)
        {
            // Missing paging values default to page 1 of 20 rows, and the defaults are written
            // back into the caller's query model, so the caller sees them after the call.
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;
            // Only the exact empty string skips formatting; a null Sort still goes to
            // FormatSortInput, which returns it unchanged.
            if (queryModel.Sort != "")
            {
                queryModel.Sort = FormatSortInput(queryModel.Sort);
            }
            Pagination<Warehouse> data = await _warehouseRepository.GetAllAsync(applicationId, queryModel);
            // Paging figures are copied from the repository page so the view-model page reports
            // the same totals as the entity page.
            var viewModels = new Pagination<WarehouseViewModel>();
            viewModels.PageSize = data.PageSize;
            viewModels.CurrentPage = data.CurrentPage;
            viewModels.TotalPages = data.TotalPages;
            viewModels.NumberOfRecords = data.NumberOfRecords;
            viewModels.TotalRecords = data.TotalRecords;
            var content = new List<WarehouseViewModel>();
            foreach(var item in data.Content)
            {
                var viewModel = item.AutoMap<Warehouse, WarehouseViewModel>();
                // A page size of int.MaxValue asks the rack service for one page as large as
                // possible. This call runs once per warehouse and is awaited in turn, so a page of
                // 20 warehouses makes 20 rack queries.
                var dataRack = await _warehouseRackService.GetFilterAsync(applicationId,new WarehouseRackQueryModel()
                {
                    WarehouseId = item.WarehouseId,
                    PageSize = int.MaxValue,
                });
                // Only Name and RackId are kept for each rack, and this list replaces whatever
                // WarehouseRacks the mapper produced.
                viewModel.WarehouseRacks = dataRack.Content.Select(q =>
                {
                    return new WarehouseRackModel()
                    {
                        Name = q.Name,
                        RackId= q.RackId,
                    };
                }).ToList();
                content.Add(viewModel);
            }
            viewModels.Content = content;
            return viewModels;
        }

        public virtual async Task<WarehouseViewModel> GetAsync(Guid applicationId, Guid id)
        {
            var warehouse = await _warehouseRepository.FindAsync(applicationId, id);
            return warehouse.AutoMap<Warehouse, WarehouseViewModel>();
        }
        public virtual async Task<WarehouseViewModel> GetAsync(Guid applicationId, string code)
        {
            var warehouse = await _warehouseRepository.FindAsync(applicationId, code);
            return warehouse.AutoMap<Warehouse, WarehouseViewModel>();
        }
        public virtual async Task<bool> IsCodeExist(Guid applicationId, string warehouseCode, Guid? warehouseId)
        {
            return await _warehouseRepository.IsCodeExist(applicationId, warehouseCode, warehouseId);
        }

        public virtual async Task<WarehouseViewModel> SaveAsync(Guid applicationId, Warehouse warehouse, Guid actorId)
        {
            var entity = await _warehouseRepository.SaveAsync(applicationId, warehouse, actorId);
            return entity.AutoMap<Warehouse, WarehouseViewModel>();
        }

        public virtual async Task<WarehouseViewModel> DeleteAsync(Guid applicationId, Guid id)
        {
            var entity = await _warehouseRepository.DeleteAsync(applicationId, id);
            return entity.AutoMap<Warehouse, WarehouseViewModel>();
        }

        public virtual async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            return await _warehouseRepository.DeleteManyAsync(applicationId, deleteIds);
        }
        /// <summary>
        /// Normalizes a sort string whose first character is a direction marker by upper-casing the
        /// character after it. A leading space, the form a '+' takes after URL query decoding, is
        /// turned back into '+', and every space in the string is replaced, not only the first.
        /// Example: ' name' becomes '+name' then '+Name'; '-code' becomes '-Code'; null or strings
        /// shorter than two characters come back unchanged.
        /// </summary>
        private string FormatSortInput(string sort)
        {
            if (string.IsNullOrEmpty(sort) || sort.Length < 2)
                return sort;
            sort = sort.IndexOf(" ") == 0 ? sort.Replace(" ", "+") : sort;
            string firststringToUpper = sort[1].ToString().ToUpper();
            sort = sort.Remove(1, 1);
            sort = sort.Insert(1, firststringToUpper);
            return sort;
        }

        /// <summary>
        /// Lists warehouses whose ACL filter matches the user id string, in a single page of up to
        /// 1000, and goes through GetAllAsync so racks are attached too. Sort stays null here, and
        /// FormatSortInput passes null through.
        /// </summary>
        public virtual async Task<Pagination<WarehouseViewModel>> GetAllWarehouseByAnUser(Guid applicationId, Guid userId)
        {
            var queryModel = new WarehouseQueryModel()
            {
                ACLFilters = new List<string>()
                {
                    userId.ToString(),
                },
                PageSize=1000,
                CurrentPage = 1,
            };
            return await GetAllAsync(applicationId, queryModel);
        }

        /// <summary>
        /// Grants the user FullControl on each listed warehouse that has no entry for that user id
        /// yet. Warehouses that already have one are not saved again. At most 1000 warehouses are
        /// read in the single page.
        /// </summary>
        public virtual async Task<Pagination<WarehouseViewModel>> AddWarehousesToAnUser(Guid applicationId, Guid userId, List<Guid> warehouseIds, Guid actorId)
        {
            var queryModel = new WarehouseQueryModel()
            {
                WarehouseIds = warehouseIds,
                PageSize = 1000,
                CurrentPage = 1,
            };
            var result = await _warehouseRepository.GetAllAsync(applicationId, queryModel);
            foreach(var w in result.Content)
            {
                // A missing ACL object or item list is replaced with an empty one, so the
                // duplicate check below never meets null.
                if (w.ACLObject == null || w.ACLObject.ACLItems == null)
                {
                    w.ACLObject = new Framework.Entities.ACLObject();
                    w.ACLObject.ACLItems = new List<Framework.Entities.ACLItem>();
                }
                // Matching compares against Guid.ToString() in its default lowercase hyphenated
                // form, so stored ObjectId values must use that same form to be recognised as the
                // user.
                if (!w.ACLObject.ACLItems.Any(x => x.ObjectId == userId.ToString()))
                {
                    w.ACLObject.ACLItems.Add(new Framework.Entities.ACLItem()
                    {
                        ObjectId = userId.ToString(),
                        ObjectName = userId.ToString(),
                        AccessType = Framework.Entities.Enums.AccessType.FullControl,
                        ObjectType = Framework.Entities.Enums.ObjectType.User,
                    });
                    await _warehouseRepository.SaveAsync(applicationId, w, actorId);
                }
            }
            // The returned page is the one read at the start, including its in-memory ACL changes
            // and the warehouses that needed no change.
            return result.AutoMap<Warehouse, WarehouseViewModel>();
        }

        /// <summary>
        /// Makes the user's warehouse set match warehouseIds. It first strips the user's entries
        /// from warehouses the user currently has that are not in the list, then grants FullControl
        /// on each listed warehouse that lacks an entry. Example: a user on A and B with the list
        /// [B, C] ends with A losing its entry, B unchanged and C gaining one.
        /// </summary>
        public virtual async Task<Pagination<WarehouseViewModel>> UpdateWarehousesOfAnUser(Guid applicationId, Guid userId, List<Guid> warehouseIds, Guid actorId)
        {
            var queryModel1 = new WarehouseQueryModel()
            {
                ACLFilters = new List<string>()
                {
                    userId.ToString(),
                },
                PageSize = 1000,
                CurrentPage = 1,
            };
            var result = await _warehouseRepository.GetAllAsync(applicationId, queryModel1);
            //Remove
            var removingWarehouses = result.Content.Where(x => !warehouseIds.Contains(x.WarehouseId));
            foreach (var w in removingWarehouses)
            {
                if(w.ACLObject != null && w.ACLObject.ACLItems != null)
                {
                    w.ACLObject.ACLItems.RemoveAll(x => x.ObjectId == userId.ToString());
                }
                else
                {
                    // With no ACL list there is nothing to remove, so an empty one is created and
                    // the warehouse is still saved, like every warehouse in this loop.
                    w.ACLObject = new Framework.Entities.ACLObject();
                    w.ACLObject.ACLItems = new List<Framework.Entities.ACLItem>();
                }
                await _warehouseRepository.SaveAsync(applicationId, w, actorId);
            }
            //Add new
            var queryModel2 = new WarehouseQueryModel()
            {
                WarehouseIds = warehouseIds,
                PageSize = 1000,
                CurrentPage = 1,
            };
            // The listed warehouses are read fresh. None of them were touched by the removal pass,
            // which only covered warehouses outside the list.
            result = await _warehouseRepository.GetAllAsync(applicationId, queryModel2);
            foreach (var w in result.Content)
            {
                if (w.ACLObject == null || w.ACLObject.ACLItems == null)
                {
                    w.ACLObject = new Framework.Entities.ACLObject();
                    w.ACLObject.ACLItems = new List<Framework.Entities.ACLItem>();
                }
                if (!w.ACLObject.ACLItems.Any(x => x.ObjectId == userId.ToString()))
                {
                    w.ACLObject.ACLItems.Add(new Framework.Entities.ACLItem()
                    {
                        ObjectId = userId.ToString(),
                        ObjectName = userId.ToString(),
                        AccessType = Framework.Entities.Enums.AccessType.FullControl,
                        ObjectType = Framework.Entities.Enums.ObjectType.User,
                    });
                    await _warehouseRepository.SaveAsync(applicationId, w, actorId);
                }
                
            }
            // Only the listed warehouses are returned; those taken away from the user are not in
            // the result.
            return result.AutoMap<Warehouse, WarehouseViewModel>();
        }
    }
}
