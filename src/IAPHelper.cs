using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

/// <summary>
/// Singleton wrapper around Unity IAP that allows one purchase at a time and registers every
/// product as consumable.
/// </summary>
public class IAPHelper : MonoBehaviour , IStoreListener
{
	/// <summary>Purchase Item</summary>
	public class PurchaseItem
	{
		/// <summary>商品ID</summary>
		public string mProductId = string.Empty ;					
		/// <summary>Google Play に対して発行すべきプロダクト識別子（未指定の場合は商品ID）</summary>
		public string mPurchaseIdOfGooglePlay = string.Empty ;	
		/// <summary>AppStoreに対して発行すべきプロダクト識別子（未指定の場合はGoogle Playプロダクト識別子）</summary>
		public string mPurchaseIdOfAppStore = string.Empty ;		

		public PurchaseItem( string product_id , string purchase_id_of_google_play = null , string purchase_id_of_app_store = null )
		{
			mProductId = product_id ;
			// Empty or null platform IDs fall back along a chain: App Store ID to Google Play ID
			// to product ID. For example, ("gem100") gives "gem100" for all three.
			mPurchaseIdOfGooglePlay = string.IsNullOrEmpty( purchase_id_of_google_play ) ? mProductId : purchase_id_of_google_play ;
			mPurchaseIdOfAppStore = string.IsNullOrEmpty( purchase_id_of_app_store ) ? mPurchaseIdOfGooglePlay : purchase_id_of_app_store ;
		}
	}

	/// <summary>Purchase Process Completed</summary>
	/// <param name="product">Item executed Purchase</param>
	public delegate void OnSuccess( Product product ) ;

	/// <summary>Purchase Process Cenceled</summary>
	/// <param name="product">Item executed Purchase</param>
	/// <param name="reason">Reason of Cancel</param>
	public delegate void OnCanceled( Product product , PurchaseFailureReason reason ) ;

	/// <summary>Purchase Process Error</summary>
	/// <param name="product">Item executed Purchase</param>
	/// <param name="reason">Reason of Error</param>
	public delegate void OnFailed( Product product , PurchaseFailureReason reason ) ;

	/// <summary>Stoer Controller</summary>
	IStoreController		mStoreController ;		// The Unity Purchasing system.

	/// <summary>Store Controller Extensions for iOS/tvOS Platform</summary>
	IAppleExtensions		mAppleExtensions ;		// The store-specific Purchasing subset.

	/// <summary>初期化完了フラグ</summary>
	bool					mPurchaseInitialized ;

	/// <summary>連続呼出抑制制御用フラグ</summary>
	bool					mPurchaseInProgress ;

	/// <summary>Handler of Purchase Completed</summary>
	OnSuccess				mOnSuccess ;

	/// <summary>Handler of Purchase Cenceled</summary>
	OnCanceled				mOnCanceled ;

	/// <summary>Handler of Purchase Error</summary>
	OnFailed				mOnFailed ;

	/// <summary>This instance</summary>
	static IAPHelper		mInstance = null ;

	/// <summary>This instance</summary>
	public static IAPHelper Instance
	{
		get
		{
			return mInstance ;
		}
	}

	/// <summary>Called when Initialization is completed</summary>
	/// <param name="controller">Strore controller</param>
	/// <param name="extensions">Strore controller extensions</param>
	public void OnInitialized( IStoreController controller , IExtensionProvider extensions )
	{
		mStoreController = controller ;
		// GetExtension returns the Apple extension on every platform, so the deferred listener is
		// always registered.
		mAppleExtensions = extensions.GetExtension<IAppleExtensions>() ;
		mAppleExtensions.RegisterPurchaseDeferredListener( OnDeferred ) ;

		Debug.Log( "IAPHelper/OnInitialized() Available items:" ) ;
		foreach( var item in controller.products.all ) 
		{
			if( item.availableToPurchase ) 
			{
				Debug.Log( "  " + string.Join( " - " ,
					new[]
					{
						item.metadata.localizedTitle , 
						item.metadata.localizedDescription , 
						item.metadata.isoCurrencyCode , 
						item.metadata.localizedPrice.ToString() , 
						item.metadata.localizedPriceString , 
					} ) ) ;
			}
		}

		// Set only after the controller is stored, so purchase() never runs before
		// mStoreController exists.
		mPurchaseInitialized = true ;
	}

	/// <summary>Called when Initialization is Failed</summary>
	/// <param name="error">Reason of Failed</param>
	public void OnInitializeFailed( InitializationFailureReason error )
	{
		Debug.Log( "IAPHelper/OnInitializeFailed() Billing failed to initialize!" ) ;
		// Initialization failure leaves mPurchaseInitialized false, so every later Purchase call
		// returns false.
		switch( error )
		{
			case InitializationFailureReason.AppNotKnown :
				Debug.LogWarning( "IAPHelper/OnInitializeFailed() Is your App correctly uploaded on the relevant publisher console?" ) ;
				break ;
			case InitializationFailureReason.PurchasingUnavailable :
				Debug.LogWarning( "IAPHelper/OnInitializeFailed() Billing disabled!" ) ;
				break ;
			case InitializationFailureReason.NoProductsAvailable :
				Debug.LogWarning( "IAPHelper/OnInitializeFailed() No products available for purchase!" ) ;
				break ;
		}
	}

	/// <summary>Called when Purchase is completed</summary>
	/// <param name="e">Event Args for Purchase</param>
	public PurchaseProcessingResult ProcessPurchase( PurchaseEventArgs e )
	{
		Debug.Log( "IAPHelper/ProcessPurchase() Purchase OK: " + e.purchasedProduct.definition.id + ", Receipt: " + e.purchasedProduct.receipt ) ;

		if( mOnSuccess != null )
		{
			// The success handler runs before the method returns Complete, so anything the
			// purchase grants has to be handled inside the handler; the store then treats the
			// consumable as finished.
			mOnSuccess( e.purchasedProduct ) ;
		}

		mPurchaseInProgress = false ;

		return PurchaseProcessingResult.Complete ;
	}

	/// <summary>Called when Purchase is failed</summary>
	/// <param name="item">Product purchased</param>
	/// <param name="reason">Reason of Failed</param>
	public void OnPurchaseFailed( Product item , PurchaseFailureReason reason ) 
	{
		// PurchasingUnavailable is sent to the cancel handler, not the failure handler.
		if( reason == PurchaseFailureReason.UserCancelled || reason == PurchaseFailureReason.PurchasingUnavailable )
		{
			Debug.Log( "IAPHelper/OnPurchaseFailed() Purchase canceled: " + item.definition.id + ", reason=" + reason ) ;
			if( mOnCanceled != null )
			{
				mOnCanceled( item , reason ) ;
			}
		}
		else
		{
			Debug.Log( "IAPHelper/OnPurchaseFailed() Purchase failed: " + item.definition.id + ", reason=" + reason ) ;
			if( mOnFailed != null )
			{
				mOnFailed( item , reason ) ;
			}
		}

		// Clears the lock on every failure path, so a new purchase can start afterward.
		mPurchaseInProgress = false ;
	}

	/// <summary>Called when Purchase is deferred</summary>
	/// <param name="item">Product requested</param>
	void OnDeferred( Product item ) 
	{
		Debug.Log( "IAPHelper/OnDeferred() Purchase deferred: " + item.definition.id ) ;
	}

	/// <summary>Initialize</summary>
	/// <param name="google_play_api_key">Google Play Api Key</param>
	/// <param name="purchase_item_lists">Item List</param>
	void init( string google_play_api_key , List<PurchaseItem> purchase_item_lists )
	{
		var module = StandardPurchasingModule.Instance() ;
		module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser ;

		var builder = ConfigurationBuilder.Instance( module ) ;
		builder.Configure<IGooglePlayConfiguration>().SetPublicKey( google_play_api_key ) ;
		foreach( var purchase_item in purchase_item_lists )
		{
			// Only a Google Play ID is registered, so mPurchaseIdOfAppStore is never used here.
			builder.AddProduct( purchase_item.mProductId , ProductType.Consumable , new IDs
			{
				{ purchase_item.mPurchaseIdOfGooglePlay , GooglePlay.Name } , 
			} ) ;
		}

		UnityPurchasing.Initialize( this , builder ) ;
	}

	/// <summary>Execute Purchase</summary>
	/// <param name="product_id">Product ID</param>
	/// <param name="on_success">Callback of Process Completed</param>
	/// <param name="on_canceled">Callback of Process Cenceled</param>
	/// <param name="on_failed">Callback of Process Error</param>
	/// <returns>Process Proccessing Result</returns>
	bool purchase( string product_id , OnSuccess on_success , OnCanceled on_canceled , OnFailed on_failed )
	{
		// Check Initialization
		if( !mPurchaseInitialized ) 
		{
			Debug.LogWarning( "IAPHelper/Purchase() ERROR! Initialization is not completed." ) ;
			return false ;
		}
		
		// Check double execution
		if( mPurchaseInProgress ) 
		{
			Debug.LogWarning( "IAPHelper/Purchase() ERROR! Process is running." ) ;
			return false ;
		}

		// Setup handler of result
		mOnSuccess = on_success ;
		mOnCanceled = on_canceled ;
		mOnFailed = on_failed ;

		var item = mStoreController.products.WithID( product_id ) ;
		if( item == null ) 
		{
			return false ;
		}

		mStoreController.InitiatePurchase( item ) ;

		// Double execution destroyer
		mPurchaseInProgress = true ;

		// Executed success
		return true ;
	}

	/// <summary>Disposed</summary>
	void dispose()
	{
		// Destroy takes effect at the end of the frame, and mInstance is cleared straight away so
		// SetUp builds a new component.
		Destroy( this ) ;
		mInstance = null ;
	}

	/// <summary>on destroyer</summary>
	void OnDestroy()
	{
		dispose() ;

		GlobalObject.RequestGC() ;
	}

	/// <summary>Initializer</summary>
	/// <param name="go_parent">Parent of this object</param>
	/// <param name="google_play_api_key">Google Play Api Key</param>
	/// <param name="purchase_item_lists">Item List</param>
	/// <returns>instance</returns>
	public static IAPHelper SetUp( GameObject go_parent , string google_play_api_key , List<PurchaseItem> purchase_item_lists )
	{
		if( !go_parent )
		{
			return null ;
		}

		// Already Initialize
		if( mInstance )
		{
			return mInstance ;
		}

		mInstance = go_parent.GetComponent<IAPHelper>() ;
		if( !mInstance )
		{
			mInstance = go_parent.AddComponent<IAPHelper>() ;
		}
		if( mInstance )
		{
			mInstance.init( google_play_api_key , purchase_item_lists ) ;
		}

		return mInstance ;
	}

	/// <summary>Is it ready for Purchase?</summary>
	/// <returns>Indicates whether Purchase is Ready</returns>
	public static bool IsReady()
	{
		// Check instance
		if( !mInstance )
		{
			return false ;
		}

		// Check Initialization has done
		if( !mInstance.mPurchaseInitialized || mInstance.mPurchaseInProgress )
		{
			return false ;
		}

		return true ;
	}

	/// <summary>Execute Purchase</summary>
	/// <param name="product_id">Product ID</param>
	/// <param name="on_success">Callback of Process Completed</param>
	/// <param name="on_canceled">Callback of Process Cenceled</param>
	/// <param name="on_failed">Callback of Process Error</param>
	/// <returns>Process Proccessing Result</returns>
	public static bool Purchase( string product_id , OnSuccess on_success , OnCanceled on_canceled , OnFailed on_failed )
	{
		// Check instance
		if( !mInstance )
		{
			Debug.LogWarning( "IAPHelper/Purchase() ERROR! SetUp is required." ) ;
			return false ;
		}

		return mInstance.purchase( product_id , on_success , on_canceled , on_failed ) ;
	}
}
