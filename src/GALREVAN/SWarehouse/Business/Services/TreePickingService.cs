/*
 * Records tree stock movements as stock pickings, and builds tree stock summaries and Excel
 * reports from them. The import, transfer, growth, adjustment and replacement methods find the
 * lots and on-hand rows involved and seed the missing rows. Each then hands one or two picking
 * models, each with one move and its lines, to the picking repository, and saves a
 * TreePickingExtend that ties each new picking id to its source and/or destination references.
 * Import, transfer and adjustment pickings are returned unconfirmed, and ConfirmTreePicking
 * completes pickings by id, while the growth and replacement flows confirm their own pickings. The
 * query methods group TreeStockOnHandExtend rows by reference, project status and classification
 * metadata. The report methods lay those groupings out as NPOI workbooks returned in memory
 * streams.
 */
using Microsoft.AspNetCore.Hosting;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using GALREVAN.Metadata.Entities;
using GALREVAN.PIM.Business;
using GALREVAN.PIM.Business.Interfaces;
using GALREVAN.PIM.Business.Models;
using GALREVAN.PIM.Entities;
using GALREVAN.SWarehouse.Business.Interfaces;
using GALREVAN.SWarehouse.Business.Services;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.Framework.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business
{
    /// <summary>
    /// Implements ITreePickingService over injected repositories and services and keeps no other
    /// state between calls. Every public method is virtual, so a subclass can replace single steps
    /// such as GetObjectName, which CreateAsync and ReplaceTree call through this.
    /// </summary>
    public class TreePickingService : ITreePickingService
    {
        /// <summary>
        /// Resolves the product variant for a template and a classification value; import,
        /// transfer, growth and replacement throw ProductNotFound when it returns null.
        /// </summary>
        private IProductProductService _productProductService;
        /// <summary>
        /// Creates pickings from a StockPickingModel, confirms them by id with the state string
        /// "completed", and deletes lots.
        /// </summary>
        private IPickingOrderRepository _pickingOrderRepository;
        /// <summary>
        /// Only WebRootPath is read, to find the TemplateFile folder that ReportLocation and
        /// ExportProductAttributeReport copy their workbooks from.
        /// </summary>
        private readonly IHostingEnvironment _environment;
        /// <summary>
        /// Holds the general on-hand rows; this service only looks them up and seeds missing ones
        /// without a quantity.
        /// </summary>
        private IStockOnHandRepository _stockOnHandRepository;
        /// <summary>
        /// Tree on-hand rows are looked up by location, reference and product id; transfers,
        /// lookups and every report read quantities from these rows.
        /// </summary>
        private ITreeStockOnHandExtendRepository _treeStockOnHandExtendRepository;
        /// <summary>
        /// GetListTreeInLocation lists the lot lines whose destination is a given location, which
        /// the transfer, growth, adjustment and replacement methods treat as the trees present
        /// there; GetListAsync feeds the history queries.
        /// </summary>
        private IStockMoveLineRepository _stockMoveLineRepository;

        /// <summary>
        /// Supplies lot codes: GetObjectName takes the next value of one named sequence per call.
        /// </summary>
        private readonly GALREVAN.BaseService.Business.Interfaces.ISequenceService _iSequenceService;
        /// <summary>
        /// Every created picking gets one of these records holding its references, saved once the
        /// picking id is known.
        /// </summary>
        private ITreePickingExtendRepository _treePickingExtendRepository;
        /// <summary>
        /// Lots are saved one per new tree in CreateAsync and ReplaceTree, and edited by
        /// EditStockProductionLot.
        /// </summary>
        private IStockProductionLotRepository _stockProductionLotRepository;
        /// <summary>
        /// Returns the "tree-classifies" attributes with their values, which become the quantity
        /// columns of the reports.
        /// </summary>
        private GALREVAN.PIM.Business.IProductAttributeService _productAttributeService;
        /// <summary>
        /// Read only by the reports, for locations of type "tree-project".
        /// </summary>
        private IStockLocationRepository _stockLocationRepository;

        /// <summary>
        /// Stores each injected dependency as given; nothing is validated here, so a null
        /// dependency only shows up when a method first uses it.
        /// </summary>
        public TreePickingService(
            IProductProductService productProductService, IPickingOrderRepository pickingOrderRepository, IHostingEnvironment hostingEnvironment,
            IStockOnHandRepository stockOnHandRepository, IStockMoveLineRepository stockMoveLineRepository,
            GALREVAN.BaseService.Business.Interfaces.ISequenceService sequenceService,
            ITreePickingExtendRepository treePickingExtendRepository, ITreeStockOnHandExtendRepository treeStockOnHandExtendRepository,
            IStockProductionLotRepository stockProductionLotRepository,

            GALREVAN.PIM.Business.IProductAttributeService productAttributeService,
            IStockLocationRepository stockLocationRepository
        )
        {
            _pickingOrderRepository = pickingOrderRepository;
            _productProductService = productProductService;
            _environment = hostingEnvironment;
            _stockOnHandRepository = stockOnHandRepository;
            _stockMoveLineRepository = stockMoveLineRepository;
            _iSequenceService = sequenceService;

            _treePickingExtendRepository = treePickingExtendRepository;
            _treeStockOnHandExtendRepository = treeStockOnHandExtendRepository;

            _productAttributeService = productAttributeService;
            _stockProductionLotRepository = stockProductionLotRepository;
            _stockLocationRepository = stockLocationRepository;
        }

        /// <summary>
        /// Imports a quantity of one classified tree into a destination from the virtual location.
        /// The variant comes from the template plus the ProductAttributeValue metadata field. Lots
        /// and lines are built and missing destination on-hand rows are seeded; only then is the
        /// picking created and its TreePickingExtend saved. The picking stays in the assigned
        /// state, because nothing in this method confirms it.
        /// </summary>
        public virtual async Task<CreateStockResponseModel> CreateAsync(Guid applicationId, CreateTreePickingDetailModel req, Guid actorId)
        {
            int quantityPerLine = 1; // so luong move line => lot tinh theo qty nhap kho

            // Find returns the first metadata entry named ProductAttributeValue. When there is
            // none it returns null, and reading FieldValues throws NullReferenceException before
            // anything is saved.
            var productClassify = ((MetaField)req.MetadataContentObjs.Find(s => ((MetaField)s).FieldName == "ProductAttributeValue")).FieldValues;
            // The field value must be a GUID string or new Guid throws FormatException; the same
            // metadata list is later placed on the picking, lines, lots and on-hand rows.
            var productProduct = await _productProductService.FindByAttributeAsync(applicationId, new Guid(productClassify), req.ProductTmpId); // default code
            if (productProduct == null)
            {
                // The exception message is the only error signal; nothing has been saved at this
                // point.
                throw new Exception("ProductNotFound");
            }

            // Import header: the source is the virtual location, so stock enters the destination
            // from outside. The header is left unlocked, whereas transfers, adjustments and
            // replacements set IsLocked to true.
            StockPickingModel stockModel = new StockPickingModel()
            {
                VoucherType = "TREE_IMPORT",
                MoveType = "direct",
                Reference = req.ReferenceDest,
                ReferenceId = req.ReferenceDestId,
                State = "assigned",
                EffectiveDate = DateTime.Now,
                DateDone = DateTime.Now,

                LocationSrcId = StockLocationConst.VirtualLocation,
                LocationSrcName = StockLocationConst.VirtualLocationName,
                LocationDestId = req.LocationDestId,
                LocationDestName = req.LocationDestName,
                IsLocked = false,

                MetadataContentObjs = req.MetadataContentObjs
            };
            // The picking's single move. ObjectId and ObjectDetailId both hold the resolved
            // variant id, and ProductQty and QtyDone start at the full requested quantity. The
            // lines below are mapped from this object, so what is set here is what they inherit
            // unless overwritten.
            StockMoveViewModel detailStockPicking = new StockMoveViewModel()
            {
                ObjectDetailId = productProduct.Id,
                Name = req.ObjectName,
                ObjectName = req.ObjectName,
                ObjectCode = productProduct.DefaultCode,
                State = "planned",
                ObjectId = productProduct.Id,
                ObjectType = req.ObjectType,
                QtyDone = req.Quantity,
                Date = DateTime.Now,


                LocationDestId = req.LocationDestId,
                LocationDestName = req.LocationDestName,
                LocationSrcId = StockLocationConst.VirtualLocation,
                LocationSrcName = StockLocationConst.VirtualLocationName,

                ProductQty = req.Quantity,

                UnitId = req.UnitId,
                Unit = req.UnitName
            };

            // Filled with either one line per tree or a single line for the whole quantity.
            List<StockMoveLine> movelines = new List<StockMoveLine>();
            // Auto mode gives every tree its own lot and line, which is what later lets transfers,
            // growth and replacement pick individual trees by LotId.
            if (req.IsAutoGenerateLine)
            {
                // Runs once per tree: a quantity of 3 produces three lines, three lots and three
                // sequence values.
                for (int i = 0; i < req.Quantity; i++)
                {
                    // Each line starts as a mapping of the move, inheriting its locations, unit,
                    // object and quantities before the per-tree fields are overwritten below.
                    var movelineTree = Framework.Common.AutoMapperUtils.AutoMap<StockMoveViewModel, StockMoveLine>(detailStockPicking);
                    // Every call advances the sequence, so values drawn here stay consumed even if
                    // a later iteration throws.
                    var code = await this.GetObjectName(productProduct.DefaultCode, applicationId);
                    // The lot name is the object name plus the last four characters of the code
                    // read as an integer, which drops leading zeros: a code ending in 0042 gives
                    // "<ObjectName> 42". A code shorter than four characters throws
                    // ArgumentOutOfRangeException, and a tail with non-digits throws
                    // FormatException.
                    movelineTree.LotName = req.ObjectName + " " + int.Parse(code.Substring(code.Length - 4)); // auto lot
                    // Create lot
                    var mtLot = new StockProductionLot
                    {
                        Name = movelineTree.LotName,
                        Code = code,
                        ObjectName = req.ObjectName,
                        ObjectType = req.ObjectType,
                        MetadataContentObjs = req.MetadataContentObjs
                    };
                    // The first QuantityMark trees are flagged as marked on both line and lot. For
                    // example, Quantity 5 with QuantityMark 2 marks iterations 0 and 1 and leaves
                    // three trees unmarked. A QuantityMark of zero marks none, and one at or above
                    // Quantity marks all.
                    if (i < req.QuantityMark)
                    {
                        movelineTree.IsMark = true;
                        mtLot.IsMark = true;
                    }
                    // The lot is saved before the picking exists because the line must carry its
                    // Id; this method does not remove lots saved here if a later step throws.
                    var lot = await _stockProductionLotRepository.SaveAsync(applicationId, mtLot, actorId);
                    movelineTree.LotId = lot.Id;
                    movelineTree.ObjectCode = code;
                    // Each line counts one tree. QtyDone is cleared because the mapping copied the
                    // move's QtyDone, which holds the full quantity.
                    movelineTree.ProductQty = quantityPerLine; // pass -> sql count
                    movelineTree.QtyDone = default(decimal);
                    movelineTree.State = "assigned";
                    // Lines carry the request's metadata, so the classification fields travel with
                    // every tree.
                    movelineTree.MetadataContentObjs = req.MetadataContentObjs;
                    movelines.Add(movelineTree);
                }
            }
            else
            {
                // Non-auto mode puts the whole quantity on one line and one lot. This lot gets
                // only a name and a code, without the mark flag, object name or metadata set in
                // the auto branch.
                var movelineTree = Framework.Common.AutoMapperUtils.AutoMap<StockMoveViewModel, StockMoveLine>(detailStockPicking);
                var code = await this.GetObjectName(productProduct.DefaultCode, applicationId);
                movelineTree.LotName = req.ObjectName + " " + int.Parse(code.Substring(code.Length - 4)); // auto lot

                var lotPicking = await _stockProductionLotRepository.SaveAsync(applicationId, new StockProductionLot()
                {
                    Name = movelineTree.LotName,
                    Code = code
                }, actorId);
                movelineTree.LotId = lotPicking.Id;
                movelineTree.ObjectCode = code;
                movelineTree.State = "assigned";
                // The single line carries the whole quantity, e.g. 10 trees under one lot, so
                // trees of this import cannot later be selected individually by lot.
                movelineTree.ProductQty = req.Quantity; // pass -> sql count
                movelineTree.QtyDone = default(decimal);
                movelineTree.MetadataContentObjs = req.MetadataContentObjs;

                movelines.Add(movelineTree);
            }

            // The picking model nests lines under a move and moves under the header; this import
            // always has exactly one move.
            detailStockPicking.MoveLineDetail = movelines;
            List<StockMoveViewModel> detail = new List<StockMoveViewModel>();
            detail.Add(detailStockPicking);
            stockModel.PickingDetail = detail;

            // Looks up the general on-hand row of this variant at the destination. The cast throws
            // InvalidOperationException when LocationDestId is null, which happens after the lots
            // above were already saved.
            var stockOnhandFrom = await _stockOnHandRepository.FindAsync(applicationId, detailStockPicking.ObjectId, (Guid)req.LocationDestId);
            // Nếu chưa có thì khởi tạo tồn kho cha
            if (stockOnhandFrom == null)
            {
                // Nếu chưa đến kho => auto tạo kho nội bộ
                var stockOnHand = new StockOnHand
                {
                    ObjectId = detailStockPicking.ObjectId,
                    ObjectName = detailStockPicking.ObjectName,
                    ObjectType = detailStockPicking.ObjectType,
                    UnitId = (Guid)req.UnitId,
                    UnitName = req.UnitName,
                    ParentLocationId = req.ParentLocationId,
                    ParentLocationName = req.ParentLocationName,
                    ParentPath = req.ParentPath,
                    LocationId = (Guid)detailStockPicking.LocationDestId,
                    LocationName = detailStockPicking.LocationDestName,
                    ProductTmpId = req.ProductTmpId,
                    MetadataContentObjs = req.MetadataContentObjs
                };
                // The seeded row gets unit, parent location, path and template but no quantity. It
                // is written only when the lookup above found nothing, so repeated imports to the
                // same place reuse one row.
                await _stockOnHandRepository.SaveAsync(applicationId, stockOnHand, actorId);
            }

            // Tree rows are keyed by destination location, destination reference and variant, so
            // the same variant in another reference or location gets its own row.
            var stockOnhandTreeDest = await _treeStockOnHandExtendRepository.FindAsync(applicationId, (Guid)req.LocationDestId, req.ReferenceDestId, detailStockPicking.ObjectId); // tree with location & parent location
            if (stockOnhandTreeDest == null)
            {
                // Nếu chưa đến vị trí => auto tạo tồn cây con
                var stockTreeOnHandExtendChild = new TreeStockOnHandExtend
                {
                    LocationId = (Guid)detailStockPicking.LocationDestId,
                    LocationName = detailStockPicking.LocationDestName,
                    ObjectId = detailStockPicking.ObjectId,
                    ObjectName = detailStockPicking.ObjectName,
                    ParentLocationId = req.ParentLocationId,
                    ParentLocationName = req.ParentLocationName,
                    ParentPath = req.ParentPath,
                    ReferenceId = req.ReferenceDestId,
                    Reference = req.ReferenceDest,
                    ProductTmpId = req.ProductTmpId,
                    MetadataContentObjs = req.MetadataContentObjs
                };
                // Seeded without a quantity, like the general row above.
                await _treeStockOnHandExtendRepository.SaveAsync(applicationId, stockTreeOnHandExtendChild, actorId);
            }

            // The picking is created only after lots and on-hand rows exist; the response supplies
            // the StockPickingId used by the extension record and returned to the caller.
            CreateStockResponseModel result = await _pickingOrderRepository.CreatePickingOrder(applicationId, stockModel, actorId);

            // init tree picking
            var treePicking = new TreePickingExtend
            {
                PickingId = result.StockPickingId,
                ReferenceLocationSrcId = req.ReferenceSrcId,
                ReferenceLocationSrc = req.ReferenceSrc,
                ReferenceLocationDestId = req.ReferenceDestId,
                ReferenceLocationDest = req.ReferenceDest
            };
            // The extension can only be saved after creation because it needs the new picking id;
            // it keeps both the source and destination references of the request.
            await _treePickingExtendRepository.SaveAsync(applicationId, treePicking, actorId);
            // The caller receives the picking repository's response unchanged.
            return result;
        }

        /// <summary>
        /// Returns the next value of the application's tree sequence; CreateAsync and ReplaceTree
        /// derive both the lot code and the numeric suffix of the lot name from it.
        /// </summary>
        public virtual async Task<string> GetObjectName(string code, Guid applicationId)
        {
            var sequence = await _iSequenceService.GetNextSequenceByCode(applicationId, "cay.xanh");
            return sequence.Value;
        }
        /// <summary>
        /// Imports a batch by running CreateAsync once per detail, strictly one after another, and
        /// returns the picking ids in processing order. If one call throws, the exception
        /// propagates and pickings made by earlier calls remain.
        /// </summary>
        public virtual async Task<CreateTreePickingResponse> CreateLotAsync(Guid applicationId, CreateTreePickingLotRequestModel model, Guid actorId)
        {
            // Group by Location
            var groupByLocation = model.TreePickingDetails.GroupBy(
                s => new { s.LocationDestId, s.LocationDestName, s.ProductTmpId });
            // Grouping by destination id, destination name and template only changes the order.
            // Groups follow the first appearance of their key, so details A at location 1, B at
            // location 2 and C at location 1 run as A, C, B.
            var groupByLocationList = groupByLocation.ToList();
            List<Guid> res = new List<Guid>();
            foreach (var itemByLocation in groupByLocationList)
            {
                var itemByLocationList = itemByLocation.ToList();
                foreach (var item in itemByLocationList)
                {
                    // Each detail gets its own picking; the calls share nothing but the sequence
                    // they advance.
                    var result = await this.CreateAsync(applicationId, item, actorId);
                    res.Add(result.StockPickingId);
                }
            }
            return new CreateTreePickingResponse
            {
                PickingIds = res
            };
        }
        /// <summary>
        /// Completes the given pickings one by one in list order. An empty list returns true
        /// without any call, and a failing confirmation throws, leaving the earlier ones completed.
        /// </summary>
        public virtual async Task<bool> ConfirmTreePicking(Guid applicationId, List<Guid> pickingIds, Guid actorId)
        {
            foreach (var item in pickingIds)
            {
                // Confirmation uses the state "completed", the same string the growth and
                // replacement flows pass.
                await _pickingOrderRepository.ConfirmPicking(applicationId, "completed", item, actorId);
            }
            // The result is true whenever no call threw; failures surface only as exceptions.
            return true;
        }
        /// <summary>
        /// Summarises tree stock by reference: rows are grouped by reference, template and object
        /// name, and each group lists its classification entries with quantities. The
        /// classification comes from three metadata fields of each row; a row lacking any of them
        /// makes Find return null and the projection throw NullReferenceException. The result is
        /// ordered by reference name.
        /// </summary>
        public virtual async Task<IEnumerable<StockOnHandModel>> GetQuantityByReferenceAsync(Guid applicationId, TreeStockOnHandExtendQueryModel model)
        {
            // The query model is passed through unchanged, so the filtering is whatever the
            // repository applies to it.
            var result = await _treeStockOnHandExtendRepository.GetFilterAsync(applicationId, model);
            // Flattens each row with its three classification fields so they can act as grouping
            // keys. Inside a group, each detail's Quantity sums every row of the outer group with
            // the same ObjectId, not only its own sub-group: rows of object X holding 3 and 4 give
            // 7. Sum over nullable values skips nulls and yields 0, never null.
            var listByParentDetail = result.Select(s => new
            {
                s.ProductTmpId,
                s.ObjectName,
                s.ObjectId,
                s.LocationId,
                s.LocationName,
                s.ParentLocationId,
                s.ParentPath,
                s.ParentLocationName,
                s.Quantity,
                AttributeValue = ((MetaField)s.MetadataContentObjs.Find(x => ((MetaField)x).FieldName == "ProductAttributeValue")).FieldValues,
                AttributeId = ((MetaField)s.MetadataContentObjs.Find(x => ((MetaField)x).FieldName == "AttributeId")).FieldValues,
                AttributeName = ((MetaField)s.MetadataContentObjs.Find(x => ((MetaField)x).FieldName == "ProductAttributeName")).FieldValues,
                s.ReferenceId,
                s.Reference
            })
            .GroupBy(s => new { s.ReferenceId, s.Reference, s.ProductTmpId, s.ObjectName })
            .Select(s => new StockOnHandModel
            {
                ReferenceId = s.Key.ReferenceId,
                Reference = s.Key.Reference,
                ObjectName = s.Key.ObjectName,
                ProductTmpId = s.Key.ProductTmpId,
                StockOnHandDetailModels = s.GroupBy(x => new { x.AttributeId, x.AttributeValue, x.AttributeName, x.ObjectId })
            .Select(child => new StockOnHandDetailModel
            {
                ProductAttributeId = child.Key.AttributeId,
                ProductAttributeName = child.Key.AttributeName,
                ObjectId = child.Key.ObjectId,
                ProductAttributeValue = child.Key.AttributeValue,
                Quantity = s.Where(x => x.ObjectId == child.Key.ObjectId).Sum(a => a.Quantity),
                ProductTmpId = s.Key.ProductTmpId
            }).ToList(),
            }).OrderBy(s => s.Reference).ToList();
            // The list is already materialised, so GetQuantityByProductAttribute can enumerate it
            // repeatedly without another query.
            return listByParentDetail;
        }
        /// <summary>
        /// Lists the tree rows below a parent location for one variant and reference, leaving out
        /// virtual locations. locationId is passed as the ParentPath text, and a null locationId
        /// becomes an empty string. Each row becomes a ChildModel with Owner taken from the Owner
        /// metadata field and HaveWaitingVoucher set to false.
        /// </summary>
        public virtual async Task<IEnumerable<ChildModel>> GetChildQuantity(Guid applicationId, Guid? referenceId, Guid? locationId, Guid objectId)
        {
            var listChildQuantity = await _treeStockOnHandExtendRepository.GetFilterAsync(
            applicationId,
            new TreeStockOnHandExtendQueryModel
            {
                ParentPath = locationId.ToString(),
                ObjectId = objectId,
                ReferenceId = referenceId,
            }
            );
            // ToList materialises the rows, but the Select after it is deferred, so every
            // enumeration of the result runs the projection again. Rows whose location name
            // contains "virtual" in any letter case are skipped. A null LocationName or a missing
            // Owner field throws only when the result is enumerated.
            var result = listChildQuantity.ToList()
            .Where(s => !s.LocationName.ToLower().Contains("virtual"))
            .Select(s => new ChildModel
            {
                ParentLocationId = s.ParentLocationId,
                ParentLocationName = s.ParentLocationName,
                LocationId = s.LocationId,
                LocationName = s.LocationName,
                Owner = ((MetaField)s.MetadataContentObjs.Find(b => ((MetaField)b).FieldName == "Owner")).FieldValues,
                Quantity = s.Quantity.GetValueOrDefault(),
                HaveWaitingVoucher = false
            });
            return result;
        }
        /// <summary>
        /// Returns one tree stock row together with its individual trees. Lines are listed by
        /// destination location, variant and destination reference, and the tree row is looked up
        /// with the same three keys.
        /// </summary>
        public virtual async Task<PickingTreeModel> FindAsync(Guid applicationId, PickingTreeQueryModel model)
        {
            var stockMoveline = await _stockMoveLineRepository.GetListTreeInLocation(applicationId,
                new StockMoveLineQueryModel
                {
                    LocationDestId = model.locationId,
                    ObjectId = model.objectId,
                    ReferenceDestId = model.ReferenceId
                });
            // Same location, reference and variant as the line query above.
            var stockOnHand = await _treeStockOnHandExtendRepository.FindAsync(
                applicationId,
                model.locationId,
                model.ReferenceId,
                model.objectId
            );
            // A location that has lines but no tree row still throws here.
            if (stockOnHand == null)
            {
                throw new Exception("LocationNotFound");
            }
            // Unit data comes from the first line, or stays null when there are none, and a null
            // row quantity becomes 0. Trees are ordered unmarked first, because false sorts before
            // true, then by lot name as text, so "Tree 10" comes before "Tree 2".
            return new PickingTreeModel
            {
                ObjectId = stockOnHand.ObjectId,
                ObjectName = stockOnHand.ObjectName,
                UnitId = stockMoveline.ToList().Count > 0 ? stockMoveline.FirstOrDefault().UnitId : null,
                UnitName = stockMoveline.ToList().Count > 0 ? stockMoveline.FirstOrDefault().Unit : null,
                MetadataContentObjs = stockOnHand.MetadataContentObjs,
                Quantity = (stockOnHand.Quantity.HasValue) ? (decimal)stockOnHand.Quantity : (decimal)0,
                ParentLocationId = stockOnHand.ParentLocationId,
                ParentLocationName = stockOnHand.ParentLocationName,
                LocationDestId = stockOnHand.LocationId,
                LocationDest = stockOnHand.LocationName,
                Reference = stockOnHand.Reference,
                ReferenceId = stockOnHand.ReferenceId,
                ProductTmpId = stockOnHand.ProductTmpId,
                Trees = stockMoveline.OrderBy(o => o.IsMark).ThenBy(t => t.LotName)
            };
        }

        /// <summary>
        /// Moves trees of one classified variant between locations and references. It checks the
        /// source stock, seeds missing destination rows, and picks the lines to move in one of
        /// three ways. It then creates a locked picking in the assigned state and saves its
        /// TreePickingExtend. On-hand rows seeded here remain if a later check throws.
        /// </summary>
        public virtual async Task<CreateStockResponseModel> CreateStockTransfer(Guid applicationId, TreeStockTransferModel model, Guid actorId)
        {
            // Resolved as in CreateAsync: the ProductAttributeValue field must exist and hold a
            // GUID string.
            var productClassify = ((MetaField)model.MetadataContentObjs.Find(s => ((MetaField)s).FieldName == "ProductAttributeValue")).FieldValues;
            var productProduct = await _productProductService.FindByAttributeAsync(applicationId, new Guid(productClassify), model.ProductTmpId); // default code
            if (productProduct == null)
            {
                throw new Exception("ProductNotFound");
            }
            // check số lượng đủ hay không? lấy cây dưới kho nguồn
            var stockOnhandDest = await _treeStockOnHandExtendRepository.FindAsync(
                applicationId, (Guid)model.LocationDestId, model.ReferenceDestId, productProduct.Id); // tree with location & parent location
            // The source row must exist; when it is null, reading its Quantity below throws
            // NullReferenceException.
            var stockOnhandSrc = await _treeStockOnHandExtendRepository.FindAsync(
                applicationId, (Guid)model.LocationSrcId, model.ReferenceSrcId, productProduct.Id); // tree with location & parent location
            // A source row of 5 with a request of 7 throws ProductNotEnoughInStock, while a
            // request of 5 passes. If the row's quantity is null, the lifted comparison is false
            // and no exception is raised here.
            var quantitySrcStock = stockOnhandSrc.Quantity;
            var quantitySrc = model.Quantity;
            // Nếu số lượng tồn trong kho < đang thực hiện nhập chuyển => quăng exception
            if (quantitySrcStock < quantitySrc)
            {
                throw new Exception("ProductNotEnoughInStock"); // Số Lượng Không Đủ
            }
            // Nếu số lượng tồn đủ để lấy để xử lý
            if (stockOnhandDest == null && !model.LocationDestName.ToLower().Contains("virtual"))
            {
                // Nếu chưa đến vị trí => auto tạo tồn cây cha
                var stockOnHand = new StockOnHand
                {
                    ObjectId = productProduct.Id,
                    ObjectName = model.ObjectName,
                    ObjectType = model.ObjectType,
                    UnitId = model.UnitId,
                    UnitName = model.UnitName,
                    ParentLocationId = model.ParentLocationDestId,
                    ParentLocationName = model.ParentLocationDestName,
                    ParentPath = model.ParentPathDest,
                    LocationId = (Guid)model.LocationDestId,
                    LocationName = model.LocationDestName,
                    ProductTmpId = model.ProductTmpId,
                    MetadataContentObjs = model.MetadataContentObjs
                };
                // A general on-hand row is seeded whenever the destination tree row is absent and
                // the destination name does not contain "virtual"; the general table is not
                // consulted first. A null LocationDestName throws on ToLower.
                await _stockOnHandRepository.SaveAsync(applicationId, stockOnHand, actorId);
            }

            // The tree row is looked up again after that save instead of reusing stockOnhandDest.
            // It is created below under the same non-virtual condition.
            var stockOnhandTreeDest = await _treeStockOnHandExtendRepository.FindAsync(applicationId, (Guid)model.LocationDestId, model.ReferenceDestId, productProduct.Id); // tree with location & parent location

            if (stockOnhandTreeDest == null && !model.LocationDestName.ToLower().Contains("virtual"))
            {
                // Nếu chưa đến vị trí => auto tạo tồn cây con

                var stockTreeOnHandExtendChild = new TreeStockOnHandExtend
                {
                    LocationId = (Guid)model.LocationDestId,
                    LocationName = model.LocationDestName,

                    ObjectId = productProduct.Id,
                    ObjectName = model.ObjectName,

                    ParentLocationId = model.ParentLocationDestId,
                    ParentLocationName = model.ParentLocationDestName,
                    ParentPath = model.ParentPathDest,

                    ReferenceId = model.ReferenceDestId,
                    Reference = model.ReferenceDest,

                    ProductTmpId = model.ProductTmpId,

                    MetadataContentObjs = model.MetadataContentObjs
                };
                // Seeded without a quantity; a virtual destination never gets a tree row here.
                await _treeStockOnHandExtendRepository.SaveAsync(applicationId, stockTreeOnHandExtendChild, actorId);
            }

            // The voucher type comes from the caller, and this header is locked, unlike the import
            // header.
            StockPickingModel stockModel = new StockPickingModel()
            {
                VoucherType = model.VoucherType,
                State = "assigned",
                EffectiveDate = DateTime.Now,
                DateDone = DateTime.Now,

                LocationSrcId = model.LocationSrcId,
                LocationSrcName = model.LocationSrcName,
                LocationDestId = model.LocationDestId,
                LocationDestName = model.LocationDestName,
                IsLocked = true,

                MetadataContentObjs = model.MetadataContentObjs
            };
            List<StockMoveViewModel> detail = new List<StockMoveViewModel>();
            // The move records the full quantity as both planned and done, while each line below
            // clears QtyDone.
            StockMoveViewModel detailStockPicking = new StockMoveViewModel()
            {
                ObjectDetailId = productProduct.Id, // default code id
                Name = model.ObjectName,
                ObjectName = model.ObjectName,
                ObjectCode = productProduct.DefaultCode,
                ObjectId = productProduct.Id,
                ObjectType = model.ObjectType,
                Date = DateTime.Now,
                State = "assigned",
                LocationDestId = model.LocationDestId,
                LocationDestName = model.LocationDestName,
                LocationSrcId = model.LocationSrcId,
                LocationSrcName = model.LocationSrcName,
                ProductQty = model.Quantity,
                QtyDone = model.Quantity,
                UnitId = model.UnitId,
                Unit = model.UnitName,
                IsAutoGenerateLine = model.IsAutoGenerateLine
            };

            // Phần check trên dưới chỗ 2 model
            var listLineSrc = await _stockMoveLineRepository.GetListTreeInLocation(
                applicationId,
                new StockMoveLineQueryModel
                {
                    LocationDestId = model.LocationSrcId,
                    ObjectId = productProduct.Id,
                    ReferenceDestId = model.ReferenceSrcId
                }
            );
            // tree model to stock move line
            if (model.MoveLineDetail != null && model.MoveLineDetail.Count > 0)
            {
                // kiểm tra lots có thuộc location ?
                var tempLots = listLineSrc.Join(
                    model.MoveLineDetail,
                    all => all.LotId,
                    s => s.LotId,
                    (all, s) => all
                ).ToList();
                // Join yields one element per matching pair of LotIds, so the counts agree only
                // when each requested lot meets one line at the source. Three requested lots with
                // one of them elsewhere give 2 against 3 and throw. A lot listed twice, or present
                // on two source lines, also changes the count.
                if (tempLots.Count != model.MoveLineDetail.Count)
                {
                    throw new Exception("Some trees are in other location");
                }

                var listMovelines = new List<StockMoveLine>();
                // Lines come from the matched source lines, keeping their lot, name, code and
                // ProductQty.
                foreach (var tree in tempLots) // LotDetailModel
                {
                    // Compares the requested amount for this lot with the source line's
                    // ProductQty: a source line of 1 with a request of 2 throws NotEnoughQuantity.
                    // The line built below keeps the source line's ProductQty, not the requested
                    // amount.
                    if (tree.ProductQty < model.MoveLineDetail.FirstOrDefault(s => s.LotId == tree.LotId).ProductQty)
                    {
                        throw new Exception("NotEnoughQuantity");
                    }
                    // Only the locations, state and QtyDone are overwritten; every other field
                    // comes from the source line.
                    var lineTree = Framework.Common.AutoMapperUtils.AutoMap<LotDetailModel, StockMoveLine>(tree);
                    lineTree.LocationDestId = model.LocationDestId;
                    lineTree.LocationDestName = model.LocationDestName;
                    lineTree.LocationSrcId = model.LocationSrcId;
                    lineTree.LocationSrcName = model.LocationSrcName;
                    lineTree.State = "assigned";
                    lineTree.QtyDone = default(decimal);
                    listMovelines.Add(lineTree);
                }
                detailStockPicking.MoveLineDetail = listMovelines;
            }
            else if (!model.IsAutoGenerateLine)
            {
                // Without explicit lines and outside auto mode, the whole quantity travels on one
                // line built from the first source line, so it inherits that line's lot.
                var lineTree = Framework.Common.AutoMapperUtils.AutoMap<LotDetailModel, StockMoveLine>(listLineSrc.FirstOrDefault());
                // ProductQty becomes the requested quantity, e.g. 10 trees moved under the first
                // lot found.
                lineTree.ProductQty = model.Quantity;
                lineTree.LocationDestId = model.LocationDestId;
                lineTree.LocationDestName = model.LocationDestName;
                lineTree.LocationSrcId = model.LocationSrcId;
                lineTree.LocationSrcName = model.LocationSrcName;
                lineTree.State = "assigned";
                lineTree.QtyDone = default(decimal);

                var listMovelines = new List<StockMoveLine>();
                listMovelines.Add(lineTree);
                detailStockPicking.MoveLineDetail = listMovelines;
            }
            else
            {
                // Auto mode only moves unmarked trees; marked trees move only when listed
                // explicitly in MoveLineDetail.
                var listLineSrcTreePriority = listLineSrc.Where(s => s.IsMark == false);

                // Trees are taken in ascending ObjectCode order. The cast truncates, so a quantity
                // of 2.7 takes 2 trees, and the check below then throws because 2 < 2.7.
                var listTreeTransfer = listLineSrcTreePriority
                    .OrderBy(s => s.ObjectCode).Take((int)model.Quantity).ToList(); // first in first out
                // A request for 5 when only 3 unmarked trees remain at the source throws here.
                if (listTreeTransfer.Count < model.Quantity)
                {
                    throw new Exception("Not enough normal tree quantity!");
                }
                var listMovelines = new List<StockMoveLine>();
                foreach (var tree in listTreeTransfer) // LotDetailModel
                {
                    var lineTree = Framework.Common.AutoMapperUtils.AutoMap<LotDetailModel, StockMoveLine>(tree);
                    lineTree.LocationDestId = model.LocationDestId;
                    lineTree.LocationDestName = model.LocationDestName;
                    lineTree.LocationSrcId = model.LocationSrcId;
                    lineTree.LocationSrcName = model.LocationSrcName;
                    lineTree.State = "assigned";
                    lineTree.QtyDone = default(decimal);
                    listMovelines.Add(lineTree);
                }

                detailStockPicking.MoveLineDetail = listMovelines;

            }
            detail.Add(detailStockPicking);
            stockModel.PickingDetail = detail;

            // Created in the assigned state and not confirmed in this method.
            CreateStockResponseModel result = await _pickingOrderRepository.CreatePickingOrder(applicationId, stockModel, actorId);
            // init tree picking
            var treePicking = new TreePickingExtend
            {
                PickingId = result.StockPickingId,
                ReferenceLocationSrcId = model.ReferenceSrcId,
                ReferenceLocationSrc = model.ReferenceSrc,
                ReferenceLocationDestId = model.ReferenceDestId,
                ReferenceLocationDest = model.ReferenceDest
            };
            await _treePickingExtendRepository.SaveAsync(applicationId, treePicking, actorId);
            return result; // => confirm at app
        }

        public virtual async Task<StockOnHand> EditOwner(Guid applicationId, string owner, Guid actorId, Guid stockMoveLineId)
        {

            return (null);
        }

        /// <summary>
        /// Records a growth update for listed trees and moves them to a new classification. The
        /// first picking sends the lots from the source location to the VirtualTreeGrown location
        /// and is confirmed at once. Then the variant for the new attribute is resolved and a tree
        /// row for it is seeded at the source. A second picking that references the first brings
        /// the same lots back under the new variant and metadata, and is also confirmed at once.
        /// Both pickings' ids and names are returned.
        /// </summary>
        public virtual async Task<TreeGrownResponse> UpdateGrownTree(Guid applicationId, TreeGrownCreateRequestModel model, Guid actorId)
        {
            // Tạo quá trình trồng cây
            StockPickingModel stockModel = new StockPickingModel()
            {
                VoucherType = "TREE_GROWN",
                State = "assigned",
                EffectiveDate = DateTime.Now,
                DateDone = DateTime.Now,

                LocationSrcId = model.LocationSrcId,
                LocationSrcName = model.LocationSrcName,
                LocationDestId = StockLocationConst.VirtualTreeGrown,
                LocationDestName = StockLocationConst.VirtualTreeGrownName,
                IsLocked = false
            };
            List<StockMoveViewModel> detail = new List<StockMoveViewModel>();
            // The move is mapped from the first listed line; an empty MovelineDetails list fails
            // at the latest when the query below reads ObjectId from it.
            StockMoveViewModel detailStockPicking =
                AutoMapperUtils.AutoMap<StockMoveLine, StockMoveViewModel>(model.MovelineDetails.FirstOrDefault());
            detailStockPicking.Date = DateTime.Now;
            detailStockPicking.State = "assigned";
            detailStockPicking.LocationDestId = StockLocationConst.VirtualTreeGrown;
            detailStockPicking.LocationDestName = StockLocationConst.VirtualTreeGrownName;
            detailStockPicking.LocationSrcId = model.LocationSrcId;
            detailStockPicking.LocationSrcName = model.LocationSrcName;
            // Planned and done quantities equal the number of listed trees, e.g. 4 lines give 4.
            detailStockPicking.ProductQty = model.MovelineDetails.Count;
            detailStockPicking.QtyDone = model.MovelineDetails.Count;
            // The move's object name and name take the template name rather than the variant name.
            detailStockPicking.ObjectName = model.ProductTmpName; // Lưu sổ cây => param: Productmaster
            detailStockPicking.Name = model.ProductTmpName; // Lưu sổ cây => param: Productmaster

            // Phần check trên dưới chỗ 2 model
            var listLineSrc = await _stockMoveLineRepository.GetListTreeInLocation(
                applicationId,
                new StockMoveLineQueryModel
                {
                    LocationDestId = model.LocationSrcId,
                    ObjectId = model.MovelineDetails.FirstOrDefault().ObjectId,
                    ReferenceDestId = model.ReferenceSrcId
                }
            );
            // Only lots found among the lines at the source location are moved; the caller's lines
            // just supply the LotIds.
            var listTreeTransfer = listLineSrc.Join(
                model.MovelineDetails,
                all => all.LotId,
                s => s.LotId,
                (all, s) => all
            ).ToList();

            // Every listed tree must be at the source: 4 listed with 3 found throws.
            if (listTreeTransfer.Count != model.MovelineDetails.Count)
            {
                throw new Exception("Some trees are in other location");
            }

            // Mỗi cây trồng tương ứng với 1 line
            List<StockMoveLine> MovelineFromDesigns = new List<StockMoveLine>();
            foreach (var tree in listTreeTransfer)
            {
                // Each line comes from the source lot line, so it keeps lot, name, code and
                // quantity, with QtyDone cleared.
                var lineTree = Framework.Common.AutoMapperUtils.AutoMap<LotDetailModel, StockMoveLine>(tree);
                lineTree.LocationDestId = StockLocationConst.VirtualTreeGrown;
                lineTree.LocationDestName = StockLocationConst.VirtualTreeGrownName;
                lineTree.LocationSrcId = model.LocationSrcId;
                lineTree.LocationSrcName = model.LocationSrcName;
                lineTree.State = "assigned";
                lineTree.QtyDone = default(decimal);
                MovelineFromDesigns.Add(lineTree);
            }
            detailStockPicking.MoveLineDetail = MovelineFromDesigns;
            detail.Add(detailStockPicking);
            stockModel.PickingDetail = detail;
            // Created here and confirmed two calls later, so the trees leave the source before the
            // variant change below.
            CreateStockResponseModel pickingId = await _pickingOrderRepository.CreatePickingOrder(applicationId, stockModel, actorId);
            // init tree picking
            var treePicking = new TreePickingExtend
            {
                PickingId = pickingId.StockPickingId,
                ReferenceLocationSrcId = model.ReferenceSrcId,
                ReferenceLocationSrc = model.ReferenceSrc
            };
            // This extension is saved before confirmation and holds only the source reference.
            await _treePickingExtendRepository.SaveAsync(applicationId, treePicking, actorId);
            // Confirmation happens before the new variant is resolved, so a ProductNotFound below
            // leaves this first picking completed.
            await _pickingOrderRepository.ConfirmPicking(applicationId, "completed", pickingId.StockPickingId, actorId);


            // Tạo quá trình hoàn tác khi trồng cây
            var productAttributeValue = model.ProductAttributeValue;
            // ProductAttributeValue is passed as is here, not parsed from a metadata string.
            var productProduct = await _productProductService.FindByAttributeAsync(applicationId, productAttributeValue, model.ProductTmpId); // default code
            if (productProduct == null) // nguoi dung sua attribute
                throw new Exception("ProductNotFound");

            // The current tree row at the source, found by model.ObjectId, supplies the metadata
            // that the new classification is written into.
            var previousOnhand = await _treeStockOnHandExtendRepository.FindAsync(applicationId, model.LocationSrcId, model.ReferenceSrcId, model.ObjectId); // tree with location & parent location
            // newOnhand is built from that row, and only its metadata is used afterwards, with
            // ProductAttributeValue and ProductAttributeName replaced by the new values.
            TreeStockOnHandExtend newOnhand = AutoMapperUtils.AutoMap<TreeStockOnHandExtend, TreeStockOnHandExtend>(previousOnhand);

            // Đổi attribute thành cái mới, lưu lại tồn kho
            ((MetaField)newOnhand.MetadataContentObjs.Find(s => ((MetaField)s).FieldName == "ProductAttributeValue")).FieldValues = model.ProductAttributeValue.ToString();
            ((MetaField)newOnhand.MetadataContentObjs.Find(s => ((MetaField)s).FieldName == "ProductAttributeName")).FieldValues = model.ProductAttributeName.ToString();

            // Tree row of the new variant at the same location and reference; it is seeded with
            // the new metadata when absent.
            var stockOnhandTreeDest = await _treeStockOnHandExtendRepository.FindAsync(applicationId, model.LocationSrcId, model.ReferenceSrcId, productProduct.Id); // tree with location & parent location
            if (stockOnhandTreeDest == null)
            {
                // Nếu chưa đến vị trí => auto tạo tồn cây con
                var stockTreeOnHandExtendChild = new TreeStockOnHandExtend
                {
                    LocationId = model.LocationSrcId,
                    LocationName = model.LocationSrcName,

                    ObjectId = productProduct.Id,
                    ObjectName = detailStockPicking.ObjectName,

                    ParentLocationId = model.ParentLocationSrcId,
                    ParentLocationName = model.ParentLocationSrcName,
                    ParentPath = model.ParentPath,

                    ReferenceId = model.ReferenceSrcId,
                    Reference = model.ReferenceSrc,
                    ProductTmpId = model.ProductTmpId,

                    MetadataContentObjs = newOnhand.MetadataContentObjs
                };
                await _treeStockOnHandExtendRepository.SaveAsync(applicationId, stockTreeOnHandExtendChild, actorId);
            }

            // The return header points at the first picking through ReferenceId and Reference. It
            // keeps the source-to-grown direction, while each line below runs back from the grown
            // location.
            stockModel = new StockPickingModel()
            {
                VoucherType = "TREE_GROWN_REVERSE",
                State = "assigned",
                EffectiveDate = DateTime.Now,
                DateDone = DateTime.Now,

                LocationSrcId = model.LocationSrcId,
                LocationSrcName = model.LocationSrcName,
                LocationDestId = StockLocationConst.VirtualTreeGrown,
                LocationDestName = StockLocationConst.VirtualTreeGrownName,
                IsLocked = false,

                ReferenceId = pickingId.StockPickingId,
                Reference = pickingId.StockPickingName
            };
            detail = new List<StockMoveViewModel>();
            // Mapped from the first listed line again; the fields below switch it to the new
            // variant.
            detailStockPicking =
                AutoMapperUtils.AutoMap<StockMoveLine, StockMoveViewModel>(model.MovelineDetails.FirstOrDefault());
            detailStockPicking.Date = DateTime.Now;
            detailStockPicking.Name = model.ProductTmpName; // Lưu sổ cây => param: Productmaster
            detailStockPicking.State = "assigned";
            detailStockPicking.LocationDestId = StockLocationConst.VirtualTreeGrown;
            detailStockPicking.LocationDestName = StockLocationConst.VirtualTreeGrownName;
            detailStockPicking.LocationSrcId = model.LocationSrcId;
            detailStockPicking.LocationSrcName = model.LocationSrcName;
            detailStockPicking.ProductQty = model.MovelineDetails.Count;
            detailStockPicking.QtyDone = model.MovelineDetails.Count;
            // The move takes the new variant's id and default code, and the metadata below carries
            // the new classification.
            detailStockPicking.ObjectId = productProduct.Id;
            detailStockPicking.ObjectCode = productProduct.DefaultCode;

            detailStockPicking.MetadataContentObjs = newOnhand.MetadataContentObjs;

            List<StockMoveLine> movelineReversed = new List<StockMoveLine>();
            // The same matched lots are reused, so each tree keeps its LotId and lot name and only
            // its object and metadata change.
            foreach (var tree in listTreeTransfer)
            {
                var lineTree = Framework.Common.AutoMapperUtils.AutoMap<LotDetailModel, StockMoveLine>(tree);
                lineTree.LocationSrcId = StockLocationConst.VirtualTreeGrown;
                lineTree.LocationSrcName = StockLocationConst.VirtualTreeGrownName;
                lineTree.LocationDestId = model.LocationSrcId;
                lineTree.LocationDestName = model.LocationSrcName;
                // Each line carries the new variant id in place of the old one.
                lineTree.ObjectId = productProduct.Id;
                lineTree.State = "assigned";
                lineTree.QtyDone = default(decimal);
                lineTree.MetadataContentObjs = newOnhand.MetadataContentObjs;
                movelineReversed.Add(lineTree);
            }
            detailStockPicking.MoveLineDetail = movelineReversed;
            detail.Add(detailStockPicking);
            stockModel.PickingDetail = detail;
            // The second picking is created with the same number of lines as the first.
            CreateStockResponseModel pickingReverseId = await _pickingOrderRepository.CreatePickingOrder(applicationId, stockModel, actorId);
            // init tree picking
            treePicking = new TreePickingExtend
            {
                PickingId = pickingReverseId.StockPickingId,
                ReferenceLocationDestId = model.ReferenceSrcId,
                ReferenceLocationDest = model.ReferenceSrc
            };
            // Only the destination reference is stored for the return picking.
            await _treePickingExtendRepository.SaveAsync(applicationId, treePicking, actorId);
            // Confirmed at once, like the first picking.
            await _pickingOrderRepository.ConfirmPicking(applicationId, "completed", pickingReverseId.StockPickingId, actorId);

            // Returns the id and name of each of the two pickings.
            return new TreeGrownResponse
            {
                PickingId = pickingId.StockPickingId,
                PickingName = pickingId.StockPickingName,
                PickingReverse = pickingReverseId.StockPickingName,
                PickingReverseId = pickingReverseId.StockPickingId
            };
        }
        /// <summary>
        /// Lists the completed growth and reversal lines for one code, ordered by
        /// LastModifiedOnDate. Import and replacement lines carry their lot code as ObjectCode, so
        /// a lot code selects the lines of one tree. The reference types are the same strings as
        /// the VoucherType values set in UpdateGrownTree.
        /// </summary>
        public virtual async Task<IEnumerable<StockMoveLine>> GetGrowthTree(Guid applicationId, string code)
        {
            var movelineIn = await _stockMoveLineRepository.GetListAsync(applicationId,
                new StockMoveLineQueryModel
                {
                    ReferenceType = "TREE_GROWN",
                    ObjectCode = code,
                    State = "completed"
                }
            );
            var movelineOut = await _stockMoveLineRepository.GetListAsync(applicationId,
                new StockMoveLineQueryModel
                {
                    ReferenceType = "TREE_GROWN_REVERSE",
                    ObjectCode = code,
                    State = "completed"
                }
            );
            // Union also drops elements that its default equality comparer treats as equal.
            var result = movelineIn.Union(movelineOut).OrderBy(s => s.LastModifiedOnDate);
            return result;
        }
        /// <summary>
        /// Lists completed lines with reference type TREE_TRANSFER for one code, oldest
        /// modification first. No method here sets that voucher type itself; CreateStockTransfer
        /// takes VoucherType from its caller.
        /// </summary>
        public virtual async Task<IEnumerable<StockMoveLine>> GetHistoryTransfer(Guid applicationId, string code)
        {
            var result = await _stockMoveLineRepository.GetListAsync(applicationId,
                new StockMoveLineQueryModel
                {
                    ReferenceType = "TREE_TRANSFER",
                    ObjectCode = code,
                    State = "completed"
                }
            );
            result = result.OrderBy(s => s.LastModifiedOnDate);
            return result;
        }
        /// <summary>
        /// Records a counted quantity for one lot at a location as a picking from the
        /// VirtualTreeAdjustment location. The lot's current lines there are found, and each one
        /// gets a line for the difference between the counted quantity and its own ProductQty. The
        /// picking is created locked in the assigned state and is not confirmed. Its extension
        /// stores only the destination reference.
        /// </summary>
        public virtual async Task<CreateStockResponseModel> CreateInventoryAdjustment(Guid applicationId, CreateTreeInventoryAdjustmentRequest request, Guid actorId)
        {
            // Tạo quá trình điều chỉnh

            // 1. Tìm thông tin kho và cây

            var listLotId = new List<Guid>();
            // The line query is limited to this one lot.
            listLotId.Add(request.LotId);
            var listLineDest = await _stockMoveLineRepository.GetListTreeInLocation(
                applicationId,
                new StockMoveLineQueryModel
                {
                    LocationDestId = request.LocationDestId,
                    ObjectId = request.ObjectId,
                    ReferenceDestId = request.ReferenceDestId,
                    LotIds = listLotId
                }
            );

            // 2. Phần model move line

            List<StockMoveLine> movelineAdjustments = new List<StockMoveLine>();
            // Usually one line per lot; if several come back, each gets its own adjustment line
            // against the same counted quantity.
            foreach (var tree in listLineDest)
            {
                var lineTree = Framework.Common.AutoMapperUtils.AutoMap<LotDetailModel, StockMoveLine>(tree);
                lineTree.LocationDestId = request.LocationDestId;
                lineTree.LocationDestName = request.LocationDestName;
                lineTree.LocationSrcId = StockLocationConst.VirtualTreeAdjustment;
                lineTree.LocationSrcName = StockLocationConst.VirtualTreeAdjustmentName;
                // The line carries the difference: counted 8 against 10 recorded gives -2, counted
                // 12 gives +2, and an exact count gives 0.
                lineTree.ProductQty = request.Quantity - lineTree.ProductQty; // do du sai. nho khac 0
                // Unlike the other flows, QtyDone is set to the planned difference straight away.
                lineTree.QtyDone = lineTree.ProductQty;
                movelineAdjustments.Add(lineTree);
            }
            StockPickingModel stockModel = new StockPickingModel()
            {
                VoucherType = request.VoucherType,
                State = "assigned",
                EffectiveDate = DateTime.Now,
                DateDone = DateTime.Now,

                LocationSrcId = StockLocationConst.VirtualTreeAdjustment,
                LocationSrcName = StockLocationConst.VirtualTreeAdjustmentName,
                LocationDestId = request.LocationDestId,
                LocationDestName = request.LocationDestName,
                IsLocked = true
            };
            List<StockMoveViewModel> detail = new List<StockMoveViewModel>();
            // The move's name, unit and quantity come from the first adjustment line. If the lot
            // has no line at the location this is null, and reading LotName below throws
            // NullReferenceException.
            var movelineAdjustment = movelineAdjustments.FirstOrDefault(); // phien kiem kem
            StockMoveViewModel detailStockPicking = new StockMoveViewModel()
            {
                ObjectId = request.ObjectId,

                LocationDestId = request.LocationDestId,
                LocationDestName = request.LocationDestName,

                Name = movelineAdjustment.LotName,
                Unit = movelineAdjustment.Unit,
                UnitId = movelineAdjustment.UnitId,

                State = "assigned",
                ProductQty = movelineAdjustment.ProductQty,
                QtyDone = movelineAdjustment.ProductQty,

                LocationSrcId = StockLocationConst.VirtualTreeAdjustment,
                LocationSrcName = StockLocationConst.VirtualTreeAdjustmentName,
                MoveLineDetail = movelineAdjustments
            };
            detail.Add(detailStockPicking);
            stockModel.PickingDetail = detail;

            CreateStockResponseModel result = await _pickingOrderRepository.CreatePickingOrder(applicationId, stockModel, actorId);
            // The source reference is null because the stock comes from the virtual adjustment
            // location.
            var treePicking = new TreePickingExtend
            {
                PickingId = result.StockPickingId,
                ReferenceLocationSrcId = null,
                ReferenceLocationSrc = null,
                ReferenceLocationDestId = request.ReferenceDestId,
                ReferenceLocationDest = request.ReferenceDest
            };
            await _treePickingExtendRepository.SaveAsync(applicationId, treePicking, actorId);

            return result;
        }

        /// <summary>
        /// Partially updates a lot: only the mark flag, name and description given as non-null
        /// overwrite the stored values, so an empty string still replaces a name. A missing lot
        /// throws LotNotFound.
        /// </summary>
        public virtual async Task<bool> EditStockProductionLot(Guid applicationId, StockProductionLot lotmodel, Guid actorId)
        {
            var stockProductionLot = await _stockProductionLotRepository.FindAsync(applicationId, lotmodel.Id);
            if (stockProductionLot == null)
                throw new Exception("LotNotFound");

            if (lotmodel.IsMark != null)
                stockProductionLot.IsMark = lotmodel.IsMark;

            if (lotmodel.Name != null)
                stockProductionLot.Name = lotmodel.Name;

            if (lotmodel.Description != null)
                stockProductionLot.Description = lotmodel.Description;

            // The loaded lot is saved whole, so fields the model left null keep their stored
            // values.
            await _stockProductionLotRepository.SaveAsync(applicationId, stockProductionLot, actorId);
            return true;
        }

        /// <summary>
        /// Delegates to the picking repository and returns its list of ids unchanged.
        /// </summary>
        public virtual async Task<List<Guid?>> DeleteLotImediately(Guid applicationId, List<Guid> lotId, Guid actorId)
        {
            var res = await _pickingOrderRepository.DeleteLotImediately(applicationId, lotId, actorId);
            return res;
        }

        /// <summary>
        /// Replaces listed trees at a location with trees of a new variant. The first picking moves
        /// the listed lots to the VirtualTreeDexe location and is confirmed. Then the new variant
        /// is resolved, the caller's metadata list is rewritten with the new classification, and
        /// missing on-hand rows are seeded. A second picking that references the first brings one
        /// new lot per old line back into the location and is also confirmed. Returns true, or
        /// throws.
        /// </summary>
        public virtual async Task<bool> ReplaceTree(Guid applicationId, ReplaceTreeRequestModel model, Guid actorId)
        {
            // Task 1: Xuất kho cây cũ
            StockPickingModel stockModel = new StockPickingModel()
            {
                VoucherType = "Tree_ADJUSTMENT",
                State = "assigned",
                EffectiveDate = DateTime.Now,
                DateDone = DateTime.Now,

                LocationSrcId = model.LocationId,
                LocationSrcName = model.LocationName,
                LocationDestId = StockLocationConst.VirtualTreeDexe,
                LocationDestName = StockLocationConst.VirtualTreeDexeName,
                IsLocked = true,

                MetadataContentObjs = model.MetadataContentObjs
            };
            List<StockMoveViewModel> detail = new List<StockMoveViewModel>();
            // Lists the lines at the location for the given lots and reference, without a variant
            // filter.
            var listMoveline = await _stockMoveLineRepository.GetListTreeInLocation(
                applicationId,
                new StockMoveLineQueryModel
                {
                    LocationDestId = model.LocationId,
                    LotIds = model.LotIds,
                    ReferenceDestId = model.ReferenceId
                }
            );
            // Every listed lot must be at the location: three lot ids with one of them elsewhere
            // give 2 lines and throw.
            if (listMoveline.ToList().Count != model.LotIds.Count)
            {
                throw new Exception("Some trees 're in another location");
            }
            // Object, type and unit come from the first found line, and the quantities equal the
            // number of lot ids.
            StockMoveViewModel detailStockPicking = new StockMoveViewModel()
            {
                ObjectDetailId = null,

                Name = model.ObjectNameOld,
                ObjectName = model.ObjectNameOld,
                ObjectCode = "",

                ObjectId = listMoveline.FirstOrDefault().ObjectId.Value,
                ObjectType = listMoveline.FirstOrDefault().ObjectType,
                Date = DateTime.Now,
                State = "assigned",

                LocationDestId = StockLocationConst.VirtualTreeDexe,
                LocationDestName = StockLocationConst.VirtualTreeDexeName,
                LocationSrcId = model.LocationId,
                LocationSrcName = model.LocationName,
                ProductQty = model.LotIds.Count,
                QtyDone = model.LotIds.Count,

                UnitId = listMoveline.FirstOrDefault().UnitId,
                Unit = listMoveline.FirstOrDefault().Unit,

                IsAutoGenerateLine = true
            };

            var listMovelines = new List<StockMoveLine>();
            foreach (var tree in listMoveline) // LotDetailModel
            {
                // Each old tree leaves on its own line, keeping its lot.
                var lineTree = Framework.Common.AutoMapperUtils.AutoMap<LotDetailModel, StockMoveLine>(tree);
                lineTree.LocationDestId = StockLocationConst.VirtualTreeDexe;
                lineTree.LocationDestName = StockLocationConst.VirtualTreeDexeName;
                lineTree.LocationSrcId = model.LocationId;
                lineTree.LocationSrcName = model.LocationName;
                lineTree.State = "assigned";
                lineTree.QtyDone = default(decimal);
                listMovelines.Add(lineTree);
            }

            detailStockPicking.MoveLineDetail = listMovelines;
            detail.Add(detailStockPicking);
            stockModel.PickingDetail = detail;

            // Created and then confirmed immediately.
            CreateStockResponseModel result = await _pickingOrderRepository.CreatePickingOrder(applicationId, stockModel, actorId);
            await _pickingOrderRepository.ConfirmPicking(applicationId, "completed", result.StockPickingId, actorId);

            var treePicking = new TreePickingExtend
            {
                PickingId = result.StockPickingId,
                ReferenceLocationSrcId = model.ReferenceId,
                ReferenceLocationSrc = model.ReferenceName,
                ReferenceLocationDestId = null,
                ReferenceLocationDest = null
            };
            // Saved after confirmation, with only the source reference.
            await _treePickingExtendRepository.SaveAsync(applicationId, treePicking, actorId);

            // data transfer new tree
            var productClassify = model.ProductAttributeValueNew;
            // This runs after the old trees were removed and confirmed, so a ProductNotFound here
            // leaves that removal in place.
            var productProduct = await _productProductService.FindByAttributeAsync(applicationId, productClassify, model.ProductTmpIdNew); // default code
            if (productProduct == null)
                throw new Exception("ProductNotFound");

            // Đổi attribute thành cái mới, lưu lại tồn kho
            ((MetaField)model.MetadataContentObjs.Find(s => ((MetaField)s).FieldName == "ProductAttributeValue")).FieldValues = model.ProductAttributeValueNew.ToString();
            ((MetaField)model.MetadataContentObjs.Find(s => ((MetaField)s).FieldName == "ProductAttributeName")).FieldValues = model.ProductAttributeName;
            ((MetaField)model.MetadataContentObjs.Find(s => ((MetaField)s).FieldName == "AttributeId")).FieldValues = model.AttributeValueNew.ToString();

            // Nếu chưa đến kho => auto tạo kho nội bộ
            var stockOnhandFrom = await _treeStockOnHandExtendRepository.FindAsync(
                applicationId, model.LocationId, model.ReferenceId, productProduct.Id);
            // The classification fields of model.MetadataContentObjs were just overwritten in
            // place, so the rows and lots created from here on carry the new values. A general
            // on-hand row is seeded when the new variant has no tree row here and the location
            // name lacks "virtual".
            if (stockOnhandFrom == null && !model.LocationName.ToLower().Contains("virtual"))
            {
                var stockOnHand = new StockOnHand
                {
                    ObjectId = productProduct.Id,
                    ObjectName = model.ObjectNameNew,
                    ObjectType = listMoveline.FirstOrDefault().ObjectType,
                    UnitId = (Guid)listMoveline.FirstOrDefault().UnitId,
                    UnitName = listMoveline.FirstOrDefault().Unit,
                    ParentLocationId = model.ParentLocationId,
                    ParentLocationName = model.ParentLocationName,
                    ParentPath = model.ParentPath,
                    LocationId = model.LocationId,
                    LocationName = model.LocationName,
                    ProductTmpId = model.ProductTmpIdNew,
                    MetadataContentObjs = model.MetadataContentObjs
                };
                await _stockOnHandRepository.SaveAsync(applicationId, stockOnHand, actorId);
            }

            // Nếu chưa đến vị trí => auto tạo tồn cây con
            var stockOnhandTreeDestNew = await _treeStockOnHandExtendRepository.FindAsync(applicationId, model.LocationId, model.ReferenceId, productProduct.Id);
            // Tree row for the new variant at the same location and reference, seeded under the
            // same non-virtual condition.
            if (stockOnhandTreeDestNew == null && !model.LocationName.ToLower().Contains("virtual"))
            {
                var stockTreeOnHandExtendChild = new TreeStockOnHandExtend
                {
                    LocationId = model.LocationId,
                    LocationName = model.LocationName,
                    ObjectId = productProduct.Id,
                    ObjectName = model.ObjectNameNew,
                    ParentLocationId = model.ParentLocationId,
                    ParentLocationName = model.ParentLocationName,
                    ParentPath = model.ParentPath,
                    ReferenceId = model.ReferenceId,
                    Reference = model.ReferenceName,
                    ProductTmpId = model.ProductTmpIdNew,
                    MetadataContentObjs = model.MetadataContentObjs
                };
                await _treeStockOnHandExtendRepository.SaveAsync(applicationId, stockTreeOnHandExtendChild, actorId);
            }

            // The return picking references the first one by id and name.
            stockModel = new StockPickingModel()
            {
                VoucherType = "Tree_ADJUSTMENT",
                State = "assigned",
                EffectiveDate = DateTime.Now,
                DateDone = DateTime.Now,

                LocationSrcId = StockLocationConst.VirtualTreeDexe,
                LocationSrcName = StockLocationConst.VirtualTreeDexeName,
                LocationDestId = model.LocationId,
                LocationDestName = model.LocationName,
                Reference = result.StockPickingName,
                ReferenceId = result.StockPickingId,
                IsLocked = true,

                MetadataContentObjs = model.MetadataContentObjs
            };
            detail = new List<StockMoveViewModel>();
            // Mirrors the first move with the new variant and name; the quantities again equal the
            // number of lot ids.
            StockMoveViewModel detailStockPicking2 = new StockMoveViewModel()
            {
                ObjectDetailId = null,

                Name = model.ObjectNameNew,
                ObjectName = model.ObjectNameNew,
                ObjectCode = "",

                ObjectId = productProduct.Id,
                ObjectType = listMoveline.FirstOrDefault().ObjectType,
                Date = DateTime.Now,

                State = "assigned",

                LocationDestId = model.LocationId,
                LocationDestName = model.LocationName,
                LocationSrcId = StockLocationConst.VirtualTreeDexe,
                LocationSrcName = StockLocationConst.VirtualTreeDexeName,
                ProductQty = model.LotIds.Count,
                QtyDone = model.LotIds.Count,

                UnitId = listMoveline.FirstOrDefault().UnitId,
                Unit = listMoveline.FirstOrDefault().Unit,

                IsAutoGenerateLine = true
            };
            listMovelines = new List<StockMoveLine>();
            // count follows the loop position, so the first QuantityMark new trees are marked, as
            // in CreateAsync.
            var count = 0;
            // One new tree per removed line: each line starts from the old line and gets a fresh
            // code, lot name and lot.
            foreach (var listLineSrc in listMoveline)
            {
                var stockmoveline = AutoMapperUtils.AutoMap<LotDetailModel, StockMoveLine>(listLineSrc); // mot stockmoveline
                string code = await this.GetObjectName(productProduct.DefaultCode, applicationId);
                // Same naming rule as CreateAsync: a code ending in 0007 yields "<ObjectNameNew>
                // 7".
                stockmoveline.LotName = (model.ObjectNameNew + " " + int.Parse(code.Substring(code.Length - 4)).ToString());
                var mtLot = new StockProductionLot
                {
                    Name = stockmoveline.LotName,
                    Code = code,
                    ObjectName = model.ObjectNameNew,
                    ObjectType = detailStockPicking2.ObjectType,
                    MetadataContentObjs = model.MetadataContentObjs
                };
                // For example, three old lines with QuantityMark 1 mark only the first new tree.
                if (count < model.QuantityMark)
                {
                    stockmoveline.IsMark = true;
                    mtLot.IsMark = true;
                }
                // The lot is saved before the picking exists so the line can carry its Id.
                var lot = await _stockProductionLotRepository.SaveAsync(applicationId, mtLot, actorId);

                stockmoveline.LotId = lot.Id;
                stockmoveline.ObjectCode = code;
                stockmoveline.LocationDestId = model.LocationId;
                stockmoveline.LocationDestName = model.LocationName;
                stockmoveline.LocationSrcId = StockLocationConst.VirtualTreeDexe;
                stockmoveline.LocationSrcName = StockLocationConst.VirtualTreeDexeName;
                stockmoveline.State = "assigned";
                stockmoveline.QtyDone = default(decimal);
                listMovelines.Add(stockmoveline);
                count++;
            }


            detailStockPicking2.MoveLineDetail = listMovelines;
            detail.Add(detailStockPicking2);
            stockModel.PickingDetail = detail;

            result = await _pickingOrderRepository.CreatePickingOrder(applicationId, stockModel, actorId);
            // Confirmed immediately, like the first picking.
            await _pickingOrderRepository.ConfirmPicking(applicationId, "completed", result.StockPickingId, actorId);

            // Only the destination reference is stored, since the trees come from the virtual
            // location.
            treePicking = new TreePickingExtend
            {
                PickingId = result.StockPickingId,
                ReferenceLocationSrcId = null,
                ReferenceLocationSrc = null,
                ReferenceLocationDestId = model.ReferenceId,
                ReferenceLocationDest = model.ReferenceName

            };
            await _treePickingExtendRepository.SaveAsync(applicationId, treePicking, actorId);
            return true;
        }

        /// <summary>
        /// Builds a workbook with one row per StockOnHandModel item, such as those
        /// GetQuantityByReferenceAsync returns, and one quantity column per classification value.
        /// Two header rows name each attribute over the columns of its values, and data rows start
        /// at index 2. Any exception inside the try closes the workbook and returns null.
        /// </summary>
        public virtual async Task<MemoryStream> ReportReference(Guid applicationId, IEnumerable<StockOnHandModel> model)
        {
            // get ProductAttribute
            var attributevalues = await _productAttributeService.GetAllProductAttributeAndValue(applicationId,
                    new ProductAttributeQueryModel
                    {
                        Type = "tree-classifies",
                    });
            // Materialised once because the list is enumerated several times while the sheet is
            // laid out.
            attributevalues = attributevalues.ToList();
            var modellist = model.ToList();

            var outputStream = new MemoryStream();
            // A fresh workbook; nothing is read from disk.
            var wb = new XSSFWorkbook();
            
            // Bold font for the headers; the plain font below goes into the body styles.
            IFont hssfFont = wb.CreateFont();
            hssfFont.FontName = "Times New Roman";
            hssfFont.FontHeightInPoints = 12;
            hssfFont.Boldweight = (short)FontBoldWeight.Bold;

            IFont hssfFont1 = wb.CreateFont();
            hssfFont1.FontName = "Times New Roman";
            hssfFont1.FontHeightInPoints = 12;

            // Body styles: style1 centres numbers and style2 left-aligns text, both with thin
            // borders and wrapping.
            ICellStyle style1 = wb.CreateCellStyle();

            style1.BorderBottom = BorderStyle.Thin;
            style1.BorderLeft = BorderStyle.Thin;
            style1.BorderRight = BorderStyle.Thin;
            style1.BorderTop = BorderStyle.Thin;
            style1.VerticalAlignment = VerticalAlignment.Center;
            style1.Alignment = HorizontalAlignment.Center;
            style1.WrapText = true;
            style1.SetFont(hssfFont1);

            ICellStyle style2 = wb.CreateCellStyle();

            style2.BorderBottom = BorderStyle.Thin;
            style2.BorderLeft = BorderStyle.Thin;
            style2.BorderRight = BorderStyle.Thin;
            style2.BorderTop = BorderStyle.Thin;
            style2.VerticalAlignment = VerticalAlignment.Center;
            style2.Alignment = HorizontalAlignment.Left;
            style2.WrapText = true;
            style2.SetFont(hssfFont1);

            ICellStyle style = wb.CreateCellStyle();
            style.SetFont(hssfFont1);
            style.Alignment = HorizontalAlignment.Center;
            style.VerticalAlignment = VerticalAlignment.Center;

            ICellStyle style42 = wb.CreateCellStyle();
            style42.BorderBottom = BorderStyle.Thin;
            style42.BorderLeft = BorderStyle.Thin;
            style42.BorderRight = BorderStyle.Thin;
            style42.BorderTop = BorderStyle.Thin;
            style42.WrapText = true;
            style42.VerticalAlignment = VerticalAlignment.Center;
            style42.SetFont(hssfFont1);

            ICellStyle style43 = wb.CreateCellStyle();
            style43.BorderBottom = BorderStyle.Thin;
            style43.BorderLeft = BorderStyle.Thin;
            style43.BorderRight = BorderStyle.Thin;
            style43.BorderTop = BorderStyle.Thin;
            style43.WrapText = true;
            style43.VerticalAlignment = VerticalAlignment.Center;
            style43.Alignment = HorizontalAlignment.Justify;
            style43.SetFont(hssfFont1);

            ICellStyle style44 = wb.CreateCellStyle();
            style44.SetFont(hssfFont1);
            style44.WrapText = true;

            ICellStyle style22 = wb.CreateCellStyle();
            style22.SetFont(hssfFont);
            style22.BorderBottom = BorderStyle.Thin;
            style22.BorderLeft = BorderStyle.Thin;
            style22.BorderRight = BorderStyle.Thin;
            style22.BorderTop = BorderStyle.Thin;
            style22.Alignment = HorizontalAlignment.Center;
            style22.VerticalAlignment = VerticalAlignment.Center;

            try
            {
                var sheet1 = wb.CreateSheet();
                // In a fresh workbook, the sheet created on the previous line is the one at index
                // 0.
                var Sheet = wb.GetSheetAt(0);
                // Widths are in 1/256 of a character, so 5000 is roughly 19.5 characters.
                Sheet.SetColumnWidth(1, 5000);
                Sheet.SetColumnWidth(2, 4000);

                int row = 0;
                int column = 0;
                // The flattened values, in attribute order, fix the order of the data columns in
                // both the header and every row, so both must come from this same sequence.
                var allProductAttributeValue = attributevalues.SelectMany(s => s.ProductAttributeValues);
                // Headers are written only when attributes exist, but data rows start at index 2
                // either way.
                if (attributevalues.Count() != 0)
                {
                    Sheet.CreateRow(row);

                    Sheet.GetRow(row).CreateCell(0);
                    Sheet.GetRow(row).CreateCell(1);
                    Sheet.GetRow(row).CreateCell(2);
                    Sheet.GetRow(row).GetCell(0).SetCellValue("STT");
                    Sheet.GetRow(row).GetCell(1).SetCellValue("Khu vực");
                    Sheet.GetRow(row).GetCell(2).SetCellValue("Nhóm cây");
                    Sheet.GetRow(row).GetCell(0).CellStyle = style22;
                    Sheet.GetRow(row).GetCell(1).CellStyle = style22;
                    Sheet.GetRow(row).GetCell(2).CellStyle = style22;


                    // The first two header columns are merged over both header rows; the third
                    // column has a separate label in each row.
                    CellRangeAddress region = new CellRangeAddress(row, row + 1, 0, 0);
                    Sheet.AddMergedRegion(region);
                    region = new CellRangeAddress(row, row + 1, 1, 1);
                    Sheet.AddMergedRegion(region);

                    // Attribute headers start at column 3. For example, attribute A with 3 values
                    // and B with 2 put A over columns 3 to 5 and B over 6 to 7.
                    column = 3;
                    foreach (var item in attributevalues)
                    {
                        Sheet.GetRow(row).CreateCell(column);

                        // The merge runs from column to column + value count - 1, covering exactly
                        // that attribute's value columns.
                        CellRangeAddress namear = new CellRangeAddress(row, row, column, column + item.ProductAttributeValues.Count - 1);
                        Sheet.AddMergedRegion(namear);

                        Sheet.GetRow(row).GetCell(column).SetCellValue(item.Name);
                        Sheet.GetRow(row).GetCell(column).CellStyle = style22;

                        column = column + item.ProductAttributeValues.Count;
                    }


                    int row1 = 1;
                    int column1 = 3;
                    Sheet.CreateRow(row1);
                    Sheet.GetRow(row1).CreateCell(1);
                    Sheet.GetRow(row1).CreateCell(2);
                    Sheet.GetRow(row1).GetCell(1).SetCellValue("DATP");
                    Sheet.GetRow(row1).GetCell(2).SetCellValue("Loài cây");
                    Sheet.GetRow(row1).GetCell(1).CellStyle = style22;
                    Sheet.GetRow(row1).GetCell(2).CellStyle = style22;
                    // Second header row: one column per value, each 4000 units wide, in the same
                    // order as the flattened sequence.
                    foreach (var item in allProductAttributeValue)
                    {
                        Sheet.SetColumnWidth(column1, 4000);
                        Sheet.GetRow(row1).CreateCell(column1);
                        Sheet.GetRow(row1).GetCell(column1).SetCellValue(item.Name);
                        Sheet.GetRow(row1).GetCell(column1).CellStyle = style22;
                        column1++;
                    }
                }
                row = 2;
                column = 0;
                int line = 1;
                // One row per model item, numbered from 1 in column 0.
                foreach (var item in modellist)
                {
                    Sheet.CreateRow(row);

                    Sheet.GetRow(row).CreateCell(0);
                    Sheet.GetRow(row).GetCell(0).SetCellValue(line);
                    
                    Sheet.GetRow(row).CreateCell(1);
                    Sheet.GetRow(row).GetCell(1).SetCellValue(item.Reference);

                    Sheet.GetRow(row).CreateCell(2);
                    Sheet.GetRow(row).GetCell(2).SetCellValue(item.ObjectName);

                    Sheet.GetRow(row).GetCell(0).CellStyle = style1;
                    Sheet.GetRow(row).GetCell(1).CellStyle = style2;
                    Sheet.GetRow(row).GetCell(2).CellStyle = style2;
                   
                    column = 3;
                    Sheet.GetRow(row).CreateCell(column);
                    foreach (var item1 in allProductAttributeValue)
                    {
                        Sheet.GetRow(row).CreateCell(column);
                        // Parses the detail's stored value as a GUID and matches it to the
                        // column's value id; a non-GUID value throws FormatException, which the
                        // catch turns into a null result. Details built by
                        // GetQuantityByReferenceAsync have a non-null Quantity, because Sum over
                        // nullable values returns 0 rather than null.
                        var quantity = item.StockOnHandDetailModels.FirstOrDefault(s => new Guid(s.ProductAttributeValue) == item1.Id);
                        if (quantity != null)
                            Sheet.GetRow(row).GetCell(column).SetCellValue((double)quantity.Quantity.Value);

                        Sheet.GetRow(row).GetCell(column).CellStyle = style1;
                        column++;
                    }
                    row++;
                    line++;
                }
                wb.Write(outputStream);
                wb.Close();
                return outputStream;
            }
            catch (System.Exception)
            {
                // Any failure while laying out or writing yields null rather than an exception, so
                // callers must check for null.
                wb.Close();
                return null;
            }
        }
        /// <summary>
        /// Fills a template with one row per "tree-project" location, optionally filtered by
        /// status. Each row holds area, status and description from the location's metadata, and a
        /// totals row sums both area columns. The template is copied to a uniquely named file
        /// beside it and opened. The copy is deleted both on success and on a caught failure.
        /// Failures before the try, such as a missing template, propagate instead.
        /// </summary>
        public virtual async Task<MemoryStream> ReportLocation(Guid applicationId, Guid? statusId)
        {
            // A page size of 99999 fetches the locations as a single page.
            var locationList = await _stockLocationRepository.GetFilterAsync(applicationId,
                new StockLocationQueryModel
                {
                    Type = "tree-project",
                    PageSize = 99999
                }
            );
            if (statusId != null)
            {
                // The status filter is a case-insensitive substring test on the raw metadata text,
                // so any location whose metadata contains the status id anywhere is kept.
                locationList.Content = locationList.Content.Where(s => s.MetadataContent.ToLower().Contains(statusId.ToString().ToLower()));
            }
            //Bắt đầu công việc in Excel ra
            var outputStream = new MemoryStream();
            string webRootPath = _environment.WebRootPath;
            var file = Path.Combine(webRootPath, "TemplateFile", $"1._Bao_cao_khu_vuc_kiem_ke.xlsx");
            // A new GUID in the file name gives every call its own copy in the same TemplateFile
            // folder.
            var copyfile = Path.Combine(webRootPath, "TemplateFile", $"Bao_cao_khu_vuc_kiem_ke_{Guid.NewGuid()}.xlsx");
            File.Copy(file, copyfile, true);
            // The workbook is opened from the copy rather than from the template file.
            var wb = new XSSFWorkbook(copyfile);

            IFont hssfFont = wb.CreateFont();
            hssfFont.FontName = "Times New Roman";
            hssfFont.FontHeightInPoints = 12;
            hssfFont.Boldweight = (short)FontBoldWeight.Bold;

            IFont newfont = wb.CreateFont();
            newfont.FontName = "Times New Roman";
            newfont.FontHeightInPoints = 12;

            ICellStyle style2 = wb.CreateCellStyle();

            style2.BorderBottom = BorderStyle.Thin;
            style2.BorderLeft = BorderStyle.Thin;
            style2.BorderRight = BorderStyle.Thin;
            style2.BorderTop = BorderStyle.Thin;
            style2.VerticalAlignment = VerticalAlignment.Center;
            style2.Alignment = HorizontalAlignment.Center;
            style2.SetFont(newfont);
            
            ICellStyle style20 = wb.CreateCellStyle();

            style20.BorderBottom = BorderStyle.Thin;
            style20.BorderLeft = BorderStyle.Thin;
            style20.BorderRight = BorderStyle.Thin;
            style20.BorderTop = BorderStyle.Thin;
            style20.VerticalAlignment = VerticalAlignment.Center;
            style20.Alignment = HorizontalAlignment.Left;
            style20.WrapText = true;
            style20.SetFont(newfont);
            
            ICellStyle style = wb.CreateCellStyle();
            style.SetFont(newfont);
            style.Alignment = HorizontalAlignment.Center;
            style.VerticalAlignment = VerticalAlignment.Center;

            ICellStyle style32 = wb.CreateCellStyle();
            style32.BorderBottom = BorderStyle.Thin;
            style32.BorderLeft = BorderStyle.Thin;
            style32.BorderRight = BorderStyle.Thin;
            style32.BorderTop = BorderStyle.Thin;
            style32.Alignment = HorizontalAlignment.Right;
            style32.WrapText = true;
            style32.VerticalAlignment = VerticalAlignment.Center;
            // Area cells use the number format #,#0.0, with thousands separators and one decimal,
            // so 1234.56 shows as 1,234.6.
            style32.DataFormat = wb.CreateDataFormat().GetFormat("#,#0.0");
            style32.SetFont(newfont);

            ICellStyle style42 = wb.CreateCellStyle();
            style42.BorderBottom = BorderStyle.Thin;
            style42.BorderLeft = BorderStyle.Thin;
            style42.BorderRight = BorderStyle.Thin;
            style42.BorderTop = BorderStyle.Thin;
            style42.WrapText = true;
            style42.VerticalAlignment = VerticalAlignment.Center;
            style42.Alignment = HorizontalAlignment.Justify;
            style42.SetFont(newfont);

            ICellStyle style43 = wb.CreateCellStyle();
            style43.SetFont(newfont);
            style43.WrapText = true;

            ICellStyle style22 = wb.CreateCellStyle();
            style22.SetFont(hssfFont);
            style22.BorderBottom = BorderStyle.Thin;
            style22.BorderLeft = BorderStyle.Thin;
            style22.BorderRight = BorderStyle.Thin;
            style22.BorderTop = BorderStyle.Thin;
            style22.Alignment = HorizontalAlignment.Center;
            
            ICellStyle style23 = wb.CreateCellStyle();
            style23.SetFont(hssfFont);
            style23.BorderBottom = BorderStyle.Thin;
            style23.BorderLeft = BorderStyle.Thin;
            style23.BorderRight = BorderStyle.Thin;
            style23.BorderTop = BorderStyle.Thin;
            style23.Alignment = HorizontalAlignment.Center;

            ICellStyle style3 = wb.CreateCellStyle();
            style3.SetFont(hssfFont);
            style3.BorderBottom = BorderStyle.Thin;
            style3.BorderLeft = BorderStyle.Thin;
            style3.BorderRight = BorderStyle.Thin;
            style3.BorderTop = BorderStyle.Thin;
            style3.Alignment = HorizontalAlignment.Right;

            try
            {
                //Tạo sheet và tạo file excel
                var sheet1 = wb.CreateSheet();
                // GetSheetAt(0) is the template's first sheet, so rows are written into it below
                // its header rows.
                var Sheet = wb.GetSheetAt(0);
                // Data begins at index 2, Excel row 3, which the SUM formulas below assume.
                int datarow = 2;
                int intcolumn = 0;
                //In dữ liệu từng dòng
                foreach (var location in locationList.Content)
                {
                    //Tạo dòng mới
                    Sheet.CreateRow(datarow);
                    //Tạo từng Cell
                    Sheet.GetRow(datarow).CreateCell(intcolumn);
                    Sheet.GetRow(datarow).CreateCell(intcolumn + 1);
                    Sheet.GetRow(datarow).CreateCell(intcolumn + 2);
                    Sheet.GetRow(datarow).CreateCell(intcolumn + 3);
                    Sheet.GetRow(datarow).CreateCell(intcolumn + 4);
                    Sheet.GetRow(datarow).CreateCell(intcolumn + 5);
                    // The serial number is datarow - 1, giving 1 for the first location.
                    Sheet.GetRow(datarow).GetCell(intcolumn).SetCellValue(datarow-1);
                    Sheet.GetRow(datarow).GetCell(intcolumn + 1).SetCellValue(location.Name);
                    // Each metadata field must exist, otherwise Find returns null and the
                    // exception ends the report as null. The literal text "null" marks an empty
                    // value and leaves the cell blank.
                    var areaHa = ((MetaField)location.MetadataContentObjs.Find(s => ((MetaField)s).FieldName == "areaHa")).FieldValues;

                    if (areaHa != "null")
                    {
                        Sheet.GetRow(datarow).GetCell(intcolumn + 2).SetCellValue(Convert.ToDouble(areaHa));
                    }
                    var areaM2 = ((MetaField)location.MetadataContentObjs.Find(s => ((MetaField)s).FieldName == "areaM2")).FieldValues;
                    if (areaM2 != "null")
                    {
                        Sheet.GetRow(datarow).GetCell(intcolumn + 3).SetCellValue(Convert.ToDouble(areaM2));
                    }
                    var statusName = ((MetaField)location.MetadataContentObjs.Find(s => ((MetaField)s).FieldName == "statusName")).FieldValues;
                    if (statusName != "null")
                    {
                        Sheet.GetRow(datarow).GetCell(intcolumn + 4).SetCellValue(statusName);
                    }
                    var description = ((MetaField)location.MetadataContentObjs.Find(s => ((MetaField)s).FieldName == "description")).FieldValues;
                    if (description != "null")
                    {
                        Sheet.GetRow(datarow).GetCell(intcolumn + 5).SetCellValue(description);
                    }
                    Sheet.GetRow(datarow).GetCell(intcolumn).CellStyle = style2;
                    Sheet.GetRow(datarow).GetCell(intcolumn + 1).CellStyle = style20;
                    Sheet.GetRow(datarow).GetCell(intcolumn + 2).CellStyle = style32;
                    Sheet.GetRow(datarow).GetCell(intcolumn + 3).CellStyle = style32;
                    Sheet.GetRow(datarow).GetCell(intcolumn + 4).CellStyle = style2;
                    Sheet.GetRow(datarow).GetCell(intcolumn + 5).CellStyle = style20;
                    //Line tiếp theo và index tăng lên 1 hàng
                    datarow++;
                }
                //Tính tổng
                Sheet.CreateRow(datarow);
                Sheet.GetRow(datarow).CreateCell(intcolumn);
                Sheet.GetRow(datarow).CreateCell(intcolumn + 1);
                Sheet.GetRow(datarow).CreateCell(intcolumn + 2);
                Sheet.GetRow(datarow).CreateCell(intcolumn + 3);
                Sheet.GetRow(datarow).CreateCell(intcolumn + 4);
                Sheet.GetRow(datarow).CreateCell(intcolumn + 5);
                Sheet.GetRow(datarow).GetCell(intcolumn).SetCellValue("Tổng");
                // In the totals row, the label spans columns 0 and 1.
                CellRangeAddress region = new CellRangeAddress(datarow, datarow, 0, 1);
                Sheet.AddMergedRegion(region);
                // datarow is the 0-based index of the totals row, so as an Excel row number it is
                // the last data row. For example, three locations fill indexes 2 to 4 (rows 3 to
                // 5), the totals row sits at index 5, and the formula is SUM(C3:C5).
                string formulaAreaHa = "SUM(C3:C" + datarow.ToString() + ")";
                Sheet.GetRow(datarow).GetCell(intcolumn + 2).SetCellFormula(formulaAreaHa);
                string formulaAreaM2 = "SUM(D3:D" + datarow.ToString() + ")";
                Sheet.GetRow(datarow).GetCell(intcolumn + 3).SetCellFormula(formulaAreaM2);
                Sheet.GetRow(datarow).GetCell(intcolumn + 1).CellStyle = style23;
                Sheet.GetRow(datarow).GetCell(intcolumn).CellStyle = style23;

                Sheet.GetRow(datarow).GetCell(intcolumn + 2).CellStyle = style3;
                Sheet.GetRow(datarow).GetCell(intcolumn + 3).CellStyle = style3;
                Sheet.GetRow(datarow).GetCell(intcolumn + 4).CellStyle = style22;
                Sheet.GetRow(datarow).GetCell(intcolumn + 5).CellStyle = style22;
                wb.Write(outputStream);
                wb.Close();
                // The workbook is closed before its copy is deleted; the catch path deletes the
                // copy as well.
                File.Delete(copyfile);
                return outputStream;
            }
            catch (System.Exception)
            {
                wb.Close();
                File.Delete(copyfile);
                return null;
            }
        }

        /// <summary>
        /// Summarises each "tree-classifies" attribute: how many distinct templates hold stock with
        /// it, and the total quantity and unit for each of its values. The details come from
        /// GetQuantityByReferenceAsync called with an empty query model.
        /// </summary>
        public virtual async Task<List<ReportProductAttributeModel>> GetQuantityByProductAttribute(Guid applicationId)
        {
            var productAttributes = await _productAttributeService.GetAllProductAttributeAndValue(applicationId, new ProductAttributeQueryModel { Type = "tree-classifies" });

            var listData = await this.GetQuantityByReferenceAsync(applicationId, new TreeStockOnHandExtendQueryModel());

            var result = new List<ReportProductAttributeModel>();
            // Details of all references are flattened; a template seen under several references
            // still counts once per attribute below.
            var listDataPath = listData.SelectMany(s => s.StockOnHandDetailModels);
            foreach (var attribute in productAttributes)
            {
                var reportModel = new ReportProductAttributeModel();
                reportModel.ProductAttributeName = attribute.Name;
                // Attribute ids are compared as text with Guid.ToString(), lowercase and
                // hyphenated, so the metadata must store them in that form. For example, matching
                // details from templates T1, T1 and T2 count 2.
                reportModel.TotalProductTemp =
                    listDataPath.Where(s => s.ProductAttributeId == attribute.Id.ToString()).GroupBy(x => x.ProductTmpId).Count();
                var valueList = new List<ProductAttributeValueReport>();
                foreach (var value in attribute.ProductAttributeValues)
                {
                    var valueReport = new ProductAttributeValueReport();
                    valueReport.ProductAttributeValue = value.Name;
                    // Value ids are matched as text in the same way; Sum over nullable quantities
                    // yields 0 when nothing matches.
                    valueReport.Quantity = listDataPath.Where(s => s.ProductAttributeValue == value.Id.ToString()).Sum(s => s.Quantity);
                    // The unit comes from the value's uomUomName metadata field; a value without
                    // that field throws NullReferenceException.
                    valueReport.Unit = ((MetaField)value.MetadataContentObjs.Find(s => ((MetaField)s).FieldName == "uomUomName")).FieldValues;
                    valueList.Add(valueReport);
                }
                reportModel.ProductAttributeValueReports = valueList;
                result.Add(reportModel);
            }

            return result;
        }
        /// <summary>
        /// Overload that groups the tree rows filtered by one attribute id by template and object
        /// name only, across all references, with one detail per classification entry and object.
        /// As in GetQuantityByReferenceAsync, each detail's quantity sums all rows of the group
        /// with the same ObjectId.
        /// </summary>
        public virtual async Task<IEnumerable<StockOnHandModel>> GetQuantityByProductAttribute(Guid applicationId, Guid? productAttributeId)
        {
            // The attribute id filter is applied by the repository, and a null id is passed
            // through as is.
            var data = await _treeStockOnHandExtendRepository.GetFilterAsync(applicationId, new TreeStockOnHandExtendQueryModel{
                ProductAttributeId = productAttributeId
            });
            var listByParentDetail = data
            .Select(s => new
            {
                s.ProductTmpId,
                s.ObjectName,
                s.ObjectId,
                Quantity = s.Quantity,
                AttributeValue = ((MetaField)s.MetadataContentObjs.Find(x => ((MetaField)x).FieldName == "ProductAttributeValue")).FieldValues,
                AttributeId = ((MetaField)s.MetadataContentObjs.Find(x => ((MetaField)x).FieldName == "AttributeId")).FieldValues,
                AttributeName = ((MetaField)s.MetadataContentObjs.Find(x => ((MetaField)x).FieldName == "ProductAttributeName")).FieldValues,
            })
            .GroupBy(s => new { s.ProductTmpId, s.ObjectName })
            .Select(s => new StockOnHandModel
            {
                ObjectName = s.Key.ObjectName,
                ProductTmpId = s.Key.ProductTmpId,
                StockOnHandDetailModels = s.GroupBy(x => new { x.AttributeId, x.AttributeValue, x.AttributeName, x.ObjectId })
            .Select(child => new StockOnHandDetailModel
            {
                ProductAttributeId = child.Key.AttributeId,
                ProductAttributeName = child.Key.AttributeName,
                ObjectId = child.Key.ObjectId,
                ProductAttributeValue = child.Key.AttributeValue,
                Quantity = s.Where(x => x.ObjectId == child.Key.ObjectId).Sum(a => a.Quantity),
            }).ToList(),
            }).OrderBy(s => s.Reference).ToList();
            return listByParentDetail;
        }
        /// <summary>
        /// Fills a template with the attribute summary from GetQuantityByProductAttribute. Each
        /// attribute gets its name and template count, then one row per value with name, quantity
        /// and unit. Row index 1 receives two totals. The template copy is handled as in
        /// ReportLocation.
        /// </summary>
        public virtual async Task<MemoryStream> ExportProductAttributeReport(Guid applicationId)
        {

            
            // Resolves to the single-argument overload, which returns the summary list.
            var rootfile = await this.GetQuantityByProductAttribute(applicationId);
            var outputStream = new MemoryStream();
            string webRootPath = _environment.WebRootPath;
            var file = Path.Combine(webRootPath, "TemplateFile", $"2._Bao_cao_nhom_cay.xlsx");
            var copyfile = Path.Combine(webRootPath, "TemplateFile", $"Bao_cao_nhom_cay_{Guid.NewGuid()}.xlsx");
            File.Copy(file, copyfile, true);
            var wb = new XSSFWorkbook(copyfile);

            IFont hssfFont = wb.CreateFont();
            hssfFont.FontName = "Times New Roman";
            hssfFont.FontHeightInPoints = 12;
            hssfFont.Boldweight = (short)FontBoldWeight.Bold;

            IFont hssfFont1 = wb.CreateFont();
            hssfFont1.FontName = "Times New Roman";
            hssfFont1.FontHeightInPoints = 12;

            ICellStyle style1 = wb.CreateCellStyle();
            style1.BorderBottom = BorderStyle.Thin;
            style1.BorderLeft = BorderStyle.Thin;
            style1.BorderRight = BorderStyle.Thin;
            style1.BorderTop = BorderStyle.Thin;
            style1.VerticalAlignment = VerticalAlignment.Center;
            style1.Alignment = HorizontalAlignment.Center;
            style1.SetFont(hssfFont1);
            // The number format #,#0.0 shows one decimal with thousands separators.
            style1.DataFormat = wb.CreateDataFormat().GetFormat("#,#0.0");

            ICellStyle style2 = wb.CreateCellStyle();
            style2.Alignment = HorizontalAlignment.Right;
            style2.WrapText = true;
            style2.VerticalAlignment = VerticalAlignment.Center;
            style2.DataFormat = wb.CreateDataFormat().GetFormat("#,#0.0");
            style2.SetFont(hssfFont1);


            try
            {
                var sheet1 = wb.CreateSheet();
                var Sheet = wb.GetSheetAt(0);

                // row is incremented before each attribute, so the first attribute lands at index
                // 4, Excel row 5, which the SUM formula below starts from.
                int row = 3;
                int column = 0;

                foreach (var item in rootfile)
                {
                    row++;
                    Sheet.CreateRow(row);

                    Sheet.GetRow(row).CreateCell(column);
                    Sheet.GetRow(row).CreateCell(column + 1);
                    Sheet.GetRow(row).GetCell(column).SetCellValue(item.ProductAttributeName); 
                    Sheet.GetRow(row).GetCell(column + 1).SetCellValue((double)item.TotalProductTemp);

                    Sheet.GetRow(row).GetCell(column).CellStyle = style1;
                    Sheet.GetRow(row).GetCell(column + 1).CellStyle = style1;

                    // With more than one value, the name and count cells are merged down over the
                    // value rows. For example, 3 values starting at index 4 merge indexes 4 to 6
                    // in columns 0 and 1. A single value needs no merge.
                    if (item.ProductAttributeValueReports.Count > 1)
                    {
                        CellRangeAddress region = new CellRangeAddress(row, row+item.ProductAttributeValueReports.Count-1, 0, 0);
                        Sheet.AddMergedRegion(region);
                        CellRangeAddress region1 = new CellRangeAddress(row, row + item.ProductAttributeValueReports.Count - 1, 1, 1);
                        Sheet.AddMergedRegion(region1);
                    }

                    // Values go in columns 2 to 4, one per row. A new row is opened after every
                    // value but the last, so the next attribute starts on a fresh row.
                    for (int i = 0; i < item.ProductAttributeValueReports.Count; i++)
                    {
                        var value = item.ProductAttributeValueReports[i];
                        Sheet.GetRow(row).CreateCell(column + 2);
                        Sheet.GetRow(row).CreateCell(column + 3);
                        Sheet.GetRow(row).CreateCell(column + 4);
                        Sheet.GetRow(row).GetCell(column + 2).SetCellValue(value.ProductAttributeValue);
                        if(value.Quantity!=null)
                            Sheet.GetRow(row).GetCell(column + 3).SetCellValue((double)value.Quantity.Value);
                        Sheet.GetRow(row).GetCell(column + 4).SetCellValue(value.Unit);
                        Sheet.GetRow(row).GetCell(column + 2).CellStyle = style1;
                        Sheet.GetRow(row).GetCell(column + 3).CellStyle = style1;
                        Sheet.GetRow(row).GetCell(column + 4).CellStyle = style2;
                        // The extra rows also get styled cells in columns 0 and 1, inside the
                        // merged area.
                        if (i != item.ProductAttributeValueReports.Count - 1)
                        {
                            row++;
                            Sheet.CreateRow(row);
                            Sheet.GetRow(row).CreateCell(column);
                            Sheet.GetRow(row).CreateCell(column + 1);
                            Sheet.GetRow(row).GetCell(column).CellStyle = style1;
                            Sheet.GetRow(row).GetCell(column + 1).CellStyle = style1;
                        }

                    }

                }
                // Row index 1 and its cell at column 3 must already exist in the template, because
                // GetRow and GetCell return null for missing ones. A null here raises an exception
                // that the catch turns into a null result.
                Sheet.GetRow(1).CreateCell(1);
                Sheet.GetRow(1).GetCell(3);
                // row is now the last index written, so row + 1 is its Excel number: with data
                // ending at index 6 the formula is SUM(B5:B7).
                string formulaString1 = "SUM(B5:B"+(row + 1).ToString()+")";
                Sheet.GetRow(1).GetCell(1).SetCellFormula(formulaString1);
                // Column 3 of that row receives the number of attributes.
                Sheet.GetRow(1).GetCell(3).SetCellValue((double)rootfile.Count);
                Sheet.GetRow(1).GetCell(1).CellStyle = style2;
                Sheet.GetRow(1).GetCell(3).CellStyle = style2;
                wb.Write(outputStream);
                wb.Close();
                File.Delete(copyfile);
                return outputStream;
            }
            catch (System.Exception)
            {
                wb.Close();
                File.Delete(copyfile);
                return null;
            }
        }
        /// <summary>
        /// Groups tree stock by the status of the project it belongs to. Tree rows are joined to
        /// "tree-project" locations on ReferenceId, so rows whose reference is not such a location
        /// are left out. The status comes from the location's statusName field. Within each status,
        /// rows are grouped by classification and reference with summed quantities. The query is
        /// returned unevaluated, so every enumeration repeats the join over the loaded lists.
        /// </summary>
        public virtual async Task<IEnumerable<ReportDistributedTree>> GetQuantityByStatusReference(Guid applicationId)
        {
            var listData = await _treeStockOnHandExtendRepository.GetFilterAsync(applicationId, new TreeStockOnHandExtendQueryModel());
            var locationList = await _stockLocationRepository.GetFilterAsync(applicationId,
                new StockLocationQueryModel
                {
                    Type = "tree-project",
                    PageSize = 99999
                }
            );

            // FirstOrDefault gives a null status instead of throwing when a location lacks
            // statusName, and such rows form their own group that sorts first. A tree row lacking
            // a classification field still throws.
            var groupByStatus = listData
            .Join(locationList.Content,
                s => s.ReferenceId,
                b => b.Id,
                (s, b) => new { s, b })
            .Select(s =>
                new
                {
                    s.s.ProductTmpId,
                    s.s.ObjectName,
                    s.s.ObjectId,
                    s.s.LocationId,
                    s.s.LocationName,
                    s.s.ParentLocationId,
                    s.s.ParentPath,
                    s.s.ParentLocationName,
                    s.s.Quantity,
                    ReferenceStatus = 
                        s.b.MetadataContentObjs
                            .Where(a => ((MetaField)a).FieldName == "statusName")
                            .Select(o => ((MetaField)o).FieldValues)
                            .FirstOrDefault(),
                    AttributeValue = ((MetaField)s.s.MetadataContentObjs.Find(x => ((MetaField)x).FieldName == "ProductAttributeValue")).FieldValues,
                    AttributeId = ((MetaField)s.s.MetadataContentObjs.Find(x => ((MetaField)x).FieldName == "AttributeId")).FieldValues,
                    AttributeName = ((MetaField)s.s.MetadataContentObjs.Find(x => ((MetaField)x).FieldName == "ProductAttributeName")).FieldValues,
                    s.s.ReferenceId,
                    s.s.Reference
                })
            .GroupBy(s => s.ReferenceStatus)
            .Select(s => new ReportDistributedTree
            {
                ReferenceStatus = s.Key,
                Details = s.GroupBy(x => new { x.AttributeId, x.AttributeValue, x.AttributeName, x.ReferenceId, x.Reference })
                .Select(child => new ReportDistributedTreeDetail
                {
                    ProductAttributeId = child.Key.AttributeId,
                    ProductAttributeName = child.Key.AttributeName,
                    ProductAttributeValue = child.Key.AttributeValue,
                    Quantity = child.Sum(a => a.Quantity),
                    Reference = child.Key.Reference,
                }).OrderBy(b => b.Reference).ToList(),
           }).OrderBy(s => s.ReferenceStatus);
            return groupByStatus;
        }
        /// <summary>
        /// Builds the per-status workbook from GetQuantityByStatusReference. Two header rows list
        /// attributes and values from column 2. Each status gets a title row followed by numbered
        /// detail rows and then a blank row, and a final totals row closes the sheet. Any exception
        /// inside the try closes the workbook and returns null.
        /// </summary>
        public virtual async Task<MemoryStream> ReportDistributedTree(Guid applicationId)
        {
            var headerList = await _productAttributeService.GetAllProductAttributeAndValue(applicationId, new ProductAttributeQueryModel { Type = "tree-classifies" });
            headerList = headerList.ToList();
            // Its deferred query is evaluated once by ToList below and again for the totals row.
            var listData = await this.GetQuantityByStatusReference(applicationId);
            var outputStream = new MemoryStream();
            var wb = new XSSFWorkbook();

            IFont hssfFont = wb.CreateFont();
            hssfFont.FontName = "Times New Roman";
            hssfFont.FontHeightInPoints = 12;
            hssfFont.Boldweight = (short)FontBoldWeight.Bold;

            IFont hssfFont1 = wb.CreateFont();
            hssfFont1.FontName = "Times New Roman";
            hssfFont1.FontHeightInPoints = 12;

            ICellStyle style1 = wb.CreateCellStyle();

            style1.BorderBottom = BorderStyle.Thin;
            style1.BorderLeft = BorderStyle.Thin;
            style1.BorderRight = BorderStyle.Thin;
            style1.BorderTop = BorderStyle.Thin;
            style1.VerticalAlignment = VerticalAlignment.Center;
            style1.Alignment = HorizontalAlignment.Center;
            style1.WrapText = true;
            style1.SetFont(hssfFont1);

            ICellStyle style2 = wb.CreateCellStyle();

            style2.BorderBottom = BorderStyle.Thin;
            style2.BorderLeft = BorderStyle.Thin;
            style2.BorderRight = BorderStyle.Thin;
            style2.BorderTop = BorderStyle.Thin;
            style2.VerticalAlignment = VerticalAlignment.Center;
            style2.Alignment = HorizontalAlignment.Left;
            style2.WrapText = true;
            style2.SetFont(hssfFont1);

            ICellStyle style = wb.CreateCellStyle();
            style.SetFont(hssfFont1);
            style.Alignment = HorizontalAlignment.Center;
            style.VerticalAlignment = VerticalAlignment.Center;

            ICellStyle style42 = wb.CreateCellStyle();
            style42.BorderBottom = BorderStyle.Thin;
            style42.BorderLeft = BorderStyle.Thin;
            style42.BorderRight = BorderStyle.Thin;
            style42.BorderTop = BorderStyle.Thin;
            style42.WrapText = true;
            style42.VerticalAlignment = VerticalAlignment.Center;
            style42.SetFont(hssfFont1);

            ICellStyle style43 = wb.CreateCellStyle();
            style43.BorderBottom = BorderStyle.Thin;
            style43.BorderLeft = BorderStyle.Thin;
            style43.BorderRight = BorderStyle.Thin;
            style43.BorderTop = BorderStyle.Thin; 
            style43.WrapText = true;
            style43.VerticalAlignment = VerticalAlignment.Center;
            style43.Alignment = HorizontalAlignment.Justify;
            style43.SetFont(hssfFont1);

            ICellStyle style44 = wb.CreateCellStyle();
            style44.SetFont(hssfFont1);
            style44.WrapText = true;

            ICellStyle style22 = wb.CreateCellStyle();
            style22.SetFont(hssfFont);
            style22.BorderBottom = BorderStyle.Thin;
            style22.BorderLeft = BorderStyle.Thin;
            style22.BorderRight = BorderStyle.Thin;
            style22.BorderTop = BorderStyle.Thin;
            style22.Alignment = HorizontalAlignment.Center;
            style22.VerticalAlignment = VerticalAlignment.Center;            
            
            ICellStyle style23 = wb.CreateCellStyle();
            style23.SetFont(hssfFont);
            style23.BorderBottom = BorderStyle.Thin;
            style23.BorderLeft = BorderStyle.Thin;
            style23.BorderRight = BorderStyle.Thin;
            style23.BorderTop = BorderStyle.Thin;
            style23.Alignment = HorizontalAlignment.Center;

            ICellStyle style24 = wb.CreateCellStyle();
            style24.SetFont(hssfFont);
            style24.BorderBottom = BorderStyle.Thin;
            style24.BorderLeft = BorderStyle.Thin;
            style24.BorderRight = BorderStyle.Thin;
            style24.BorderTop = BorderStyle.Thin;
            style24.Alignment = HorizontalAlignment.Right;

            try
            {
                var sheet1 = wb.CreateSheet();
                var Sheet = wb.GetSheetAt(0);
                Sheet.SetColumnWidth(1, 5000);
                Sheet.SetColumnWidth(2, 4000);

                int row = 0;
                int column = 0;
                List<ReportDistributedTree> modellist = listData.ToList();
                // The flattened values fix the order of the quantity columns, which start at
                // column 2 in this layout.
                var allProductAttributeValue = headerList.SelectMany(s => s.ProductAttributeValues);
                if (headerList.Count() != 0)
                {
                    Sheet.CreateRow(row);

                    Sheet.GetRow(row).CreateCell(0);
                    Sheet.GetRow(row).CreateCell(1);
                    Sheet.GetRow(row).GetCell(0).SetCellValue("STT");
                    Sheet.GetRow(row).GetCell(1).SetCellValue("DATP");
                    Sheet.GetRow(row).GetCell(0).CellStyle = style22;
                    Sheet.GetRow(row).GetCell(1).CellStyle = style22;


                    CellRangeAddress region = new CellRangeAddress(row, row + 1, 0, 0);
                    Sheet.AddMergedRegion(region);
                    region = new CellRangeAddress(row, row + 1, 1, 1);
                    Sheet.AddMergedRegion(region);

                    // Attribute headers start at column 2 here, after the serial and reference
                    // columns.
                    column = 2;
                    foreach (var item in headerList)
                    {
                        Sheet.GetRow(row).CreateCell(column);

                        // Spans the attribute's value columns, e.g. columns 2 to 4 for an
                        // attribute with 3 values.
                        CellRangeAddress namear = new CellRangeAddress(row, row, column, column + item.ProductAttributeValues.Count - 1);
                        Sheet.AddMergedRegion(namear);

                        Sheet.GetRow(row).GetCell(column).SetCellValue(item.Name);
                        Sheet.GetRow(row).GetCell(column).CellStyle = style22;

                        column = column + item.ProductAttributeValues.Count;
                    }


                    int row1 = 1;
                    int column1 = 2;
                    Sheet.CreateRow(row1);
                    Sheet.GetRow(row1).CreateCell(0);
                    Sheet.GetRow(row1).CreateCell(1);
                    Sheet.GetRow(row1).GetCell(0).CellStyle = style22;
                    Sheet.GetRow(row1).GetCell(1).CellStyle = style22;
                    foreach (var item in allProductAttributeValue)
                    {
                        Sheet.SetColumnWidth(column1, 4000);
                        Sheet.GetRow(row1).CreateCell(column1);
                        Sheet.GetRow(row1).GetCell(column1).SetCellValue(item.Name);
                        Sheet.GetRow(row1).GetCell(column1).CellStyle = style22;
                        column1++;
                    }
                }

                row = 2;
                column = 0;
                foreach (var item in modellist)
                {
                    // Row
                    Sheet.CreateRow(row);
                                        
                    Sheet.GetRow(row).CreateCell(0);
                    Sheet.GetRow(row).GetCell(0).SetCellValue(item.ReferenceStatus);
                    Sheet.GetRow(row).GetCell(0).CellStyle = style2;
                    // The title merge starts at column 0 and is as wide as the number of values:
                    // with 5 values it covers columns 0 to 4.
                    CellRangeAddress nameproject = new CellRangeAddress(row, row, column,
                        column + headerList.SelectMany(s => s.ProductAttributeValues).Count() - 1);
                    Sheet.AddMergedRegion(nameproject);
                    row++; // start loop
                        
                    // Numbering restarts at 1 for each status.
                    var line1 = 1;
                    foreach (var item2 in item.Details)
                    {
                        // Row con
                        Sheet.CreateRow(row);
                        
                        Sheet.GetRow(row).CreateCell(0);
                        Sheet.GetRow(row).GetCell(0).SetCellValue(line1);
                        
                        Sheet.GetRow(row).CreateCell(1);
                        Sheet.GetRow(row).GetCell(1).SetCellValue(item2.Reference);

                        Sheet.GetRow(row).GetCell(0).CellStyle = style1;
                        Sheet.GetRow(row).GetCell(1).CellStyle = style1;
                        column = 2;
                        foreach (var item3 in allProductAttributeValue)
                        {
                            // Details are grouped by classification and reference, so a reference
                            // with two values appears on two rows. This lookup searches all
                            // details of the status by reference and value, so each of those rows
                            // shows the quantities of every value of that reference. A non-GUID
                            // stored value throws FormatException and the report becomes null.
                            var quantity = item.Details.FirstOrDefault(s => s.Reference == item2.Reference && new Guid(s.ProductAttributeValue) == item3.Id);
                            Sheet.GetRow(row).CreateCell(column);
                            if (quantity != null)
                            {
                                Sheet.GetRow(row).CreateCell(column);
                                Sheet.GetRow(row).GetCell(column).SetCellValue((double)quantity.Quantity.Value);
                            }

                            Sheet.GetRow(row).GetCell(column).CellStyle = style1;
                            column++;
                        }
                        // Loop 2
                        row++;
                        line1++;
                    }
                    // Leaves one empty row between status sections.
                    row++;
                }
                Sheet.CreateRow(row);
                
                Sheet.GetRow(row).CreateCell(0);
                Sheet.GetRow(row).CreateCell(1);
                Sheet.GetRow(row).GetCell(0).SetCellValue("Tổng");
                CellRangeAddress region2row = new CellRangeAddress(row, row, 0, 1);
                Sheet.AddMergedRegion(region2row);
                Sheet.GetRow(row).GetCell(1).CellStyle = style23;
                Sheet.GetRow(row).GetCell(0).CellStyle = style23;
                // Enumerates the deferred query again for the totals.
                var listdetail = listData.SelectMany(s => s.Details);
                column = 2;
                foreach (var item in allProductAttributeValue)
                {
                    Sheet.GetRow(row).CreateCell(column);
                    
                    // Totals compare the stored value with the id's text form; Sum over nullable
                    // quantities yields 0 rather than null, so every total column gets a number.
                    var quantity = listdetail.Where(s => s.ProductAttributeValue == item.Id.ToString()).Sum(s =>s.Quantity);
                    if (quantity != null)
                    {
                        Sheet.GetRow(row).GetCell(column).SetCellValue((double)quantity.Value);
                    }
                    Sheet.GetRow(row).GetCell(column).CellStyle = style1;
                    column++;
                }
                
                wb.Write(outputStream);
                wb.Close();
                return outputStream;
            }
            catch (System.Exception)
            {
                wb.Close();
                return null;
            }
        }
        /// <summary>
        /// Produces the same workbook as ReportDistributedTree, from the same query, with identical
        /// headers, sections and totals. The body is a separate copy, so a layout change made in
        /// one method does not reach the other.
        /// </summary>
        public virtual async Task<MemoryStream> ReportTreeGroup(Guid applicationId)
        {
            var headerList = await _productAttributeService.GetAllProductAttributeAndValue(applicationId, new ProductAttributeQueryModel { Type = "tree-classifies" });
            headerList = headerList.ToList();
            // Same status-grouped data as ReportDistributedTree.
            var listData = await this.GetQuantityByStatusReference(applicationId);
            var outputStream = new MemoryStream();
            var wb = new XSSFWorkbook();

            IFont hssfFont = wb.CreateFont();
            hssfFont.FontName = "Times New Roman";
            hssfFont.FontHeightInPoints = 12;
            hssfFont.Boldweight = (short)FontBoldWeight.Bold;

            IFont hssfFont1 = wb.CreateFont();
            hssfFont1.FontName = "Times New Roman";
            hssfFont1.FontHeightInPoints = 12;

            ICellStyle style1 = wb.CreateCellStyle();

            style1.BorderBottom = BorderStyle.Thin;
            style1.BorderLeft = BorderStyle.Thin;
            style1.BorderRight = BorderStyle.Thin;
            style1.BorderTop = BorderStyle.Thin;
            style1.VerticalAlignment = VerticalAlignment.Center;
            style1.Alignment = HorizontalAlignment.Center;
            style1.WrapText = true;
            style1.SetFont(hssfFont1);

            ICellStyle style2 = wb.CreateCellStyle();

            style2.BorderBottom = BorderStyle.Thin;
            style2.BorderLeft = BorderStyle.Thin;
            style2.BorderRight = BorderStyle.Thin;
            style2.BorderTop = BorderStyle.Thin;
            style2.VerticalAlignment = VerticalAlignment.Center;
            style2.Alignment = HorizontalAlignment.Left;
            style2.WrapText = true;
            style2.SetFont(hssfFont1);

            ICellStyle style = wb.CreateCellStyle();
            style.SetFont(hssfFont1);
            style.Alignment = HorizontalAlignment.Center;
            style.VerticalAlignment = VerticalAlignment.Center;

            ICellStyle style42 = wb.CreateCellStyle();
            style42.BorderBottom = BorderStyle.Thin;
            style42.BorderLeft = BorderStyle.Thin;
            style42.BorderRight = BorderStyle.Thin;
            style42.BorderTop = BorderStyle.Thin;
            style42.WrapText = true;
            style42.VerticalAlignment = VerticalAlignment.Center;
            style42.SetFont(hssfFont1);

            ICellStyle style43 = wb.CreateCellStyle();
            style43.BorderBottom = BorderStyle.Thin;
            style43.BorderLeft = BorderStyle.Thin;
            style43.BorderRight = BorderStyle.Thin;
            style43.BorderTop = BorderStyle.Thin; 
            style43.WrapText = true;
            style43.VerticalAlignment = VerticalAlignment.Center;
            style43.Alignment = HorizontalAlignment.Justify;
            style43.SetFont(hssfFont1);

            ICellStyle style44 = wb.CreateCellStyle();
            style44.SetFont(hssfFont1);
            style44.WrapText = true;

            ICellStyle style22 = wb.CreateCellStyle();
            style22.SetFont(hssfFont);
            style22.BorderBottom = BorderStyle.Thin;
            style22.BorderLeft = BorderStyle.Thin;
            style22.BorderRight = BorderStyle.Thin;
            style22.BorderTop = BorderStyle.Thin;
            style22.Alignment = HorizontalAlignment.Center;
            style22.VerticalAlignment = VerticalAlignment.Center;            
            
            ICellStyle style23 = wb.CreateCellStyle();
            style23.SetFont(hssfFont);
            style23.BorderBottom = BorderStyle.Thin;
            style23.BorderLeft = BorderStyle.Thin;
            style23.BorderRight = BorderStyle.Thin;
            style23.BorderTop = BorderStyle.Thin;
            style23.Alignment = HorizontalAlignment.Center;

            ICellStyle style24 = wb.CreateCellStyle();
            style24.SetFont(hssfFont);
            style24.BorderBottom = BorderStyle.Thin;
            style24.BorderLeft = BorderStyle.Thin;
            style24.BorderRight = BorderStyle.Thin;
            style24.BorderTop = BorderStyle.Thin;
            style24.Alignment = HorizontalAlignment.Right;

            try
            {
                var sheet1 = wb.CreateSheet();
                var Sheet = wb.GetSheetAt(0);
                Sheet.SetColumnWidth(1, 5000);
                Sheet.SetColumnWidth(2, 4000);

                int row = 0;
                int column = 0;
                List<ReportDistributedTree> modellist = listData.ToList();
                var allProductAttributeValue = headerList.SelectMany(s => s.ProductAttributeValues);
                if (headerList.Count() != 0)
                {
                    Sheet.CreateRow(row);

                    Sheet.GetRow(row).CreateCell(0);
                    Sheet.GetRow(row).CreateCell(1);
                    Sheet.GetRow(row).GetCell(0).SetCellValue("STT");
                    Sheet.GetRow(row).GetCell(1).SetCellValue("DATP");
                    Sheet.GetRow(row).GetCell(0).CellStyle = style22;
                    Sheet.GetRow(row).GetCell(1).CellStyle = style22;


                    CellRangeAddress region = new CellRangeAddress(row, row + 1, 0, 0);
                    Sheet.AddMergedRegion(region);
                    region = new CellRangeAddress(row, row + 1, 1, 1);
                    Sheet.AddMergedRegion(region);

                    column = 2;
                    foreach (var item in headerList)
                    {
                        Sheet.GetRow(row).CreateCell(column);

                        CellRangeAddress namear = new CellRangeAddress(row, row, column, column + item.ProductAttributeValues.Count - 1);
                        Sheet.AddMergedRegion(namear);

                        Sheet.GetRow(row).GetCell(column).SetCellValue(item.Name);
                        Sheet.GetRow(row).GetCell(column).CellStyle = style22;

                        column = column + item.ProductAttributeValues.Count;
                    }


                    int row1 = 1;
                    int column1 = 2;
                    Sheet.CreateRow(row1);
                    Sheet.GetRow(row1).CreateCell(0);
                    Sheet.GetRow(row1).CreateCell(1);
                    Sheet.GetRow(row1).GetCell(0).CellStyle = style22;
                    Sheet.GetRow(row1).GetCell(1).CellStyle = style22;
                    foreach (var item in allProductAttributeValue)
                    {
                        Sheet.SetColumnWidth(column1, 4000);
                        Sheet.GetRow(row1).CreateCell(column1);
                        Sheet.GetRow(row1).GetCell(column1).SetCellValue(item.Name);
                        Sheet.GetRow(row1).GetCell(column1).CellStyle = style22;
                        column1++;
                    }
                }

                row = 2;
                column = 0;
                // Sections follow the same rules as in ReportDistributedTree: a title row per
                // status, detail rows numbered from 1, and a blank row after each section.
                foreach (var item in modellist)
                {
                    // Row
                    Sheet.CreateRow(row);
                                        
                    Sheet.GetRow(row).CreateCell(0);
                    Sheet.GetRow(row).GetCell(0).SetCellValue(item.ReferenceStatus);
                    Sheet.GetRow(row).GetCell(0).CellStyle = style2;
                    CellRangeAddress nameproject = new CellRangeAddress(row, row, column,
                        column + headerList.SelectMany(s => s.ProductAttributeValues).Count() - 1);
                    Sheet.AddMergedRegion(nameproject);
                    row++; // start loop
                        
                    var line1 = 1;
                    foreach (var item2 in item.Details)
                    {
                        // Row con
                        Sheet.CreateRow(row);
                        
                        Sheet.GetRow(row).CreateCell(0);
                        Sheet.GetRow(row).GetCell(0).SetCellValue(line1);
                        
                        Sheet.GetRow(row).CreateCell(1);
                        Sheet.GetRow(row).GetCell(1).SetCellValue(item2.Reference);

                        Sheet.GetRow(row).GetCell(0).CellStyle = style1;
                        Sheet.GetRow(row).GetCell(1).CellStyle = style1;
                        column = 2;
                        foreach (var item3 in allProductAttributeValue)
                        {
                            // As in ReportDistributedTree, the lookup covers all details of the
                            // status with the same reference.
                            var quantity = item.Details.FirstOrDefault(s => s.Reference == item2.Reference && new Guid(s.ProductAttributeValue) == item3.Id);
                            Sheet.GetRow(row).CreateCell(column);
                            if (quantity != null)
                            {
                                Sheet.GetRow(row).CreateCell(column);
                                Sheet.GetRow(row).GetCell(column).SetCellValue((double)quantity.Quantity.Value);
                            }

                            Sheet.GetRow(row).GetCell(column).CellStyle = style1;
                            column++;
                        }
                        // Loop 2
                        row++;
                        line1++;
                    }
                    row++;
                }
                Sheet.CreateRow(row);
                
                Sheet.GetRow(row).CreateCell(0);
                Sheet.GetRow(row).CreateCell(1);
                Sheet.GetRow(row).GetCell(0).SetCellValue("Tổng");
                CellRangeAddress region2row = new CellRangeAddress(row, row, 0, 1);
                Sheet.AddMergedRegion(region2row);
                Sheet.GetRow(row).GetCell(1).CellStyle = style23;
                Sheet.GetRow(row).GetCell(0).CellStyle = style23;
                var listdetail = listData.SelectMany(s => s.Details);
                column = 2;
                foreach (var item in allProductAttributeValue)
                {
                    Sheet.GetRow(row).CreateCell(column);
                    
                    var quantity = listdetail.Where(s => s.ProductAttributeValue == item.Id.ToString()).Sum(s =>s.Quantity);
                    if (quantity != null)
                    {
                        Sheet.GetRow(row).GetCell(column).SetCellValue((double)quantity.Value);
                    }
                    Sheet.GetRow(row).GetCell(column).CellStyle = style1;
                    column++;
                }
                
                wb.Write(outputStream);
                wb.Close();
                return outputStream;
            }
            catch (System.Exception)
            {
                wb.Close();
                return null;
            }
        }
        /// <summary>
        /// Builds a workbook with one row per template and object name for one attribute. Headers
        /// list the attribute's values from column 2 under a fixed label, rows show the quantity
        /// per value, and a totals row sums each value column. Any exception inside the try closes
        /// the workbook and returns null.
        /// </summary>
        public virtual async Task<MemoryStream> ReportByProductAttribute(Guid applicationId, Guid? productAttributeId)
        {
            // Both the header attributes and the data rows are requested with the same attribute
            // id.
            var headerList = await _productAttributeService.GetAllProductAttributeAndValue(applicationId, new ProductAttributeQueryModel { Type = "tree-classifies", ProductAttributeId = productAttributeId });
            headerList = headerList.ToList();

            // Calls the two-argument overload, which groups across all references.
            var listData = await this.GetQuantityByProductAttribute(applicationId, productAttributeId);

            var outputStream = new MemoryStream();
            var wb = new XSSFWorkbook();

            IFont hssfFont = wb.CreateFont();
            hssfFont.FontName = "Times New Roman";
            hssfFont.FontHeightInPoints = 12;
            hssfFont.Boldweight = (short)FontBoldWeight.Bold;

            IFont hssfFont1 = wb.CreateFont();
            hssfFont1.FontName = "Times New Roman";
            hssfFont1.FontHeightInPoints = 12;

            ICellStyle style1 = wb.CreateCellStyle();

            style1.BorderBottom = BorderStyle.Thin;
            style1.BorderLeft = BorderStyle.Thin;
            style1.BorderRight = BorderStyle.Thin;
            style1.BorderTop = BorderStyle.Thin;
            style1.VerticalAlignment = VerticalAlignment.Center;
            style1.Alignment = HorizontalAlignment.Center;
            style1.WrapText = true;
            style1.SetFont(hssfFont1);

            ICellStyle style2 = wb.CreateCellStyle();

            style2.BorderBottom = BorderStyle.Thin;
            style2.BorderLeft = BorderStyle.Thin;
            style2.BorderRight = BorderStyle.Thin;
            style2.BorderTop = BorderStyle.Thin;
            style2.VerticalAlignment = VerticalAlignment.Center;
            style2.Alignment = HorizontalAlignment.Left;
            style2.WrapText = true;
            style2.SetFont(hssfFont1);

            ICellStyle style = wb.CreateCellStyle();
            style.SetFont(hssfFont1);
            style.Alignment = HorizontalAlignment.Center;
            style.VerticalAlignment = VerticalAlignment.Center;

            ICellStyle style42 = wb.CreateCellStyle();
            style42.BorderBottom = BorderStyle.Thin;
            style42.BorderLeft = BorderStyle.Thin;
            style42.BorderRight = BorderStyle.Thin;
            style42.BorderTop = BorderStyle.Thin;
            style42.WrapText = true;
            style42.VerticalAlignment = VerticalAlignment.Center;
            style42.SetFont(hssfFont1);

            ICellStyle style43 = wb.CreateCellStyle();
            style43.BorderBottom = BorderStyle.Thin;
            style43.BorderLeft = BorderStyle.Thin;
            style43.BorderRight = BorderStyle.Thin;
            style43.BorderTop = BorderStyle.Thin; 
            style43.WrapText = true;
            style43.VerticalAlignment = VerticalAlignment.Center;
            style43.Alignment = HorizontalAlignment.Justify;
            style43.SetFont(hssfFont1);

            ICellStyle style44 = wb.CreateCellStyle();
            style44.SetFont(hssfFont1);
            style44.WrapText = true;

            ICellStyle style22 = wb.CreateCellStyle();
            style22.SetFont(hssfFont);
            style22.BorderBottom = BorderStyle.Thin;
            style22.BorderLeft = BorderStyle.Thin;
            style22.BorderRight = BorderStyle.Thin;
            style22.BorderTop = BorderStyle.Thin;
            style22.Alignment = HorizontalAlignment.Center;
            style22.VerticalAlignment = VerticalAlignment.Center;            

            try
            {
                var sheet1 = wb.CreateSheet();
                var Sheet = wb.GetSheetAt(0);
                Sheet.SetColumnWidth(1, 5000);
                Sheet.SetColumnWidth(2, 4000);

                int row = 0;
                int column = 0;
                var allProductAttributeValue = headerList.SelectMany(s => s.ProductAttributeValues);
                if (headerList.Count() != 0)
                {
                    Sheet.CreateRow(row);

                    Sheet.GetRow(row).CreateCell(0);
                    Sheet.GetRow(row).CreateCell(1);
                    Sheet.GetRow(row).GetCell(0).SetCellValue("STT");
                    Sheet.GetRow(row).GetCell(1).SetCellValue("Tên loài cây");
                    Sheet.GetRow(row).GetCell(0).CellStyle = style22;
                    Sheet.GetRow(row).GetCell(1).CellStyle = style22;


                    CellRangeAddress region = new CellRangeAddress(row, row + 1, 0, 0);
                    Sheet.AddMergedRegion(region);
                    region = new CellRangeAddress(row, row + 1, 1, 1);
                    Sheet.AddMergedRegion(region);

                    column = 2;
                    foreach (var item in headerList)
                    {
                        Sheet.GetRow(row).CreateCell(column);

                        CellRangeAddress namear = new CellRangeAddress(row, row, column, column + item.ProductAttributeValues.Count - 1);
                        Sheet.AddMergedRegion(namear);

                        Sheet.GetRow(row).GetCell(column).SetCellValue("Số lượng theo phân loại");
                        Sheet.GetRow(row).GetCell(column).CellStyle = style22;
                        // Also creates the last cell of each span and gives it the header style.
                        Sheet.GetRow(row).CreateCell(column+item.ProductAttributeValues.Count-1);
                        Sheet.GetRow(row).GetCell(column + item.ProductAttributeValues.Count-1).CellStyle = style22;

                        column = column + item.ProductAttributeValues.Count;
                    }


                    int row1 = 1;
                    int column1 = 2;
                    Sheet.CreateRow(row1);
                    Sheet.GetRow(row1).CreateCell(0);
                    Sheet.GetRow(row1).CreateCell(1);
                    Sheet.GetRow(row1).GetCell(0).CellStyle = style22;
                    Sheet.GetRow(row1).GetCell(1).CellStyle = style22;
                    foreach (var item in allProductAttributeValue)
                    {
                        Sheet.SetColumnWidth(column1, 4000);
                        Sheet.GetRow(row1).CreateCell(column1);
                        Sheet.GetRow(row1).GetCell(column1).SetCellValue(item.Name);
                        Sheet.GetRow(row1).GetCell(column1).CellStyle = style22;
                        column1++;
                    }
                }

                row = 2;
                column = 0;
                int line = 1;
                // One numbered row per group, in the order the overload returned them.
                foreach (var item in listData)
                {
                    // Row
                    Sheet.CreateRow(row);
                                        
                    Sheet.GetRow(row).CreateCell(0);
                    Sheet.GetRow(row).GetCell(0).SetCellValue(line);
                    
                    Sheet.GetRow(row).CreateCell(1);
                    Sheet.GetRow(row).GetCell(1).SetCellValue(item.ObjectName);

                    Sheet.GetRow(row).GetCell(0).CellStyle = style1;
                    Sheet.GetRow(row).GetCell(1).CellStyle = style2;
                   
                    column = 2;
                    Sheet.GetRow(row).CreateCell(column);
                    foreach (var item1 in allProductAttributeValue)
                    {
                        Sheet.GetRow(row).CreateCell(column);
                        // Matches details to columns by parsing the stored value as a GUID;
                        // details from the overload have non-null quantities because Sum over
                        // nullable values returns 0.
                        var quantity = item.StockOnHandDetailModels.FirstOrDefault(s => new Guid(s.ProductAttributeValue) == item1.Id);
                        if (quantity != null)
                            Sheet.GetRow(row).GetCell(column).SetCellValue((double)quantity.Quantity.Value);

                        Sheet.GetRow(row).GetCell(column).CellStyle = style1;
                        column++;
                    }
                    // Loop 2
                    row++;
                    line++;
                }

                Sheet.CreateRow(row);
                
                Sheet.GetRow(row).CreateCell(0);
                Sheet.GetRow(row).CreateCell(1);
                Sheet.GetRow(row).GetCell(0).SetCellValue("Tổng");
                CellRangeAddress region2row = new CellRangeAddress(row, row, 0, 1);
                Sheet.AddMergedRegion(region2row);
                Sheet.GetRow(row).GetCell(1).CellStyle = style22;
                Sheet.GetRow(row).GetCell(0).CellStyle = style22;
                // Totals flatten the details of all rows and sum them per value id, compared as
                // text.
                var listdetail = listData.SelectMany(s => s.StockOnHandDetailModels);
                column = 2;
                foreach (var item in allProductAttributeValue)
                {
                    Sheet.GetRow(row).CreateCell(column);
                    
                    var quantity = listdetail.Where(s => s.ProductAttributeValue == item.Id.ToString()).Sum(s =>s.Quantity);
                    if (quantity != null)
                    {
                        Sheet.GetRow(row).GetCell(column).SetCellValue((double)quantity.Value);
                    }
                    Sheet.GetRow(row).GetCell(column).CellStyle = style1;
                    column++;
                }
                
                wb.Write(outputStream);
                wb.Close();
                return outputStream;
            }
            catch (System.Exception)
            {
                wb.Close();
                return null;
            }
        }


    }
}
