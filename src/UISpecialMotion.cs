/*
 * Shows a weapon's special move: title, description, energy cost, main and sub type icons, and
 * whether it can hit flying targets. SetSkill is the entry point. With a weapon that carries a
 * special_motion it calls the per-part setters; otherwise it writes SKILL_NONE, zero cost and an
 * empty main icon, and hides the cost grid. The sub icon's visibility feeds
 * ChangeArtsAblirityActive, so that call must come after the icons are set.
 */
using UnityEngine;

public class UISpecialMotion : UIGameObjectParser {
	private const string PATH_TITLE				= "Lbl1_Title";
	private const string PATH_DESCRIPTION		= "Lbl1_Description";
	private const string PATH_COST_COUNT		= "ArtsCost/Lbl1_Count";
	private const string PATH_ICON_GRID			= "ArtsCost";
	private const string PATH_ARTS_ABILITY		= "ArtsCost/ArtsAbility";
	private const string PATH_COST_ICON			= "ArtsCost/TypeIcon";
	private const string PATH_SUB_COST_ICON		= "ArtsCost/ArtsAbility/SubType/TypeIcon";
	private const string PATH_SUB_COST_ICON_PARENT = "ArtsCost/ArtsAbility/SubType";
	private const string PATH_LEVEL_COUNT		= "Lbl1_Level";
	private const string PATH_LEVEL_COUNT_BUTTON	= "LevelUpButton/Lbl1_Level";

	private const string PATH_AIR_ATTACK		= "ArtsAttackType/AirAttack";

	private const string SKILL_NONE = "なし";

	public UISpecialMotion( Transform _parent ) : base( _parent ) {
	}

	public void SetSkill( GameClass.WeaponParams _weapon = null ) {
		var grid = ParseObject<GameObject>(PATH_ICON_GRID);
		if (_weapon != null && _weapon.special_motion != null) {
			SetSkillName( _weapon.special_motion.name );
			SetSkillDesc( _weapon.special_motion.desc );
			SetSkillCost( _weapon );
			SetSkillIcon( _weapon );
			ChangeArtsAblirityActive();
			SetAirAttackIconActive( _weapon );
			if (grid != null) {
				grid.SetActive(true);
			}
		}
		else {
			SetSkillName( SKILL_NONE );
			SetSkillDesc( SKILL_NONE );
			SetSkillCost( 0 );
			// Only the main icon is cleared here; the sub-type icon and its parent keep their
			// previous state, which ChangeArtsAblirityActive then reads.
			SetSkillIcon( string.Empty );
			ChangeArtsAblirityActive();
			SetAirAttackIconActive( false );
			if (grid != null) {
				grid.SetActive(false);
			}
		}
	}
	public void SetSkillName( string _name ) {
		UILabel obj = ParseObject<UILabel>( PATH_TITLE );
		if( obj ) {
			// Null or empty names fall back to SKILL_NONE rather than leaving a blank label.
			obj.text = string.IsNullOrEmpty( _name ) == false ? _name : SKILL_NONE;
		}
	}
	public void SetSkillName( GameClass.WeaponParams _weapon ) {
		if( _weapon.special_motion != null ) {
			SetSkillName( _weapon.special_motion.name );
		}
	}
	public void SetSkillDesc( string _desc ) {
		UILabel obj = ParseObject<UILabel>( PATH_DESCRIPTION );
		if( obj ) {
			obj.text = string.IsNullOrEmpty( _desc ) == false ? _desc : SKILL_NONE;
		}
	}
	public void SetSkillDesc( GameClass.WeaponParams _weapon ) {
		if( _weapon.special_motion != null ) {
			SetSkillDesc( _weapon.special_motion.desc );
		}
	}
	public void SetSkillCost( int _level ) {
		UILabel obj = ParseObject<UILabel>( PATH_COST_COUNT );
		if( obj != null ) {
			obj.text = _level.ToString();
		}
	}
	public void SetSkillCost( GameClass.WeaponParams _weapon ) {
		if( _weapon != null && _weapon.special_motion != null ) {
			SetSkillCost( _weapon.special_motion.need_energy );
		}
	}
	private void SetSkillIcon(string _sprite_name)
	{
		var obj = ParseObject<UISprite>( PATH_COST_ICON );
		if(obj == null) { return; }

		obj.spriteName = _sprite_name;
	}
	private void SetSubSkillIcon(string _sprite_name)
	{
		var sprite = ParseObject<UISprite>( PATH_SUB_COST_ICON );
		if(sprite == null) { return; }

		sprite.spriteName = _sprite_name;

		var root = ParseObject<GameObject>( PATH_SUB_COST_ICON_PARENT );
		if(root == null) { return; }
		
		// The sub-type parent is shown only for a non-empty sprite name; when the sprite widget is
		// missing, this toggle is skipped.
		root.SetActive(!string.IsNullOrEmpty(_sprite_name));
	}
	public void SetSkillIcon( GameClass.WeaponParams _weapon ) {
		if( _weapon == null ) {
			return;
		}
		// Both icons index the same sprite-name table: the main one by job_type, the sub one by
		// the value GetSubType returns, which is 0 when no option matches.
		SetSkillIcon(OKUtility.WEAPON_TYPE_GROUP_SPRITE_NAME_PARTY[_weapon.job_type]);
		SetSubSkillIcon(OKUtility.WEAPON_TYPE_GROUP_SPRITE_NAME_PARTY[GetSubType(_weapon)]);

		UIGrid obj = ParseObject<UIGrid>( PATH_ICON_GRID );
		// Asks the grid to lay out its children again after their sprites change.
		obj.repositionNow = true;
		return;
	}

	private int GetSubType(GameClass.WeaponParams _weapon)
	{
		foreach(var option in _weapon.options)
		{
			var info = ServerCache.GetOption(option.id);
			// Tests the hundreds digit of the option id: 12405 % 1000 = 405 and 405 / 100 = 4, so
			// it matches; 12305 gives 3 and is skipped. The first matching option wins.
			if(info.id % (1000) / 100 == 4)//<-技の後衛になる必殺技オプション
			{
				return info.param1;//<-このオプションが持つ型パラメータ
			}
		}
		return 0;
	}
	/// <summary>
	/// 技アビリティの子要素に一つでもアクティブなものがあれば表示し、
	/// なければ要素自体を非表示にする
	/// </summary>
	private void ChangeArtsAblirityActive()
	{
		var obj = ParseObject<GameObject>( PATH_ARTS_ABILITY );
		if(obj == null) { return; }

		for(var i = 0; i < obj.transform.childCount; ++i)
		{
			// activeSelf reads each child's own flag, so the check works even while the
			// ArtsAbility object itself is inactive.
			if(obj.transform.GetChild(i).gameObject.activeSelf)
			{
				obj.SetActive(true);
				return;
			}
		}
		obj.SetActive(false);
	}

	/// <summary>
	/// 対空範囲を表示するか引っ張ってくる
	/// </summary>
	private void SetAirAttackIconActive(GameClass.WeaponParams _weapon)
	{
		// A null weapon leaves the air-attack icon in its previous state.
		if( _weapon == null ) {
			return;
		}

		SetAirAttackIconActive( _weapon.SpCanAttackFly() );
	}

	/// <summary>
	/// 対空範囲を表示するか
	/// </summary>
	private void SetAirAttackIconActive(bool _active)
	{
		var obj = ParseObject<GameObject>( PATH_AIR_ATTACK );
		if(obj == null) { return; }
		
		obj.SetActive( _active );
	}
}
