using System.Collections.Generic;
using System.IO;
using Elvevik.iAP;
using P31;
using UnityEngine;
using Xunit;

public class StoreTests
{
	class Car : Store.Product { }

	// A fresh scene holding a started Store, with the given SKUs in the billing catalogue.
	static Store NewStore(params string[] catalogue)
	{
		Host.NewScene();
		GoogleIAB.Reset();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Application.dataPath = Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
		foreach (string sku in catalogue)
			GoogleIAB.AddCatalogueItem(new GoogleSkuInfo { productId = sku, title = sku + " pack", description = "More " + sku, price = "0.99", priceCurrencyCode = "USD" });
		GameObject go = Host.Create("Store");
		Store store = Host.Add<Store>(go);
		Host.Activate(go);
		return store;
	}

	static List<Store.Product> Initialise(Store store, params string[] ids)
	{
		string xml = "<Products>";
		foreach (string id in ids) xml += "<Product ProductId=\"" + id + "\"/>";
		File.WriteAllText(Application.dataPath + "/products.xml", xml + "</Products>");
		Host.Frame();
		store.Initialise(new ProductImporter<Store.Product>().Import("/products.xml"));
		// Host.Frame runs the billing answers queued before it, so Products is read only after the
		// inventory reply has had a frame to arrive.
		Host.Frame();
		return store.Products;
	}

	static Store.Transaction Purchase(Store store, Store.Product product)
	{
		Store.Transaction done = null;
		store.TransactionFinished += t => done = t;
		Assert.NotNull(store.PurchaseProduct(product, 1));
		Assert.Null(done);
		Host.Frame();
		return done;
	}

	[Fact]
	public void CatalogueKeepsListedProductsAndDropsTheOthers()
	{
		Store store = NewStore("coins");
		bool ok = false;
		store.InitSuccessful += () => ok = true;
		// The catalogue holds only "coins": the listed "Coins" keeps its own id but takes the
		// catalogue's data, and "gems" is dropped with an error.
		Store.Product p = Assert.Single(Initialise(store, "Coins", "gems"));
		Assert.Equal(("Coins", "coins pack", "More coins", 0.99f, "USD", "0.99"), (p.ProductIdentifier, p.Title, p.Description, p.Price, p.CurrencyCode, p.FormattedPrice));
		Assert.EndsWith(": gems", store.LastError);
		Assert.True(ok && store.IsInitalised && store.Ready);
	}

	[Fact]
	public void UnpaidPurchaseFailsAndIsLogged()
	{
		Store store = NewStore("coins");
		AnalyticsManager.EventLoggers.Clear();
		FlurryPlugin.Events.Clear();
		GameObject app = Host.Create("App");
		Host.Add<FlurryLogger>(app);
		Host.Add<ApplicationEventsListener>(app);
		Host.Activate(app);
		Store.Transaction t = Purchase(store, Initialise(store, "coins")[0]);
		Assert.Equal(Store.TransactionResult.Failed, t.Result);
		Assert.False(store.IsBusy);
		Assert.Contains(FlurryPlugin.Events, e => e.Key == "App_Event" && e.Value.Contains(t.PurchaseID));
	}

	[Fact]
	public void BusyAndUnregisteredPurchasesAreRefused()
	{
		Store store = NewStore("coins");
		List<Store.Product> products = Initialise(store, "coins");
		Assert.NotNull(store.PurchaseProduct(products[0], 1));
		// Refused because the first purchase has not yet had a frame to finish.
		Assert.Null(store.PurchaseProduct(products[0], 1));
		Assert.Equal("Transaction already processing.", store.LastError);
		Host.Frame();
		// Refused although the id is known, since this product object did not come from
		// Initialise.
		Assert.Null(store.PurchaseProduct(new Store.Product { ProductIdentifier = "coins" }, 1));
		Assert.Equal("Product coins has not been registered with the store system.", store.LastError);
	}

	[Fact]
	public void RefusedReceiptEndsFailed()
	{
		Store store = NewStore("coins");
		List<Store.Product> products = Initialise(store, "coins");
		GoogleIAB.MarkPaid("coins");
		Store.Transaction t = Purchase(store, products[0]);
		Assert.Equal(Store.TransactionResult.Failed, t.Result);
		Assert.NotNull(t.Receipt);
		Assert.Contains("fraudulent receipt", Host.Log);
	}

	[Fact]
	public void ProductHelpersConvertAndSortByPrice()
	{
		Store store = NewStore();
		var cars = new List<Car> { new Car { Price = 3 }, new Car { Price = 1 } };
		List<Store.Product> products = store.ConvertToBaseProducts(cars);
		products.Add(new Store.Product { Price = 2 });
		products.Sort(Store.ProductPriceSort);
		Assert.Equal(new float[] { 1, 2, 3 }, products.ConvertAll(p => p.Price));
		// The plain Product is not a Car and becomes null; the others keep the sorted order.
		Assert.Equal(new Car[] { cars[1], null, cars[0] }, store.ConvertToDerivedProducts<Car>(products));
	}
}
