/*
 * Keeps the shell components spawned during battle, runs them each frame and destroys the ones
 * that ask for removal. UnitShellFactory instantiates a prefab through the battle manager's
 * preloader, parents it under this object and queues its shell. AddUnitShell only appends to a
 * buffer. At the end of Run, CleanUpPostDestroyRequest moves the buffer into the main list and
 * then destroys flagged shells. Shells advance only in the BATTLE state when nothing is paused.
 * StopAnimations and ResumeAnimations freeze and restore animators, and OnCutSceneHide lowers and
 * later restores renderer sorting orders.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ユニットシェルマネージャクラス
/// 使用したMonoBehaviourを継続して使用しないものはここで管理する
/// </summary>
public class UnitShellManager : GMonoBehaviour
{
	/// <summary>
	/// Registered shells that Run walks. Only CleanUpPostDestroyRequest adds to this list, and only
	/// after the walk is over.
	/// </summary>
	private List<UnitShellBase> m_unit_shells = new List<UnitShellBase>();
	/// <summary>
	/// Shells added since the last Run. They are kept apart so that a shell spawned during another
	/// shell's Run does not change the list being walked.
	/// </summary>
	private List<UnitShellBase> m_unit_shells_buff = new List<UnitShellBase>();
	/// <summary>
	/// The animators that StopAnimations set to zero speed, so that ResumeAnimations touches only
	/// those.
	/// </summary>
	private List<Animator> m_anims = new List<Animator>();	// アニメーション一時停止用


	private static CacheComponent<BattleManager> m_battle_manager = new CacheComponent<BattleManager>("SceneRoot", FindType.WithTag, null);


	/// <summary>
	/// ユニットシェルのFactory処理
	/// </summary>
	public GameObject UnitShellFactory<T>(string _prefab_name) where T : UnitShellBase
	{
		// Returns null both when the battle is not playable and when instantiation fails, so
		// callers must check for null.
		if (!m_battle_manager.Cache.isPlayable)
			return null;

		GameObject obj = m_battle_manager.Cache.preloader.Instantiate(_prefab_name);
		if (obj != null) {
			// Captures the local pose before reparenting and reapplies it afterwards. Setting
			// parent this way keeps the world position, which would otherwise change the local
			// values.
			Vector3 pos = obj.transform.localPosition;
			Vector3 scale = obj.transform.localScale;
			Vector3 angle = obj.transform.localEulerAngles;
			obj.transform.parent = transformex.transform;
			obj.transform.localPosition = pos;
			obj.transform.localScale = scale;
			obj.transform.localEulerAngles = angle;

			// Also searches the children. If no T is found, the object is destroyed and null is
			// returned, so any object that is returned has a queued shell.
			UnitShellBase shell = obj.GetComponentInChildren<T>() as UnitShellBase;
			if (shell != null) {
				AddUnitShell(shell);
			}
			else {
				Debug.LogWarning("Warnning: Don't have UnitShellBase script.");
				UnityEngine.Object.Destroy(obj);
				obj = null;
			}
		}
		return obj;
	}
	
	/// <summary>
	/// ユニットシェルの登録
	/// Runを回した後の連続した登録を想定している
	/// </summary>
	public void AddUnitShell(UnitShellBase shell)
	{
		// 反復子の中でListのポインタを変更するのはNG
		m_unit_shells_buff.Add(shell);
	}

	/// <summary>
	/// ユニットシェルが既に登録されているかチェックする
	/// </summary>
	public bool ContainsUnitShell(UnitShellBase shell)
	{
		// Checks only the main list, so a shell queued since the last Run reports false until it
		// is moved over.
		return m_unit_shells.Contains(shell);
	}

	/// <summary>
	/// ユニットシェルを回す
	/// </summary>
	public void Run()
	{
		bool is_running = (m_battle_manager.Cache.state == BattleManager.eState.BATTLE && !m_battle_manager.Cache.isPaused && !m_battle_manager.Cache.pauseShipAiming);
		if (is_running) {
			int n = m_unit_shells.Count;
			for (int i = 0; i < n; ++i) {
				// スキルやアイテム使用中にユニットを消した場合
				UnitShellBase shell = m_unit_shells[i];

				// フリーズ処理中はスキルなどを使用しても動かさない.
				if (IsShellExecutable(shell)) {
					// While running with isBattle false, the shell is flagged instead of run. It
					// is then destroyed at the end of this same call, unless pauseScenario is set.
					if (!m_battle_manager.Cache.isBattle) {
						// フリーズ中にカットインシーン等ポーズが挟まってポーズ解除された場合にこの通路を通って
						// ThisShellの値が無い時のエラー回避
						shell.PostDestroyRequest();
					}
					else {
						shell.Run();
					}
				}
			}
		}

		// 削除要求したシェルを削除する
		CleanUpPostDestroyRequest();
	}

	/// <summary>
	/// 全ユニットシェルの削除
	/// </summary>
	public void CleaUpAll()
	{
		// ユニットシェル.
		int n = m_unit_shells.Count;
		for (int i = 0; i < n; ++i) {
			UnitShellBase shell = m_unit_shells[i];
			// Destroys the game object of every shell in both lists whether or not removal was
			// requested, and then empties both lists.
			Object.Destroy(shell.gameObject);
		}

		// ユニットシェル(Buff側).
		n = m_unit_shells_buff.Count;
		for (int i = 0; i < n; ++i) {
			UnitShellBase shell = m_unit_shells_buff[i];
			Object.Destroy(shell.gameObject);
		}

		m_unit_shells.Clear();
		m_unit_shells_buff.Clear();
	}

	/// <summary>
	/// 実行​可能なシェルかを返す
	/// </summary>
	private bool IsShellExecutable(UnitShellBase _shell)
	{
		// フリーズ処理中でそのスキルが強制動作中で無い場合に処理を行わない
		if (m_battle_manager.Cache.pauseActvSkill && !_shell.isForceRun)
			return false;

		// A destroyed Unity object also converts to false here.
		if (!_shell)
			return false;

		// Rejects shells that are no longer in the main list, for example ones already removed
		// earlier.
		if (!m_unit_shells.Contains(_shell))
			return false;

		// すでに削除が要求されていた場合はスキップする
		if (_shell.isPostDestroyRequest)
			return false;

		return true;

	}

	/// <summary>
	/// アニメーションを停止
	/// </summary>
	public void StopAnimations()
	{
		m_anims.Clear();
		// Null entries are skipped, and only the first Animator found under each shell is paused.
		for (int i = 0; i < m_unit_shells.Count; ++i) {
			if (m_unit_shells[i] != null) {
				Animator a = m_unit_shells[i].GetComponentInChildren<Animator>();
				if (a != null) {
					m_anims.Add(a);
					a.speed = 0;	// アニメーションの停止
				}
			}
		}
	}

	/// <summary>
	/// アニメーションの再開
	/// </summary>
	public void ResumeAnimations()
	{
		for (int i = 0; i < m_anims.Count; ++i) {
			if (m_anims[i] != null) {
				m_anims[i].speed = 1;	// アニメーション再開
			}
		}
		m_anims.Clear();
	}

	/// <summary>
	/// 削除すべきタイミングを逃したユニットシェルを削除するする
	/// </summary>
	void CleanUpPostDestroyRequest()
	{
		// 必ずフレームの最後にしか呼ばれないこととしたので多少はマシ
		// 毎フレーム呼ばれる予定なので回しすぎには注意すること

		// 追加されたユニットシェルを登録済みリストへ送る
		int n = m_unit_shells_buff.Count;
		// The buffer is moved before deletion, so a shell added and flagged in the same frame is
		// destroyed here as well.
		for (int i = 0; i < n; ++i) {
			UnitShellBase shell = m_unit_shells_buff[i];
			m_unit_shells.Add(shell);
		}
		m_unit_shells_buff.Clear();

		// カットインシーン中はスキルを消さないようにする
		if (m_battle_manager.Cache.pauseScenario)
			return;

		// 削除するユニットシェルを削除する
		n = m_unit_shells.Count;
		// Walks backwards so that RemoveAt does not shift entries still to be visited. For
		// example, with three shells where 0 and 1 are flagged, removing 1 and then 0 leaves only
		// the unflagged shell.
		for (int i = n - 1; 0 <= i; --i) {
			UnitShellBase shell = m_unit_shells[i];
			if (shell.isPostDestroyRequest) {
				Object.Destroy(shell.gameObject);
				m_unit_shells.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Effects whose renderer order was lowered, kept until the cut scene ends and they are
	/// restored.
	/// </summary>
	private List<ActiveEffectInfo> m_saved_effects = new List<ActiveEffectInfo>();

	/// <summary>
	/// カットイン中は有効エフェクトを一段下の階層にする（戦闘バナーより上位）
	/// </summary>
	public void OnCutSceneHide(bool on)
	{
		if (on) {
			// Each direct child of this object becomes one entry that covers all renderers under
			// it, inactive ones included.
			int n = transformex.transform.childCount;
			for (int i = 0; i < n; ++i) {
				ActiveEffectInfo eff = new ActiveEffectInfo(transformex.transform.GetChild(i));
				eff.SetOrderInLayer(OKUtility.MASK_ORDER_IN_LAYER_ARTS - 1);
				m_saved_effects.Add(eff);
			}
		}
		else {
			int n = m_saved_effects.Count;
			for (int i = 0; i < n; ++i) {
				if (m_saved_effects[i] != null) {
					m_saved_effects[i].ResetOrder();
				}
			}
			m_saved_effects.Clear();
		}
	}

	/// <summary>
	/// Remembers the renderers under one root together with their sortingOrder at construction, so
	/// that ResetOrder can put each one back.
	/// </summary>
	class ActiveEffectInfo
	{
		private Transform m_root;
		private List<RendererInfo> m_renderer_list = new List<RendererInfo>();

		struct RendererInfo
		{
			public Renderer renderer;
			public int defaultOrder;
		}

		public ActiveEffectInfo(Transform root)
		{
			m_root = root;

			Renderer[] renderers = m_root.GetComponentsInChildren<Renderer>(true);
			foreach (Renderer r in renderers) {
				RendererInfo info;
				info.renderer = r;
				info.defaultOrder = r.sortingOrder;
				m_renderer_list.Add(info);
			}
		}

		public void SetOrderInLayer(int order)
		{
			foreach (RendererInfo info in m_renderer_list) {
				// Renderers destroyed since they were captured compare equal to null and are
				// skipped.
				if (info.renderer != null)
					info.renderer.sortingOrder = order;
			}
		}

		public void ResetOrder()
		{
			foreach (RendererInfo info in m_renderer_list) {
				if (info.renderer != null)
					info.renderer.sortingOrder = info.defaultOrder;
			}
		}
	}
}
