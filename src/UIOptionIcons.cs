/*
 * Loads one option-icon atlas from an asset bundle into a cache. DrawIcons then points the Icon
 * sprite under each option transform at that atlas, using a sprite named from the option's icon
 * ID, and toggles an optional frame. LoadIcon must run before DrawIcons; until it has, DrawIcons
 * logs an error and skips every slot. UnLoadIcon releases the bundle and empties the cache, so the
 * next LoadIcon fetches it again. The static helpers build OptionInfo arrays from ServerCache for
 * these methods.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>オプション表示用のアイコン類を管理するクラス</summary>
public class UIOptionIcons
{
	/// <summary>オプションアイコンASSETBUNDLE置き場</summary>
	private const string OPTION_ICON_AB_PATH = "IconSkill/NAtlas/OptionSkill";
	/// <summary>オプションアイコンASSETBUNDLE名 テンプレ</summary>
	/// <remarks>第一引数にiconIDの0詰め2桁を</remarks>
	private const string OPTION_ICON_AB_NAME_TEMPLATE = "IconOptionSkill_{0}";
	/// <summary>オプションアイコンSpriteName テンプレ</summary>
	/// <remarks>第一引数にiconIDの0詰め4桁を</remarks>
	private const string OPTION_ICON_SPRITE_NAME_TEMPLATE = "AbilityIcon_{0}";

	/// <summary>
	/// Child names searched under each option transform: the sprite holder, and the frame toggled
	/// from option data.
	/// </summary>
	private const string ICON_PATH = "Icon";
	private const string UNIQUE_FRAME_PATH = "UniqueFrame";

	/// <summary>
	/// The only cache key. Formatted with "D2" it becomes "01", which gives the bundle name
	/// "IconOptionSkill_01".
	/// </summary>
	private const int atlas_id = 1;

	/// <summary>読み込み済みのオプションアイコンAtlas群 Key = atlas_id value = Atlas</summary>
	/// <remarks>現状読み込ませ方的に、Atlasが複数枚になることはありえないはずだから、
	///  こちらの事情として一つに決め打ちして運用します
	///  読み込みに時間がかかるので、毎回ロードするのではなく、一度読み込めばUnloadするまでは読み込みに行かないようにしていきます</remarks>
	private readonly Dictionary<string, UIAtlas> m_loaded_option_icon_atlases =
		new Dictionary<string, UIAtlas>();
	
	

	/// <summary>指定のオプション能力群のアイコンを読み込んでキャッシュします</summary>
	public void LoadIcon(GameClass.OptionInfo[] _option_infos)
	{
		// Null or empty input loads nothing, so DrawIcons still reports the atlas as missing
		// unless an earlier call loaded it.
		if (_option_infos == null || _option_infos.Length <= 0)
		{
			return;
		}

		for (int cnt = 0; cnt < _option_infos.Length; cnt++)
		{
			// The key does not depend on cnt, so at most one load happens. Later iterations and
			// calls skip, and the options' icon IDs play no part in loading.
			if (m_loaded_option_icon_atlases.ContainsKey(atlas_id.ToString("D2")) == true)
			{
				continue;
			}
			
			// AssetBundleロード
			UIAtlas load_atlas = ResourceABLoadList.GetLoadObject<UIAtlas>(OPTION_ICON_AB_PATH,
				string.Format(OPTION_ICON_AB_NAME_TEMPLATE, atlas_id.ToString("D2")));

			m_loaded_option_icon_atlases.Add(atlas_id.ToString("D2"), load_atlas);
		}
	}

	/// <summary>読み込みをキャッシュを含めて破棄するメソッド</summary>
	/// <remarks>今回のアイコンAssetBundleの場合、対象のAssetBundleは1枚しかないため、内部で一括アンロードしています</remarks>
	public void UnLoadIcon()
	{
		// Each pass unloads the one bundle and removes its key. The loop therefore runs once when
		// the atlas is cached and not at all otherwise.
		while (m_loaded_option_icon_atlases.Count > 0)
		{
			ResourceABLoadList.UnloadObject(OPTION_ICON_AB_PATH,
				string.Format(OPTION_ICON_AB_NAME_TEMPLATE, atlas_id.ToString("D2")));

			m_loaded_option_icon_atlases.Remove(atlas_id.ToString("D2"));
		}
		
		m_loaded_option_icon_atlases.Clear();
	}

	public void DrawIcons(GameClass.OptionInfo[] _option_infos, Transform[] _option_skilll_game_objects,
		GameClass.OptionData[] _option_datas=null)
	{
		if(_option_skilll_game_objects == null || _option_skilll_game_objects.Length <= 0)
		{ return; }

		if (_option_infos == null || _option_infos.Length <= 0)
		{ return; }

		for (int cnt = 0; cnt < _option_infos.Length; ++cnt)
		{
			// Infos beyond the number of transforms are dropped; 5 infos and 3 transforms draw
			// only the first 3.
			if(_option_skilll_game_objects.Length <= cnt)
			{
				return;
			}
			
			// アトラスを参照して、引数のアイコンIDに該当するアイコンを描画する。
			if (m_loaded_option_icon_atlases.ContainsKey(atlas_id.ToString("D2")) == false)
			{
				Debug.LogError("iconID:" + atlas_id.ToString("D2") + "がロードされていません。");
				continue;
			}

			Transform icon_trans = _option_skilll_game_objects[cnt].FindChild(ICON_PATH);
			if (icon_trans == null)
			{
				continue;
			}

			UISprite sprite_icon = icon_trans.GetComponent<UISprite>();
			if (sprite_icon == null)
			{
				continue;
			}
			
			sprite_icon.atlas = m_loaded_option_icon_atlases[atlas_id.ToString("D2")];
			// The icon ID is zero-padded to four digits, so icon_id 7 selects sprite
			// "AbilityIcon_0007" in the shared atlas.
			sprite_icon.spriteName = string.Format(OPTION_ICON_SPRITE_NAME_TEMPLATE,
				_option_infos[cnt].icon_id.ToString("D4"));


			// ユニーク系の枠（バツ枠も含む）が不要な場合は_option_dataを
			//  指定しないこと。
			if (_option_datas == null) { continue; } 

			// _option_datas is read at the same index as the infos and transforms, so its entries
			// must line up with _option_infos.
			Transform unique_frame_trans =
				_option_skilll_game_objects[cnt].FindChild(UNIQUE_FRAME_PATH);
			if (unique_frame_trans == null)
			{
				continue;
			}

			unique_frame_trans.gameObject.SetActive(GetFrameActive(_option_datas[cnt]));
		}
	}

	/// <summary>
	/// ユニーク枠関連を表示するか
	/// </summary>
	/// <param name="_option_data">表示したいオプションデータ</param>
	/// <returns>trueで表示する</returns>
	private bool GetFrameActive(GameClass.OptionData _option_data)
	{
		// Any non-zero condition_type shows the frame. Otherwise target_type 0 hides it, and
		// target_type 1 hides it only when target_param is 0 (target_param 2 shows it). Any other
		// target_type shows it.
		if (_option_data.condition_type != 0)
		{
			return true;
		}

		// ※ここから下は条件が揃っていない場合のルールです
		if (_option_data.target_type == 0)
		{
			// バツ枠下部を表示...
			return false;
		}

		if (_option_data.target_type == 1)
		{
			return _option_data.target_param != 0; // 剣0/弓1/槍2/杖3/盾4/扇5
		}

		// ユニーク枠-表示...
		return true;
	}

	// ---------------------------
	// static ヘルパーメソッド群 
	// ---------------------------

	/// <summary>
	/// サーバーキャッシュから、指定のオプション能力情報群を取り出します
	/// </summary>
	public static GameClass.OptionInfo[] GetOptionInfosFromServerCache(int[] _option_ids)
	{
		// The result keeps the input's order and length, with one ServerCache.GetOption result per
		// ID. A null array throws in foreach.
		List<GameClass.OptionInfo> infos = new List<GameClass.OptionInfo>();

		foreach (int option_id in _option_ids)
		{
			infos.Add(ServerCache.GetOption(option_id));
		}

		return infos.ToArray();
	}

	/// <summary>
	/// サーバーキャッシュから、指定のオプション能力情報群を取り出します
	/// </summary>
	public static GameClass.OptionInfo[] GetOptionInfosFromServerCache(GameClass.OptionData[] _option_datas)
	{
		List<GameClass.OptionInfo> infos = new List<GameClass.OptionInfo>();

		foreach (GameClass.OptionData option_data in _option_datas)
		{
			infos.Add(ServerCache.GetOption(option_data.id));
		}

		return infos.ToArray();
	}

}
