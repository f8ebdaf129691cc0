// Part of the Unity IAP stand-in (UnityEngine.Purchasing), not of the real library: the store that
// UnityPurchasing.Initialize starts. It sells the products it was set up with and answers each purchase
// one frame later (as a real store answers later), unpaid unless a test has called StandInBilling.AnswerPaid.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	internal class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		// Runs the store's answers in the frame loop.
		class Answerer : MonoBehaviour
		{
			internal readonly List<Action> m_pending = new List<Action>();

			void Update()
			{
				Action[] answers = m_pending.ToArray();
				m_pending.Clear();
				foreach (Action answer in answers)
				{
					answer();
				}
			}
		}

		static Answerer s_answerer;

		IStoreListener m_listener;
		ProductCollection m_products;

		public ProductCollection products
		{
			get { return m_products; }
		}

		internal StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
		{
			m_listener = listener;
			List<Product> list = new List<Product>();
			foreach (ProductDefinition definition in definitions)
			{
				list.Add(new Product(definition));
			}
			m_products = new ProductCollection(list.ToArray());
		}

		/// <summary>Runs answer in the next frame.</summary>
		internal static void Later(Action answer)
		{
			if (s_answerer == null)
			{
				GameObject go = new GameObject("IAPUtil");
				go.hideFlags = HideFlags.HideInHierarchy;
				Object.DontDestroyOnLoad(go);
				s_answerer = go.AddComponent<Answerer>();
			}
			s_answerer.m_pending.Add(answer);
		}

		public void InitiatePurchase(Product product)
		{
			if (product == null)
			{
				return;
			}
			Later(() =>
			{
				if (StandInBilling.paid)
				{
					product.receipt = StandInBilling.receipt;
					m_listener.ProcessPurchase(new PurchaseEventArgs(product));
				}
				else
				{
					m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				}
			});
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			if (this is T)
			{
				return (T)(object)this;
			}
			throw new ArgumentException("No store extension of type " + typeof(T).Name);
		}

		// This store never defers a purchase, so the listener is never called.
		public void RegisterPurchaseDeferredListener(Action<Product> callback)
		{
		}
	}
}
