/*
 * Shows one cannon-ship level's stats in six labels resolved once in the constructor. When an
 * earlier level is passed to SetParam, the labels whose values went up are recolored.
 */
using UnityEngine;
using GameClass;

public class UIParameterInfoCannon : UIGameObjectParser
{
	#region const定義
	/// <summary>レベルのラベルパス</summary>
	private const string UI_LABEL_PATH_LEVEL = "Level/Lbl1_Count";
	/// <summary>レベルの最大値のラベルパス</summary>
	private const string UI_LABEL_PATH_LEVEL_MAX = "Level/Lbl1_Max";
	/// <summary>Hpのラベルパス</summary>
	private const string UI_LABEL_PATH_HP = "Hp/Lbl1_Count";
	/// <summary>エーテルの最大値のラベルパス</summary>
	private const string UI_LABEL_PATH_ANIMA_MAX = "Ether/Lbl1_Count";
	/// <summary>初期エーテルのラベルパス</summary>
	private const string UI_LABEL_PATH_ANIMA_START = "DefaultEther/Lbl1_Count";
	/// <summary>エーテル回復速度のラベルパス</summary>
	private const string UI_LABEL_PATH_ANIMA_SPEED = "RecoverySpeed/Lbl1_Count";
	#endregion

	#region メンバ変数定義
	private UILabel level;
	private UILabel level_max;

	private UILabel hp_power;

	private UILabel anima_max;
	private UILabel anima_default;
	private UILabel circle_size;
	#endregion

	/// <summary>コンストラクタ</summary>
	public UIParameterInfoCannon(UnityEngine.Transform _parent)
		:base(_parent)
	{
		// Each label is looked up once here and kept, so SetParam does no path lookups.
		level			= ParseObject<UILabel>(UI_LABEL_PATH_LEVEL);//レベルのラベル取得
		level_max		= ParseObject<UILabel>(UI_LABEL_PATH_LEVEL_MAX);//レベルのラベル取得

		hp_power		= ParseObject<UILabel>(UI_LABEL_PATH_HP);//Hpのラベル取得

		anima_max		= ParseObject<UILabel>(UI_LABEL_PATH_ANIMA_MAX);//エーテルの最大値のラベル取得
		anima_default	= ParseObject<UILabel>(UI_LABEL_PATH_ANIMA_START);//初期エーテルのラベル取得
		circle_size		= ParseObject<UILabel>(UI_LABEL_PATH_ANIMA_SPEED);//エーテル回復速度のラベル取得
	}

	/// <summary>設定</summary>
	public void SetParam(CannonShipLevel _level_info, CannonShipLevel _before_level_info = null)
	{
		level.text			= _level_info.level.ToString();		//レベル設定
		level_max.text		= _level_info.levelMax.ToString();	//レベルの最大値設定

		hp_power.text		= _level_info.hp_power.ToString();	//Hpの値設定

		anima_max.text		= _level_info.anima_max.ToString();			//エーテルの最大値設定
		anima_default.text	= _level_info.anima_default.ToString();		//初期エーテルの値設定
		// The circle size is scaled by 100 for display, so 0.25 shows as "25".
		circle_size.text	= (_level_info.magic_circle_size * 100.0f)	.ToString();		//エーテル回復速度の値設定

		// 強化後と比べて値が大きい時には色変え
		if (_before_level_info != null)
		{
			// Level is recolored whenever an earlier level is given, without any comparison. The
			// other four change color only on a strict increase, and the level maximum never does.
			// Nothing here sets a color back, so a recolored label keeps that color on later
			// calls.
			level.color				= OKUtility.COLOR_PARAM_UP;

			if (_level_info.hp_power > _before_level_info.hp_power)
				hp_power.color		= OKUtility.COLOR_PARAM_UP;

			if (_level_info.anima_max > _before_level_info.anima_max)
				anima_max.color		= OKUtility.COLOR_PARAM_UP;

			if (_level_info.anima_default > _before_level_info.anima_default)
				anima_default.color = OKUtility.COLOR_PARAM_UP;

			if (_level_info.magic_circle_size > _before_level_info.magic_circle_size)
				circle_size.color	= OKUtility.COLOR_PARAM_UP;
		}
	}

}
