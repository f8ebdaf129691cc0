/// <summary>
/// 課金レシートの保存
/// Keeps the store receipt of the purchase that is being redeemed, in memory and in
/// LocalSaveData.PURCHASE_INFO_FILE_NAME, so a purchase the server has not yet taken survives a
/// crash or a failed request and is sent again.
/// </summary>
public static class PurchaseData
{
	/// <summary>
	/// 購入情報
	/// </summary>
	public class PurchaseInfo
	{
		public string mProductId = string.Empty;			// プロダクトID
		public string mReceipt = string.Empty;				// ストアのレシート
		public bool mIsSuccess = false;						// ストアで購入できたか
		public string mIsoCurrencySymbol = string.Empty;	// 通貨コード
		public double mPriceInLocalCurrency = 0.0;			// 現地通貨での価格
	}

	/// <summary>
	/// 処理中のレシート
	/// </summary>
	private static PurchaseInfo m_purchase_info = null;

	/// <summary>
	/// レシートを作る
	/// </summary>
	public static PurchaseInfo MakeReceipt( string _product_id, string _receipt, bool _is_success, string _iso_currency_symbol, double _price )
	{
		m_purchase_info = new PurchaseInfo();
		m_purchase_info.mProductId = _product_id;
		m_purchase_info.mReceipt = _receipt;
		m_purchase_info.mIsSuccess = _is_success;
		m_purchase_info.mIsoCurrencySymbol = _iso_currency_symbol;
		m_purchase_info.mPriceInLocalCurrency = _price;
		return m_purchase_info;
	}

	/// <summary>
	/// 処理中のレシートを返す
	/// </summary>
	public static PurchaseInfo GetReceipt()
	{
		return m_purchase_info;
	}

	/// <summary>
	/// レシートファイルがあるか
	/// </summary>
	public static bool IsReceiptFile()
	{
		return LocalSaveData.IsFileExists( LocalSaveData.PURCHASE_INFO_FILE_NAME );
	}

	/// <summary>
	/// レシートファイルを書き込む
	/// </summary>
	public static bool WriteReceiptFile()
	{
		if( m_purchase_info == null )
		{
			return false;
		}
		return LocalSaveData.WriteFile( LocalSaveData.PURCHASE_INFO_FILE_NAME, MiniJsonWrapper.ToJson( m_purchase_info ) );
	}

	/// <summary>
	/// レシートファイルを読み込んで処理中のレシートにする
	/// </summary>
	/// <returns>読めたらtrue</returns>
	public static bool ReadReceiptFile()
	{
		PurchaseInfo purchase_info = MiniJsonWrapper.ToObject<PurchaseInfo>( LocalSaveData.ReadFile( LocalSaveData.PURCHASE_INFO_FILE_NAME ) );
		if( purchase_info == null || string.IsNullOrEmpty( purchase_info.mProductId ) )
		{
			return false;
		}
		m_purchase_info = purchase_info;
		return true;
	}

	/// <summary>
	/// レシートファイルを消す
	/// </summary>
	public static void DeleteReceiptFile()
	{
		LocalSaveData.DeleteFile( LocalSaveData.PURCHASE_INFO_FILE_NAME );
		m_purchase_info = null;
	}
}
