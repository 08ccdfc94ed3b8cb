/*
 * Integration tests that call HomeController's JSON actions through AppFactory's in-memory server
 * and check the replies against the sample data. All tests in the class share one AppFactory and
 * so one database, and AddAsync changes it for the tests that run later. The option endpoints are
 * checked for which enum values they list and which measurement flags they report. The comparison
 * and chart endpoints are checked for order, the six-id limit, text formatting and axis limits.
 */
using System.Globalization;
using System.Text.Json;
using PelvoTro.DataAccess.Entity;
using PelvoTro.Helpers;
using static PelvoTro.Tests.AppFactory;

namespace PelvoTro.Tests;

/// <summary>
/// The JSON jobs of HomeController over HTTP, on the sample data.
/// </summary>
public class JsonJobTests : IClassFixture<AppFactory>
{
    private readonly AppFactory _app;

    public JsonJobTests(AppFactory app)
    {
        _app = app;
    }

    /// <summary>
    /// Reads the numeric value of each option object in the named list of a reply, in reply order.
    /// </summary>
    private static int[] Values(JsonElement reply, string list) =>
        reply.GetProperty(list).EnumerateArray().Select(o => o.GetProperty("value").GetInt32()).ToArray();

    /// <summary>
    /// Reads one property from each object in the reply's products array; a JSON null comes back as
    /// null.
    /// </summary>
    private static string?[] Strings(JsonElement reply, string property) =>
        reply.GetProperty("products").EnumerateArray().Select(p => p.GetProperty(property).GetString()).ToArray();

    [Fact]
    public async Task GetFilteredOptionsByRoute_ListsApplicationsAndProcessesOfTheRoute()
    {
        // Route 1 (Inhalation) is expected to offer only application 3 and process 3, with laser
        // diffraction on and bulk density off.
        var reply = await _app.GetJsonAsync("/Home/GetFilteredOptionsByRoute?routeOfAdministration=1");

        Assert.Equal(new[] { 3 }, Values(reply, "applicationOptions"));
        Assert.Equal(new[] { 3 }, Values(reply, "processOptions"));
        Assert.True(reply.GetProperty("laserDiffraction").GetBoolean());
        Assert.False(reply.GetProperty("bulkDensity").GetBoolean());
    }

    [Fact]
    public async Task GetFilteredOptionsByApplication_ListsRoutesAndProcessesWithTheirBaseProcess()
    {
        // Application 0 (Tablets) offers only the Oral route and processes 0, 1 and 4. The option
        // for process 4 carries its Description text, the continuous flag, and the enum name of
        // its batch twin rather than that twin's Description.
        var reply = await _app.GetJsonAsync("/Home/GetFilteredOptionsByApplication?application=0");

        Assert.Equal(new[] { 0 }, Values(reply, "routeOptions"));
        Assert.Equal(new[] { 0, 1, 4 }, Values(reply, "processOptions"));
        var continuous = reply.GetProperty("processOptions")[2];
        Assert.Equal("Direct Compression (Continuous)", continuous.GetProperty("text").GetString());
        Assert.True(continuous.GetProperty("isContinuousManufacturing").GetBoolean());
        Assert.Equal("DirectCompression", continuous.GetProperty("baseProcessName").GetString());
    }

    [Fact]
    public async Task GetFilteredOptionsByProcess_ListsRoutesAndApplicationsOfTheProcess()
    {
        // Process 3 (Capsule Filling) pairs with the Oral and Inhalation routes and with Capsules
        // and Dry Powder Inhalers.
        var reply = await _app.GetJsonAsync("/Home/GetFilteredOptionsByProcess?process=3");

        Assert.Equal(new[] { 0, 1 }, Values(reply, "routeOptions"));
        Assert.Equal(new[] { 1, 3 }, Values(reply, "applicationOptions"));
        Assert.False(reply.GetProperty("compaction").GetBoolean());
    }

    [Fact]
    public async Task FilteredOptions_NarrowByEveryGivenValue()
    {
        // With both route 0 and process 3 given, only Capsules remains, so each added query value
        // narrows the result rather than widening it.
        var both = await _app.GetJsonAsync("/Home/GetFilteredOptionsByRoute?routeOfAdministration=0&process=3");
        Assert.Equal(new[] { 1 }, Values(both, "applicationOptions"));
        Assert.False(both.GetProperty("compaction").GetBoolean());

        // No active configuration joins Inhalation and Tablets; the inactive Sachets row never counts.
        var none = await _app.GetJsonAsync("/Home/GetFilteredOptionsByProcess?routeOfAdministration=1&application=0");
        // When no active configuration matches, both option lists are empty and the measurement
        // flags are false.
        Assert.Empty(Values(none, "routeOptions"));
        Assert.Empty(Values(none, "applicationOptions"));
        Assert.False(none.GetProperty("laserDiffraction").GetBoolean());
        // Sachets (2) has only an inactive configuration, so no process is offered for it.
        var sachets = await _app.GetJsonAsync("/Home/GetFilteredOptionsByApplication?application=2");
        Assert.Empty(Values(sachets, "processOptions"));
    }

    [Fact]
    public async Task GetProductComparisonData_FormatsTheProductsInTheOrderAsked()
    {
        // Ids asks for product 2 before product 1, and the reply keeps the order of the request.
        var reply = await _app.GetJsonAsync($"/Home/GetProductComparisonData?{Ids(2, 1)}");

        var products = reply.GetProperty("products");
        Assert.Equal(new[] { Product(2), Product(1) }, Strings(reply, "productId"));
        // Bulk density gets a g/ml unit and x50 a µm unit, the Hausner ratio is plain text, and
        // FFC stays a number.
        Assert.Equal("0.35 g/ml", products[0].GetProperty("bulkDensity").GetString());
        Assert.Equal("1.31", products[0].GetProperty("hausnerRatio").GetString());
        Assert.Equal("98 µm", products[0].GetProperty("x50").GetString());
        Assert.Equal(8.7m, products[0].GetProperty("ffc").GetDecimal());
        Assert.Equal("/images/product-zoom-img.png", products[1].GetProperty("image").GetString());
    }

    [Fact]
    public async Task ComparisonAndChart_TakeTheFirstSixIdsOnly()
    {
        // Seven ids are sent and only the first six come back, in request order, so product 6 in
        // seventh place is dropped.
        var comparison = await _app.GetJsonAsync($"/Home/GetProductComparisonData?{Ids(8, 1, 2, 3, 4, 5, 6)}");
        Assert.Equal(new[] { 8, 1, 2, 3, 4, 5 }.Select(Product), Strings(comparison, "productId"));

        // Product 6 is seventh of seven ids here, so its curve label must be absent from the
        // datasets, and six products remain.
        var chart = await _app.GetJsonAsync($"/Home/GetPsdChartData?{Ids(1, 2, 3, 4, 5, 8, 6)}");
        Assert.Equal(6, chart.GetProperty("products").GetArrayLength());
        Assert.DoesNotContain("Pharmcel® sMCC90", chart.GetProperty("chartData").EnumerateArray().Select(d => d.GetProperty("label").GetString()));
    }

    [Fact]
    public async Task GetProductComparisonData_ShowsMissingAndNoMeasurementAsNotAvailable()
    {
        // Product 7 has no measured facets. Every text field shows N/A, the numeric FFC is null,
        // and TTS keeps its value.
        var reply = await _app.GetJsonAsync($"/Home/GetProductComparisonData?{Ids(7, 2)}");

        var blend = reply.GetProperty("products")[0];
        foreach (var field in new[] { "bulkDensity", "tappedDensity", "hausnerRatio", "kf", "nitrate", "x10", "x50", "x90" })
        {
            Assert.Equal("N/A", blend.GetProperty(field).GetString());
        }
        Assert.Equal(JsonValueKind.Null, blend.GetProperty("ffc").ValueKind);
        Assert.Equal(5.0m, blend.GetProperty("tts").GetDecimal());
        // Pharmcel 102 stores its nitrite as the text "-9999.00".
        Assert.Equal("N/A", reply.GetProperty("products")[1].GetProperty("nitrate").GetString());
    }

    [Fact]
    public async Task GetPsdChartData_BuildsADatasetForEachProductWithPsdPoints()
    {
        // Product 7 has no PSD points, so three products give two datasets, while the reply's
        // products list still holds all three.
        var reply = await _app.GetJsonAsync($"/Home/GetPsdChartData?{Ids(2, 7, 1)}");

        var datasets = reply.GetProperty("chartData");
        Assert.Equal(2, datasets.GetArrayLength());
        Assert.Equal("Pharmcel® 102", datasets[0].GetProperty("label").GetString());
        Assert.Equal("#4c7189", datasets[0].GetProperty("borderColor").GetString());
        Assert.Equal(6, datasets[1].GetProperty("data").GetArrayLength());
        // With these products the x axis runs from 45.6 to 1000 and the y axis tops out at 100.
        Assert.Equal(45.6, reply.GetProperty("xMin").GetDouble());
        Assert.Equal(1000, reply.GetProperty("xMax").GetDouble());
        Assert.Equal(100, reply.GetProperty("yMax").GetDouble());
        Assert.Equal(3, reply.GetProperty("products").GetArrayLength());
    }

    [Fact]
    public async Task GetPsdChartData_KeepsEveryCurveOnTheHighestScaleWhenACumulativeValueExceedsOneHundred()
    {
        // The new product stays in the database this class shares; it has no category and no
        // facets set.
        var id = Guid.NewGuid();
        await _app.AddAsync(new Product
        {
            ProductId = id,
            ProductName = "Oversize Test Powder",
            IsActive = true,
            PsdProperties = """[{"c01": 20, "x01": 0.05}, {"c02": 104.3, "x02": 2500}]"""
        });

        // The added product is sent first, so datasets[0] is its curve and datasets[1] is product
        // 1's curve.
        var reply = await _app.GetJsonAsync($"/Home/GetPsdChartData?productIds={id}&{Ids(1)}");

        var datasets = reply.GetProperty("chartData");
        // 104.3 is kept as given and not capped at 100, while product 1's last point stays at 100.
        Assert.Equal(104.3, datasets[0].GetProperty("data")[1].GetProperty("y").GetDouble());
        Assert.Equal(100, datasets[1].GetProperty("data")[5].GetProperty("y").GetDouble());
        // With this product included, both curves share the wider axes: x from 0.1 to 10000
        // instead of 45.6 to 1000, and y up to 110 instead of 100.
        Assert.Equal(0.1, reply.GetProperty("xMin").GetDouble());
        Assert.Equal(10000, reply.GetProperty("xMax").GetDouble());
        Assert.Equal(110, reply.GetProperty("yMax").GetDouble());
    }

    [Fact]
    public void PsdChartData_ReadsFractionalValuesUnderACommaDecimalCulture()
    {
        // German culture writes decimals with a comma, but the JSON must still use a point, both
        // from ChartService and from the static ChartHelper.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var products = new[] { new Product { ProductName = "Comma Test Powder", PsdProperties = """[{"c01": 12.5, "x01": 45.6}]""" } };

            Assert.Contains("{\"x\":45.6,\"y\":12.5}", new ChartService().BuildPsdChartData(products).ChartDataJson);
            Assert.Contains("{\"x\":45.6,\"y\":12.5}", ChartHelper.BuildPsdChartData(products));
        }
        finally
        {
            // Restores the thread's culture so that later tests on the same thread do not run
            // under German number rules.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task GetProductSelectionModalDataJson_NamesCategoryAndSubcategory()
    {
        var reply = await _app.GetJsonAsync($"/Home/GetProductSelectionModalDataJson?{Ids(5, 8)}");

        // Product 5 stores its category id in upper case; product 8 names no subcategory.
        Assert.Equal(new[] { "Lactose", "Lactose" }, Strings(reply, "categoryName"));
        Assert.Equal(new[] { "Spray-dried", null }, Strings(reply, "subcategoryName"));
        // The salesforceid key keeps the entity property's lower-case name.
        Assert.Equal(new[] { "sf-005", "sf-008" }, Strings(reply, "salesforceid"));
        // A fresh client has no stored session ref, so refParameter is null.
        Assert.Equal(JsonValueKind.Null, reply.GetProperty("refParameter").ValueKind);
    }

    [Fact]
    public async Task GetAllProductsForTabletChart_ListsActiveProductsWithARealTtsOrFfc()
    {
        // Only products with at least one real TTS or FFC are listed, and a -9999.00 value is sent
        // as null.
        var reply = await _app.GetJsonAsync("/Home/GetAllProductsForTabletChart");

        var products = reply.GetProperty("products").EnumerateArray().ToDictionary(p => p.GetProperty("productId").GetString()!);
        Assert.Equal(2.1m, products[Product(1)].GetProperty("ttsFacet").GetDecimal());
        // The FFC key is spelled ffcfacet, all in lower case, unlike ttsFacet.
        Assert.Equal(12.4m, products[Product(1)].GetProperty("ffcfacet").GetDecimal());
        // Product 9 is inactive, so it is not listed.
        Assert.DoesNotContain(Product(9), products.Keys);
        // Only the FFC of product 7 is -9999.00; both values of product 8 are.
        Assert.Equal(JsonValueKind.Null, products[Product(7)].GetProperty("ffcfacet").ValueKind);
        Assert.Equal(5.0m, products[Product(7)].GetProperty("ttsFacet").GetDecimal());
        Assert.DoesNotContain(Product(8), products.Keys);
    }
}
