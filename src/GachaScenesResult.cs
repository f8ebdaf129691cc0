/*
 * Shows the gacha result screen for a drawn character. It fills the battle unit, name, parameters,
 * kizuna skill, option skills and special motion from the first drawn character's weapon data, and
 * starts that character's illustration and first voice. Ready asks the draw-scene server manager
 * whether the draw raised the rarity of a same-series weapon. If so, "Result_Ui_ClassUp" plays,
 * isButtonLock is set and the skill message buttons are disabled. ShowRarityUpPopup opens the
 * class-up message, and its OK handler plays "ButtonOpen", clears the lock and re-enables those
 * buttons.
 */
using System.Linq;

using UnityEngine;

public class GachaScenesResult : GachaScenesResultBase {

	//-----------------------------------
	// 変数
	//-----------------------------------

	[SerializeField]
	private CharaReceiveResultWeaponIconList m_weapon_icon_list;
	[SerializeField]
	private Transform m_info_obj;
	[SerializeField]
	private Transform m_parameter_obj;
	[SerializeField]
	private Transform m_battle_unit_obj;
	[SerializeField]
	private Transform m_leader_skill_obj;
	[SerializeField]
	private UILabel m_has_shiori_value_label;
	[SerializeField]
	private UILabel m_once_gacha_label;
	/// <summary>
	/// Slots the option icons are drawn into; they are passed to UIOptionIcons.DrawIcons together
	/// with the weapon's options.
	/// </summary>
	[SerializeField]
	private Transform[] m_option_transforms;

	private UIBattleUnit m_battle_unit;
	private VoiceSoundController m_voice_sound_controller;
	/// <summary>
	/// Found on the first DrawGachaCharacter call and reused on later calls.
	/// </summary>
	private SkillMessage m_kizuna_skill_message;
	private SkillMessage[] m_option_skill_messages;
	private readonly UIOptionIcons m_option_icons = new UIOptionIcons();

	//-----------------------------------
	// メソッド
	//-----------------------------------

	/// <summary>
	/// 準備処理
	/// </summary>
	public override void Ready() {

		base.Ready();

		this.gameObject.SetActive( true );

		m_has_shiori_value_label.text = ServerCache.cacheUserData.jewel.ToString();

		m_once_gacha_label.text = GachaScenesManager.instance.gachaInfo.once_gacha_price.ToString();
		//ガチャキャラを設定
		m_draw_character = GachaScenesManager.instance.drawCharacters[0];
		var base_data = m_draw_character.weaponData;
		// Unlike the overlap screen, this result turns the magic background effect on.
		GachaScenesManager.instance.backGroundEffect.SetActive_MagicEffect( true );

		DrawGachaCharacter( base_data );

		GachaScenesManager.instance.backGroundEffect.GachaCharacterIllust.Init( m_draw_character );
		m_weapon_icon_list.Init( base_data );

		//クラスアップの確認 クラスアップの場合Inactiveのボタンが表示されてしまうため
		bool up = ServerManagerSingleton<ServerManager.DrawGachaScenes>.instance.IsRarityUpHaveSameSeriesWeapon( m_draw_character.weaponData.id );

		var animator = GetComponent<Animator>();
		if ( up ) {
			// Layer 0 with normalized time 0 restarts the state from its beginning, even if it is
			// already playing.
			animator.Play( "Result_Ui_ClassUp", 0, 0 );
		}
		else {
			animator.Play( "Result_Ui", 0, 0 );
		}

		GachaScenesManager.instance.backGroundEffect.GachaCharacterIllust.Draw();

		m_voice_sound_controller = this.gameObject.AddComponent<VoiceSoundController>();
		if ( m_voice_sound_controller ) {
			m_voice_sound_controller.Init(
				m_draw_character.weaponData.weapon_id,
				"Sounds/VOICE/Unit/" + m_draw_character.weaponData.unit_id.ToString( "D4" )
			);
			m_voice_sound_controller.PlayVoice( VoiceSoundController.VoiceId.GACHA_FIRST, true );
		}

		var http_voice_play_button = Common.ComponentFindChild<UIButton>(
			this.gameObject,
			"Parameter/VoiceButton"
		);
		http_voice_play_button.onClick.Clear();
		// The replay handler ignores presses while the lock is set and stops other voices before
		// playing.
		http_voice_play_button.onClick.Add( new EventDelegate( () => {

			if ( isButtonLock ) {
				return;
			}

			GlobalObject.Instance.soundManager.StopAllVoice();
			if ( m_voice_sound_controller != null ) {
				m_voice_sound_controller.PlayVoice( VoiceSoundController.VoiceId.GACHA_FIRST );
			}
		} ) );

		// The lock is true only in the class-up case; the OK handler in ShowRarityUpPopup clears
		// it.
		isButtonLock = up;
	}

	private void DrawGachaCharacter( GameClass.WeaponParams _weapon ) {
		m_battle_unit = new UIBattleUnit( m_battle_unit_obj, _weapon );
		m_battle_unit.ChangeRedStar( m_draw_character.red_star );
		m_battle_unit.Load();
		m_battle_unit.SetElementIcon( string.Empty );
		m_battle_unit.SetWeaponIcon( string.Empty );

		var info = new UICharacterInfoHero( m_info_obj, _weapon.unitData );
		info.SetLabel( UICharacterInfoBase.eLabelType.NAME, _weapon.fullName );
		info.SetLabel( UICharacterInfoBase.eLabelType.LEVEL_NOW, null );
		info.SetLabel( UICharacterInfoBase.eLabelType.LEVEL_MAX, null );

		var wep_info = new UIParameterInfoWeapon( m_parameter_obj, _weapon );
		wep_info.SetLabel( UIParameterInfoBase.eLabelType.HP_NOW, null );
		wep_info.SetLabel( UIParameterInfoBase.eLabelType.HP_ORIGIN, null );
		wep_info.SetLabel( UIParameterInfoBase.eLabelType.ATK_NOW, null );
		wep_info.SetLabel( UIParameterInfoBase.eLabelType.ATK_ORIGIN, null );
		wep_info.SetLabel( UIParameterInfoBase.eLabelType.ATK_ELEM_NAME, null );
		wep_info.SetLabel( UIParameterInfoBase.eLabelType.ATK_ELEM_NOW, null );
		wep_info.SetLabel( UIParameterInfoBase.eLabelType.DEF_NOW, null );
		wep_info.SetLabel( UIParameterInfoBase.eLabelType.DEF_ORIGIN, null );
		wep_info.SetLabel( UIParameterInfoBase.eLabelType.COST_ETHER_NOW, null );

		// The first SkillMessage under the parameter object, inactive ones included, serves as the
		// kizuna message.
		if ( m_kizuna_skill_message == null ) {
			m_kizuna_skill_message = m_parameter_obj.GetComponentsInChildren<SkillMessage>( true )[0];
		}

		m_kizuna_skill_message.SetMessage( _weapon.kizuna_skill_id, SkillMessage.SkillType.KizunaSkill );

		var kizuna_skill = new UIKizunaSkill( m_kizuna_skill_message.transform.parent );
		kizuna_skill.SetSkillIcon( _weapon.kizuna_skill_id );

		var _kizuna_parent = m_kizuna_skill_message.transform.parent;

		if( _kizuna_parent != null ) {
			// The kizuna section is shown only for a skill id above zero.
			_kizuna_parent.gameObject.SetActive( _weapon.kizuna_skill_id > 0 );
		}

		//強化一覧
		var serverOptionInfos = UIOptionIcons.GetOptionInfosFromServerCache( _weapon.options );

		m_option_icons.LoadIcon( serverOptionInfos );
		m_option_icons.DrawIcons( serverOptionInfos, m_option_transforms, _weapon.options );

		var iconArea = this.m_parameter_obj.FindChild( "IconArea" ).GetComponent<UIGrid>();

		if ( m_option_skill_messages == null ) {
			// Only SkillMessages whose object name contains "Ability" serve as option messages, in
			// hierarchy order.
			m_option_skill_messages = iconArea.transform.GetComponentsInChildren<SkillMessage>( true ).Where( ( _item ) => {
				return _item.gameObject.name.Contains( "Ability" );
			} ).ToArray();
		}

		if ( m_option_skill_messages != null ) {
			for ( int num = 0; num < m_option_skill_messages.Length; ++num ) {
				// Messages pair with options by index, and any extra messages are hidden: with 3
				// messages and 2 options, the first two are filled and the third is hidden.
				// serverOptionInfos must hold an entry for each option index.
				if ( num >= _weapon.options.Length ) {
					m_option_skill_messages[num].gameObject.SetActive( false );
				}
				else {
					m_option_skill_messages[num].SetMessage( serverOptionInfos[num] );
					m_option_skill_messages[num].gameObject.SetActive( true );
				}
			}
		}

		bool up = ServerManagerSingleton<ServerManager.DrawGachaScenes>.instance.IsRarityUpHaveSameSeriesWeapon( m_draw_character.weaponData.id );
		// In the class-up case, the skill message buttons stay disabled until the popup's OK
		// handler turns them back on.
		if ( up ) {

			if ( m_option_skill_messages != null ) {
				foreach ( var m in m_option_skill_messages ) {
					if ( m.GetButton() != null ) {
						m.GetButton().enabled = false;
					}
				}
			}

			if ( m_kizuna_skill_message != null && m_kizuna_skill_message.GetButton() ) {
				m_kizuna_skill_message.GetButton().enabled = false;
			}
		}

		// The grid is repositioned after its children are toggled, so its layout matches the
		// messages just shown or hidden.
		iconArea.Reposition();

		var special = new UISpecialMotion( m_leader_skill_obj );
		special.SetSkillName( _weapon );

	}

	/// <summary>
	/// 終了処理
	/// </summary>
	protected override void Dispose() {

		m_battle_unit.Unload();
		GlobalObject.Instance.soundManager.PlayBGM( 14, 1.0f, 1.0f );
		GlobalObject.Instance.soundManager.StopAllVoice();
		GachaScenesManager.instance.backGroundEffect.GachaCharacterIllust.Dispose();
		m_weapon_icon_list.Dispose();
		// Unused assets are unloaded after the illustration and icon list are released, so their
		// assets can be freed.
		Resources.UnloadUnusedAssets();

		m_option_icons.UnLoadIcon();

		base.Dispose();
	}

	public void UpdateJewelView() {
		m_has_shiori_value_label.text = ServerCache.cacheUserData.jewel.ToString();
	}

	public void PlayCountUpUnitLevel() {
	}

	public void PlayCountUpKizunaLevel() {
	}
	/// <summary>
	/// レアリティアップのMSG表示
	/// </summary>
	public void ShowRarityUpPopup() {
		var parameter = new PopupCommonWindow.CommonWindowParam( PopupCommonWindow.eButtonType.OK_ONLY, "クラスアップ", "" );
		var weapon_name = "【" + m_draw_character.weaponData.unitData.name + "(" + m_draw_character.weaponData.name + ")】";
		s_window_text.Record text_data = null;
		// Red star weapons use the "GachaClassupRed" text and all others use "GachaClassup"; {0}
		// is the bracketed name and {1} the rarity.
		text_data = StaticTextLoader.GetWindowText( m_draw_character.weaponData.red_star ? "GachaClassupRed" : "GachaClassup" );
		if ( text_data != null ) {
			string convert_text = "";
			convert_text = text_data.contents;
			convert_text = string.Format( convert_text, weapon_name, System.Convert.ToString( m_draw_character.weaponData.rarity ) );
			parameter.comment = convert_text;
			parameter.title = text_data.title;
		}
		else {
			parameter.comment = weapon_name + "★" + System.Convert.ToString( m_draw_character.weaponData.rarity ) + " 赤星を獲得しました。\n" + "これにより" + weapon_name + "がクラスアップしました。";
			parameter.title = "クラスアップ";
		}
		var popup = PopupListManager.instance.Open<PopupCommonWindow>( parameter );
		// Pressing OK ends the locked class-up state: the buttons reappear and the skill message
		// buttons accept presses again.
		popup.SetOkButtonEvent( new EventDelegate( () => {
			var animator = GetComponent<Animator>();
			animator.Play( "ButtonOpen", 0, 0 );
			isButtonLock = false;

			if ( m_option_skill_messages != null ) {
				foreach ( var m in m_option_skill_messages ) {
					if ( m.GetButton() != null ) {
						m.GetButton().enabled = true;
					}
				}
			}

			if ( m_kizuna_skill_message != null && m_kizuna_skill_message.GetButton() ) {
				m_kizuna_skill_message.GetButton().enabled = true;
			}
		} ) );
	}
}
