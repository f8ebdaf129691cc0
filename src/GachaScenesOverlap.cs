/*
 * Shows the gacha result for a drawn character next to a weapon the player already holds,
 * including how far the unit's level cap and kizuna skill level rise and how many capsules were
 * added. Ready must run first. It takes the first drawn character and reads the held weapon and
 * unit from its weapon data. It then fills the battle unit, capsule icon, level panels,
 * description, price and jewel labels, and starts the voice and the "Result_Ui" animation. The
 * level panels start at their values before the draw, and PlayCountUpUnitLevel and
 * PlayCountUpKizunaLevel step them up one at a time in coroutines, using fields that Ready set.
 * Dispose restores the background music, stops voices and frees the battle unit and the kizuna
 * weapon icon.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// ガチャキャラ被り演出
/// </summary>
public class GachaScenesOverlap : GachaScenesResultBase {

	//-----------------------------------
	// 変数
	//-----------------------------------

	//ガチャキャラ被り演出テキスト関連
	[SerializeField]
	private UILabel m_discription_label = null;
	[SerializeField]
	private Color m_discription_base_color = new Color();
	[SerializeField]
	private Color m_discription_character_name_color = new Color();

	//ガチャキャラ被り演出キャラ関連
	[SerializeField]
	private Transform m_info_obj;
	[SerializeField]
	private Transform m_battle_unit_obj;

	//カプセルアイコン
	[SerializeField]
	private Transform m_capsule_icon = null;
	//ユニットレベル関連
	[SerializeField]
	private Transform m_unit_level_obj;
	//絆レベル関連
	[SerializeField]
	private Transform m_kizuna_level_obj;

	/// <summary>
	/// Seconds waited before each single step of the unit and kizuna level count-up coroutines.
	/// </summary>
	[SerializeField]
	private float m_level_count_up_speed = 0.5f;

	[SerializeField]
	private UILabel m_has_shiori_value_label;
	[SerializeField]
	private UILabel m_once_gacha_label;

	/// <summary>
	/// Held weapon and its unit, set by Ready and read later by the count-up coroutines and the
	/// hero info button.
	/// </summary>
	private GameClass.WeaponParams m_has_weapon;
	private GameClass.UserUnit m_has_unit;

    [SerializeField]
    private Transform m_have_not_kizuna_skill_back;

    [SerializeField]
    private Transform m_have_kizuna_skill_back;

	private UIBattleUnit m_battle_unit;

	/// <summary>
	/// The kizuna helper stays null when the held weapon has no kizuna skill, which is why Dispose
	/// checks it before use.
	/// </summary>
	private UnitLevelInfo m_unit_level_info;
	private KizunaLevelInfo m_kizuna_level_info;

	private VoiceSoundController m_voice_sound_controller;

	//-----------------------------------
	// メソッド
	//-----------------------------------

	/// <summary>
	/// 準備処理
	/// </summary>
	public override void Ready() {

		base.Ready();

		this.gameObject.SetActive( true );

		// Jewel count comes from the cached user data; UpdateJewelView repeats this to refresh the
		// label after the count changes.
		m_has_shiori_value_label.text = ServerCache.cacheUserData.jewel.ToString();

		GachaScenesManager.instance.backGroundEffect.SetActive_MagicEffect( false );

		// Only the first entry is read, so the draw list must hold at least one character before
		// Ready runs.
		m_draw_character = GachaScenesManager.instance.drawCharacters [0];
		var character_base_data = m_draw_character.weaponData;
		// The held weapon, not the drawn one, feeds the battle unit, character info, level panels
		// and hero info popup. The drawn weapon data supplies the rarity, name and ids used for
		// the capsule icon, description and voice.
		m_has_weapon = character_base_data.highRarityWeapon_inHasWeapon;
		m_has_unit = m_has_weapon.unitData;

		m_battle_unit=new UIBattleUnit( m_battle_unit_obj, m_has_weapon,_is_normal:true);
		m_battle_unit.Load();
		m_battle_unit.SetElementIcon( string.Empty );
		m_battle_unit.SetWeaponIcon( string.Empty );

        var capsule_icon_info = new CapsuleIconInfo(m_capsule_icon);
        // The capsule icon size depends on the drawn rarity, the red star flag and whether the
        // server reports this red star as new; CapsuleIconInfo.ViewIcon makes the choice.
        capsule_icon_info.ViewIcon(character_base_data.rarity, m_draw_character.red_star, ServerManagerSingleton<ServerManager.DrawGachaScenes>.instance.IsNewRedStar(m_draw_character.weaponData.id));

		var character_info = new UICharacterInfoHero( m_info_obj, m_has_unit );
		character_info.SetLabel( UICharacterInfoBase.eLabelType.NAME, m_has_weapon.fullName );
		character_info.SetLabel( UICharacterInfoBase.eLabelType.LEVEL_NOW, null );
		character_info.SetLabel( UICharacterInfoBase.eLabelType.LEVEL_MAX, null );

        m_unit_level_info = new UnitLevelInfo( m_unit_level_obj );
		m_unit_level_info.SetIcon( m_has_unit );
		m_unit_level_info.SetCurrentLevel( m_has_unit.level );
		// The held unit's level_max already includes this draw's increase, so the earlier cap is
		// shown with the increase beside it. For example, level_max 60 with
		// unit_level_limit_up_count 5 shows 55 and +5, and CountUpAnimationUnit later raises the
		// cap to 60.
		m_unit_level_info.SetMaxLevel( m_has_unit.level_max - m_draw_character.unit_level_limit_up_count );
		m_unit_level_info.SetPlusLevel( m_draw_character.unit_level_limit_up_count );

		// A kizuna skill id of zero or below means no kizuna skill: the kizuna panel is hidden,
		// the other back is shown and the kizuna helper stays null.
		if ( m_has_weapon.kizuna_skill_id > 0 ) {
			m_kizuna_level_info = new KizunaLevelInfo( m_kizuna_level_obj );
			m_kizuna_level_info.SetWeaponIcon( m_has_weapon );
			// As with the unit level, the level before the draw is shown first: kizuna_skill_level
			// 4 with kizuna_level_up_count 2 shows 2 and +2.
			m_kizuna_level_info.SetCurrentLevel( m_has_weapon.kizuna_skill_id, ( m_has_weapon.kizuna_skill_level - m_draw_character.kizuna_level_up_count ) );
			m_kizuna_level_info.SetPlusLevel( m_draw_character.kizuna_level_up_count );
			m_kizuna_level_info.SetSkillIcon( m_has_weapon );
			m_kizuna_level_info.SetSkillMessage( m_has_weapon.kizuna_skill_id );

			// Casting a Unity object to bool gives false when the reference is unassigned or
			// destroyed, so an unset field only skips that toggle.
			if ( (bool)m_kizuna_level_obj ) {
				m_kizuna_level_obj.gameObject.SetActive( true );
			}

			if ( (bool)m_have_kizuna_skill_back ) {
				m_have_kizuna_skill_back.gameObject.SetActive( true );
			}

			if ( (bool)m_have_not_kizuna_skill_back ) {
				m_have_not_kizuna_skill_back.gameObject.SetActive( false );
			}
		} else {
			if ( (bool)m_kizuna_level_obj ) {
				m_kizuna_level_obj.gameObject.SetActive( false );
			}

			if ( (bool)m_have_kizuna_skill_back ) {
				m_have_kizuna_skill_back.gameObject.SetActive( false );
			}

			if ( (bool)m_have_not_kizuna_skill_back ) {
				m_have_not_kizuna_skill_back.gameObject.SetActive( true );
			}
		}

		m_once_gacha_label.text = GachaScenesManager.instance.gachaInfo.once_gacha_price.ToString();

		// The format text receives the drawn character's full name, wrapped in an NGUI color tag,
		// as {0} and the added capsule count as {1}. The whole text is then wrapped in the base
		// color, and the name's closing "[-]" returns to that base color.
		var discription_string = string.Format( StaticTextLoader.GetCommonTextByKey( "GachaOverlapDescription" ), "[" + ConvertColorCode( m_discription_character_name_color ) + "]" + character_base_data.fullName + "[-]", m_draw_character.add_capsule_count );
		m_discription_label.text = "[" + ConvertColorCode( m_discription_base_color ) + "]" + discription_string + "[-]";

		m_voice_sound_controller = this.gameObject.AddComponent<VoiceSoundController>();
		if ( m_voice_sound_controller ) {
			// The voice folder pads unit_id to four digits, so unit_id 12 gives
			// "Sounds/VOICE/Unit/0012".
			m_voice_sound_controller.Init( m_draw_character.weaponData.weapon_id, "Sounds/VOICE/Unit/" + m_draw_character.weaponData.unit_id.ToString( "D4" ) );
		}

		UIButton http_voice_play_button = Common.ComponentFindChild<UIButton>( this.gameObject, "Status/VoiceButton" );
		// Clearing first stops a repeated Ready from adding a second handler to the same button.
		http_voice_play_button.onClick.Clear();
		http_voice_play_button.onClick.Add( new EventDelegate( () => {
			// Voices already playing are stopped so a replay does not overlap them.
			GlobalObject.Instance.soundManager.StopAllVoice( 0.0f );
			if ( m_voice_sound_controller != null ) {
				m_voice_sound_controller.PlayVoice( VoiceSoundController.VoiceId.GACHA_OVERLAP );
			}
		} ) );

		var animator = this.GetComponent<Animator>();
		animator.Play( "Result_Ui" );

		if ( m_voice_sound_controller != null ) {
			m_voice_sound_controller.PlayVoice( VoiceSoundController.VoiceId.GACHA_OVERLAP );
		}

		// Either opens the red star popup or returns early; the conditions are in
		// ShowGetNewRedWeaponPopup.
		ShowGetNewRedWeaponPopup();

        // The capsule tutorial is set up only while its flag is still off.
        if (!ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.CAPSULE))
        {
            UITutorialManager.Setup(Tutorial.eFlags.CAPSULE);
        }
    }

	/// <summary>
	/// ユニットレベルカウントアップ
	/// </summary>
	public void PlayCountUpUnitLevel() {
		StartCoroutine( CountUpAnimationUnit() );
	}

	private IEnumerator CountUpAnimationUnit() {

		// Starts from the same earlier cap that Ready showed. Each step waits
		// m_level_count_up_speed seconds and shows one level higher, ending at level_max. With 55,
		// a count of 5 and a speed of 0.5, it shows 56 after 0.5 s and 60 after 2.5 s. A count of
		// zero or less runs no steps.
		var limit_max_count = m_has_unit.level_max - m_draw_character.unit_level_limit_up_count;
		var plus_count = m_draw_character.unit_level_limit_up_count;

		for ( int plus_number = 1; plus_number <= plus_count; ++plus_number ) {
			yield return new WaitForSeconds( m_level_count_up_speed );
			m_unit_level_info.SetMaxLevel( limit_max_count + plus_number );
		}
	}

	/// <summary>
	/// 絆レベルカウントアップ
	/// </summary>
	public void PlayCountUpKizunaLevel() {
		StartCoroutine( CountUpAnimationKizuna() );
	}

	private IEnumerator CountUpAnimationKizuna() {

		// Counts from the kizuna level before the draw up to kizuna_skill_level. It writes through
		// the kizuna helper, which Ready creates only when the held weapon has a kizuna skill, so
		// it may be started only in that case.
		var limit_max_count = m_has_weapon.kizuna_skill_level - m_draw_character.kizuna_level_up_count;
		var plus_count = m_draw_character.kizuna_level_up_count;

		for ( int plus_number = 1; plus_number <= plus_count; ++plus_number ) {
			yield return new WaitForSeconds( m_level_count_up_speed );
			m_kizuna_level_info.SetCurrentLevel( m_has_weapon.kizuna_skill_id, limit_max_count + plus_number );
		}
	}

	public void UpdateJewelView() {
		m_has_shiori_value_label.text = ServerCache.cacheUserData.jewel.ToString();
	}

	/// <summary>
	/// 終了処理
	/// </summary>
	protected override void Dispose() {

		// Music and voices are reset before the battle unit is released; base.Dispose runs last,
		// after this class's own resources.
		GlobalObject.Instance.soundManager.PlayBGM( 14, 1.0f, 1.0f );
		GlobalObject.Instance.soundManager.StopAllVoice( 0.0f );

		m_battle_unit.Unload();

		if ( m_kizuna_level_info != null ) {
			m_kizuna_level_info.Dispose();
		}

		base.Dispose();
	}

	/// <summary>
	/// Color型を文字列に変換
	/// </summary>
	/// <param name="_color">変換するカラー</param>
	private string ConvertColorCode( Color _color ) {
		// Each 0–1 channel is scaled to a byte and written as two hex digits with the separators
		// removed, which gives NGUI's RRGGBB form. Color(1, 0.5, 0) gives 255, 127, 0 and
		// "FF7F00", because the cast truncates 127.5.
		byte[] RGB = {
			( byte )( _color.r * 255 ),
			( byte )( _color.g * 255 ),
			( byte )( _color.b * 255 )
		};
		return System.BitConverter.ToString( RGB ).Replace( "-", string.Empty );
	}

	/// <summary>
	/// 新しい赤の武器を入手した際に親武器のクラスアップを伝える文章を表示する
	/// </summary>
	public void ShowGetNewRedWeaponPopup() {

		// The popup opens only when the popup holding this screen is the active one or none is
		// active, the draw-scene server manager exists, and it reports that the drawn weapon's new
		// red star has a same-series weapon.
		if ( !PopupListManager.instance.IsActivePopupORNothingActivePopup( PopupListManager.FindParentPopup( this.transform ) ) ) {
			return;
		}

		if ( ServerManagerSingleton<ServerManager.DrawGachaScenes>.instance == null ) {
			return;
		}

		//被ってない場合はreturn
		if ( !ServerManagerSingleton<ServerManager.DrawGachaScenes>.instance.IsNewRedStarHaveSameSeriesWeapon( m_draw_character.weaponData.id ) ) {
			return;
		}

		// The title and the empty comment set here are replaced below, either by the window text
		// record or by the fallback text.
		var parameter = new PopupCommonWindow.CommonWindowParam( PopupCommonWindow.eButtonType.OK_ONLY, "パラメーターアップ！", "" );
		var weapon_name = "【" + m_draw_character.weaponData.unitData.name + "(" + m_draw_character.weaponData.name + ")】";
		var text_data = StaticTextLoader.GetWindowText( "GachaGetNewRed" );

		if ( text_data != null ) {
			var convert_text = "";
			convert_text = text_data.contents;
			// The window text format takes the bracketed unit and weapon name as {0} and the
			// rarity as {1}.
			convert_text = string.Format( convert_text, weapon_name, System.Convert.ToString( m_draw_character.weaponData.rarity ) );
			parameter.comment = convert_text;
			parameter.title = text_data.title;

		} else {
			// Fallback wording, used when no "GachaGetNewRed" record is loaded.
			parameter.comment = weapon_name + "★" + System.Convert.ToString( m_draw_character.weaponData.rarity ) + " 赤星を獲得しました。\n" + "これにより" + weapon_name + "がクラスアップしました。";
			parameter.title = "クラスアップ";
		}

		PopupListManager.instance.Open<PopupCommonWindow>( parameter );
	}


	public void OnPressHeroInfo() {

		// Ignored while the button lock is set or any popup is open, so the hero info popup never
		// opens over another one.
		if ( isButtonLock ) {
			return;
		}

		if ( PopupListManager.instance.isOpen ) {
			return;
		}

		SoundUtil.PlaySE_PositiveButton();
		// Opens for the held weapon's id, not the drawn weapon's.
		PopupListManager.instance.Open<PopupHeroInfo>( m_has_weapon.id );
	}

	/// <summary>
	/// 所持しているユニットのレベルの情報
	/// </summary>
	private class UnitLevelInfo {

		private Transform m_parent = null;

		public UnitLevelInfo( Transform _parent ) {
			m_parent = _parent;
		}

		/// <summary>
		/// Each setter looks up its child by path on every call and does nothing if the child or
		/// its component is missing, so a prefab without that part is simply left unchanged.
		/// </summary>
		public void SetIcon( GameClass.UserUnit _unit ) {
			var icon_parent = m_parent.FindChild( "Attach/IconHero" );
			if ( icon_parent ) {
				var icon_unit = icon_parent.GetComponent<IconUnit>();
				if ( icon_unit ) {
					icon_unit.SetData( _unit );
				}
			}
		}

		public void SetCurrentLevel( int _level ) {
			var current_level = m_parent.FindChild( "Text/Lbl1_Count" );
			if ( current_level ) {
				var current_level_label = current_level.GetComponent<UILabel>();
				if ( current_level_label ) {
					current_level_label.text = _level.ToString();
				}
			}
		}

		/// <summary>
		/// CountUpAnimationUnit calls this again on each step.
		/// </summary>
		public void SetMaxLevel( int _level ) {
			var max_level = m_parent.FindChild( "Text/Lbl1_Max" );
			if ( max_level ) {
				var max_level_label = max_level.GetComponent<UILabel>();
				if ( max_level_label ) {
					max_level_label.text = _level.ToString();
				}
			}
		}

		public void SetPlusLevel( int _level ) {
			var plus_level = m_parent.FindChild( "PlusCount/Lbl1_Count" );
			if ( plus_level ) {
				var plus_level_label = plus_level.GetComponent<UILabel>();
				if ( plus_level_label ) {
					plus_level_label.text = _level.ToString();
				}
			}
		}
	}

	/// <summary>
	/// 所持しているキズナのレベルの情報
	/// </summary>
	private class KizunaLevelInfo {

		private Transform m_parent = null;
		/// <summary>
		/// Created by SetWeaponIcon; destroyed both when it is replaced and by Dispose.
		/// </summary>
		private IconWeapon m_icon_weapon = null;

		public KizunaLevelInfo( Transform _parent ) {
			m_parent = _parent;
		}

		public void SetWeaponIcon( GameClass.WeaponParams _weapon ) {

			// Any earlier icon is disposed and destroyed first, so repeated calls leave only one
			// icon under "Attach".
			if ( m_icon_weapon != null ) {
				m_icon_weapon.Dispose();
				GameObject.Destroy( m_icon_weapon.gameObject );
				m_icon_weapon = null;
			}
			m_icon_weapon = IconWeapon.Create( m_parent.FindChild( "Attach" ), "WeaponIcon" );
			m_icon_weapon.buttonCollider = false;
			m_icon_weapon.SetData( _weapon, null );
		}

		public void SetSkillIcon( GameClass.WeaponParams _weapon ) {

			if ( _weapon == null ) {
				return;
			}

			var skill_data = ServerCache.GetAbilitySkill( _weapon.kizuna_skill_id );

			if ( m_parent == null ) {
				return;
			}

			var skill_top = m_parent.FindChild( "Icon/Icon" );
			if ( skill_top == null ) {
				return;
			}

			var skill_icon_sprite = skill_top.GetComponent<UISprite>();
			if ( skill_icon_sprite == null ) {
				return;
			}

			// Without a skill id, the sprite is hidden and its atlas and sprite name are left as
			// they were.
			if ( _weapon.kizuna_skill_id <= 0 ) {
				skill_icon_sprite.gameObject.SetActive( false );
				return;
			}

			skill_icon_sprite.gameObject.SetActive( true );

			// Atlas and sprite names are built from zero-padded ids: icon_atlas_id 3 loads
			// "IconKizunaSkill_03", and icon_id 42 sets "KizunaIcon_00042". If the atlas fails to
			// load, the sprite is left unchanged.
			var atlas = ResourceABLoadList.GetLoadObject<UIAtlas>( "IconSkill/NAtlas/KizunaSkill", "IconKizunaSkill_" + skill_data.icon_atlas_id.ToString( "D2" ) );
			if ( atlas == null ) {
				return;
			}

			skill_icon_sprite.atlas = atlas;
			skill_icon_sprite.spriteName = "KizunaIcon_" + skill_data.icon_id.ToString( "D5" );
		}

		public void SetCurrentLevel( int _kizuna_skill_id, int _level ) {

			var kizuna_level_obj = m_parent.FindChild( "Text/Lbl1_Count" );
			if ( !kizuna_level_obj ) {
				return;
			}

			// Without a skill id, the label is hidden instead of written.
			if ( _kizuna_skill_id <= 0 ) {
				kizuna_level_obj.gameObject.SetActive( false );
				return;
			}

			var kizuna_level_label = kizuna_level_obj.GetComponent<UILabel>();
			if ( !kizuna_level_label ) {
				return;
			}
			kizuna_level_label.text = _level.ToString();
		}

		public void SetPlusLevel( int _level ) {
			var plus_level = m_parent.FindChild( "PlusCount/Lbl1_Count" );
			if ( plus_level ) {
				var plus_level_label = plus_level.GetComponent<UILabel>();
				if ( plus_level_label ) {
					plus_level_label.text = _level.ToString();
				}
			}
		}

		public void SetSkillMessage( int _skill_id ) {
			// The message goes to the first SkillMessage found under the parent, inactive objects
			// included.
			var message = m_parent.GetComponentsInChildren<SkillMessage>( true )[0];
			if ( message != null ) {
				message.SetMessage( _skill_id, SkillMessage.SkillType.KizunaSkill );
			}
		}

		public void Dispose() {
			if ( m_icon_weapon != null ) {
				m_icon_weapon.Dispose();
				GameObject.Destroy( m_icon_weapon.gameObject );
				m_icon_weapon = null;
			}
		}
	}

	/// <summary>
	/// カプセルランク毎のエフェクト切り替えの情報
	/// </summary>
	private class CapsuleIconInfo {

		/// <summary>
		/// Children of the "Icon" node, keyed by object name. Child names must be unique, because
		/// Dictionary.Add throws on a repeated key. Without an "Icon" child the map stays empty and
		/// ViewIcon does nothing.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, GameObject> m_icon_list = new System.Collections.Generic.Dictionary<string, GameObject>();

		public CapsuleIconInfo( Transform _parent ) {

			//データやアイコンを格納
			var icon_obj = _parent.FindChild( "Icon");
			if (!icon_obj) {
				return;
			}

			for ( int num = 0; num < icon_obj.childCount; ++num ) {
				var child = icon_obj.GetChild( num );
				m_icon_list.Add( child.name, child.gameObject );
			}
		}
		
		public void ViewIcon( int _rarity, bool _red_star, bool _is_new_red_star ) {
           
			//キャラに合わせてアイコンの切り替え
			string object_name = "";
			//赤星かつ被りのキャラの場合
			if ( _rarity >= 3 ) {
				// Rarity 3 or above picks "Large" only for a red star that is not new, and
				// "Middle" otherwise; below 3 picks "Small". For example, rarity 4 with a new red
				// star gives "Middle".
				if ( _red_star == true && _is_new_red_star == false ) {
					object_name = "Large";
				}
				//通常SSRや被りでない赤星
				else {
					object_name = "Middle";
				}
			}
			//通常SR
			else {
				object_name = "Small";
			}

			//中身が指定されていないとエラー
			if ( m_icon_list.ContainsKey( object_name ) ) {
				// All icons are hidden before the chosen one is shown, so exactly one stays
				// active. If the chosen name is absent, visibility is left as it was.
				Hide();
				m_icon_list[ object_name ].SetActive( true );
			}
		}

		public void Hide() {
			foreach ( var icon in m_icon_list.Values ) {
				icon.SetActive( false );
			}
		}
	}
}
