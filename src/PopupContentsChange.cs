/*
 * Lets the player pick which of six unit parameters the deck information shows, and saves that
 * choice on decide. Awake maps each parameter to the Select child of its button and wires each
 * button to set m_info_param and redraw. Start loads the stored choice from the cached user
 * config. Draw shows only the chosen button's Select marker. Decide writes the choice back and
 * calls the deck manager's ChangeStatus, while close leaves the stored value untouched.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupContentsChange : PopupController {
	//=====================================================
	// Public data types
	//=====================================================

	//=====================================================
	// Public function
	//=====================================================

	/// <summary>
	/// 初期化.
	/// </summary>
	protected override void Awake()
	{
		// Each button must have a child named Select, or FindChild returns null and reading its
		// gameObject throws while the map is built.
		base.Awake();

		// 選択オブジェクト.
		m_buttons_select = new Dictionary<UnitItemReduction.eUnitParameter, GameObject>()
		{
        	{ UnitItemReduction.eUnitParameter.HERO_LEVEL, m_button_character_level.transform.FindChild( SELECT_OBJECT_NAME ).gameObject },
			{ UnitItemReduction.eUnitParameter.WEAPON_LEVEL, m_button_type_level.transform.FindChild( SELECT_OBJECT_NAME ).gameObject },
			{ UnitItemReduction.eUnitParameter.COST, m_button_cost.transform.FindChild( SELECT_OBJECT_NAME ).gameObject },
			{ UnitItemReduction.eUnitParameter.HP, m_button_hp.transform.FindChild( SELECT_OBJECT_NAME ).gameObject },
			{ UnitItemReduction.eUnitParameter.ATK, m_button_atk.transform.FindChild( SELECT_OBJECT_NAME ).gameObject },
			{ UnitItemReduction.eUnitParameter.DEF, m_button_def.transform.FindChild( SELECT_OBJECT_NAME ).gameObject }
		};

		// キャラランク.
		m_button_character_level.onClick.Add( new EventDelegate( () =>
		                                                        {
			// Each button handler only changes the selection in memory and redraws; nothing is
			// stored until OnPressDecide.
			SoundUtil.PlaySE_PositiveButton();
			m_info_param = UnitItemReduction.eUnitParameter.HERO_LEVEL;
			this.Draw();
		} ) );

		// 兵種ランク.
		m_button_type_level.onClick.Add( new EventDelegate( () =>
		                                                        {
			SoundUtil.PlaySE_PositiveButton();
			m_info_param = UnitItemReduction.eUnitParameter.WEAPON_LEVEL;
			this.Draw();
		} ) );

		// コスト.
		m_button_cost.onClick.Add( new EventDelegate( () =>
		                                                        {
			SoundUtil.PlaySE_PositiveButton();
			m_info_param = UnitItemReduction.eUnitParameter.COST;
			this.Draw();
		} ) );

		// ヒットポイント.
		m_button_hp.onClick.Add( new EventDelegate( () =>
		                                                        {
			SoundUtil.PlaySE_PositiveButton();
			m_info_param = UnitItemReduction.eUnitParameter.HP;
			this.Draw();
		} ) );

		// 攻撃力.
		m_button_atk.onClick.Add( new EventDelegate( () =>
		                                                        {
			SoundUtil.PlaySE_PositiveButton();
			m_info_param = UnitItemReduction.eUnitParameter.ATK;
			this.Draw();
		} ) );

		// 防御力.
		m_button_def.onClick.Add( new EventDelegate( () =>
		                                                        {
			SoundUtil.PlaySE_PositiveButton();
			m_info_param = UnitItemReduction.eUnitParameter.DEF;
			this.Draw();
		} ) );
	}

	/// <summary>
	/// スタート.
	/// </summary>
	void Start()
	{
		// 現在の値.
		m_info_param = ServerCache.cacheGameData.userConfig.info_deck;

		// Start runs after Awake, so the map used by Draw already exists here.
		this.Draw();
	}

	/// <summary>
	/// 描画.
	/// </summary>
	private void Draw()
	{
		// 未選択にしておく.
		foreach( GameObject temp in m_buttons_select.Values)
		{
			// Hides every marker first, so exactly one stays visible after the next line.
			// m_info_param must be one of the six mapped parameters, because the dictionary
			// indexer throws for any other key.
			temp.SetActive( false );
		}

		m_buttons_select[ m_info_param ].SetActive( true );
	}

	/// <summary>
	/// 決定ボタン押下時.
	/// </summary>
	public void OnPressDecide()
	{
		// セーブ.
		ServerCache.cacheGameData.userConfig.info_deck = m_info_param;
		// Only this path stores the selection; OnPressClose leaves the cached config as it was.
		ServerCache.deckManager.ChangeStatus();

		SoundUtil.PlaySE_PositiveButton();

		this.Close(false);
	}

	/// <summary>
	/// 閉じるボタン押下時.
	/// </summary>
	public void OnPressClose()
	{
		SoundUtil.PlaySE_NegativeButton();

		this.Close(false);
	}

	//=====================================================
	// Private data types
	//=====================================================
	
	// 選択オブジェクト名
	private const string SELECT_OBJECT_NAME = "Select";

	//=====================================================
	// Private function
	//=====================================================
	
	//=====================================================
	// Serialize variable
	//=====================================================

	[SerializeField]
	private UIButton m_button_character_level;

	[SerializeField]
	private UIButton m_button_type_level;

	[SerializeField]
	private UIButton m_button_cost;

	[SerializeField]
	private UIButton m_button_hp;
	
	[SerializeField]
	private UIButton m_button_atk;

	[SerializeField]
	private UIButton m_button_def;
	
	//=====================================================
	// private variable
	//=====================================================

	// 選択オブジェクト
	private Dictionary< UnitItemReduction.eUnitParameter , GameObject > m_buttons_select;
	
	// 情報のパラメータ.
	private UnitItemReduction.eUnitParameter m_info_param = UnitItemReduction.eUnitParameter.WEAPON_LEVEL;
}
