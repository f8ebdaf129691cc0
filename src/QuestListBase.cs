/*
 * Base row view for a quest list. Init moves the row under the given parent with its local
 * transform reset, then fills the rank, icon, category and name widgets from the quest data. Data
 * of exactly type Quest shows the stage-count group and a category text, while WeaponQuest data
 * shows the evolution-count group instead. Subclasses override Init and Final and read the stored
 * data through questData.
 */
using UnityEngine;
using GameClass;

public class QuestListBase : GMonoBehaviour {
	#region serialize members
	[SerializeField] private GameObject m_obj_icon_new;
	[SerializeField] private GameObject m_obj_icon_clear_gold;
	[SerializeField] private GameObject m_obj_icon_clear_silver;
	[SerializeField] private GameObject m_obj_stage_count;
	[SerializeField] private GameObject m_obj_evolution_count;
	[SerializeField] private UILabel m_label_stage_count;
	[SerializeField] private UILabel m_label_evolution_count;
	[SerializeField] private UILabel m_label_quest_name;
	[SerializeField] private UILabel m_category_name;
	[SerializeField] private UILabel m_need_rank;
	#endregion

	#region public accessor
	protected QuestBase m_quest_data;
	public QuestBase questData { get { return m_quest_data; } }
	#endregion

	#region public method
	public virtual void Init( Transform _parent, QuestBase _quest_data ) {
		m_quest_data = _quest_data;

		// 親を設定.
		transform.SetParent( _parent );
		// Resets local position, rotation and scale after reparenting, so the row sits at the
		// parent's origin at unit scale.
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;

		// 必要ランク設定.
		if ( m_need_rank != null ) {
			// A need_user_level of zero or below shows a localized default text instead of a
			// number; a value of 5 shows "5".
			if ( m_quest_data.need_user_level > 0 ) {
				m_need_rank.text = m_quest_data.need_user_level.ToString();
			} else {
				m_need_rank.text = StaticTextLoader.GetLocalTextByKey( "DEFAULT_NEED_GR" );
			}
		}

		// プレイ不可な場合はコライダを無効に.
		if ( !_quest_data.isPlayable ) {
			BoxCollider collider = GetComponent<BoxCollider>();
			// Only the BoxCollider is disabled, so the row stays visible. It is never re-enabled
			// here, so a reused row keeps it off.
			collider.enabled = false;
		}

		// アイコンの表示切り替え.
		m_obj_icon_clear_gold.SetActive( false );
		m_obj_icon_clear_silver.SetActive( false );
		m_obj_icon_new.SetActive( false );
		switch ( m_quest_data.iconStatus ) {
		case QuestBase.eIconState.NEW:
			m_obj_icon_new.SetActive( true );
			break;
		case QuestBase.eIconState.CLEAR_SILVER:
			m_obj_icon_clear_silver.SetActive( true );
			break;
		case QuestBase.eIconState.CLEAR_GOLD:
			m_obj_icon_clear_gold.SetActive( true );
			break;
		}

		// クエストとクエスト情報の判定.
		bool is_quest = m_quest_data.GetType() == typeof( Quest );
		bool is_quest_info = m_quest_data.GetType() == typeof( WeaponQuestInfo.WeaponQuest );

		// ステージ回数.
		if ( m_label_stage_count != null ) {
			// Both count labels receive the same sub_title text. Which one is seen depends on
			// which group is activated below.
			m_label_stage_count.text = _quest_data.sub_title;
		}
		// 覚醒回数.
		if ( m_label_evolution_count != null ) {
			m_label_evolution_count.text = _quest_data.sub_title;
		}

		// カテゴリ関連.
		if ( m_obj_stage_count != null ) {
			// クエストの場合はステージ回数を表示する.
			m_obj_stage_count.SetActive( is_quest );
		}
		if ( is_quest ) {
			// Finds the stage by stage_id to get its category. The category's enum name is
			// appended to a key prefix chosen by battle, scenario or neither; a battle quest whose
			// category is X reads the key Battle_CategoryText_X.
			Stage.eCategory category = WorldMapQuestInfo.FindStage( ( m_quest_data as Quest ).stage_id ).category;
			string category_text = string.Empty;
			if ( m_quest_data.isBattle ) {
				category_text = StaticTextLoader.GetCommonTextByKey( "Battle_CategoryText_" + category );
			} else if ( m_quest_data.isScenario ) {
				category_text = StaticTextLoader.GetCommonTextByKey( "Scenario_CategoryText_" + category );
			} else {
				category_text = StaticTextLoader.GetCommonTextByKey( "CategoryText_" + category );
			}

			if ( m_category_name != null ) {
				m_category_name.text = category_text;
			}
		}

		// 覚醒回数.
		if ( m_obj_evolution_count != null ) {
			m_obj_evolution_count.SetActive( is_quest_info );
		}

		// クエスト名.
		m_label_quest_name.text = m_quest_data.name;
	}

	public virtual void Final() {}
	#endregion
}
