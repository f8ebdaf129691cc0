/*
 * Turns numeric parameter codes into display text read from the s_parameter_text table in an asset
 * bundle. The first getter call triggers Load, which sorts every record by its type string into
 * one of ten per-category dictionaries keyed by id, and later calls reuse that static cache. Each
 * getter looks up its own category and returns string.Empty when the table could not be loaded or
 * the id has no entry.
 */
using UnityEngine;
using System.Collections.Generic;
using GameClass;

public class ParameterTextLoader
{
	// s_parameter_textのアセットバンドルパス
	private const string ASSET_BUNDLE_DEFAULT_DATA_PATH = "ABGameData/text_datas";

	// 定数パラメータ文字情報を格納
	private static Dictionary<eType, Dictionary<int, string>> m_parameter_text_list = null;

	// 定数パラメータ文字情報を読み込み、格納する
	private static void Load()
	{
		// The cache stays null when the asset load returns null, so every later getter call tries
		// the asset bundle load again.
		if( m_parameter_text_list == null )
		{
			s_parameter_text parameter = ABLoader.Load<s_parameter_text>( ASSET_BUNDLE_DEFAULT_DATA_PATH, "s_parameter_text", true );
			if( parameter != null )
			{
				// The outer dictionary and all ten category dictionaries exist before any record
				// is read, so the getters can index a category directly without checking that it
				// is present.
				m_parameter_text_list = new Dictionary<eType, Dictionary<int, string>>();
				m_parameter_text_list.Add( eType.WEAPON_TYPE, new Dictionary<int, string>() );
				m_parameter_text_list.Add( eType.JOB_TYPE, new Dictionary<int, string>() );
				m_parameter_text_list.Add( eType.ELEMENT_TYPE, new Dictionary<int, string>() );
				m_parameter_text_list.Add( eType.ARCANA_TYPE, new Dictionary<int, string>() );
				m_parameter_text_list.Add( eType.ABILITY_TYPE, new Dictionary<int, string>() );
				m_parameter_text_list.Add( eType.ENEMY_SPECIES_TYPE, new Dictionary<int, string>() );
				m_parameter_text_list.Add( eType.ENEMY_SIZE, new Dictionary<int, string>() );
				m_parameter_text_list.Add( eType.ITEM_TYPE, new Dictionary<int, string>() );
				m_parameter_text_list.Add( eType.ITEM_GROUP_TYPE, new Dictionary<int, string>() );
				m_parameter_text_list.Add( eType.GENDER_TYPE, new Dictionary<int, string>() );
				// Each id must be unique within its type string, because Dictionary.Add throws on
				// a repeated key; the same id may appear under different types, since each type
				// has its own dictionary.
				foreach( s_parameter_text.Record param in parameter.records )
				{
					// Type strings must match a case exactly; a record whose type matches none of
					// the cases falls through the switch and is dropped without error.
					switch (param.type)
					{
						// 武器アビリティタイプ
						case "WeaponType":		m_parameter_text_list[eType.WEAPON_TYPE].Add(param.id, param.Text);		break;

						// 職業アビリティタイプ
						case "JobType":			m_parameter_text_list[eType.JOB_TYPE].Add(param.id, param.Text);		break;

						// 属性アビリティタイプ
						case "ElementType":		m_parameter_text_list[eType.ELEMENT_TYPE].Add(param.id, param.Text);	break;

						// 変異タイプ
						case "ArcanaType":		m_parameter_text_list[eType.ARCANA_TYPE].Add(param.id, param.Text);		break;

						// 重複不可能アビリティタイプ
						case "AbilityType":		m_parameter_text_list[eType.ABILITY_TYPE].Add(param.id, param.Text);	break;
													
						// 敵種族
						case "EnemySpeciesType":	m_parameter_text_list[eType.ENEMY_SPECIES_TYPE].Add(param.id, param.Text);	break;

						// 敵サイズ
						case "EnemySize":		m_parameter_text_list[eType.ENEMY_SIZE].Add(param.id, param.Text);		break;

						// 所持アイテムタイプ
						case "ItemType":		m_parameter_text_list[eType.ITEM_TYPE].Add(param.id, param.Text);		break;

						// 収集アイテムタイプ
						case "ItemGroupType":	m_parameter_text_list[eType.ITEM_GROUP_TYPE].Add(param.id, param.Text);	break;

						// グロリアタイプ
						case "GenderType":		m_parameter_text_list[eType.GENDER_TYPE].Add(param.id, param.Text);		break;
					}
				}
			}
		}
	}

	// 武器タイプの文言を取得
	public static string GetParameterText_WeaponType( int _weapon_type )
	{
		Load();
		// The null check covers a failed load, and ContainsKey avoids the KeyNotFoundException the
		// indexer would throw, so an id with no record yields string.Empty instead of an error.
		return ( m_parameter_text_list != null && m_parameter_text_list[eType.WEAPON_TYPE].ContainsKey( _weapon_type ) ) ? m_parameter_text_list[eType.WEAPON_TYPE][_weapon_type] : string.Empty;
	}

	// 職業タイプの文言を取得
	public static string GetParameterText_JobType( int _job_type )
	{
		Load();
		return ( m_parameter_text_list != null && m_parameter_text_list[eType.JOB_TYPE].ContainsKey( _job_type ) ) ? m_parameter_text_list[eType.JOB_TYPE][_job_type] : string.Empty;
	}

	// 属性タイプの文言を取得
	public static string GetParameterText_ElementType( int _element_type )
	{
		Load();
		return ( m_parameter_text_list != null && m_parameter_text_list[eType.ELEMENT_TYPE].ContainsKey( _element_type ) ) ? m_parameter_text_list[eType.ELEMENT_TYPE][_element_type] : string.Empty;
	}

	// 変異タイプの文言を取得
	public static string GetParameterText_ArcanaType( int _arcana_type )
	{
		Load();
		return ( m_parameter_text_list != null && m_parameter_text_list[eType.ARCANA_TYPE].ContainsKey( _arcana_type ) ) ? m_parameter_text_list[eType.ARCANA_TYPE][_arcana_type] : string.Empty;
	}

	// 重複不可能アビリティタイプの文言を取得
	public static string GetParameterText_AbilityType( int _ability_type )
	{
		Load();
		return ( m_parameter_text_list != null && m_parameter_text_list[eType.ABILITY_TYPE].ContainsKey( _ability_type ) ) ? m_parameter_text_list[eType.ABILITY_TYPE][_ability_type] : string.Empty;
	}

	// 敵種族の文言を取得
	public static string GetParameterText_EnemySpeciesType( int _enemy_species_type )
	{
		Load();
		return ( m_parameter_text_list != null && m_parameter_text_list[eType.ENEMY_SPECIES_TYPE].ContainsKey( _enemy_species_type ) ) ? m_parameter_text_list[eType.ENEMY_SPECIES_TYPE][_enemy_species_type] : string.Empty;
	}

	// 敵サイズの文言を取得
	public static string GetParameterText_EnemySize( int _enemy_size )
	{
		Load();
		return ( m_parameter_text_list != null && m_parameter_text_list[eType.ENEMY_SIZE].ContainsKey( _enemy_size ) ) ? m_parameter_text_list[eType.ENEMY_SIZE][_enemy_size] : string.Empty;
	}

	// アイテムタイプの文言を取得
	public static string GetParameterText_ItemType( GameClass.ItemInfo.eItemType _item_type )
	{
		Load();
		// The enum is cast to its underlying int, so the ids stored under ItemType in the table
		// must equal the enum's numeric values, not its names.
		return ( m_parameter_text_list != null && m_parameter_text_list[eType.ITEM_TYPE].ContainsKey( (int)_item_type ) ) ? m_parameter_text_list[eType.ITEM_TYPE][(int)_item_type] : string.Empty;
	}

	// アイテムグループタイプの文言を取得
	public static string GetParameterText_ItemGroupType( GameClass.ItemInfo.eITEM_GROUP _item_group_type )
	{
		Load();
		// Same cast rule as the item type getter: table ids under ItemGroupType must equal the
		// enum's int values.
		return ( m_parameter_text_list != null && m_parameter_text_list[eType.ITEM_GROUP_TYPE].ContainsKey( (int)_item_group_type ) ) ? m_parameter_text_list[eType.ITEM_GROUP_TYPE][(int)_item_group_type] : string.Empty;
	}

	// グロリアタイプの文言を取得
	public static string GetParameterText_GenderType( WeaponParams.eGenderType _genderType )
	{
		Load();
		// Same cast rule: table ids under GenderType must equal the int values of
		// WeaponParams.eGenderType.
		return ( m_parameter_text_list != null && m_parameter_text_list[eType.GENDER_TYPE].ContainsKey( (int)_genderType ) ) ? m_parameter_text_list[eType.GENDER_TYPE][(int)_genderType] : string.Empty;
	}

	// 定数パラメータの情報の種類
	private enum eType
	{
		/// <summary>
		/// Used only as the key of the outer dictionary; each member pairs with exactly one type
		/// string in Load's switch.
		/// </summary>
		WEAPON_TYPE,			// 武器タイプ
		JOB_TYPE,				// 職業タイプ
		ELEMENT_TYPE,			// 属性タイプ
		ARCANA_TYPE,			// 変異タイプ
		ABILITY_TYPE,			// 重複不可能アビリティタイプ
		ENEMY_SPECIES_TYPE,		// 敵種族
		ENEMY_SIZE,				// 敵サイズ
		ITEM_TYPE,				// アイテムタイプ
		ITEM_GROUP_TYPE,		// アイテムグループタイプ
		GENDER_TYPE,			// グロリアタイプ
	}
}
