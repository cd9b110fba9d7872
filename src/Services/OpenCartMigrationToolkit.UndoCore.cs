using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Caching;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Discounts;
using Nop.Services.Media;
using Nop.Services.Menus;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Services.Tax;
using Nop.Services.Topics;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services
{
    public partial class MigrationUndoService
    {
        #region Fields

        protected readonly IAddressService _addressService;
        protected readonly ICategoryService _categoryService;
        protected readonly ICountryService _countryService;
        protected readonly ICurrencyService _currencyService;
        protected readonly ICustomerService _customerService;
        protected readonly IDiscountService _discountService;
        protected readonly IDownloadService _downloadService;
        protected readonly IGiftCardService _giftCardService;

        protected readonly IManufacturerService _manufacturerService;
        protected readonly IMenuService _menuService;
        protected readonly INopDataProvider _dataProvider;

        protected readonly IOrderService _orderService;
        protected readonly IPictureService _pictureService;
        protected readonly IProductAttributeParser _productAttributeParser;
        protected readonly IProductAttributeService _productAttributeService;
        protected readonly IProductReviewService _productReviewService;
        protected readonly IProductService _productService;

        protected readonly IRepository<Address> _addressRepository;
        protected readonly IRepository<Category> _categoryRepository;
        protected readonly IRepository<Customer> _customerRepository;
        protected readonly IRepository<DiscountUsageHistory> _discountUsageHistoryRepository;
        protected readonly IRepository<GenericAttribute> _genericAttributeRepository;
        protected readonly IRepository<GiftCardUsageHistory> _giftCardUsageHistoryRepository;
        protected readonly IRepository<LocalizedProperty> _localizedPropertyRepository;
        protected readonly IRepository<Manufacturer> _manufacturerRepository;
        protected readonly IRepository<NewsLetterSubscription> _newsLetterSubscriptionRepository;
        protected readonly IRepository<Order> _orderRepository;
        protected readonly IRepository<OrderItem> _orderItemRepository;
        protected readonly IRepository<Product> _productRepository;
        protected readonly IRepository<RelatedProduct> _relatedProductRepository;
        protected readonly IRepository<ShoppingCartItem> _shoppingCartItemRepository;
        protected readonly IRepository<StoreMapping> _storeMappingRepository;
        protected readonly IRepository<UrlRecord> _urlRecordRepository;

        protected readonly IReturnRequestService _returnRequestService;
        protected readonly IRewardPointService _rewardPointService;
        protected readonly ISettingService _settingService;
        protected readonly IShipmentService _shipmentService;
        protected readonly ISpecificationAttributeService _specificationAttributeService;
        protected readonly IStateProvinceService _stateProvinceService;
        protected readonly IStaticCacheManager _staticCacheManager;
        protected readonly ITaxCategoryService _taxCategoryService;
        protected readonly ITopicService _topicService;

        protected readonly MigrationLogService _logService;
        protected readonly MigrationMapService _mapService;
        protected readonly MigrationRedirectService _redirectService;
        protected readonly MigrationRunService _runService;

        // Per-undo state.
        protected readonly HashSet<int> _reviewedProductIds = new();
        protected readonly HashSet<int> _failedMapIds = new();

        #endregion

        #region Ctor

        public MigrationUndoService(IAddressService addressService,
            ICategoryService categoryService,
            ICountryService countryService,
            ICurrencyService currencyService,
            ICustomerService customerService,
            IDiscountService discountService,
            IDownloadService downloadService,
            IGiftCardService giftCardService,
            IManufacturerService manufacturerService,
            IMenuService menuService,
            INopDataProvider dataProvider,
            IOrderService orderService,
            IPictureService pictureService,
            IProductAttributeParser productAttributeParser,
            IProductAttributeService productAttributeService,
            IProductReviewService productReviewService,
            IProductService productService,
            IRepository<Address> addressRepository,
            IRepository<Category> categoryRepository,
            IRepository<Customer> customerRepository,
            IRepository<DiscountUsageHistory> discountUsageHistoryRepository,
            IRepository<GenericAttribute> genericAttributeRepository,
            IRepository<GiftCardUsageHistory> giftCardUsageHistoryRepository,
            IRepository<LocalizedProperty> localizedPropertyRepository,
            IRepository<Manufacturer> manufacturerRepository,
            IRepository<NewsLetterSubscription> newsLetterSubscriptionRepository,
            IRepository<Order> orderRepository,
            IRepository<OrderItem> orderItemRepository,
            IRepository<Product> productRepository,
            IRepository<RelatedProduct> relatedProductRepository,
            IRepository<ShoppingCartItem> shoppingCartItemRepository,
            IRepository<StoreMapping> storeMappingRepository,
            IRepository<UrlRecord> urlRecordRepository,
            IReturnRequestService returnRequestService,
            IRewardPointService rewardPointService,
            ISettingService settingService,
            IShipmentService shipmentService,
            ISpecificationAttributeService specificationAttributeService,
            IStateProvinceService stateProvinceService,
            IStaticCacheManager staticCacheManager,
            ITaxCategoryService taxCategoryService,
            ITopicService topicService,
            MigrationLogService logService,
            MigrationMapService mapService,
            MigrationRedirectService redirectService,
            MigrationRunService runService)
        {
            _addressService = addressService;
            _categoryService = categoryService;
            _countryService = countryService;
            _currencyService = currencyService;
            _customerService = customerService;
            _discountService = discountService;
            _downloadService = downloadService;
            _giftCardService = giftCardService;
            _manufacturerService = manufacturerService;
            _menuService = menuService;
            _dataProvider = dataProvider;
            _orderService = orderService;
            _pictureService = pictureService;
            _productAttributeParser = productAttributeParser;
            _productAttributeService = productAttributeService;
            _productReviewService = productReviewService;
            _productService = productService;
            _addressRepository = addressRepository;
            _categoryRepository = categoryRepository;
            _customerRepository = customerRepository;
            _discountUsageHistoryRepository = discountUsageHistoryRepository;
            _genericAttributeRepository = genericAttributeRepository;
            _giftCardUsageHistoryRepository = giftCardUsageHistoryRepository;
            _localizedPropertyRepository = localizedPropertyRepository;
            _manufacturerRepository = manufacturerRepository;
            _newsLetterSubscriptionRepository = newsLetterSubscriptionRepository;
            _orderRepository = orderRepository;
            _orderItemRepository = orderItemRepository;
            _productRepository = productRepository;
            _relatedProductRepository = relatedProductRepository;
            _shoppingCartItemRepository = shoppingCartItemRepository;
            _storeMappingRepository = storeMappingRepository;
            _urlRecordRepository = urlRecordRepository;
            _returnRequestService = returnRequestService;
            _rewardPointService = rewardPointService;
            _settingService = settingService;
            _shipmentService = shipmentService;
            _specificationAttributeService = specificationAttributeService;
            _stateProvinceService = stateProvinceService;
            _staticCacheManager = staticCacheManager;
            _taxCategoryService = taxCategoryService;
            _topicService = topicService;
            _logService = logService;
            _mapService = mapService;
            _redirectService = redirectService;
            _runService = runService;
        }

        #endregion

        #region Utilities

        protected Task LogAsync(MigrationContext context, MigrationLogLevel level, string message,
            string details = null, MigrationMap map = null) =>
            _logService.LogAsync(context.Settings, context.Run.Id, context.Step.StepType, level, message,
                details, map?.EntityType, map?.SourceKey, map?.NopEntityId ?? 0);

        protected async Task SaveProgressAsync(MigrationContext context)
        {
            await _runService.UpdateStepAsync(context.Step);
            var (cancelRequested, pauseRequested) = await _runService.GetRequestsAsync(context.Run.Id);
            context.Run.CancelRequested = cancelRequested;
            context.Run.PauseRequested = pauseRequested;
            context.Run.HeartbeatUtc = DateTime.UtcNow;
            context.Run.CurrentStepTypeId = context.Step.StepTypeId;
            context.LastHeartbeatUtc = DateTime.UtcNow;
            await _runService.UpdateRunStateAsync(context.Run);
        }

        protected async Task CheckRequestsAsync(MigrationContext context)
        {
            context.CancellationToken.ThrowIfCancellationRequested();
            var (cancelRequested, pauseRequested) = await _runService.GetRequestsAsync(context.Run.Id);
            if (cancelRequested)
                throw new MigrationCancelledException();
            if (pauseRequested)
                throw new MigrationPausedException();
        }

        // Walks the entity maps a run created and inverts each one through undo.
        // afterBatch runs once a batch has been undone, before its maps disappear.
        protected async Task UndoTypesAsync(MigrationContext context, int undoRunId,
            OpenCartEntityType[] entityTypes,
            Func<MigrationMap, Task<UndoAction>> undo,
            Func<Task> afterBatch = null)
        {
            var step = context.Step;
            var afterId = 0;

            while (true)
            {
                await CheckRequestsAsync(context);

                var maps = await _mapService.GetForUndoAsync(undoRunId, context.StoreId, entityTypes, afterId, OpenCartMigrationDefaults.LoadBatchDefault);
                if (!maps.Any())
                    break;

                var undone = new List<int>();

                foreach (var map in maps)
                {
                    context.CancellationToken.ThrowIfCancellationRequested();

                    try
                    {
                        var action = await undo(map);

                        // Kept maps stay in the registry, so a later undo can still sweep them.
                        if (action == UndoAction.Kept)
                            continue;

                        switch (action)
                        {
                            case UndoAction.Deleted: step.Succeeded++; break;
                            case UndoAction.Restored: step.Updated++; break;
                            default: step.Skipped++; break;
                        }

                        undone.Add(map.Id);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException || !context.CancellationToken.IsCancellationRequested)
                    {
                        step.Failed++;
                        _failedMapIds.Add(map.Id);
                        await LogAsync(context, MigrationLogLevel.Error,
                            $"{map.NopEntityName} #{map.NopEntityId} ({map.EntityType} {map.SourceKey}): {ex.Message}",
                            ex.ToString(), map);
                    }

                    step.Processed++;

                    if (DateTime.UtcNow - context.LastHeartbeatUtc > OpenCartMigrationDefaults.HeartbeatInterval)
                        await SaveProgressAsync(context);
                }

                if (afterBatch != null)
                {
                    try
                    {
                        await afterBatch();
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException || !context.CancellationToken.IsCancellationRequested)
                    {
                        step.Failed++;
                        await LogAsync(context, MigrationLogLevel.Error,
                            $"Undoing {string.Join(", ", entityTypes)}: {ex.Message}", ex.ToString());
                    }
                }

                await _mapService.DeleteAsync(undone.ToArray());

                afterId = maps[^1].Id;
                step.Message = $"Undoing {string.Join(", ", entityTypes)}";
                await SaveProgressAsync(context);
            }
        }

        // True when the mapped nopCommerce entity is owned by this plugin and was
        // created by the chosen run, so undoing that run would remove it.
        protected async Task<bool> IsUndoneAsync(int storeId, int undoRunId, OpenCartEntityType[] entityTypes, int nopEntityId)
        {
            if (nopEntityId <= 0)
                return false;

            foreach (var entityType in entityTypes)
            {
                var map = await _mapService.GetByNopIdAsync(storeId, entityType, nopEntityId);
                if (map != null)
                    return map.CreatedByPlugin && (undoRunId == 0 || map.CreatedByRunId == undoRunId);
            }

            return false;
        }

        protected static bool ReadNewsletterFlag(MigrationMap map) =>
            ReadExtraFlag(map, "newsletter");

        protected static bool ReadExtraFlag(MigrationMap map, string name)
        {
            if (string.IsNullOrEmpty(map?.ExtraJson))
                return false;

            try
            {
                return System.Text.Json.Nodes.JsonNode.Parse(map.ExtraJson) is System.Text.Json.Nodes.JsonObject obj &&
                       obj[name] is System.Text.Json.Nodes.JsonValue value &&
                       value.TryGetValue<bool>(out var flag) && flag;
            }
            catch (System.Text.Json.JsonException)
            {
                return false;
            }
        }

        // Returns the order's item quantities to stock.
        protected async Task RestoreStockAsync(Order order)
        {
            var items = await _orderService.GetOrderItemsAsync(order.Id);
            foreach (var item in items)
            {
                var product = await _productService.GetProductByIdAsync(item.ProductId);
                if (product == null || product.Deleted || item.Quantity <= 0)
                    continue;

                var message = $"Restock from order {order.CustomOrderNumber}";
                switch (product.ManageInventoryMethod)
                {
                    case ManageInventoryMethod.ManageStock:
                        if (product.UseMultipleWarehouses)
                        {
                            await _productService.AdjustInventoryAsync(product, item.Quantity, item.AttributesXml, message);
                        }
                        else
                        {
                            product.StockQuantity += item.Quantity;
                            await _productService.UpdateProductAsync(product);
                            await _productService.AddStockQuantityHistoryEntryAsync(product,
                                item.Quantity, product.StockQuantity, product.WarehouseId, message);
                        }
                        break;

                    case ManageInventoryMethod.ManageStockByAttributes:
                        var combination = await _productAttributeParser.FindProductAttributeCombinationAsync(product, item.AttributesXml);
                        if (combination != null)
                        {
                            combination.StockQuantity += item.Quantity;
                            await _productAttributeService.UpdateProductAttributeCombinationAsync(combination);
                            await _productService.AddStockQuantityHistoryEntryAsync(product, item.Quantity,
                                combination.StockQuantity, 0, message, combination.Id);
                        }
                        break;
                }
            }
        }

        // Recomputes review totals for the products whose reviews were touched.
        protected async Task UpdateReviewTotalsAsync()
        {
            var productIds = _reviewedProductIds.ToList();
            _reviewedProductIds.Clear();

            foreach (var productId in productIds)
            {
                var product = await _productService.GetProductByIdAsync(productId);
                if (product != null)
                    await _productReviewService.UpdateProductReviewTotalsAsync(product);
            }
        }

        protected async Task<UndoAction> UndoReturnRequestAsync(MigrationMap map)
        {
            if (!map.CreatedByPlugin)
                return UndoAction.Unlinked;

            var request = await _returnRequestService.GetReturnRequestByIdAsync(map.NopEntityId);
            if (request == null)
                return UndoAction.Unlinked;

            await _returnRequestService.DeleteReturnRequestAsync(request);
            return UndoAction.Deleted;
        }

        protected async Task<UndoAction> UndoReturnListItemAsync(MigrationMap map)
        {
            if (!map.CreatedByPlugin)
                return UndoAction.Unlinked;

            if (map.EntityType == OpenCartEntityType.ReturnAction)
            {
                var returnAction = await _returnRequestService.GetReturnRequestActionByIdAsync(map.NopEntityId);
                if (returnAction == null)
                    return UndoAction.Unlinked;

                await _returnRequestService.DeleteReturnRequestActionAsync(returnAction);
                return UndoAction.Deleted;
            }

            var reason = await _returnRequestService.GetReturnRequestReasonByIdAsync(map.NopEntityId);
            if (reason == null)
                return UndoAction.Unlinked;

            await _returnRequestService.DeleteReturnRequestReasonAsync(reason);
            return UndoAction.Deleted;
        }

        protected Task<UndoAction> UndoOrderOrShipmentAsync(MigrationMap map, bool hardDelete)
        {
            if (!string.Equals(map.NopEntityName, nameof(Shipment), StringComparison.Ordinal))
                return UndoOrderAsync(map, hardDelete);

            return UndoShipmentAsync(map, hardDelete);
        }

        protected async Task<UndoAction> UndoGiftCardAsync(MigrationMap map)
        {
            if (!map.CreatedByPlugin)
                return UndoAction.Unlinked;

            var giftCard = await _giftCardService.GetGiftCardByIdAsync(map.NopEntityId);
            if (giftCard == null)
                return UndoAction.Unlinked;

            await _giftCardService.DeleteGiftCardAsync(giftCard);
            return UndoAction.Deleted;
        }

        #endregion
    }
}
