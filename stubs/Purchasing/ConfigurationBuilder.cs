// Stand-in for Unity IAP (UnityEngine.Purchasing): the products and store settings a store is set up with.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public class ConfigurationBuilder
	{
		class GooglePlayConfiguration : IGooglePlayConfiguration
		{
			public string publicKey;

			public void SetPublicKey(string key)
			{
				publicKey = key;
			}
		}

		GooglePlayConfiguration m_google_play = new GooglePlayConfiguration();
		List<ProductDefinition> m_products = new List<ProductDefinition>();

		internal List<ProductDefinition> products
		{
			get { return m_products; }
		}

		ConfigurationBuilder()
		{
		}

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public T Configure<T>() where T : IStoreConfiguration
		{
			if (m_google_play is T)
			{
				return (T)(object)m_google_play;
			}
			throw new ArgumentException("No store configuration of type " + typeof(T).Name);
		}

		/// <summary>Adds a product; a second one with the same ID replaces the first.</summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			m_products.RemoveAll(p => p.id == id);
			m_products.Add(new ProductDefinition(id));
			return this;
		}
	}
}
