/*
 * Shows the battle result's three quest missions and the all-complete row, and animates those
 * first cleared in this battle. Init fills each row and marks earlier clears. It also collects
 * first clears and sets the bookmark counter to the user's jewel count minus one for each pending
 * count. The owner then calls _Update every frame. A coroutine ticks each new clear on in order
 * and sends its icon flying to a target. _Update steps each icon's flight and adds one to the
 * counter when it lands. IsEnd turns true once the coroutine has finished.
 */
#region Usings

using System.Collections;
using System.Collections.Generic;

using UnityEngine;

#endregion Usings

/// <summary>
/// バトルリザルトのミッション表示処理.
/// </summary>
public class BattleResultWinMission : BattleResultBehaviour
{
	#region Define

	#endregion Define

	#region Fields & Properties

	/// <summary>
	/// 一つ目のミッション.
	/// </summary>
	[SerializeField]
	private Transform m_mission1;

	/// <summary>
	/// 二つ目のミッション.
	/// </summary>
	[SerializeField]
	private Transform m_mission2;

	/// <summary>
	/// 三つ目のミッション.
	/// </summary>
	[SerializeField]
	private Transform m_mission3;

	/// <summary>
	/// コンプリート時のミッション.
	/// </summary>
	[SerializeField]
	private Transform m_mission_comp;

	/// <summary>
	/// Header animator with Open, Close and CountUp states. Init hides it until the first new
	/// clear.
	/// </summary>
	[SerializeField]
	private Animator m_anim_header;

	[SerializeField]
	private UILabel m_label_bookmark_num;

	/// <summary>
	/// Shows "+1" each time an icon lands.
	/// </summary>
	[SerializeField]
	private UILabel m_label_bookmark_add_num;

	/// <summary>
	/// The point the clear icons fly to. Its position is read every frame during a flight.
	/// </summary>
	[SerializeField]
	private Transform m_clear_icon_move_target;
	/// <summary>
	/// 初クリアミッションリスト.
	/// </summary>
	private List<Mission> m_first_clear_mission_list = new List<Mission>();

	/// <summary>
	/// Null before Init, when Init returns early, and after the coroutine ends; IsEnd reports this.
	/// </summary>
	private IEnumerator m_routine;

	/// <summary>
	/// Counter shown in the bookmark label. It starts below the jewel count and rises by one as
	/// each icon lands.
	/// </summary>
	private int m_display_bookmark_num;
	#endregion Fields & Properties

	#region Event

	/// <summary>
	/// 初期化.
	/// </summary>
	/// <returns>新規クリアしたミッションがあればtrue</returns>
	public bool Init()
	{
		// ret becomes true when any of the three rows has text. The all-complete row never calls
		// SetId, so it is not counted.
		bool ret = false;
		var quest_info = ServerCache.battleStartData.questData;
		var battle_quest_data = battleResult.new_quest_data;
		// クエストクリア情報 (webviewにかぶらないように)
		if (battle_quest_data == null) return false;

		// For example, with jewel 10, two new mission clears and a first quest clear, the label
		// starts at 10 - 2 - 1 = 7 and reaches 9 after both icons land.
		m_display_bookmark_num = ServerCache.cacheUserData.jewel;

		Mission m1 = new Mission(m_mission1);
		ret |= m1.SetId(quest_info.mission1_id, quest_info.mission1_param);
		CheckMissionCleared(m1, battle_quest_data.is_cleared_mission1_before, battle_quest_data.is_cleared_mission1);

		Mission m2 = new Mission(m_mission2);
		ret |= m2.SetId(quest_info.mission2_id, quest_info.mission2_param);
		CheckMissionCleared(m2, battle_quest_data.is_cleared_mission2_before, battle_quest_data.is_cleared_mission2);

		Mission m3 = new Mission(m_mission3);
		// The mission 3 text stays masked unless is_cleared_mission3 is set.
		bool is_hide = !battle_quest_data.is_cleared_mission3;
		ret |= m3.SetId(quest_info.mission3_id, quest_info.mission3_param, is_hide);
		CheckMissionCleared(m3, battle_quest_data.is_cleared_mission3_before, battle_quest_data.is_cleared_mission3);

		Mission mall = new Mission(m_mission_comp);
		mall.IsAllComp = true;
		bool is_all_clear_before =
			battle_quest_data.is_cleared_mission1_before &&
			battle_quest_data.is_cleared_mission2_before &&
			battle_quest_data.is_cleared_mission3_before;
		// The all-complete row counts as a first clear when all three are cleared now but not all
		// three before. For example, missions 1 and 2 cleared earlier and 3 cleared now give
		// before false and now true.
		bool is_all_first_clear =
			battle_quest_data.is_cleared_mission1 &&
			battle_quest_data.is_cleared_mission2 &&
			battle_quest_data.is_cleared_mission3;
		CheckMissionCleared(mall, is_all_clear_before, is_all_first_clear);

		// ブックマーク処理ここから

		// 今回の戦闘が初クリアフラグがONだったら、
		// ブックマーク数を-1しておく
		if (battleResult.is_first_clear)
		{
			// The first quest clear lowers the start value by one more, and no landing icon adds
			// that one back.
			m_display_bookmark_num--;
		}
		// 表示用にします
		m_display_bookmark_num = Mathf.Max(m_display_bookmark_num, 0);
		m_label_bookmark_num.text = m_display_bookmark_num.ToString();
		// Hidden here and shown by the coroutine when the first new clear begins.
		m_anim_header.gameObject.SetActive(false);
		
		// ブックマーク処理ここまで

		// コルーチンセット
		m_routine = RoutineUpdateMissions();

		return ret;
	}

	public void _Update()
	{
		int cnt = m_first_clear_mission_list.Count;
		// 新規クリアがあるので演出
		if (cnt > 0)
		{
			for (int i=0;i<cnt;++i)
			{
				if (m_first_clear_mission_list[i].IsMoveStarted)
				{
					// Each started mission steps its own flight coroutine here, not in
					// RoutineUpdateMissions.
					m_first_clear_mission_list[i].UpdateMove();
					if (m_first_clear_mission_list[i].IsMoveEnd && 
						(m_first_clear_mission_list[i].IsShowNum == false) )
					{
						// IsShowNum makes the count happen once per mission, because IsMoveEnd
						// stays true on later frames.
						m_first_clear_mission_list[i].IsShowNum = true;
						m_first_clear_mission_list[i].SetActiveIconMove(false);

						m_display_bookmark_num++;
						m_label_bookmark_num.text = m_display_bookmark_num.ToString();
						
						// An Open animation still playing is moved to its last frame before
						// CountUp starts.
						if (m_anim_header.GetCurrentAnimatorStateInfo(0).IsName("Open"))
						{
							if (m_anim_header.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
							{
								// アニメ巻き戻し
								m_anim_header.Play("Open", 0, 1.0f );
							}
						}
						
						m_label_bookmark_add_num.text = "+1";
						// CountUp restarts from its first frame for each icon that lands.
						m_anim_header.Play("CountUp", 0, 0.0f );
					}
				}
			}
		}

		
		// コルーチン更新
		if (m_routine != null)
		{
			// When the coroutine ends, the field is cleared, which is what IsEnd checks.
			if (m_routine.MoveNext() == false)
			{
				m_routine = null;
			}
		}
	}
	#endregion Event

	#region private method
	/// <summary>
	/// ミッションの情報をセットする.
	/// </summary>
	/// <param name="mission">ミッション</param>
	/// <param name="is_cleared_before">クリア済みフラグ:クエストにクリアしている情報があったか</param>
	/// <param name="is_cleared">クリアフラグ:今回クリアしたかどうか</param>
	private void CheckMissionCleared(Mission mission, bool is_cleared_before, bool is_cleared)
	{
		// 今回表示するにあたり、クリア済みにする
		if (is_cleared_before)
		{
			// ミッションクリア表示
			mission.SetClearedFlag(true);
		}
		else
		{
			// Here is_cleared_before is false, so this equals is_cleared.
			bool is_first_clear = (!is_cleared_before && is_cleared);
			// 今回のクリアで達成する
			if (is_first_clear)
			{
				m_first_clear_mission_list.Add(mission);

				// Takes back one count that _Update adds again when this mission's icon lands.
				m_display_bookmark_num--;
			}
		}
	}

	/// <summary>
	/// ミッション更新用コルーチン
	/// </summary>
	IEnumerator RoutineUpdateMissions()
	{
		int cnt = m_first_clear_mission_list.Count;
		// 新規クリアがなければ抜ける
		if (cnt == 0)
		{
			// With no new clears, the coroutine ends on its first step, so IsEnd is true after one
			// _Update.
			yield break;
		}

		float wait_time = 0.0f;

		// チェックを順にONしていく
		for (int i=0;i<cnt;++i)
		{
			var mission = m_first_clear_mission_list[i];

			// The all-complete row waits 0.5 s, the others 0.2 s. Three missions plus all-complete
			// wait 0.2 × 3 + 0.5 s, plus 0.2 s before each flight.
			wait_time = (mission.IsAllComp) ? (0.5f) : (0.2f);

			if (i == 0)
			{
				// The header is switched on and opened only before the first new clear.
				m_anim_header.gameObject.SetActive(true);
				// ヘッダーを開く
				m_anim_header.Play("Open");
			}

			// クリア演出待ち
			while (wait_time > 0.0f)
			{
				wait_time -= Time.deltaTime;
				yield return null;
			}

			// 初クリアフラグON
			mission.SetClearedFlag(true);
			// Shows the Clear marker that holds the flying icon.
			mission.SetFirstClearFlag(true);

			SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_MISSION_COMPLETE);

			// 移動開始前の待ち時間
			wait_time = 0.2f;
			while (wait_time > 0.0f)
			{
				wait_time -= Time.deltaTime;
				yield return null;
			}

			// アイコン移動ON
			mission.SetActiveIconMove(true);
			// アイコン移動開始
			mission.MoveIcon(m_clear_icon_move_target);
		}

		// ここで、移動完了待ちをすることで、
		// 次に表示される報酬リストを移動元
		// と見間違い無いようにする

		// 移動開始していないものがなくなるまでループ
		if (m_first_clear_mission_list.Count > 0)
		{
			// The pass yields one frame for each mission still in flight, then sets loop to false.
			bool loop = true;
			while (loop)
			{
				// 一項目ずつ更新.
				for (int i=0;i<cnt;++i)
				{
					var mission = m_first_clear_mission_list[i];
					// 未完了ならすぐに抜ける
					if (mission.IsMoveEnd == false)
					{
						yield return null;
					}
				}
				loop = false;
			}
		}
		// A fixed 1 s pause before the header closes.
		wait_time = 1.0f;
		while (wait_time > 0.0f)
		{
			wait_time -= Time.deltaTime;
			yield return null;
		}
		// ヘッダーを閉じる
		m_anim_header.Play("Close");

		yield return null;
	}

	/// <summary>
	/// 処理完了
	/// </summary>
	/// <returns>演出が完了していればtrue</returns>
	public bool IsEnd()
	{
		// Also true when Init never set a routine.
		return m_routine == null;
	}

	/// <summary>
	/// ミッションクラス
	/// </summary>
	private class Mission 
	{
		/// <summary>
		/// ミッション名のパス.
		/// 成功時表示オブジェクトの下
		/// </summary>
		const string MISSION_TITLE_LABEL = "Lbl1_Content";

		/// <summary>
		/// ミッション成功時表示オブジェクトのパス
		/// </summary>
		const string MISSION_SUCCESS_OBJ_NAME = "Icon/On";

		/// <summary>
		/// ミッション初クリア時表示オブジェクトのパス
		/// </summary>
		const string MISSION_CLEAR_OBJ_NAME = "Clear";

		/// <summary>
		/// ミッションアイコン移動オブジェクト
		/// </summary>
		const string MISSION_CLEAR_ICON_MOVE = "Clear/Icon_Move";

		/// <summary>
		/// Root of this mission's row. Every child lookup starts from it.
		/// </summary>
		Transform m_obj;

		/// <summary>
		/// May be null. Every icon setter checks it before use.
		/// </summary>
		Transform m_icon_move;

		/// <summary>
		/// The flight coroutine. It is stepped only through UpdateMove.
		/// </summary>
		IEnumerator m_routine;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="_obj">ミッションオブジェクト</param>
		public Mission(Transform _obj)
		{
			m_obj = _obj;
			// The flying icon stays hidden until SetActiveIconMove(true).
			m_icon_move = m_obj.Find(MISSION_CLEAR_ICON_MOVE);
			if (m_icon_move)
			{
				m_icon_move.gameObject.SetActive(false);
			}
			IsShowNum = false;
			IsAllComp = false;
			IsMoveStarted = false;
			IsMoveEnd = false;
		}

		/// <summary>
		/// アイコン位置
		/// </summary>
		public Vector3 IconPos
		{
			get
			{
				if (m_icon_move)
				{ 
					return m_icon_move.position;
				}
				// Vector3.zero when the row has no flying icon.
				return Vector3.zero;
			}
		}


		/// <summary>
		/// Set by MoveIcon. _Update steps only missions whose move has started.
		/// </summary>
		public bool IsMoveStarted
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Set when the icon reaches the target, before the shrink ends.
		/// </summary>
		public bool IsMoveEnd
		{
			get;
			private set;
		}

		/// <summary>
		/// Set by the outer _Update so each landing is counted once.
		/// </summary>
		public bool IsShowNum
		{
			get;
			set;
		}
		/// <summary>
		/// Marks the all-complete row, which waits longer in RoutineUpdateMissions.
		/// </summary>
		public bool IsAllComp
		{
			get;
			set;
		}

		/// <summary>
		/// 説明文設定
		/// </summary>
		/// <param name="_id">ミッションタイプ</param>
		/// <param name="param">ミッションパラメータ</param>
		/// <param name="is_hide">説明文を隠すかどうか</param>
		/// <returns>説明文があればtrue</returns>
		public bool SetId(int _id, int param, bool is_hide = false)
		{
			string desc = MissionTextLoader.GetMissionTextByMissionType( _id, param );
			// Null or empty text hides the whole row and returns false.
			if (string.IsNullOrEmpty(desc))
			{
				// 説明文がない場合何もしない
				m_obj.gameObject.SetActive(false);
				return false;
			}


			// ミッション情報が同期したら表示する
			Transform title_label = m_obj.FindChild(MISSION_TITLE_LABEL);
			if (title_label)
			{
				UILabel label = title_label.GetComponent<UILabel>();
				if (label)
				{
					// is_hide shows the fixed mask string in place of the description.
					label.text = (is_hide) ? ("???????") : (desc);
				}
			}

			return true;
		}

		/// <summary>
		/// クリアフラグセット
		/// </summary>
		/// <param name="_cleared_flag">クリアフラグ</param>
		public void SetClearedFlag(bool _cleared_flag)
		{
			m_obj.FindChild(MISSION_SUCCESS_OBJ_NAME).gameObject.SetActive(_cleared_flag);
		}

		/// <summary>
		/// 初回クリアフラグセット
		/// </summary>
		/// <param name="_first_clear_flag">初回クリアフラグ</param>
		public void SetFirstClearFlag(bool _first_clear_flag)
		{
			m_obj.FindChild(MISSION_CLEAR_OBJ_NAME).gameObject.SetActive(_first_clear_flag);
		}

		/// <summary>
		/// アイコン移動表示セット
		/// </summary>
		/// <param name="active">表示するかどうか</param>
		public void SetActiveIconMove(bool active)
		{
			if (m_icon_move)
			{
				m_icon_move.gameObject.SetActive(active);
			}
		}

		public void MoveIcon(Transform target)
		{
			// Once this flag is set, _Update starts stepping the new routine.
			IsMoveStarted = true;
			m_routine = RoutineMove(target);
		}

		/// <summary>
		/// 位置セット
		/// </summary>
		/// <param name="pos">位置</param>
		public void SetIconPosition(Vector3 pos)
		{
			if (m_icon_move)
			{
				m_icon_move.position = pos;
			}
		}

		/// <summary>
		/// スケールセット
		/// </summary>
		/// <param name="scale">スケール</param>
		public void SetIconScale(Vector3 scale)
		{
			if (m_icon_move)
			{
				m_icon_move.localScale = scale;
			}
		}

		/// <summary>
		/// 移動更新
		/// </summary>
		public void UpdateMove()
		{
			// 移動処理が始まっていたらコルーチン更新
			if (m_routine != null)
			{
				if (m_routine.MoveNext() == false)
				{
					m_routine = null;
				}
			}
		}
		
		private IEnumerator RoutineMove(Transform target)
		{

			float time = 0.0f;
			float move_time = 0.2f;
			// from is fixed at the start. to is read every frame, so a target that moves is still
			// reached.
			Vector3 from = IconPos;

			while (time < move_time)
			{
				time += Time.deltaTime;
				// For example, with deltaTime 0.05, t goes 0.25, 0.5, 0.75, 1.0 over four frames.
				float t = Mathf.Clamp01(time / move_time);
				Vector3 to = target.position;
				Vector3 iconPos = Vector3.Lerp(from, to, t);
				// 本体移動
				SetIconPosition(iconPos);
				yield return null;
			}
			// 本体移動
			SetIconPosition(target.position);
			// Set here so the counter goes up on arrival while the icon is still shrinking.
			IsMoveEnd = true;

			// スケール戻し
			float scale_time = 0.05f;
			time = scale_time;
			while (time > 0.0f)
			{
				time -= Time.deltaTime;
				// Scale drops from near 1 to 0 over 0.05 s. At deltaTime 0.02 it goes 0.6, 0.2, 0.
				float t = Mathf.Clamp01(time / scale_time);
				Vector3 scale = Vector3.one * t;
				SetIconScale(scale);
				yield return null;
			}
		
			yield return null;
		}
	}
	#endregion
}
