/*
 * Serves the product finder and comparison pages. It returns the comparison view, partial views of
 * product cards grouped by subcategory, and JSON endpoints for filter options, comparison values
 * and chart data. Filter option endpoints read active filter configurations straight from the
 * database context and narrow them in memory, while product data comes through repositories. Card
 * endpoints build one card per product and flag it with IsMatch instead of dropping it, then group
 * the cards by subcategory with a trailing "Other Products" group. Missing measurements stored as
 * -9999.00 become "N/A" or null before they reach the client.
 */
using PelvoTro.DataAccess;
using PelvoTro.DataAccess.Repositories;
using PelvoTro.Helpers;
using PelvoTro.Models;
using PelvoTro.Models.Enums;
using PelvoTro.Models.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics;
using System.Text.Json;

namespace PelvoTro.Controllers
{
    /// <summary>
    /// Each action returns a Razor view, the _ProductCardsPartial or _ProductSelectionModal
    /// partial, or JSON. Every action except Index, Privacy, ProductComparison and Error catches
    /// all exceptions, logs them and returns an empty or success=false payload, so a failure still
    /// produces a response of the expected kind.
    /// </summary>
    public class HomeController : Controller
    {
        private readonly ILogger<HomeController> _logger;
        private readonly IProductRepository _productRepository;
        private readonly IChartService _chartService;
        private readonly ICategoryRepository _categoryRepository;
        private readonly ISubcategoryRepository _subcategoryRepository;
        private readonly IFilterConfigurationRepository _filterConfigurationRepository;
        /// <summary>
        /// The context is queried directly for FilterConfigurations and Products, alongside the
        /// repositories that serve the other reads.
        /// </summary>
        private readonly PelvoTroContext _context;
        public HomeController(
        ILogger<HomeController> logger,
        IProductRepository productRepository,
        IChartService chartService,
        ICategoryRepository categoryRepository,
        ISubcategoryRepository subcategoryRepository,
        IFilterConfigurationRepository filterConfigurationRepository,
        PelvoTroContext context)
        {
            _logger = logger;
            _productRepository = productRepository;
            _chartService = chartService;
            _categoryRepository = categoryRepository;
            _subcategoryRepository = subcategoryRepository;
            _filterConfigurationRepository = filterConfigurationRepository;
            _context = context;
        }

        public IActionResult Index()
        {
            return View();
        }


        public IActionResult Privacy()
        {
            return View();
        }

        public async Task<IActionResult> ProductComparison(string? @ref = null)
        {
            // Store ref parameter in session if provided
            if (Request.Query.ContainsKey("ref"))
            {
                HttpContext.Session.SetRefParameter(@ref);
            }
            else
            {
                HttpContext.Session.ClearRefParameter();
            }

            // No product names are passed, so LoadComparisonView asks the repository with an empty
            // list.
            return await LoadComparisonView();
        }

        /// <summary>
        /// Builds the whole comparison page state in ViewBag: the products and their PSD chart, the
        /// active categories, and one option list per filter enum. Each option list holds every
        /// enum member, ordered by numeric value. Enabled is true only when at least one active
        /// FilterConfiguration uses that value, so members that no configuration uses are still
        /// listed but disabled.
        /// </summary>
        private async Task<IActionResult> LoadComparisonView(List<string>? productNames = null)
        {
            var products = await _productRepository.GetSelectedProductsAsync(productNames ?? new List<string>());

            // The chart JSON and the four axis bounds put in ViewBag below come from this one
            // result, so the bounds always describe the same product set as the chart data.
            var chartResult = _chartService.BuildPsdChartData(products);

            // Load dynamic filter data
            var categories = await _categoryRepository.GetActiveCategoriesAsync();
            
            // Get active filter configurations
            var filterConfigurations = await _context.FilterConfigurations
                .Where(fc => fc.IsActive)
                .ToListAsync();

            // Get dynamic route options
            var routeOptions = Enum.GetValues(typeof(ExtensionFilterRouteOfAdministration))
                .Cast<ExtensionFilterRouteOfAdministration>()
                .Select(r => new {
                    Value = (int)r,
                    Text = r.GetDescription(),
                    EnumValue = r,
                    Enabled = filterConfigurations.Any(fc => fc.RouteOfAdministration == (int)r)
                })
                .OrderBy(r => r.Value)
                .ToList();

            // Get dynamic application options
            var applicationOptions = Enum.GetValues(typeof(ExtensionFilterApplication))
                .Cast<ExtensionFilterApplication>()
                .Select(a => new {
                    Value = (int)a,
                    Text = a.GetDescription(),
                    EnumValue = a,
                    Enabled = filterConfigurations.Any(fc => fc.Application == (int)a)
                })
                .OrderBy(a => a.Value)
                .ToList();

            // Get dynamic process options
            var processOptions = Enum.GetValues(typeof(ExtensionFilterProcess))
                .Cast<ExtensionFilterProcess>()
                .Select(p => new {
                    Value = (int)p,
                    Text = p.GetDescription(),
                    EnumValue = p,
                    IsContinuousManufacturing = p.IsContinuousManufacturing(),
                    BaseProcessName = p.GetBaseProcessName(),
                    Enabled = filterConfigurations.Any(fc => fc.Process == (int)p)
                })
                .OrderBy(p => p.Value)
                .ToList();

            // Add dynamic data to ViewBag
            ViewBag.ChartData = chartResult.ChartDataJson;
            ViewBag.Products = products;
            ViewBag.XMin = chartResult.XMin;
            ViewBag.XMax = chartResult.XMax;
            ViewBag.YMin = chartResult.YMin;
            ViewBag.YMax = chartResult.YMax;
            ViewBag.Categories = categories;
            ViewBag.RouteOptions = routeOptions;
            ViewBag.ApplicationOptions = applicationOptions;
            ViewBag.ProcessOptions = processOptions;
            // This is read only after ProductComparison has set or cleared the session value, so
            // it reflects the ref handling of the current request.
            ViewBag.RefParameter = HttpContext.GetRefParameter();
            return View();
        }

        // Action to get application and process options filtered by the selected route, application and process
        [HttpGet]
        public async Task<IActionResult> GetFilteredOptionsByRoute(int? routeOfAdministration, int? application, int? process)
        {
            // Answers which applications and processes stay possible once a route is chosen,
            // optionally with an application and a process as well. A configuration row survives
            // only if it equals every non-null parameter. The response lists the distinct
            // applications and processes of the surviving rows and says whether any surviving row
            // enables each of the four measurements.
            try
            {
                // Get filter configurations from database
                var filterConfigurations = await _context.FilterConfigurations
                    .Where(fc => fc.IsActive)
                    .ToListAsync();

                // The active rows are already loaded into a list, so AsQueryable only wraps that
                // list and the Where calls below run in memory, not in SQL.
                var filteredConfigs = filterConfigurations.AsQueryable();

                // Filter by selected options
                if (routeOfAdministration != null)
                    filteredConfigs = filteredConfigs.Where(fc => fc.RouteOfAdministration == routeOfAdministration);
                if (application != null)
                    filteredConfigs = filteredConfigs.Where(fc => fc.Application == application);
                if (process != null)
                    filteredConfigs = filteredConfigs.Where(fc => fc.Process == process);

                // Example: with routeOfAdministration=2 and process=5, only active rows with route
                // 2 and process 5 remain. If those rows carry applications 1 and 4,
                // applicationOptions holds exactly those two, and processOptions holds at most
                // process 5. A passed application or process therefore also restricts its own
                // list.
                var filtered = filteredConfigs.ToList();

                // Get allowed options based on database filter configurations
                var allowedApplicationValues = filtered.Select(fc => fc.Application).Distinct().ToList();
                // The option lists below are driven by the enum. A stored value with no matching
                // enum member is dropped, and the order follows the enum's numeric values rather
                // than the order of the rows.
                var allowedProcessValues = filtered.Select(fc => fc.Process).Distinct().ToList();

                // Check which measurement filters are available
                var laserDiffraction = filtered.Any(fc => fc.LaserDiffraction);
                var bulkDensity = filtered.Any(fc => fc.BulkDensity);
                var powderFlow = filtered.Any(fc => fc.PowderFlow);
                // Each flag is true when at least one surviving row enables it. When no row
                // survives, all four flags are false and both option lists are empty.
                var compaction = filtered.Any(fc => fc.Compaction);

                // Build filtered options based on database allowed values
                var applicationOptions = Enum.GetValues(typeof(ExtensionFilterApplication))
                    .Cast<ExtensionFilterApplication>()
                    .Where(a => allowedApplicationValues.Contains((int)a))
                    .Select(a => new {
                        value = (int)a,
                        text = a.GetDescription(),
                        enumValue = a.ToString()
                    })
                    .OrderBy(a => a.value)
                    .ToList();

                // Process options carry two more fields than application options,
                // IsContinuousManufacturing and the base process name, both computed by the enum's
                // extension helpers.
                var processOptions = Enum.GetValues(typeof(ExtensionFilterProcess))
                    .Cast<ExtensionFilterProcess>()
                    .Where(p => allowedProcessValues.Contains((int)p))
                    .Select(p => new {
                        value = (int)p,
                        text = p.GetDescription(),
                        enumValue = p.ToString(),
                        isContinuousManufacturing = p.IsContinuousManufacturing(),
                        baseProcessName = p.GetBaseProcessName()
                    })
                    .OrderBy(p => p.value)
                    .ToList();

                // The error branch below returns the same keys with empty lists and false flags,
                // so the response shape does not change when loading fails.
                return Json(new
                {
                    applicationOptions = applicationOptions,
                    processOptions = processOptions,
                    laserDiffraction = laserDiffraction,
                    bulkDensity = bulkDensity,
                    powderFlow = powderFlow,
                    compaction = compaction
                });
            }
            catch (Exception ex)
            {
                // The exception is logged here and not rethrown; the caller sees only the empty
                // payload.
                _logger.LogError(ex, "Error getting filtered options by route");
                return Json(new
                {
                    applicationOptions = new List<object>(),
                    processOptions = new List<object>(),
                    laserDiffraction = false,
                    bulkDensity = false,
                    powderFlow = false,
                    compaction = false
                });
            }
        }

        // Action to get route and process options filtered by the selected application, route and process
        [HttpGet]
        public async Task<IActionResult> GetFilteredOptionsByApplication(int? application, int? routeOfAdministration, int? process)
        {
            // Same algorithm as GetFilteredOptionsByRoute with the roles swapped. The selected
            // application, route and process all narrow the active rows, and the distinct routes
            // and processes of the surviving rows are returned together with the four measurement
            // flags.
            try
            {
                // Get filter configurations from database
                var filterConfigurations = await _context.FilterConfigurations
                    .Where(fc => fc.IsActive)
                    .ToListAsync();

                // As in the route variant, this filters the in-memory list of active rows, and
                // each non-null parameter adds one equality condition.
                var filteredConfigs = filterConfigurations.AsQueryable();

                // Filter by selected options
                if (application != null)
                    filteredConfigs = filteredConfigs.Where(fc => fc.Application == application);
                if (routeOfAdministration != null)
                    filteredConfigs = filteredConfigs.Where(fc => fc.RouteOfAdministration == routeOfAdministration);
                if (process != null)
                    filteredConfigs = filteredConfigs.Where(fc => fc.Process == process);

                var filtered = filteredConfigs.ToList();

                // Get allowed options based on database filter configurations
                var allowedRouteValues = filtered.Select(fc => fc.RouteOfAdministration).Distinct().ToList();
                // Example: application=3 alone keeps every active row with application 3. If two
                // of those rows share process 5, Distinct collapses them into a single process
                // option.
                var allowedProcessValues = filtered.Select(fc => fc.Process).Distinct().ToList();

                // Check which measurement filters are available
                var laserDiffraction = filtered.Any(fc => fc.LaserDiffraction);
                var bulkDensity = filtered.Any(fc => fc.BulkDensity);
                var powderFlow = filtered.Any(fc => fc.PowderFlow);
                // Each flag is true if any remaining row enables that measurement, and all four
                // are false when nothing remains.
                var compaction = filtered.Any(fc => fc.Compaction);

                // Build filtered options based on database allowed values
                var routeOptions = Enum.GetValues(typeof(ExtensionFilterRouteOfAdministration))
                    .Cast<ExtensionFilterRouteOfAdministration>()
                    .Where(r => allowedRouteValues.Contains((int)r))
                    .Select(r => new {
                        value = (int)r,
                        text = r.GetDescription(),
                        enumValue = r.ToString()
                    })
                    .OrderBy(r => r.value)
                    .ToList();

                // Only enum members whose numeric value appears among the surviving rows are
                // emitted, ordered by that value.
                var processOptions = Enum.GetValues(typeof(ExtensionFilterProcess))
                    .Cast<ExtensionFilterProcess>()
                    .Where(p => allowedProcessValues.Contains((int)p))
                    .Select(p => new {
                        value = (int)p,
                        text = p.GetDescription(),
                        enumValue = p.ToString(),
                        isContinuousManufacturing = p.IsContinuousManufacturing(),
                        baseProcessName = p.GetBaseProcessName()
                    })
                    .OrderBy(p => p.value)
                    .ToList();

                // The keys here are routeOptions and processOptions, unlike the route variant's
                // applicationOptions and processOptions. The error branch mirrors these keys.
                return Json(new
                {
                    routeOptions = routeOptions,
                    processOptions = processOptions,
                    laserDiffraction = laserDiffraction,
                    bulkDensity = bulkDensity,
                    powderFlow = powderFlow,
                    compaction = compaction
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting filtered options by application");
                return Json(new
                {
                    routeOptions = new List<object>(),
                    processOptions = new List<object>(),
                    laserDiffraction = false,
                    bulkDensity = false,
                    powderFlow = false,
                    compaction = false
                });
            }
        }

        // Action to get route and application options filtered by the selected process, route and application
        [HttpGet]
        public async Task<IActionResult> GetFilteredOptionsByProcess(int? process, int? routeOfAdministration, int? application)
        {
            // Same algorithm once more, keyed on the process. The selected process, route and
            // application narrow the active rows, and the distinct routes and applications of the
            // surviving rows are returned together with the four measurement flags.
            try
            {
                // Get filter configurations from database
                var filterConfigurations = await _context.FilterConfigurations
                    .Where(fc => fc.IsActive)
                    .ToListAsync();

                var filteredConfigs = filterConfigurations.AsQueryable();

                // Filter by selected options
                if (process != null)
                    filteredConfigs = filteredConfigs.Where(fc => fc.Process == process);
                if (routeOfAdministration != null)
                    filteredConfigs = filteredConfigs.Where(fc => fc.RouteOfAdministration == routeOfAdministration);
                if (application != null)
                    filteredConfigs = filteredConfigs.Where(fc => fc.Application == application);

                var filtered = filteredConfigs.ToList();

                // Get allowed options based on database filter configurations
                var allowedRouteValues = filtered.Select(fc => fc.RouteOfAdministration).Distinct().ToList();
                // Example: process=5 with route=2 keeps rows that have both values. The
                // applications of those rows become the only entries of applicationOptions.
                var allowedApplicationValues = filtered.Select(fc => fc.Application).Distinct().ToList();

                // Check which measurement filters are available
                var laserDiffraction = filtered.Any(fc => fc.LaserDiffraction);
                var bulkDensity = filtered.Any(fc => fc.BulkDensity);
                var powderFlow = filtered.Any(fc => fc.PowderFlow);
                var compaction = filtered.Any(fc => fc.Compaction);

                // Build filtered options based on database allowed values
                var routeOptions = Enum.GetValues(typeof(ExtensionFilterRouteOfAdministration))
                    .Cast<ExtensionFilterRouteOfAdministration>()
                    .Where(r => allowedRouteValues.Contains((int)r))
                    .Select(r => new {
                        value = (int)r,
                        text = r.GetDescription(),
                        enumValue = r.ToString()
                    })
                    .OrderBy(r => r.value)
                    .ToList();

                // Application options have no extra fields. Route and application lists are both
                // empty when no active row matches the given combination.
                var applicationOptions = Enum.GetValues(typeof(ExtensionFilterApplication))
                    .Cast<ExtensionFilterApplication>()
                    .Where(a => allowedApplicationValues.Contains((int)a))
                    .Select(a => new {
                        value = (int)a,
                        text = a.GetDescription(),
                        enumValue = a.ToString()
                    })
                    .OrderBy(a => a.value)
                    .ToList();

                // The keys here are routeOptions and applicationOptions. The error branch below
                // returns the same keys with empty lists and false flags.
                return Json(new
                {
                    routeOptions = routeOptions,
                    applicationOptions = applicationOptions,
                    laserDiffraction = laserDiffraction,
                    bulkDensity = bulkDensity,
                    powderFlow = powderFlow,
                    compaction = compaction
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting filtered options by process");
                return Json(new
                {
                    routeOptions = new List<object>(),
                    applicationOptions = new List<object>(),
                    laserDiffraction = false,
                    bulkDensity = false,
                    powderFlow = false,
                    compaction = false
                });
            }
        }

        /// <summary>
        /// Renders the cards of one category. Every product the repository returns for the category
        /// is shown. The application and batch/continuous filters only set IsMatch and
        /// HasMatchingProducts; they never remove a card. Groups follow the category's
        /// subcategories, ordered by SubcategoryOrder and then name, followed by an optional Other
        /// Products group.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> LoadProductCards(Guid? categoryId, [FromQuery] List<int>? applicationTypeIds, string? batchOrContinuous)
        {
            try
            {
                // A missing category, or one that is not among the active categories, renders an
                // empty model instead of an error.
                if (!categoryId.HasValue)
                {
                    return PartialView("_ProductCardsPartial", new ProductCardsViewModel());
                }

                // Get category
                var categories = await _categoryRepository.GetActiveCategoriesAsync();
                var category = categories.FirstOrDefault(c => c.CategoryId == categoryId.Value);
                if (category == null)
                {
                    return PartialView("_ProductCardsPartial", new ProductCardsViewModel());
                }

                // Create category lookup by ID for efficient matching
                var categoryLookup = categories.ToDictionary(c => c.CategoryId.ToString(), c => c.CategoryName, StringComparer.OrdinalIgnoreCase);

                // Prepare application filter (IDs only); client may send [-1] to mean "no filter"
                // Negative ids are dropped, so the client's [-1] or any all-negative list leaves
                // the filter off, as does a missing or empty list.
                var applicationIdsList = applicationTypeIds?
                    .Where(id => id >= 0)
                    .Distinct()
                    .ToList() ?? new List<int>();
                // The ids are compared as strings because ProductFinderIconFilterProcess holds
                // text values, and the set ignores case. Example: applicationTypeIds=[3,-1,3,5]
                // becomes [3,5], so a product needs both "3" and "5" in that field to match.
                var applicationIdStrings = new HashSet<string>(applicationIdsList.Select(id => id.ToString()), StringComparer.OrdinalIgnoreCase);
                bool hasApplicationFilter = applicationIdsList.Count > 0;

                // Determine ProcessType filter from batchOrContinuous
                // Client supplies values like "batch" or "continuous" or "none". No fallback to application.
                ProcessType? processTypeFilter = null;
                // Blank input means no process type filter. Any other text is trimmed first, and
                // "none" in any letter case also leaves the filter off.
                var normalizedPt = string.IsNullOrWhiteSpace(batchOrContinuous) ? null : batchOrContinuous.Trim();
                if (!string.IsNullOrEmpty(normalizedPt) && !string.Equals(normalizedPt, "none", StringComparison.OrdinalIgnoreCase))
                {
                    // Accept both enum-like strings (Batch, ContinuousManufacturing) and friendly strings (batch, continuous)
                    if (Enum.TryParse<ProcessType>(normalizedPt, ignoreCase: true, out var pt))
                    {
                        // Enum.TryParse also succeeds on numeric text, including numbers that name
                        // no member. For example, "7" yields (ProcessType)7, which
                        // MatchesProcessTypeFilter then treats as matching no product.
                        processTypeFilter = pt;
                    }
                    else
                    {
                        // Text that is not a member name, such as "continuous", is passed to
                        // ProcessTypeHelper.FromString, and its result becomes the filter.
                        processTypeFilter = ProcessTypeHelper.FromString(normalizedPt);
                    }
                }

                // Get filtered products directly from repository
                var products = await _productRepository.GetFilteredProductsAsync(categoryId, null, null);
                // The products are materialized once because the list is scanned again for each
                // subcategory and once more for Other Products.
                var productsList = products.ToList();
                
                // Get subcategories of the category
                var (subcategories, productsBySubcategory) = await _subcategoryRepository.GetSubcategoriesWithProductsAsync(categoryId.Value);

                // A product matches the application filter when it carries every selected application
                bool MatchesApplicationFilter(DataAccess.Entity.Product product)
                {
                    if (!hasApplicationFilter) return true;
                    // When a filter is set, a product with no icon filter values can never match.
                    if (product.ProductFinderIconFilterProcess == null || product.ProductFinderIconFilterProcess.Length == 0) return false;
                    // Every selected id must be present, ignoring case. A product with
                    // ["3","5","7"] matches the filter [3,5], while a product with only ["3"] does
                    // not.
                    return applicationIdStrings.All(id => product.ProductFinderIconFilterProcess.Contains(id, StringComparer.OrdinalIgnoreCase));
                }

                // A product matches the process type filter when its batch/continuous codes contain the selected code
                bool MatchesProcessTypeFilter(DataAccess.Entity.Product product)
                {
                    if (!processTypeFilter.HasValue) return true;
                    var processCode = (int)processTypeFilter.Value;
                    // Only codes 0, 1 and 2 can ever match. Any other numeric enum value marks
                    // every product as a non-match rather than switching the filter off.
                    if (processCode < 0 || processCode > 2) return false;
                    if (string.IsNullOrWhiteSpace(product.ProductFinderBatchOrContinuous)) return false;
                    var expectedCode = processCode.ToString();
                    // Example: " 0, 2 " splits into "0" and "2" after trimming, so code 2 matches
                    // and code 1 does not. Empty entries, as in "0,,2", are dropped by
                    // RemoveEmptyEntries.
                    var parts = product.ProductFinderBatchOrContinuous.Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(v => v.Trim())
                        .ToList();
                    return parts.Contains(expectedCode, StringComparer.OrdinalIgnoreCase);
                }

                var viewModel = new ProductCardsViewModel
                {
                    CategoryId = categoryId.Value,
                    CategoryName = category.CategoryName,
                    SubcategoryGroups = new List<SubcategoryGroupViewModel>()
                };

                // Create subcategory groups with products
                foreach (var subcategory in subcategories.OrderBy(s => s.SubcategoryOrder).ThenBy(s => s.SubcategoryName))
                {
                    // The group is created before its products are known; whether it is kept
                    // depends on the checks further down.
                    var group = new SubcategoryGroupViewModel
                    {
                        SubcategoryId = subcategory.SubcategoryId,
                        SubcategoryName = subcategory.SubcategoryName,
                        SubcategoryOrder = subcategory.SubcategoryOrder,
                        Products = new List<ProductCardViewModel>()
                    };

                    // A product joins this group when its subcategory values contain this
                    // subcategory's Guid in string form, so a product listed under several
                    // subcategories becomes a card in each of them. Facets are rounded for display
                    // only: sizes to whole numbers, density and Hausner ratio to two places, with
                    // Math.Round's default midpoint-to-even rule (12.5 gives 12, 13.5 gives 14).
                    // IsMatch still uses the unrounded entity values.
                    var subcatProducts = productsList
                        .Where(p => p.ProductFinderSubcategory != null && p.ProductFinderSubcategory.Contains(subcategory.SubcategoryId.ToString()))
                        .Select(p => new ProductCardViewModel
                        {
                            ProductId = p.ProductId,
                            ProductName = p.ProductName,
                            ProductDisplayName = p.ProductDisplayName,
                            Image = p.Image,
                            ProductFinderCategory = !string.IsNullOrEmpty(p.ProductFinderCategory) && categoryLookup.ContainsKey(p.ProductFinderCategory)
                                ? categoryLookup[p.ProductFinderCategory]
                                : p.ProductFinderCategory,
                            Subtitle = p.Subtitle,
                            ProductFinderIconFilterProcess = p.ProductFinderIconFilterProcess,
                            X10Facet = p.X10Facet.HasValue ? Math.Round(p.X10Facet.Value, 0) : null,
                            X50Facet = p.X50Facet.HasValue ? Math.Round(p.X50Facet.Value, 0) : null,
                            X90Facet = p.X90Facet.HasValue ? Math.Round(p.X90Facet.Value, 0) : null,
                            BulkDensityFacet = p.BulkDensityFacet.HasValue ? Math.Round(p.BulkDensityFacet.Value, 2) : null,
                            HausnerRatioFacet = p.HausnerRatioFacet.HasValue ? Math.Round(p.HausnerRatioFacet.Value, 2) : null,
                            ProductOrder = p.ProductOrder,
                            IsMatch = MatchesApplicationFilter(p) && MatchesProcessTypeFilter(p)
                        })
                        .OrderBy(p => p.ProductOrder)
                        .ThenBy(p => p.ProductDisplayName ?? p.ProductName)
                        .ToList();

                    // The Customization subcategory gets no product cards
                    if (!subcategory.SubcategoryName.Equals("Customization", StringComparison.OrdinalIgnoreCase))
                    {
                        // For the Customization subcategory this assignment is skipped, so its
                        // group keeps the empty list it was created with, and the Any check below
                        // leaves it out.
                        group.Products = subcatProducts;
                        // The group is flagged when at least one of its cards matches, even though
                        // cards that do not match remain in it.
                        group.HasMatchingProducts = subcatProducts.Any(p => p.IsMatch);
                    }

                    // Exclude groups with no products so empty spaces are not rendered
                    if (group.Products.Any())
                    {
                        // Only groups with at least one card are added, so the order of the added
                        // groups is the SubcategoryOrder-then-name order of the loop.
                        viewModel.SubcategoryGroups.Add(group);
                    }
                }

                // Add "Other Products" group for products without subcategories
                var otherProducts = productsList
                    .Where(p => p.ProductFinderSubcategory == null || !p.ProductFinderSubcategory.Any()
                        || !subcategories.Any(s => p.ProductFinderSubcategory.Contains(s.SubcategoryId.ToString())))
                    .Select(p => new ProductCardViewModel
                    {
                        ProductId = p.ProductId,
                        ProductName = p.ProductName,
                        ProductDisplayName = p.ProductDisplayName,
                        Image = p.Image,
                        ProductFinderCategory = !string.IsNullOrEmpty(p.ProductFinderCategory) && categoryLookup.ContainsKey(p.ProductFinderCategory)
                            ? categoryLookup[p.ProductFinderCategory]
                            : p.ProductFinderCategory,
                        Subtitle = p.Subtitle,
                        ProductFinderIconFilterProcess = p.ProductFinderIconFilterProcess,
                        X10Facet = p.X10Facet.HasValue ? Math.Round(p.X10Facet.Value, 0) : null,
                        X50Facet = p.X50Facet.HasValue ? Math.Round(p.X50Facet.Value, 0) : null,
                        X90Facet = p.X90Facet.HasValue ? Math.Round(p.X90Facet.Value, 0) : null,
                        BulkDensityFacet = p.BulkDensityFacet.HasValue ? Math.Round(p.BulkDensityFacet.Value, 2) : null,
                        HausnerRatioFacet = p.HausnerRatioFacet.HasValue ? Math.Round(p.HausnerRatioFacet.Value, 2) : null,
                        ProductOrder = p.ProductOrder,
                        IsMatch = MatchesApplicationFilter(p) && MatchesProcessTypeFilter(p)
                    })
                    .OrderBy(p => p.ProductOrder)
                    .ThenBy(p => p.ProductDisplayName ?? p.ProductName)
                    .ToList();

                // Other Products collects cards whose subcategory values are null, empty, or name
                // none of this category's subcategories. A product listed only under Customization
                // still names a listed subcategory, so it appears neither there nor here. The
                // group uses Guid.Empty and int.MaxValue as its id and order and is always
                // appended last.
                if (otherProducts.Any())
                {
                    viewModel.SubcategoryGroups.Add(new SubcategoryGroupViewModel
                    {
                        SubcategoryId = Guid.Empty,
                        SubcategoryName = "Other Products",
                        SubcategoryOrder = int.MaxValue,
                        Products = otherProducts,
                        HasMatchingProducts = otherProducts.Any(p => p.IsMatch)
                    });
                }

                // The view model always carries the category id and name here, even when every
                // group was left out and the list is empty.
                return PartialView("_ProductCardsPartial", viewModel);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading product cards for category {CategoryId}", categoryId);
                // A failure renders the same partial with an empty model, so the page receives
                // markup rather than an error status.
                return PartialView("_ProductCardsPartial", new ProductCardsViewModel());
            }
        }

        /// <summary>
        /// Returns display-ready values for at most the first six ids, in the order they were sent;
        /// any later ids are ignored. A missing or empty list returns success with no products.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetProductComparisonData([FromQuery] List<Guid> productIds)
        {
            try
            {
                if (productIds == null || !productIds.Any())
                {
                    return Json(new { success = true, products = new List<object>() });
                }

                // Measurements are formatted on the server. FormatProductValue turns 0.456 with
                // "F2" and "g/ml" into "0.46 g/ml", and turns null or -9999.00 into "N/A". The
                // nitrate key is filled from NitriteFacet through the string formatter, a null
                // image falls back to a fixed placeholder path, and ffc and tts stay numeric or
                // null.
                var products = await _productRepository.GetProductsByIdsAsync(productIds.Take(6).ToList());
                
                // Format all values before rendering for chart
                var formattedProducts = products.Select(p => new
                {
                    productId = p.ProductId,
                    productName = p.ProductName,
                    productDisplayName = p.ProductDisplayName ?? p.ProductName,
                    image = p.Image ?? "/images/product-zoom-img.png",
                    bulkDensity = FormatProductValue(p.BulkDensityFacet, "F2", "g/ml"),
                    tappedDensity = FormatProductValue(p.TappedDensityFacet, "F2", "g/ml"),
                    hausnerRatio = FormatProductValue(p.HausnerRatioFacet, "F2", null),
                    kf = FormatProductValue(p.KfFacet, "F1", "%(w/w)"),
                    nitrate = FormatProductStringValue(p.NitriteFacet),
                    x10 = FormatProductValue(p.X10Facet, "F0", "µm"),
                    x50 = FormatProductValue(p.X50Facet, "F0", "µm"),
                    x90 = FormatProductValue(p.X90Facet, "F0", "µm"),
                    ffc = p.FfcFacet.HasValue && p.FfcFacet.Value != -9999.00m ? (decimal?)p.FfcFacet.Value : null,
                    tts = p.TtsFacet.HasValue && p.TtsFacet.Value != -9999.00m ? (decimal?)p.TtsFacet.Value : null
                }).ToList();

                // Products the repository does not return for the given ids are simply absent from
                // the list; no per-id error is reported.
                return Json(new { success = true, products = formattedProducts });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading product comparison data");
                return Json(new { success = false, message = "Error loading comparison data" });
            }
        }

        // PSD chart data sent as JSON
        [HttpGet]
        public async Task<IActionResult> GetPsdChartData([FromQuery] List<Guid> productIds)
        {
            try
            {
                // An empty selection returns success with an empty series and fixed axes (x from
                // 0.1 to 1000, y from 0 to 100). The error branch below returns the same axes, so
                // the client always receives a drawable frame.
                if (productIds == null || !productIds.Any())
                    {
                        // Return a safe default so client charts don't break when no products are selected
                        return Json(new {
                            success = true,
                            chartData = new List<object>(),
                            xMin = 0.1,
                            xMax = 1000,
                            yMin = 0,
                            yMax = 100
                        });
                    }

                // The same six-id cap as the comparison data applies, so the chart and the
                // comparison table cover the same products.
                var products = await _productRepository.GetProductsByIdsAsync(productIds.Take(6).ToList());

                // Gets the PSD data for the chart.
                var chartResult = _chartService.BuildPsdChartData(products);

                // ChartDataJson is a JSON string. Parsing it into an object graph lets it be sent
                // as nested JSON instead of one quoted string, and a literal null falls back to an
                // empty list.
                var chartDataObj = JsonSerializer.Deserialize<object>(chartResult.ChartDataJson);
                // The products array pairs each id with a name and a display name, falling back
                // from display name to name to an empty string.
                return Json(new
                {
                    success = true,
                    chartData = chartDataObj ?? new List<object>(),
                    xMin = chartResult.XMin,
                    xMax = chartResult.XMax,
                    yMin = chartResult.YMin,
                    yMax = chartResult.YMax,
                    products = products.Select(p => new { id = p.ProductId, name = p.ProductName ?? string.Empty, displayName = p.ProductDisplayName ?? p.ProductName ?? string.Empty }).ToList()
                });
            }
            catch (Exception ex)
            {
                // The error payload repeats the default axes next to success=false, so the chart
                // can still be drawn empty.
                _logger.LogError(ex, "Error loading PSD chart data");
                return Json(new { success = false, message = "Error loading chart data", chartData = new List<object>(), xMin = 0.1, xMax = 1000, yMin = 0, yMax = 100 });
            }
        }

        [HttpGet]
        public async Task<IActionResult> GetProductSelectionModalData([FromQuery] List<Guid>? productIds)
        {
            try
            {
                // An empty or missing id list renders the modal with an empty list instead of
                // querying the repository.
                if (productIds == null || !productIds.Any())
                {
                    return PartialView("_ProductSelectionModal", new List<object>());
                }

                // Unlike the comparison and chart endpoints, this one does not cap the number of
                // ids.
                var products = await _productRepository.GetProductsByIdsAsync(productIds);
                var categories = await _categoryRepository.GetActiveCategoriesAsync();
                var subcategories = await _subcategoryRepository.GetSubcategoriesInfo();

                // Both lookups are keyed by the Guid's string form and ignore case. ToDictionary
                // throws on a duplicate key, and the catch below would then render an empty modal.
                var categoryLookup = categories.ToDictionary(c => c.CategoryId.ToString(), c => new { c.CategoryId, c.CategoryName }, StringComparer.OrdinalIgnoreCase);
                var subcategoryLookup = subcategories.ToDictionary(s => s.SubcategoryId.ToString(), s => new { s.SubcategoryId, s.SubcategoryName }, StringComparer.OrdinalIgnoreCase);

                // Category is null when the product's category id is blank or not active.
                // Subcategory is the name of the first of the product's subcategory ids found in
                // the lookup, with unknown ids skipped, and null when none is known.
                var viewModel = products.Select(p => new {
                    ProductId = p.ProductId,
                    ProductName = p.ProductName,
                    ProductDisplayName = p.ProductDisplayName ?? p.ProductName,
                    ProductFinderSubcategory = p.ProductFinderSubcategory,
                    ProductFinderAdministration = p.ProductFinderAdministration,
                    ProductFinderCategory = p.ProductFinderCategory,
                    Subtitle = p.Subtitle,
                    Category = !string.IsNullOrEmpty(p.ProductFinderCategory) && categoryLookup.ContainsKey(p.ProductFinderCategory!) ? 
                        new { id = categoryLookup[p.ProductFinderCategory!].CategoryId, name = categoryLookup[p.ProductFinderCategory!].CategoryName } : 
                        null,
                    Subcategory = p.ProductFinderSubcategory != null && p.ProductFinderSubcategory.Any() ?
                        p.ProductFinderSubcategory.Where(subId => subcategoryLookup.ContainsKey(subId)).Select(subId => subcategoryLookup[subId].SubcategoryName).FirstOrDefault() :
                        null
                }).ToList();

                return PartialView("_ProductSelectionModal", viewModel);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading product selection modal data");
                return PartialView("_ProductSelectionModal", new List<object>());
            }
        }

        [HttpGet]
        public async Task<IActionResult> GetProductSelectionModalDataJson([FromQuery] List<Guid>? productIds)
        {
            try
            {
                // The ref value is read before the empty-list check, so every response, including
                // the empty one, carries it.
                var refParameter = HttpContext.GetRefParameter();
                
                if (productIds == null || !productIds.Any())
                {
                    return Json(new { success = true, products = new List<object>(), refParameter = refParameter });
                }

                var products = await _productRepository.GetProductsByIdsAsync(productIds);
                var categories = await _categoryRepository.GetActiveCategoriesAsync();
                var subcategories = await _subcategoryRepository.GetSubcategoriesInfo();

                // Only the category name is needed here, so this lookup maps the id string
                // straight to the name, ignoring case, as in the partial variant.
                var categoryLookup = categories.ToDictionary(c => c.CategoryId.ToString(), c => c.CategoryName, StringComparer.OrdinalIgnoreCase);
                var subcategoryLookup = subcategories.ToDictionary(s => s.SubcategoryId.ToString(), s => new { s.SubcategoryId, s.SubcategoryName }, StringComparer.OrdinalIgnoreCase);

                // The fields match the partial variant in camelCase, with categoryName and
                // subcategoryName flattened to strings. productimportguid and salesforceid are
                // passed through unchanged under those exact keys.
                var viewModel = products.Select(p => new {
                    productId = p.ProductId,
                    productName = p.ProductName,
                    productDisplayName = p.ProductDisplayName ?? p.ProductName,
                    productFinderSubcategory = p.ProductFinderSubcategory,
                    productFinderAdministration = p.ProductFinderAdministration,
                    productFinderCategory = p.ProductFinderCategory,
                    subtitle = p.Subtitle,
                    categoryName = !string.IsNullOrEmpty(p.ProductFinderCategory) && categoryLookup.ContainsKey(p.ProductFinderCategory!) 
                        ? categoryLookup[p.ProductFinderCategory!] 
                        : null,
                    subcategoryName = p.ProductFinderSubcategory != null && p.ProductFinderSubcategory.Any()
                        ? p.ProductFinderSubcategory.Where(subId => subcategoryLookup.ContainsKey(subId)).Select(subId => subcategoryLookup[subId].SubcategoryName).FirstOrDefault()
                        : null,
                    productimportguid = p.productimportguid,
                    salesforceid = p.salesforceid
                }).ToList();

                return Json(new { success = true, products = viewModel, refParameter = refParameter });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading product selection modal data");
                // The ref value is read again because the variable from the try block is out of
                // scope here, so the failure payload still carries it.
                var refParameter = HttpContext.GetRefParameter();
                return Json(new { success = false, message = "Error loading product data", products = new List<object>(), refParameter = refParameter });
            }
        }

        public async Task<IActionResult> GetAllProductsForTabletChart()
        {
            // The filter and the projection are translated into one SQL query, so only active,
            // non-deleted products with at least one usable value are loaded. Example: TtsFacet
            // -9999.00 with FfcFacet 4.2 is included as ttsFacet null and ffcfacet 4.2. The two
            // keys are written as ttsFacet and ffcfacet exactly.
            try
            {
                // Filtered and projected in the query itself. A product needs at least one value
                // other than -9999.00 (no measurement).
                var products = await _context.Products
                    .Where(p => p.IsActive && !p.IsDeleted && ((p.TtsFacet.HasValue && p.TtsFacet.Value != -9999.00m) || (p.FfcFacet.HasValue && p.FfcFacet.Value != -9999.00m)))
                    .Select(p => new
                    {
                        productId = p.ProductId,
                        productName = p.ProductName,
                        productDisplayName = p.ProductDisplayName ?? p.ProductName,
                        ttsFacet = (p.TtsFacet.HasValue && p.TtsFacet.Value != -9999.00m) ? (decimal?)p.TtsFacet.Value : null,
                        ffcfacet = (p.FfcFacet.HasValue && p.FfcFacet.Value != -9999.00m) ? (decimal?)p.FfcFacet.Value : null
                    })
                    .ToListAsync();

                // The result is not capped or grouped; every qualifying product is sent in a
                // single array.
                return Json(new { success = true, products = products });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading products for tablet chart");
                return Json(new { success = false, message = "Error loading chart data" });
            }
        }

        /// <summary>
        /// Returns "N/A" for null or the -9999.00 marker. Otherwise it formats with the given
        /// numeric format string in the current culture and appends the unit after a space when one
        /// is given. Example: (1.2345, "F1", "%(w/w)") gives "1.2 %(w/w)", and (0.8, "F2", null)
        /// gives "0.80".
        /// </summary>
        private string FormatProductValue(decimal? value, string format, string? unit)
        {
            if (!value.HasValue || value.Value == -9999.00m)
                return "N/A";
            
            var formatted = value.Value.ToString(format);
            return unit != null ? $"{formatted} {unit}" : formatted;
        }

        private string FormatProductStringValue(string? value)
        {
            // Any text containing -9999.00 anywhere, including with surrounding characters, yields
            // "N/A"; other values are returned untrimmed.
            if (string.IsNullOrWhiteSpace(value) || value.Contains("-9999.00") || value.Trim() == "-9999.00")
                return "N/A";
            return value;
        }

        /// <summary>
        /// Card view for one category, or for whatever the repository returns for a null
        /// categoryId. A null or unknown id is labelled "All Categories", and a null id is stored
        /// as Guid.Empty. No card is removed; the filters only set IsMatch. Groups come from every
        /// subcategory that GetSubcategoriesInfo returns, not only from those of the category.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> LoadProductsWithAdvancedFilters(
            Guid? categoryId,
            [FromQuery] List<int>? routeIds,
            [FromQuery] List<int>? applicationIds,
            [FromQuery] List<int>? processIds,
            decimal? d10Min, decimal? d10Max,
            decimal? d50Min, decimal? d50Max,
            decimal? d90Min, decimal? d90Max,
            decimal? bulkDensityMin, decimal? bulkDensityMax,
            decimal? powderFlowMin, decimal? powderFlowMax,
            decimal? compactabilityMin, decimal? compactabilityMax)
        {
            try
            {
                // Get category for category lookup and name
                var categories = await _categoryRepository.GetActiveCategoriesAsync();
                var subcategories = await _subcategoryRepository.GetSubcategoriesInfo();
                
                // Create lookups
                var categoryLookup = categories.ToDictionary(c => c.CategoryId.ToString(), c => c.CategoryName, StringComparer.OrdinalIgnoreCase);

                // A list counts as a filter only if it holds a non-negative id, the same rule used
                // to build the string lists below, so [-1] or an all-negative list means no
                // filter.
                bool hasRouteFilter = routeIds != null && routeIds.Any(id => id >= 0);
                bool hasApplicationFilter = applicationIds != null && applicationIds.Any(id => id >= 0);
                bool hasProcessFilter = processIds != null && processIds.Any(id => id >= 0);
                bool hasD10Filters = d10Min.HasValue || d10Max.HasValue;
                bool hasD50Filters = d50Min.HasValue || d50Max.HasValue;
                bool hasD90Filters = d90Min.HasValue || d90Max.HasValue;
                bool hasBulkDensityFilters = bulkDensityMin.HasValue || bulkDensityMax.HasValue;
                bool hasPowderFlowFilters = powderFlowMin.HasValue || powderFlowMax.HasValue;
                bool hasCompactabilityFilters = compactabilityMin.HasValue || compactabilityMax.HasValue;

                // With no filter at all, the per-product check is skipped and every card is a
                // match.
                bool hasAnyFilter = hasRouteFilter || hasApplicationFilter || hasProcessFilter ||
                                   hasD10Filters || hasD50Filters || hasD90Filters ||
                                   hasBulkDensityFilters || hasPowderFlowFilters || hasCompactabilityFilters;

                // Get all products for the category
                var products = await _productRepository.GetProductsByCategoryAsync(categoryId);
                // The products are materialized once because the card projection and both grouping
                // passes read the list again.
                var productsList = products.ToList();

                // Create filter ID strings for product filtering
                List<string> routeIdStrings = routeIds?
                    .Where(id => id >= 0)
                    .Select(id => id.ToString())
                    .ToList() ?? new List<string>();
                
                List<string> applicationIdStrings = applicationIds?
                    .Where(id => id >= 0)
                    .Select(id => id.ToString())
                    .ToList() ?? new List<string>();
                
                List<string> processIdStrings = processIds?
                    .Where(id => id >= 0)
                    .Select(id => id.ToString())
                    .ToList() ?? new List<string>();

                // Get current category name
                var categoryName = categoryId.HasValue 
                    ? categories.FirstOrDefault(c => c.CategoryId == categoryId.Value)?.CategoryName ?? "All Categories"
                    : "All Categories";

                // Create subcategory lookup by ID for efficient matching
                var subcategoryLookup = subcategories.ToDictionary(s => s.SubcategoryId.ToString(), s => s, StringComparer.OrdinalIgnoreCase);

                // Process all products from the category
                var productCards = productsList
                    .Select(product => {
                        // Card fields and rounding match LoadProductCards. The match check below
                        // uses the product entity, so it sees the unrounded values.
                        var productCard = new ProductCardViewModel
                        {
                            ProductId = product.ProductId,
                            ProductName = product.ProductName,
                            ProductDisplayName = product.ProductDisplayName,
                            Image = product.Image,
                            ProductFinderCategory = !string.IsNullOrEmpty(product.ProductFinderCategory) && categoryLookup.ContainsKey(product.ProductFinderCategory)
                            ? categoryLookup[product.ProductFinderCategory]
                            : product.ProductFinderCategory,
                            Subtitle = product.Subtitle,
                            ProductFinderIconFilterProcess = product.ProductFinderIconFilterProcess,
                            X10Facet = product.X10Facet.HasValue ? Math.Round(product.X10Facet.Value, 0) : null,
                            X50Facet = product.X50Facet.HasValue ? Math.Round(product.X50Facet.Value, 0) : null,
                            X90Facet = product.X90Facet.HasValue ? Math.Round(product.X90Facet.Value, 0) : null,
                            BulkDensityFacet = product.BulkDensityFacet.HasValue ? Math.Round(product.BulkDensityFacet.Value, 2) : null,
                            HausnerRatioFacet = product.HausnerRatioFacet.HasValue ? Math.Round(product.HausnerRatioFacet.Value, 2) : null,
                            ProductOrder = product.ProductOrder
                        };

                        // Apply filters to determine whether this product card matches
                        bool isMatch = hasAnyFilter ? CheckProductMatchesFilters(product, routeIdStrings, applicationIdStrings, processIdStrings,
                            d10Min, d10Max, d50Min, d50Max, d90Min, d90Max,
                            bulkDensityMin, bulkDensityMax, powderFlowMin, powderFlowMax, compactabilityMin, compactabilityMax) : true;
                        productCard.IsMatch = isMatch;
                        // Only subcategory ids known to the lookup are kept, so a product whose
                        // ids are all unknown ends up in Other Products.
                        var subcategoryIds = product.ProductFinderSubcategory?.Where(sub => subcategoryLookup.ContainsKey(sub)).ToList();
                        
                        return new {
                            ProductCard = productCard,
                            SubcategoryIds = subcategoryIds ?? new List<string>()
                        };
                    })
                    .ToList();

                // Organize products by subcategory for grouping
                var subcategoryGroups = subcategories
                    .OrderBy(s => s.SubcategoryOrder)
                    .ThenBy(s => s.SubcategoryName)
                    .Select(subcategory => {
                        // Each subcategory selects the cards whose kept ids include its Guid
                        // string. A product with several subcategories therefore appears in
                        // several groups.
                        var subcategoryKey = subcategory.SubcategoryId.ToString();
                        var subcategoryProducts = productCards
                            .Where(pc => pc.SubcategoryIds.Contains(subcategoryKey))
                            .Select(pc => pc.ProductCard)
                            .OrderBy(p => p.ProductOrder)
                            .ThenBy(p => p.ProductDisplayName ?? p.ProductName)
                            .ToList();

                        // If there are no products for this subcategory, exclude the group
                        if (!subcategoryProducts.Any())
                        {
                            // Returning null marks the group for removal by the Where and Cast
                            // that follow, which keep only non-empty groups.
                            return null;
                        }

                        return new SubcategoryGroupViewModel
                        {
                            SubcategoryId = subcategory.SubcategoryId,
                            SubcategoryName = subcategory.SubcategoryName,
                            SubcategoryOrder = subcategory.SubcategoryOrder,
                            Products = subcategoryProducts,
                            HasMatchingProducts = subcategoryProducts.Any(p => p.IsMatch)
                        };
                    })
                    .Where(group => group != null)
                    .Cast<SubcategoryGroupViewModel>()
                    .ToList();

                // Add "Other Products" group for products without subcategories
                var otherProducts = productCards
                    .Where(pc => !pc.SubcategoryIds.Any())
                    .Select(pc => pc.ProductCard)
                    .OrderBy(p => p.ProductOrder)
                    .ThenBy(p => p.ProductDisplayName ?? p.ProductName)
                    .ToList();

                // Other Products here holds cards with no known subcategory id at all. It is
                // appended after the sorted groups with Guid.Empty and int.MaxValue as its id and
                // order.
                if (otherProducts.Any())
                {
                    subcategoryGroups.Add(new SubcategoryGroupViewModel
                    {
                        SubcategoryId = Guid.Empty,
                        SubcategoryName = "Other Products",
                        SubcategoryOrder = int.MaxValue,
                        Products = otherProducts,
                        HasMatchingProducts = otherProducts.Any(p => p.IsMatch)
                    });
                }

                var viewModel = new ProductCardsViewModel
                {
                    CategoryId = categoryId ?? Guid.Empty,
                    CategoryName = categoryName,
                    SubcategoryGroups = subcategoryGroups
                };

                // Unlike LoadProductCards, this action has no early empty return; it renders
                // groups even when categoryId is null.
                return PartialView("_ProductCardsPartial", viewModel);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading products with advanced filters");
                return PartialView("_ProductCardsPartial", new ProductCardsViewModel());
            }
        }

        /// <summary>
        /// Returns false at the first failed criterion. For the list filters, one shared id is
        /// enough: routeIds [1,2] matches a product whose administration values are ["2"]. This
        /// differs from LoadProductCards, where every selected application must be present. Range
        /// bounds are inclusive, and a product with no value for a facet is not excluded by that
        /// facet's range.
        /// </summary>
        private bool CheckProductMatchesFilters(
            DataAccess.Entity.Product product,
            List<string> routeIdStrings,
            List<string> applicationIdStrings,
            List<string> processIdStrings,
            decimal? d10Min, decimal? d10Max,
            decimal? d50Min, decimal? d50Max,
            decimal? d90Min, decimal? d90Max,
            decimal? bulkDensityMin, decimal? bulkDensityMax,
            decimal? powderFlowMin, decimal? powderFlowMax,
            decimal? compactabilityMin, decimal? compactabilityMax)
        {
            // Check route filter
            if (routeIdStrings.Any() && (product.ProductFinderAdministration == null || !product.ProductFinderAdministration.Any(route => routeIdStrings.Contains(route))))
                return false;

            // Check application filter
            if (applicationIdStrings.Any() && (product.ProductFinderApplication == null || !product.ProductFinderApplication.Any(app => applicationIdStrings.Contains(app))))
                return false;

            // Check process filter
            if (processIdStrings.Any() && (product.ProductFinderProcess == null || !product.ProductFinderProcess.Any(proc => processIdStrings.Contains(proc))))
                return false;

            // Check D10 range
            if (d10Min.HasValue && product.X10Facet.HasValue && product.X10Facet.Value < d10Min.Value) return false;
            if (d10Max.HasValue && product.X10Facet.HasValue && product.X10Facet.Value > d10Max.Value) return false;

            // Check D50 range
            if (d50Min.HasValue && product.X50Facet.HasValue && product.X50Facet.Value < d50Min.Value) return false;
            // Example: with d50Min 20 and d50Max 80, an X50 of exactly 80 passes, while 80.4 fails
            // even though its card shows 80 after rounding.
            if (d50Max.HasValue && product.X50Facet.HasValue && product.X50Facet.Value > d50Max.Value) return false;

            // Check D90 range
            if (d90Min.HasValue && product.X90Facet.HasValue && product.X90Facet.Value < d90Min.Value) return false;
            if (d90Max.HasValue && product.X90Facet.HasValue && product.X90Facet.Value > d90Max.Value) return false;

            // Check Bulk Density range
            if (bulkDensityMin.HasValue && product.BulkDensityFacet.HasValue && product.BulkDensityFacet.Value < bulkDensityMin.Value) return false;
            // Bulk density is checked on the stored value, while the card shows it rounded to two
            // places.
            if (bulkDensityMax.HasValue && product.BulkDensityFacet.HasValue && product.BulkDensityFacet.Value > bulkDensityMax.Value) return false;

            // Check Powder Flow range (calculated from FFC)
            if (powderFlowMin.HasValue || powderFlowMax.HasValue)
            {
                // Powder flow is not stored; the helper derives it from FfcFacet. When the helper
                // returns no value, the product passes this filter.
                var powderFlow = ProductCalculationHelper.CalculatePowderFlow(product.FfcFacet);
                if (powderFlow.HasValue)
                {
                    if (powderFlowMin.HasValue && powderFlow.Value < powderFlowMin.Value) return false;
                    if (powderFlowMax.HasValue && powderFlow.Value > powderFlowMax.Value) return false;
                }
            }

            // Check Compactability range (calculated from TTS)
            if (compactabilityMin.HasValue || compactabilityMax.HasValue)
            {
                // Compactability is derived from TtsFacet by the helper in the same way. A product
                // with no derived value passes both bounds.
                var compactability = ProductCalculationHelper.CalculateCompactability(product.TtsFacet);
                if (compactability.HasValue)
                {
                    if (compactabilityMin.HasValue && compactability.Value < compactabilityMin.Value) return false;
                    if (compactabilityMax.HasValue && compactability.Value > compactabilityMax.Value) return false;
                }
            }

            // Reaching this point means no selected list or range excluded the product.
            return true;
        }

        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            // The request id comes from the current diagnostic Activity when one exists and
            // otherwise from the HTTP trace identifier. The ResponseCache attribute stops the
            // error page from being cached.
            return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }
    }
}
