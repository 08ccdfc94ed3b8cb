/*
 * Integration tests that request HomeController's pages and HTML fragments and check them with
 * regular expressions against the sample data. The card checks compare which sample products are
 * marked match or no-match. The group checks read the subcategory headings in page order. One test
 * reuses a single client so that the session cookie carries the ref value from one request to the
 * next.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using static PelvoTro.Tests.AppFactory;

namespace PelvoTro.Tests;

/// <summary>
/// The pages and HTML fragments of HomeController over HTTP, on the sample data.
/// </summary>
public class PageTests : IClassFixture<AppFactory>
{
    private readonly AppFactory _app;

    public PageTests(AppFactory app)
    {
        _app = app;
    }

    /// <summary>
    /// Each call uses a new client, so no session carries over, and any non-success status throws.
    /// </summary>
    private async Task<string> GetAsync(string url)
    {
        var response = await _app.CreateClient().GetAsync(url);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// The card product numbers of a cards fragment, split into matches and non-matches.
    /// </summary>
    private static (int[] matches, int[] others) Cards(string html)
    {
        // Captures the match class and the last two digits of each sample product id; ids outside
        // this pattern are ignored, and the sort makes page order irrelevant.
        var cards = Regex.Matches(html, "product-card (match|no-match)\" data-product-id=\"9d000000-0000-4000-8000-0000000000(\\d\\d)\"");
        int[] Of(string kind) => cards.Where(c => c.Groups[1].Value == kind).Select(c => int.Parse(c.Groups[2].Value)).Order().ToArray();
        return (Of("match"), Of("no-match"));
    }

    /// <summary>
    /// The subcategory group headings, in the order the fragment renders them.
    /// </summary>
    private static string[] Groups(string html) =>
        Regex.Matches(html, "<h3>(.*?)</h3>").Select(m => m.Groups[1].Value).ToArray();

    [Theory]
    [InlineData("/", "Excipient powder catalogue")]
    [InlineData("/Home/Privacy", "<h1>Privacy</h1>")]
    public async Task IndexAndPrivacy_RenderInTheLayout(string url, string text)
    {
        // Both pages use the layout, whose navigation links to the comparison page.
        var html = await GetAsync(url);

        Assert.Contains(text, html);
        Assert.Contains("href=\"/Home/ProductComparison\"", html);
    }

    [Fact]
    public async Task Error_ShowsTheRequestId()
    {
        var html = await GetAsync("/Home/Error");

        // The request id must be non-empty text inside the code element.
        Assert.Matches("Request ID:</strong> <code>[^<]+</code>", html);
    }

    [Fact]
    public async Task ProductComparison_ShowsComparisonProductsChartCategoriesAndOptions()
    {
        var html = await GetAsync("/Home/ProductComparison");

        // Without product ids the page shows products 1 to 6 in that order, and the embedded chart
        // JSON holds six datasets.
        var products = Regex.Matches(html, "<li data-product-id=\"([^\"]+)\"").Select(m => m.Groups[1].Value);
        Assert.Equal(Enumerable.Range(1, 6).Select(Product), products);
        var chart = Regex.Match(html, "<script type=\"application/json\" id=\"psd-chart-data\">(.*?)</script>").Groups[1].Value;
        Assert.Equal(6, JsonDocument.Parse(chart).RootElement.GetArrayLength());
        // The x minimum for these six products is 32.6, below the 45.6 reached by products 1 and 2
        // alone.
        Assert.Contains("data-x-min=\"32.6\"", html);
        Assert.Contains($"<option value=\"{Cellulose}\">Microcrystalline Cellulose</option>", html);
        Assert.DoesNotContain("Mannitol", html);
        // Topical is rendered but disabled, while Dry Powder Inhalers and the continuous Direct
        // Compression process can be selected.
        Assert.Contains("<option value=\"2\" disabled=\"disabled\">Topical</option>", html);
        Assert.Contains("<option value=\"3\">Dry Powder Inhalers</option>", html);
        Assert.Contains("<option value=\"4\">Direct Compression (Continuous)</option>", html);
        Assert.Contains("action=\"/Home/LoadProductsWithAdvancedFilters\"", html);
    }

    [Fact]
    public async Task ProductComparison_KeepsTheRefValueInTheSession()
    {
        // One client is reused so that its cookie keeps the same session across every request
        // below.
        var client = _app.CreateClient();
        async Task<string?> RefAfter(string visit)
        {
            await client.GetStringAsync(visit);
            // The JSON modal action reports the session's ref value, which shows what each visit
            // left stored.
            var reply = JsonDocument.Parse(await client.GetStringAsync("/Home/GetProductSelectionModalDataJson")).RootElement;
            return reply.GetProperty("refParameter").GetString();
        }

        Assert.Contains("spring-mailing", await client.GetStringAsync("/Home/ProductComparison?ref=spring-mailing"));
        Assert.Equal("spring-mailing", await RefAfter("/Home/Privacy"));
        // Visiting the comparison page without ref clears the stored value, a new ref replaces it,
        // and a ref made only of a space clears it as well.
        Assert.Null(await RefAfter("/Home/ProductComparison"));
        Assert.Equal("again", await RefAfter("/Home/ProductComparison?ref=again"));
        Assert.Null(await RefAfter("/Home/ProductComparison?ref=%20"));
    }

    [Fact]
    public async Task LoadProductCards_GroupsTheCategoryBySubcategory()
    {
        var html = await GetAsync($"/Home/LoadProductCards?categoryId={Lactose}");

        // Customization gets no cards; product 8 names no subcategory; product 9 is inactive.
        Assert.Equal(new[] { "Granulated", "Anhydrous", "Spray-dried", "Other Products" }, Groups(html));
        // With no filters, every Lactose card is marked as a match.
        Assert.Equal(new[] { 1, 3, 4, 5, 8 }, Cards(html).matches);
        Assert.Empty(Cards(html).others);
        Assert.Contains("<h2>Lactose</h2>", html);
        // Card facets are rounded: x50 to a whole number and bulk density to two places.
        Assert.Contains("<dt>x50</dt><dd>126</dd>", html);
        Assert.Contains("<dt>Bulk density</dt><dd>0.57</dd>", html);
        // Category 3 yields no cards at all.
        Assert.DoesNotContain("data-product-id", await GetAsync($"/Home/LoadProductCards?categoryId=c1a00000-0000-4000-8000-000000000003"));
    }

    /// <summary>
    /// Matches among the five Lactose cards: applications 0 and 1 together leave products 1 and 4,
    /// because a card needs every id. -1 and NONE filter nothing. The text continuous in any casing
    /// and the numeric code 2 both select continuous, and the unknown code 7 matches nothing.
    /// </summary>
    [Theory]
    [InlineData("applicationTypeIds=0&applicationTypeIds=1", new[] { 1, 4 })]
    [InlineData("applicationTypeIds=-1", new[] { 1, 3, 4, 5, 8 })]
    [InlineData("batchOrContinuous=continuous", new[] { 3, 5 })]
    [InlineData("batchOrContinuous=Batch", new[] { 1, 3, 4, 8 })]
    [InlineData("batchOrContinuous=2", new[] { 3, 5 })]
    [InlineData("batchOrContinuous=NONE", new[] { 1, 3, 4, 5, 8 })]
    [InlineData("batchOrContinuous=7", new int[0])]
    [InlineData("applicationTypeIds=1&batchOrContinuous=batch", new[] { 1, 4 })]
    public async Task LoadProductCards_MarksTheCardsThatPassEveryFilter(string query, int[] matches)
    {
        var html = await GetAsync($"/Home/LoadProductCards?categoryId={Lactose}&{query}");

        Assert.Equal(matches, Cards(html).matches);
        // Filters only mark cards; all five always render, split between match and no-match.
        Assert.Equal(5, Cards(html).matches.Length + Cards(html).others.Length);
    }

    [Fact]
    public async Task LoadProductsWithAdvancedFilters_MarksTheCardsOfTheChosenCategory()
    {
        // A value of -1 in routeIds and processIds means no filter, so application 2 alone
        // decides: product 2 matches and product 6 is shown as no-match.
        var html = await GetAsync($"/Home/LoadProductsWithAdvancedFilters?categoryId={Cellulose}&routeIds=-1&applicationIds=2&processIds=-1");

        Assert.Equal(new[] { "Standard MCC", "Silicified MCC" }, Groups(html));
        Assert.Equal(new[] { 2 }, Cards(html).matches);
        Assert.Equal(new[] { 6 }, Cards(html).others);
        Assert.Contains("<h2>Microcrystalline Cellulose</h2>", html);
    }

    [Fact]
    public async Task LoadProductsWithAdvancedFilters_AppliesListsAndInclusiveRanges()
    {
        // Unlike LoadProductCards, one shared id is enough and Customization keeps its cards.
        var lists = await GetAsync($"/Home/LoadProductsWithAdvancedFilters?categoryId={Lactose}&applicationIds=0&applicationIds=3&processIds=1");
        Assert.Contains("Customization", Groups(lists));
        Assert.Equal(new[] { 1, 7 }, Cards(lists).matches);

        // Product 8 has no x10 and passes; the bounds themselves pass.
        var ranges = await GetAsync($"/Home/LoadProductsWithAdvancedFilters?categoryId={Lactose}&d10Min=33.9&d50Max=125.6");
        Assert.Equal(new[] { 1, 4, 5, 8 }, Cards(ranges).matches);

        // FFC 22 scores above 0.9, 12.4 and 10 below it; products 7 and 8 have no FFC and pass.
        var flow = await GetAsync($"/Home/LoadProductsWithAdvancedFilters?categoryId={Lactose}&powderFlowMin=0.9");
        Assert.Equal(new[] { 4, 7, 8 }, Cards(flow).matches);

        // Without a category the heading reads All Categories, and bulk density from 0.3 to 0.4
        // keeps only product 2, whose value is 0.35.
        var all = await GetAsync("/Home/LoadProductsWithAdvancedFilters?bulkDensityMin=0.3&bulkDensityMax=0.4");
        Assert.Contains("<h2>All Categories</h2>", all);
        Assert.Equal(new[] { 2 }, Cards(all).matches);
    }

    [Fact]
    public async Task GetProductSelectionModalData_ListsTheProductsWithCategoryAndSubcategory()
    {
        // The view HTML-encodes the registered-mark sign in product 3's name, and both products
        // show Lactose as their category.
        var html = await GetAsync($"/Home/GetProductSelectionModalData?{Ids(3, 8)}");

        Assert.Contains("<strong>SuperTab&#xAE; 21AN</strong>", html);
        Assert.Contains("<span class=\"subcategory\">Anhydrous</span>", html);
        Assert.Equal(2, Regex.Matches(html, "<span class=\"category\">Lactose</span>").Count);
        // Without ids the fragment renders empty.
        Assert.Equal(string.Empty, (await GetAsync("/Home/GetProductSelectionModalData")).Trim());
    }
}
