using UnityEngine;
using System.Linq;

/// <summary>
/// 売却不可の重複アイテムチェック.
/// </summary>
public class CannotSellItemCheck
{
	/// <summary>
	/// 売却不可のアイテムは重複したらエラー
	/// </summary>
	/// <param name="_item_data">調べたいアイテム.</param>
	/// <param name="_add_count">追加数。入手しようとしている数.</param>
	public static bool IsOverflow(GameClass.ItemInfo.ItemData _item_data, int _add_count = 0)
	{
		if( _item_data == null )
		{
			return false;
		}

		int max = ServerCache.cacheGameData.itemMaxData.getItemTypeMax(_item_data.item_type);
		return ( _item_data.count + _add_count ) > max;
	}
	
	
	/// <summary>
	/// 売却不可のアイテムは重複したらエラー
	/// </summary>
	/// <param name="_item_id">調べたいアイテム.</param>
	/// <param name="_add_count">追加数。入手しようとしている数.</param>
	public static bool IsOverflow(int _item_id, int _add_count = 0)
	{
		// Searches only the user's owned items. An id the user does not own gives null, so the
		// result is false.
		var itemData =  ServerCache.cacheGameData.itemInfo.userItems.FirstOrDefault((GameClass.ItemInfo.ItemData _item) => 
		                                                                      {
			return _item.item_id == _item_id;
		});

		return IsOverflow(itemData, _add_count);
	}

	/// <summary>
	/// 売却不可のアイテムかをチェック
	/// </summary>
	/// <returns><c>true</c> if is cannot sell item the specified _item_data; otherwise, <c>false</c>.</returns>
	/// <param name="_item_data">Item data.</param>
	public static bool IsCannotSellItem(GameClass.ItemInfo.ItemData _item_data)
	{
		// Only these four item types count as unsellable.
		return _item_data.item_type == GameClass.ItemInfo.eItemType.LEGEND_GEAR   ||
			   _item_data.item_type == GameClass.ItemInfo.eItemType.SOUL_SKILL 	  ||
			   _item_data.item_type == GameClass.ItemInfo.eItemType.RENDO_GROWTH  || 
			   _item_data.item_type == GameClass.ItemInfo.eItemType.KIZUNA_GROWTH;
	}

	/// <summary>
	/// 売却不可のアイテムかどうかをチェック
	/// </summary>
	/// <returns><c>true</c> if is cannot sell item the specified _item_id; otherwise, <c>false</c>.</returns>
	/// <param name="_item_id">Item identifier.</param>
	public static bool IsCannotSellItem(int _item_id)
	{
		GameClass.ItemInfo.ItemData itemData =  ServerCache.cacheGameData.itemInfo.Find(_item_id);

		return IsCannotSellItem(itemData);
	}

	
	/// <summary>
	/// 所持ができない仕様のアイテムかどうかのポップアップオープン.
	/// </summary>
	/// <param name="_item_data">Item data.</param>
	/// <param name="_ok_delegate">Ok delegate.</param>
	public static void OpenCannotAddItemPopup(GameClass.ItemInfo.ItemData _item_data, EventDelegate _ok_delegate = null)
	{
		s_window_text.Record record = StaticTextLoader.GetWindowText("CannotSellItem");
		PopupListManager.instance.Open<PopupCommonWindow>(new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_ONLY, record.title, record.contents), _ok_delegate);
	}

	/// <summary>
	///  所持ができない仕様のアイテムかどうかのポップアップオープン.
	/// </summary>
	/// <param name="_item_id">Item identifier.</param>
	/// <param name="_ok_delegate">Ok delegate.</param>
	public static void OpenCannotAddItemPopup(int _item_id, EventDelegate _ok_delegate = null)
	{
		GameClass.ItemInfo.ItemData itemData =  ServerCache.cacheGameData.itemInfo.Find(_item_id);
		OpenCannotAddItemPopup(itemData, _ok_delegate);
	}
	
	/// <summary>
	/// Returns true only when the popup was opened, that is, for an unsellable item that would
	/// exceed its type maximum.
	/// </summary>
	public static bool CheckAndOpenPopup(GameClass.ItemInfo.ItemData _item_data, int _add_count = 0, EventDelegate _ok_delegate = null)
	{
		// 取得しようとしているデータがnull.
		if( _item_data == null)
		{
			return false;
		}
		
		// 入手不可なアイテムでは無かった。
		if (!IsCannotSellItem(_item_data))
		{
			return false;
		}

		// 重複しなかった
		if (!IsOverflow(_item_data, _add_count))
		{
			return false;
		}

		OpenCannotAddItemPopup(_item_data, _ok_delegate);

		return true;
	}

	public static bool CheckAndOpenPopup(int _item_id, int _add_count = 0, EventDelegate _ok_delegate = null)
	{
		GameClass.ItemInfo.ItemData item_data = ServerCache.cacheGameData.itemInfo.Find(_item_id);
		return CheckAndOpenPopup(item_data, _add_count, _ok_delegate);
	}

}
