/*
 * Announces a weapon joining the party. SetData looks up the weapon by its ID in the cached user
 * weapons, then builds its icon, hidden battle model, bookmark illustration, name text and voice
 * controller, so PlayHeroVoice can play only after that. OK and back close the popup while it is
 * open, and Skip jumps the opening animation to its end.
 */
using UnityEngine;

/// <summary>
/// パーティ結成したヒーローランク追加表示ポップアップ
/// </summary>
public class PopupHeroPartyJoin : PopupController
{
	[SerializeField]
	private UnityEngine.Transform m_weapon_icon_root;				//	システムアイコンのルート

	[SerializeField]
	private UnityEngine.Transform m_bookmark_root;					// ブックマークのルート

	[SerializeField]
	private UnityEngine.Transform m_unit_graphic_root;				// モデルルート

	[SerializeField]
	private UILabel	m_character_name_label;			// ヒーロー名表示ラベル

	[SerializeField]
	private	UnityEngine.Collider m_ok_button_collider;			// ヒーローランク回転終了ボタン

	private int m_join_weapon_id;								// 武器マスターID

	private UIHeroIllust m_bookmark_unit = null;				// ブックマーク表示ユニット

	private UIBattleUnit m_battle_unit;							// モデル
	
	private VoiceSoundController m_voice_sound_controller = null;
	// ========================================
	// オーバーライド

	public override void SetData(object _join_weapon_id)
	{
		base.SetData(_join_weapon_id);

		m_join_weapon_id = (int)_join_weapon_id;
		GameClass.WeaponParams joind_weapon = System.Array.Find(ServerCache.cacheGameData.userWeapons, data => data.weapon_id == m_join_weapon_id);
		GameClass.WeaponParams having_weapon = joind_weapon.highRarityWeapon_inHasWeapon;

		IconWeapon system_icon = IconWeapon.Create(m_weapon_icon_root);
		// Puts the icon and all its children on the Popup2D layer.
		OKUtility.SetLayerRecursive(system_icon.gameObject, "Popup2D");
		system_icon.SetData(joind_weapon);
		// Active時にLong押しの判定を受け付けるようにする
		system_icon.SetLongPress(new EventDelegate(()=>
		{
			// 自身が開いていなければ動作させない
			if (PopupListManager.instance.activePopup != this)
			{
				return;
			}

			SoundUtil.PlaySE_PositiveButton();
			// Info opens for having_weapon's id, taken from highRarityWeapon_inHasWeapon, rather
			// than for the joined weapon itself.
			PopupListManager.instance.Open<PopupHeroInfo>(having_weapon.id);
		}));

		m_battle_unit = new UIBattleUnit(m_unit_graphic_root, joind_weapon);
		// The model is kept inactive while it loads.
		m_battle_unit.SetActive(false);
		m_battle_unit.Load(true);
		m_battle_unit.GetAnimationOverride().Init();

		m_bookmark_unit = new UIHeroIllust(m_bookmark_root, joind_weapon, false);
		m_bookmark_unit.ChangeRedStar(false);
		m_bookmark_unit.LoadBookMark();

		string txt = string.Format(
			StaticTextLoader.GetCommonTextByKey("PartyJoin_MainText"), // [{0}] を追加した！
			joind_weapon.fullName
			);
		m_character_name_label.text = txt;

		//	ボイスのロード
		m_voice_sound_controller = this.gameObject.AddComponent<VoiceSoundController> ();

		if (m_voice_sound_controller)
		{
			// The voice folder uses the unit id padded to four digits; for example, unit 7 gives
			// "Sounds/VOICE/Unit/0007".
			m_voice_sound_controller.Init (system_icon.weaponData.weapon_id, 
				"Sounds/VOICE/Unit/" + system_icon.weaponData.unit_id.ToString ("D4"));
		}
	}

	public void PlayHeroVoice()
	{
		// ボイス
		if (m_voice_sound_controller != null)
		{
			m_voice_sound_controller.PlayVoice(VoiceSoundController.VoiceId.PARTY_JOIN, true);
		}
	}

	/// <summary>
	/// パーティー結成完了ゲームへボタン押下
	/// </summary>
	public void OnClickOK()
	{
		if (!IsOpened())
			return;

		if (null != m_ok_button_collider)
		{
			// Disabling the collider blocks further taps while the close runs.
			m_ok_button_collider.enabled = false;
		}

		// サウンド
		SoundUtil.PlaySE_PositiveButton();
		// ポップアップの終了
		Close();
	}

	public void OnClickSkip() {

		Debug.Log("Button Pressed");

		
		AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
		
		// Acts only while the Open state is still under way; normalizedTime 1 jumps it to its
		// final frame, so a tap after the end does nothing.
		if (info.IsName("Open") && info.normalizedTime < 1.0f) {
			animator.Play("Open", 0, 1.0f);
		}
	}
	//////////////////////////////////////////////////////
	// ローカル限定の戻る操作
	public override bool OnPushBackButton()
	{
		if (IsOpened())
		{
			// サウンド
			SoundUtil.PlaySE_NegativeButton();
			// ペインの終了
			Close();
			// Returns true only when it closed the popup.
			return true;
		}

		return false;
	}
	// ローカル限定の戻る操作
	//////////////////////////////////////////////////////	
}
