using System;
using System.Linq;
using CloudEntity;
using Servers;
using UnityEngine;
using Xunit;

/// <summary>
/// The product catalog through MirovikCatalogHolder, against the catalog of the cloud API stand-in.
/// </summary>
public class CatalogTests : IDisposable
{
    private readonly CloudApiServer _server;

    public CatalogTests()
    {
        EngineHost.Reset();
        _server = ServersHost.StartCloudApi(ServersHost.DataFolder, 0);
        LanrolinApplication.Settings.CatalogApiLink = $"http://127.0.0.1:{_server.Port}/catalog/";
    }

    public void Dispose()
    {
        EngineHost.Reset();
        _server.Stop();
    }

    [Fact]
    public void CategoriesAndProductsWithAModelAreLoaded()
    {
        var roots = EngineHost.RunUntil(MirovikCatalogHolder.GetRootCategories());
        Assert.Equal(new[] { "Machines", "Parts" }, roots.Select(category => category.name));

        // roots[0] is Machines, since the assertion above fixed the order of the roots.
        Category machines = EngineHost.RunUntil(MirovikCatalogHolder.GetCategory(roots[0].id));
        // Machines, whose only child is a subcategory, reports Category, and that subcategory
        // reports Armament. A null category gives NONE rather than throwing.
        Assert.Equal(CatalogElementType.Category, MirovikCatalogHolder.GetCatalogCategoriesChildElementsType(machines));
        Category robots = machines.categories.Single();
        Assert.Equal(CatalogElementType.Armament, MirovikCatalogHolder.GetCatalogCategoriesChildElementsType(robots));
        Assert.Equal(CatalogElementType.NONE, MirovikCatalogHolder.GetCatalogCategoriesChildElementsType(null));

        EngineHost.RunUntil(MirovikCatalogHolder.LoadProducts(robots));
        Assert.Equal(new[] { 1, 5 }, robots.products.Select(product => product.id));
        // The fast load can add products in any order, so the ids are sorted before they are
        // compared.
        EngineHost.RunUntil(MirovikCatalogHolder.LoadProductsFast(robots));
        Assert.Equal(new[] { 1, 5 }, robots.products.Select(product => product.id).OrderBy(id => id));

        Assert.Equal(robots.products.Single(product => product.id == 1).header, EngineHost.RunUntil(MirovikCatalogHolder.GetProduct(1)).header);
        // An id the catalog lacks gives null rather than an exception.
        Assert.Null(EngineHost.RunUntil(MirovikCatalogHolder.GetProduct(99)));

        // With no catalog to answer, every product request throws, and the fast load still ends.
        LanrolinApplication.Settings.CatalogApiLink = "http://127.0.0.1:1/catalog/";
        EngineHost.RunUntil(MirovikCatalogHolder.LoadProductsFast(robots), 5);
        Assert.Empty(robots.products);
    }
}
