// Stand-in for Unity IAP's product types (UnityEngine.Purchasing): ProductType, ProductDefinition,
// ProductMetadata, Product and ProductCollection, as the scripts read them.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable }

	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }

		public ProductDefinition(string id, ProductType type)
		{
			this.id = storeSpecificId = id;
			this.type = type;
		}
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; }

		public ProductMetadata(string price) { localizedPriceString = price; }
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get { return true; } }

		public Product(ProductDefinition definition)
		{
			this.definition = definition;
			// No store here, so no price is known.
			metadata = new ProductMetadata("N/A");
		}
	}

	public class ProductCollection
	{
		readonly List<Product> all = new List<Product>();

		public ProductCollection(IEnumerable<ProductDefinition> definitions)
		{
			foreach (var d in definitions)
				all.Add(new Product(d));
		}

		/// <summary>Null when no product has that id.</summary>
		public Product WithID(string id)
		{
			return all.Find(p => p.definition.id == id);
		}
	}
}
