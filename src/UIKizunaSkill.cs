/*
 * Shows one weapon skill on a UI block: level number, icon sprite and description text. Each label
 * or sprite can be injected through a setter; otherwise it is looked up by path under the wrapped
 * root on each call. SetSkill is the usual entry point and clears the display when there is no
 * skill.
 */
using UnityEngine;

public class UIKizunaSkill : UIGameObjectParser {
	const string PATH_DESCRIPTION = "Lbl1_Description";	// 説明文ラベル格納パス
	const string PATH_LEVEL_COUNT = "Lbl1_Count";	// レベル格納パス

	const string PATH_ICON = "Icon/Icon";	// 絆スキルアイコンパス
	const string ATLAS_DATA_PATH = "IconSkill/NAtlas/KizunaSkill";	// 絆スキルアトラス格納パス
	const string ATLAS_DATA_NAME = "IconKizunaSkill_";		// 絆スキルのアトラス名

	const string SKILL_NONE = "なし";						// 説明文がない時

	UISprite m_icon_sprite;
	UILabel m_level_label;
	UILabel m_desc_label;

	public UIKizunaSkill( Transform _parent) : base ( _parent) {
	}

	public void SetLevelLabel( UILabel _ui_label) {
		m_level_label = _ui_label;
	}

	public void SetDescLabel( UILabel _ui_label) {
		m_desc_label = _ui_label;
	}
	public void SetIconSprite( UISprite _ui_sprite) {
		m_icon_sprite = _ui_sprite;
	}

	/// <summary>
	/// A weapon with a positive skill id shows its level, or 1 when _is_initial is true, and its
	/// icon. A null weapon or a zero id hides the icon and shows level 0.
	/// </summary>
	public void SetSkill( GameClass.WeaponParams _weapon = null, bool _is_initial = false) {
		if( _weapon != null && _weapon.kizuna_skill_id > 0 ) {
			SetSkillLevel( _is_initial ? 1 : _weapon.kizuna_skill_level);
			SetSkillIcon( _weapon.kizuna_skill_id);
		} else {
			SetSkillIcon( 0);
			SetSkillLevel( 0);
		}
	}

	public void SetSkillLevel( int _level) {
		UILabel ui_level = m_level_label ?? ParseObject<UILabel>( PATH_LEVEL_COUNT);
		if( ui_level) {
			ui_level.text = _level.ToString();
		}
	}

	public void SetSkillLevel( GameClass.WeaponParams _weapon) {
		// A weapon without a skill leaves the previous level text unchanged.
		if( _weapon.kizuna_skill_id > 0) {
			SetSkillLevel( _weapon.kizuna_skill_level);
		}
	}

	public void SetSkillIcon( int _kizuna_skill_id) {
		GameClass.SkillAbilityInfo info = ServerCache.GetAbilitySkill( _kizuna_skill_id);
		UISprite ui_icon = m_icon_sprite ?? ParseObject<UISprite>( PATH_ICON);
		if( ui_icon) {
			// An id of zero or below hides the icon and stops before any atlas load.
			if( _kizuna_skill_id <= 0) {
				ui_icon.gameObject.SetActive( false);
				return;
			} else {
				ui_icon.gameObject.SetActive( true);
			}
			// The atlas name takes the two-digit atlas id and the sprite name the five-digit icon
			// id, so atlas 3 and icon 42 give "IconKizunaSkill_03" and "KizunaIcon_00042".
			UIAtlas ui_atlas = ResourceABLoadList.GetLoadObject<UIAtlas>( ATLAS_DATA_PATH, ATLAS_DATA_NAME + info.icon_atlas_id.ToString( "D2"));
			if( ui_atlas) {
				ui_icon.atlas = ui_atlas;
				ui_icon.spriteName = "KizunaIcon_" + info.icon_id.ToString( "D5");
			}
		}
	}

	public void SetSkillIcon( GameClass.WeaponParams _weapon) {
		if( _weapon.kizuna_skill_id > 0) {
			SetSkillIcon( _weapon.kizuna_skill_id);
		}
	}

	// 絆スキルセット時に、UILabel.textに渡す
	public void SetSkillDesc( string _desc) {
		UILabel ui_desc = m_desc_label ?? ParseObject<UILabel>( PATH_DESCRIPTION);
		if( ui_desc) {
			// A null or empty description shows the SKILL_NONE text instead.
			ui_desc.text = ( string.IsNullOrEmpty( _desc) ) ? SKILL_NONE : _desc;
		}
	}

	public void SetSkillDesc( GameClass.WeaponParams _weapon) {
		if( _weapon.kizuna_skill_id > 0) {
			GameClass.SkillAbilityInfo info = System.Array.Find( ServerCache.cacheGameData.skill_ability_datas,
																delegate( GameClass.SkillAbilityInfo x) {
				return x.id == _weapon.kizuna_skill_id;
			});
			if( info != null) {
				SetSkillDesc( info.desc);
			}
		}
	}

}
