// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service: no store is reached, so every purchase fails unless a test set it: no registry serves Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

	public partial class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type)
		{
			this.id = storeSpecificId = id;
			this.type = type;
		}

		public string id { get; }
		public string storeSpecificId { get; }
		public ProductType type { get; }
	}

	public partial class ProductMetadata
	{
		public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
		{
			localizedPriceString = priceString;
			localizedTitle = title;
			localizedDescription = description;
			isoCurrencyCode = currencyCode;
			this.localizedPrice = localizedPrice;
		}

		public string localizedPriceString { get; }
		public string localizedTitle { get; }
		public string localizedDescription { get; }
		public string isoCurrencyCode { get; }
		public decimal localizedPrice { get; }
	}

	public partial class Product
	{
		public Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
		}

		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
		public bool hasReceipt => receipt != null;
	}

	public partial class ProductCollection
	{
		public ProductCollection(Product[] all) { this.all = all; }

		public Product[] all { get; }

		public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
	}

	public partial class PurchaseEventArgs
	{
		public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

		public Product purchasedProduct { get; }
	}

	public interface IExtensionProvider { }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public partial class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
	}

	public partial class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		/// <summary>
		/// The module argument is ignored here, while Unity sets up its store from the module it is
		/// given.
		/// </summary>
		public static ConfigurationBuilder Instance(StandardPurchasingModule first) => new ConfigurationBuilder();

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static partial class UnityPurchasing
	{
		/// <summary>Answers OnInitialized on the next frame with the configured products, unpriced and unowned unless a test set them.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			// Each product gets its id as the title, with an empty price string, empty currency
			// code and a price of 0, whereas Unity fills the metadata from the store.
			var store = new StandInStore(listener, builder.products.Select(d => new Product(d, new ProductMetadata("", d.id, "", "", 0m))).ToArray());
			EngineHost.Post(() => listener.OnInitialized(store, store));
		}
	}

	/// <summary>The store behind UnityPurchasing: no payment can be made, so a purchase fails with PurchasingUnavailable
	/// unless the test's own call to SetPurchasedForTest marked that product bought. Receipts carry no valid signature.</summary>
	public partial class StandInStore : IStoreController, IExtensionProvider
	{
		private static readonly HashSet<string> purchasedForTest = new HashSet<string>();
		private readonly IStoreListener listener;

		internal StandInStore(IStoreListener listener, Product[] products)
		{
			this.listener = listener;
			this.products = new ProductCollection(products);
			foreach (Product p in products)
				if (purchasedForTest.Contains(p.definition.id))
					SetReceipt(p);
		}

		/// <summary>Test hook only: nothing in the program calls it.</summary>
		public static void SetPurchasedForTest(string productId) => purchasedForTest.Add(productId);

		/// <summary>Test hook only: forgets the purchases set by SetPurchasedForTest.</summary>
		public static void ClearPurchasesForTest() => purchasedForTest.Clear();

		public ProductCollection products { get; }

		public void InitiatePurchase(string productId) => InitiatePurchase(products.WithID(productId));

		public void InitiatePurchase(Product product)
		{
			EngineHost.Post(() =>
			{
				if (product == null || !purchasedForTest.Contains(product.definition.id))
				{
					listener.OnPurchaseFailed(product, product == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PurchasingUnavailable);
					return;
				}
				SetReceipt(product);
				// The listener's Complete or Pending answer is ignored here, whereas in Unity a
				// Pending result keeps the transaction open until ConfirmPendingPurchase.
				listener.ProcessPurchase(new PurchaseEventArgs(product));
			});
		}

		/// <summary>
		/// This does nothing here, while in Unity it finishes a transaction that ProcessPurchase
		/// left Pending.
		/// </summary>
		public void ConfirmPendingPurchase(Product product) { }

		private static void SetReceipt(Product p)
		{
			p.transactionID = "StandIn." + Guid.NewGuid().ToString("N");
			string payload = MiniJson.JsonEncode(new Dictionary<string, object> { { "json", MiniJson.JsonEncode(new Dictionary<string, object> { { "productId", p.definition.id }, { "orderId", p.transactionID } }) }, { "signature", "" } });
			p.receipt = MiniJson.JsonEncode(new Dictionary<string, object> { { "Store", "StandInStore" }, { "TransactionID", p.transactionID }, { "Payload", payload } });
		}
	}

	/// <summary>JSON to and from Dictionary&lt;string, object&gt; / List&lt;object&gt; / string / long / double / bool / null.</summary>
	public static partial class MiniJson
	{
		public static object JsonDecode(string json)
		{
			try
			{
				return json == null ? null : ToPlain(Newtonsoft.Json.Linq.JToken.ReadFrom(new Newtonsoft.Json.JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = Newtonsoft.Json.DateParseHandling.None }));
			}
			catch (Newtonsoft.Json.JsonException)
			{
				return null;
			}
		}

		public static string JsonEncode(object json) => Newtonsoft.Json.JsonConvert.SerializeObject(json);

		private static object ToPlain(Newtonsoft.Json.Linq.JToken t)
		{
			switch (t)
			{
				case Newtonsoft.Json.Linq.JObject o: return o.Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
				case Newtonsoft.Json.Linq.JArray a: return a.Select(ToPlain).ToList();
				case Newtonsoft.Json.Linq.JValue v when v.Type == Newtonsoft.Json.Linq.JTokenType.Integer: return Convert.ToInt64(v.Value);
				case Newtonsoft.Json.Linq.JValue v when v.Type == Newtonsoft.Json.Linq.JTokenType.Float: return Convert.ToDouble(v.Value);
				case Newtonsoft.Json.Linq.JValue v: return v.Value;
				default: return null;
			}
		}
	}
}
