/*
 * Shows the level-up results of the units used in the quest by driving one BattleResultUnitInfo
 * per deployed unit. Start builds that list once. A unit is listed only if its positive id in
 * battleResultNeedData.m_user_unit_ids matches a named child slot, a TelvaTixBase under the object
 * tagged UnitManager, and a BattleResultUnit entry. Each frame, Update waits for the layer-0
 * animation to finish, then ticks every unit, counts the finished ones and shows the next button
 * once all are done. While units are still counting, it repeats the EXP-up SE. BattleResultWin
 * polls IsEnd, which turns true only after the next button is pressed.
 */
using GameClass;
using System.Linq;
using UnityEngine;

/// <summary>
/// クエストクリア時の結果表示で、使用した仲間のレベルアップを表示するクラスを実装したものです。
/// 親にBattleResultWinがいないと正常に動作しないので注意してください。
/// </summary>
public class BattleResultUnitLevelUp : BattleResultBehaviour
{
	/// <summary>
	/// Seconds between repeats of the EXP-up SE. At 60 fps the timer drops below zero on the 14th
	/// frame (0.22 - 14/60 &lt; 0), so the SE repeats about every 14 frames.
	/// </summary>
	const float EXP_UP_SE_WAIT = 0.22f;
	/// <summary>
	/// Minimum gap between level-up SEs. A new one may only start once Update has brought this
	/// timer back to exactly 0.
	/// </summary>
	const float GROW_SKILL_UP_SE_WAIT = 0.40f;

	/// <summary>
	/// Slot names are indexed by position in m_user_unit_ids: index 0 and 1 map to the CannonHero
	/// slots, and 2 to 6 map to the Character slots. The id array must not be longer than this
	/// array.
	/// </summary>
	readonly string[] OBJ_NAME = new string[] {
		"CannonHero1", "CannonHero2",
		"Character1", "Character2", "Character3", "Character4", "Character5"
	};

	[SerializeField]
	GameObject m_next_button;

	/// <summary>
	/// Units shown, in id-array order. It is null until Start runs, which IsEndLevelup checks for.
	/// </summary>
	System.Collections.Generic.List<BattleResultUnitInfo> m_unit_info_list;
	bool m_end_flag;
	/// <summary>
	/// Number of finished units, rebuilt from zero on every frame.
	/// </summary>
	int m_end_count;
	float m_exp_up_se_wait;
	bool m_can_play_se;
	/// <summary>
	/// Only when this is exactly 0 can PlayGrowSkillUpVoiceAndSE start another level-up SE.
	/// </summary>
	float m_grow_skill_up_se_wait;
	/// <summary>
	/// Set when the grow-skill voice plays, so at most one voice plays per result screen.
	/// </summary>
	bool m_has_play_grow_skill_up_voice;

	Animator m_anim;

	void Start()
	{
		m_anim = GetComponent<Animator>();

		m_next_button.SetActive(false);

		// 初期化
		m_end_flag = false;

		// CreateUnit reads battleResultNeedData and battleResult, so both must be ready before
		// this object is activated.
		CreateUnit();
	}

	void Update()
	{
		// 終了カウントを破棄
		m_end_count = 0;

		// 成長スキルのSEのWaitタイムの処理
		if (m_grow_skill_up_se_wait > 0f)
		{
			m_grow_skill_up_se_wait -= Time.deltaTime;

			// The clamp lets the equality test against 0 succeed; for example, a remaining -0.01
			// becomes 0.
			if (m_grow_skill_up_se_wait < 0f)
				m_grow_skill_up_se_wait = 0f;
		}

		// 演出省略フラグを見て、演出を省略するかを決める。
		if (IsTapAnyKey())
		{
			// A tap skips every unit and jumps the CharaResult animation to its end, so the
			// animation check below can pass within the same frame.
			foreach (BattleResultUnitInfo unit in m_unit_info_list)
			{
				unit.Skip();
			}

			// 拡大表示をとばす
			m_anim.Play("CharaResult", 0, 1.0f);

			// 成長をして使用可能になった仲間がいたら、ボイスとSEを再生します
			PlayGrowSkillUpVoiceAndSE();

		}

		// 演出が終わるまで以下の処理は行わない
		if (m_anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
		{
			// While the intro animation plays, units are not ticked and the end count stays 0.
			return;
		}

		foreach (BattleResultUnitInfo unit in m_unit_info_list)
		{
			unit.OnUpdate();

			if (unit.IsEnd() == false)
				continue;

			++m_end_count;
		}

		// 成長をして使用可能になった仲間がいたら、ボイスとSEを再生します
		PlayGrowSkillUpVoiceAndSE();

		// An empty list also satisfies 0 >= 0, so the button appears as soon as the animation
		// ends.
		if (m_end_count >= m_unit_info_list.Count)
		{
			// ここで終了ボタンを表示する
			if (!m_next_button.activeSelf)
				m_next_button.SetActive(true);

		}//if (m_end_count >= m_unit_info_list.Count)
		else
		{

			// レベルアップするユニットがいない場合はEXP上昇SEは鳴らさない
			if (m_can_play_se)
			{
				m_exp_up_se_wait -= Time.deltaTime;
				// The floor of -1 keeps the timer bounded. Whenever it goes below 0, the SE plays
				// and the timer restarts at 0.22.
				m_exp_up_se_wait = Mathf.Max(m_exp_up_se_wait, -1f);
				if (m_exp_up_se_wait < 0.0f)
				{
					m_exp_up_se_wait = EXP_UP_SE_WAIT;
					SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_UNIT_EXP_UP);
				}
			}

		}
	}

	// 仲間生成
	void CreateUnit()
	{
		// 生成し結果に格納して仲間情報リストへ
		m_unit_info_list = new System.Collections.Generic.List<BattleResultUnitInfo>();
		GameObject unit_manager = GameObject.FindGameObjectWithTag("UnitManager");
		// Inactive children are included, so units that are currently hidden can still be matched
		// by id.
		TelvaTixBase[] btl_player_list = unit_manager.GetComponentsInChildren<TelvaTixBase>(true);

		//使用ユニット分のBattleResultUnitInfo探して結果に突っ込んで返却
		BattleResultUnitInfo[] unit_infos = GetComponentsInChildren<BattleResultUnitInfo>(true);
		foreach (BattleResultUnitInfo unit in unit_infos)
		{
			// Every slot starts hidden, and only slots that pass all three matches below are shown
			// again.
			unit.gameObject.SetActive(false);
		}


		m_can_play_se = false;
		bool level_up = false;

		// An id of 0 or less marks an empty slot. For example, a valid id at index 3 is looked up
		// in the slot named Character2.
		for (int i = 0; i < battleResultNeedData.m_user_unit_ids.Length; i++)
		{
			// 対象のユニットがでていないかをチェック
			if (0 >= battleResultNeedData.m_user_unit_ids[i])
				continue;

			// オブジェクト特定
			BattleResultUnitInfo battle_result_unit_info = System.Array.Find<BattleResultUnitInfo>(unit_infos, (BattleResultUnitInfo data) =>
			{
				return data.gameObject.name == OBJ_NAME[i];
			});

			if (battle_result_unit_info == null)
				continue;

			// 出撃しているユニット特定
			TelvaTixBase btl_player = System.Array.Find<TelvaTixBase>(btl_player_list, (TelvaTixBase pl) =>
			{
				return pl.m_player_data.id == battleResultNeedData.m_user_unit_ids[i];
			});

			// 出撃していないようならスキップ
			if (btl_player == null)
				continue;

			BattleResultUnit result_unit = battleResult.battleResultUnits == null ? null : System.Array.Find<BattleResultUnit>(battleResult.battleResultUnits, (BattleResultUnit data_unit) =>
			{
				return data_unit.after.id == btl_player.m_player_data.id;
			});

			if (result_unit == null)
				continue;

			// 出撃しているユニットなら表示して初期化してリストへ
			battle_result_unit_info.gameObject.SetActive(true);
			battle_result_unit_info.Init(btl_player, result_unit, ServerCache.cacheGameData.unitParamRateTabel, battleResultNeedData.m_is_win);
			// Closing the confirmation popup of any unit re-notifies all active units through
			// UpdatedClassupCondition.
			battle_result_unit_info.SetmCloseConfirmationPopupEvent(new EventDelegate(UpdatedClassupCondition));
			m_unit_info_list.Add(battle_result_unit_info);

			// A unit counts as levelling only if before.level differs from after.level_max; a unit
			// at 30 with a level_max of 30 adds nothing.
			level_up |= result_unit.before.level != result_unit.after.level_max;
		}//for (int i = 0; i < battleResultNeedData.m_user_unit_ids.Length; i++)

		// 全員が最大レベルならSE鳴らさない
		if (level_up)
		{
			// The EXP-up SE also requires a positive unitExp.
			m_can_play_se = (battleResult.unitExp > 0);
		}
	}

	// クリック
	public void OnPressCharaNextButton()
	{
		// The press is only accepted when IsActivePopupORNothingActivePopup accepts the popup that
		// contains this object.
		if (!PopupListManager.instance.IsActivePopupORNothingActivePopup(PopupListManager.FindParentPopup(transform)))
		{
			return;
		}

		m_end_flag = true;
	}

	/// <summary>
	/// 仲間のレベルアップが終わった
	/// </summary>
	/// <returns>終わったら<c>true</c>、終わっていないなら<c>false</c>。</returns>
	public bool IsEnd()
	{
		// Becomes true only on the next-button press, not merely when all units have finished.
		return m_end_flag;
	}

	/// <summary>
	/// リストの中のユニット全てのレベルアップが終了したかを返す。
	/// </summary>
	/// <returns></returns>
	public bool IsEndLevelup()
	{
		// リストが壊れているならここで処理をストップ
		if (null == m_unit_info_list)
			return false;

		// 終了カウントがリスト以下なら処理しない
		if (m_end_count < m_unit_info_list.Count)
			return false;


		// m_end_count reflects the latest Update that got past the animation check, and an empty
		// list reports true.
		return true;
	}

	/// <summary>
	/// Called through the event set in CreateUnit; inactive units are not notified.
	/// </summary>
	public void UpdatedClassupCondition()
	{
		foreach (BattleResultUnitInfo unit in m_unit_info_list)
		{
			//非アクティブであれば、通知を送らない
			if (!unit.gameObject.activeSelf)
			{
				continue;
			}
			unit.OnUpdatedCanClassup();
		}
	}

	/// <summary>
	/// 成長をして使用可能になった仲間がいたら、ボイスとSEを再生します
	/// </summary>
	private void PlayGrowSkillUpVoiceAndSE()
	{
		// Units whose IsLevelUpJustNow is true on this call.
		var level_upped_unit_infos = new System.Collections.Generic.List<BattleResultUnitInfo>();
		foreach (var unit_info in m_unit_info_list)
		{
			// 使用可能になった仲間ではないなら
			if (unit_info.IsLevelUpJustNow() == false)
				continue;

			level_upped_unit_infos.Add(unit_info);
		}

		if (level_upped_unit_infos.Count > 0)
		{
			// SE再生
			if (m_grow_skill_up_se_wait == 0.0f)
			{
				// One SE covers every unit that levels up in the same window, at most once per
				// 0.40 s.
				SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_UNIT_LEVEL_UP);
				m_grow_skill_up_se_wait = GROW_SKILL_UP_SE_WAIT;
			}


			// ボイスを再生済みならここで処理はストップ
			if (m_has_play_grow_skill_up_voice)
				return;

			// The int overload of Random.Range excludes its upper bound, so any index from 0 to
			// Count-1 can be chosen.
			var target = level_upped_unit_infos[Random.Range(0, level_upped_unit_infos.Count)];

			// ボイスを鳴らす
			target.PlayVoice(VoiceSoundController.VoiceId.GROW_SKILLUP);

			m_has_play_grow_skill_up_voice = true;
		}//if (level_upped_unit_infos.Count > 0)
	}
}
