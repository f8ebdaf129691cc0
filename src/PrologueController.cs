/*
 * Plays a scripted prologue: it loads a prologue data asset, a UI prefab and an illustration from
 * an asset bundle, then steps a state machine through a BGM stop wait, a 13-second fade-in from
 * black, line-by-line text and voice playback, and a fade-out to black. The caller must call
 * Initialize, run Load as a coroutine, call Start, then call Update every frame until isEnd, and
 * call Release at the end. Text steps are driven by the animator's Default, Open, Idle and Close
 * states. Skip input is a left mouse button release or a RequestSkip call, and skipType decides
 * how it is handled. One Timer is shared by every timed state.
 */
using System.Collections;
using UnityEngine;

public class PrologueController
{
	/// <summary>
	/// スキップの種類
	/// </summary>
	public enum eSkipType
	{
		/// <summary>
		/// With None, IsInputSkip always returns false, so clicks and RequestSkip calls are
		/// ignored.
		/// </summary>
		None,
		/// <summary>
		/// Message skip clears the fade-in and closes the current line early, then moves on to the
		/// next record.
		/// </summary>
		Message,
		/// <summary>
		/// All skip leaves for FADE_BGM right away, and that fade is cut to 1 second.
		/// </summary>
		All,
	}

	/// <summary>
	/// 状態.
	/// </summary>
	private enum eState
	{
		IDLE,
		START_WAIT,
		BGM_STOP_WAIT,
		START_DELAY,
		PROLOGUE,
		WAIT_FINISH,
		FADE_BGM,
		END,
	}

	private StateMachine<eState> m_state = null;
	private s_prologue m_prologue_data = null;
	private s_prologue.Record m_curr_prologue_data = null;
	private GameObject m_root = null;
	private GameObject m_illust = null;
	private Transform m_trans_attach = null;
	private bool m_is_loaded = false;
	private bool m_is_skipped_all = false;
	private eSkipType m_skip_type = eSkipType.None;
	private bool m_is_stop_bgm = false;
	/// <summary>
	/// m_curr_step is the record id on screen and m_next_step is the id to fetch next. While they
	/// are equal a line is showing. While they differ, PROLOGUE fetches the record with id
	/// m_next_step.
	/// </summary>
	private int m_curr_step = 0;
	private int m_next_step = 0;
	private UILabel m_label_text = null;
	private UILabel m_label_eff = null;
	private Animator m_animator = null;
	private UISprite m_spr_mask = null;
	/// <summary>
	/// Holds the mask alpha from when FADE_BGM was entered, so the fade-out starts from whatever
	/// darkness the screen had.
	/// </summary>
	private float m_start_alpha = 1f;

	// タイマー
	private class Timer
	{
		private float targetTime;
		private float time;

		public Timer()
		{
		}

		/// <summary>
		/// Counts down from the target, so rate rises linearly from 0 to 1. For example, with a
		/// target of 13 and 6.5 seconds elapsed, rate is 0.5.
		/// </summary>
		public void Start(float _target_time)
		{
			time = _target_time;
			targetTime = _target_time;
		}

		public bool isFinish { get { return time <= 0f; } }
		public float rate { get { return time <= 0f ? 1f : 1f - (time / targetTime); } }

		/// <summary>
		/// 更新
		/// </summary>
		public bool Update()
		{
			// Must be called once per frame. It returns true on the frame the time runs out and on
			// every frame after.
			time -= Time.deltaTime;
			return (time <= 0f);
		}
	}
	/// <summary>
	/// Shared by BGM_STOP_WAIT, START_DELAY and FADE_BGM, and each of their enter callbacks
	/// restarts it.
	/// </summary>
	private Timer m_timer = new Timer();

	public PrologueController()
	{
		// Starts in IDLE, which does nothing until OnLoadEnd moves the machine to START_WAIT.
		m_state = new StateMachine<eState>(eState.IDLE);
		m_state.Add(eState.IDLE, StmUpdateIdle);
		m_state.Add(eState.START_WAIT, StmUpdateStartWait);
		m_state.Add(eState.BGM_STOP_WAIT, StmUpdateBgmStopWait, _enter: StmEnterBgmStopWait);
		m_state.Add(eState.START_DELAY, StmUpdateDelay, _enter: StmEnterStartDelay);
		m_state.Add(eState.PROLOGUE, StmUpdatePrologue, _enter: StmEnterPrologue);
		m_state.Add(eState.WAIT_FINISH, StmUpdateWaitFinish, _enter: StmEnterWaitFinish);
		m_state.Add(eState.FADE_BGM, StmUpdateFadeBgm, _enter: StmEnterFadeBgm);
		m_state.Add(eState.END, StmUpdateEnd);
	}

	/// <summary>
	/// 終了チェック.
	/// </summary>
	public bool isEnd { get { return m_state.stateCur == eState.END; } }

	/// <summary>
	/// ロードが完了しているかどうか
	/// </summary>
	public bool isLoaded { get { return m_is_loaded; } }

	/// <summary>
	/// スキップの種類
	/// </summary>
	public eSkipType skipType { set { m_skip_type = value; } }

	private const string ILLUST_PATH = "ScenarioIllust/ScenarioIllust0005";
	private const string ILLUST_NAME = "ScenarioIllust0005";

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize(Transform _attachTrans)
	{
		// Parent for the instantiated prefab root. If it is null, the root is left unparented.
		m_trans_attach = _attachTrans;
	}

	/// <summary>
	/// スタート
	/// ロードに時間がかかるのでStartは常に呼ばないとダメ
	/// </summary>
	public void Start(bool isStopBgm)
	{
		// ロードが終わって停止待ち入っていたら始める
		if(m_is_loaded && m_state.stateCur == eState.START_WAIT || m_state.stateCur == eState.END)
		{
			// Start is accepted when loading has finished and the state is START_WAIT, or when a
			// previous run reached END, which allows a replay. Calls in any other case are
			// ignored.
			m_state.ChangeState(eState.BGM_STOP_WAIT);
			m_is_stop_bgm = isStopBgm;
		}
	}

	/// <summary>
	/// 更新
	/// </summary>
	public void Update()
	{
		// After END, Update does nothing until Start is called again.
		if (this.isEnd) return;

		m_state.ExecUpdate();
	}

	/// <summary>
	/// 解放処理.
	/// </summary>
	public void Release()
	{
		// フィールドで保持しているオブジェクトを一通り破棄する
		if(m_prologue_data != null)
		{
			ResourceManager.UnloadToLocal(m_prologue_data);
			m_prologue_data = null;
		}
		if(m_root != null)
		{
			GameObject.Destroy(m_root);
			m_root = null;
		}
		if(m_illust != null)
		{
			m_illust = null;
		}
		// Closes the illustration bundle that Load opened.
		if(ResourceManager.IsOpenAB(ILLUST_PATH))
		{
			ResourceManager.CloseAB(ILLUST_PATH);
		}
	}

	/// <summary>
	/// プロローグ終了
	/// </summary>
	private void PrologueEnd()
	{
		// Resets the animator speed, which an all-skip may have raised to 1.5, and gives screen
		// sleep back to the system setting.
		m_animator.speed = 1.0f;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		m_state.ChangeState(eState.END);
	}

	/// <summary>
	/// ステップのパラメータをリセットする
	/// </summary>
	private void ResetStepParam()
	{
		// m_next_step starts at 1, so the first record looked up has id 1. Clearing the all-skip
		// flag means a replay starts without the shortened fade.
		m_curr_step = 0;
		m_next_step = 1;
		m_curr_prologue_data = null;
		m_is_skipped_all = false;
	}

	/// <summary>
	/// ロード
	/// </summary>
	public IEnumerator Load()
	{
		// ロード済み
		if(m_is_loaded)
		{
			// A second Load only returns to START_WAIT and loads nothing again.
			m_is_loaded = true;
			// ロードが終わった時はすぐに開始待ちに行ってしまう
			m_state.ChangeState(eState.START_WAIT);
			yield break;
		}

		// 要素取得
		m_prologue_data = ResourceManager.LoadToLocal<s_prologue>("ScriptableObject/s_prologue");
		// Each yield spreads the loading over separate frames.
		yield return null;
		GameObject loadPrefab = ResourceManager.LoadToLocal<GameObject>("Ui/Prologue/Prologue");
		yield return null;
		if(!ResourceManager.IsOpenAB(ILLUST_PATH))
		{
			ResourceManager.OpenAB(ILLUST_PATH);
		}
		m_illust = ResourceManager.LoadToAB<GameObject>(ILLUST_PATH, ILLUST_NAME, true);

		// 生成
		if(loadPrefab != null)
		{
			m_root = GameObject.Instantiate(loadPrefab) as GameObject;
			// ルートを親に登録
			if(m_trans_attach != null)
			{
				Common.GoSetParent(m_root, m_trans_attach.gameObject);
			}
			{
				// イラスト登録
				if(m_illust != null)
				{
					Common.GoSetParent(m_illust, Common.GoFindChild(m_root, "Panel(00)Main/Panel(05)Illust/IllustAttach"));
				}
			}
			{
				// 要素取得
				OnLoadEnd();
				// The loaded flag is set only when the prefab loaded. Otherwise the state stays
				// IDLE and Start has no effect.
				m_is_loaded = true;
			}

		}

		// 以降はもう使わないのでモデルの破棄
		ResourceManager.UnloadToLocal(loadPrefab);
	}

	/// <summary>
	/// ロード完了
	/// </summary>
	private void OnLoadEnd()
	{
		// These child paths must match the prefab's hierarchy.
		m_spr_mask = Common.ComponentFindChild<UISprite>(m_root, "Panel(10)Mask/Mask");
		m_label_text = Common.ComponentFindChild<UILabel>(m_root, "Panel(00)Main/Panel(05)Illust/MainText/Anim/AnimTransform/Panel/Label");
		m_label_eff = Common.ComponentFindChild<UILabel>(m_root, "Panel(00)Main/Panel(05)Illust/MainText/Anim/AnimTransform/Panel/LabelEff");
		m_animator = Common.ComponentFindChild<Animator>(m_root, "Panel(00)Main/Panel(05)Illust/MainText/Anim");
		m_state.ChangeState(eState.START_WAIT);
	}

	#region State
	/// <summary>
	/// 待機更新
	/// </summary>
	private void StmUpdateIdle()
	{
	}

	/// <summary>
	/// 開始待機更新
	/// </summary>
	private void StmUpdateStartWait()
	{
	}

	/// <summary>
	/// bgm停止待機開始
	/// </summary>
	private void StmEnterBgmStopWait()
	{
		this.ResetStepParam();

		// Without a BGM stop the wait is 1 second. With a stop, the BGM fades over 1.5 seconds and
		// the wait is 1.4 seconds, so the next state's BGM starts 0.1 seconds before the fade
		// ends.
		var m_fStopBGMFadeOutTime = 1f;
		if(m_is_stop_bgm)
		{
			m_fStopBGMFadeOutTime = 1.5f;
			// BGM停止
			GlobalObject.Instance.soundManager.StopBGM(m_fStopBGMFadeOutTime);
			m_fStopBGMFadeOutTime -= 0.1f;
		}

		m_timer.Start(m_fStopBGMFadeOutTime);
	}
	/// <summary>
	/// 停止まちの待ち状態
	/// </summary>
	private void StmUpdateBgmStopWait()
	{
		if(m_timer.Update())
		{
			m_state.ChangeState(eState.START_DELAY);
		}
	}

	/// <summary>
	///  開始ディレイ開始
	/// </summary>
	private void StmEnterStartDelay()
	{
		// BGM再生
		GlobalObject.Instance.soundManager.PlayBGM(
			2,
			1.0f,
			1.0f
			);

		// 13秒間、フェードイン
		this.m_timer.Start(13.0f);

		// The mask starts fully opaque black, and StmUpdateDelay fades it away.
		this.m_spr_mask.color = Color.black;
	}

	/// <summary>
	///  開始待機中
	/// </summary>
	private void StmUpdateDelay()
	{
		// 13秒かけて、画面表示
		this.m_spr_mask.alpha = 1f - this.m_timer.rate;

		// Skip is checked before the timer advances, so a skip takes effect at the alpha it has
		// reached.
		if (this.IsInputSkip())
		{
			// 入力スキップだったらプロローグ開始
			if (this.m_skip_type == eSkipType.Message)
			{
				this.m_spr_mask.alpha = 0f;
				m_state.ChangeState(eState.PROLOGUE);
			}
			// メインバナー押してフェードアウトへ行くよ
			else
			{
				// Marks the all-skip so FADE_BGM uses the 1-second fade.
				this.m_is_skipped_all = true;
				m_state.ChangeState(eState.FADE_BGM);
			}
			return;
		}

		// 時間切れでプロローグ開始
		if (m_timer.Update())
		{
			m_state.ChangeState(eState.PROLOGUE);
		}
	}

	/// <summary>
	/// プロローグ開始
	/// </summary>
	private void StmEnterPrologue()
	{
	}

	/// <summary>
	/// プロローグ開始待ち
	/// </summary>
	private void StmUpdatePrologue()
	{
		// With no prologue data, the sequence goes straight to the fade-out.
		if(m_prologue_data == null)
		{
			m_state.ChangeState(eState.FADE_BGM);
			return;
		}

		bool isInput = false;

		// 全部スキップ
		if(IsInputSkip())
		{
			isInput = true;
			if(m_skip_type == eSkipType.All)
			{
				m_is_skipped_all = true;
				m_state.ChangeState(eState.FADE_BGM);
			}
		}
		// Runs only while a line is displayed.
		if(m_curr_prologue_data != null && m_curr_step == m_next_step)
		{
			// 途中スキップ
			if(isInput)
			{
				// 「再生後Open→Idle」の0フレーム目になったらスキップ解除する
				if(m_animator.GetCurrentAnimatorStateInfo(0).IsName("Open"))
				{
					// A skip during Open jumps straight to Idle.
					m_animator.Play("Idle");
				}
			}
			// ボイスが終われば非表示
			if(m_animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
			{
				// Once in Idle and the line's voice has finished, the step advances and Close
				// plays.
				if(!GlobalObject.Instance.soundManager.IsVoicePlaying(m_curr_prologue_data.voice_path, m_curr_prologue_data.voice_file))
				{
					m_next_step++;
					m_animator.Play("Close");
				}
			}
			// 途中スキップ2
			if(isInput)
			{
				// ここまで来たらスキップボタンを押したとして、再生中のボイスをとめて、フェードアウト演出する
				GlobalObject.Instance.soundManager.StopAllVoice(0);
				// メッセージスキップの場合はフェードアウトもさせるのだが少し時間がもったいないので、消えかかりの時間でバシっと合わせる
				if(m_is_skipped_all)
				{
					m_animator.speed = 1.5f;
					m_animator.Play("Close", 0, 0.2f);
				}
				else
				{
					// A message skip starts Close near its end. An all-skip starts it at 0.2 but
					// at 1.5 times speed. Setting m_next_step to m_curr_step + 1 keeps the step
					// from advancing twice if the Idle branch already advanced it this frame.
					m_animator.Play("Close", 0, 0.9f);
				}
				m_next_step = m_curr_step + 1;
			}
		}
		// 全スキップの要求が出ていたら、毎フレームで見えないとこにいるので、処理が重くならないように早めに抜けてあげる。
		if(isInput && m_is_skipped_all)
		{
			// During an all-skip the state is already FADE_BGM, so nothing more is done here.
			return;
		}
		// 見えないスキップ用のキーが重なる可能性もあるので、文章が終わって次が始まるまでは見ない
		if(m_animator.GetCurrentAnimatorStateInfo(0).IsName("Default") && m_curr_step != m_next_step)
		{
			// Find returns null once no record has the next id, which ends the text. Record ids
			// must therefore run consecutively from 1.
			m_curr_prologue_data = m_prologue_data.records.Find((s_prologue.Record data) =>
			{
				return data.id == m_next_step;
			});
			if(m_curr_prologue_data == null)
			{
				m_state.ChangeState(eState.FADE_BGM);
			}
			else
			{
				m_label_text.text = m_curr_prologue_data.text;
				m_label_eff.text = m_curr_prologue_data.text;
				GlobalObject.Instance.soundManager.PlayVoice(m_curr_prologue_data.voice_path, m_curr_prologue_data.voice_file);
				m_curr_step = m_next_step;
				// NGUIのアニメーションを利用
				m_animator.Play("Open");
			}
		}
	}

	/// <summary>
	/// フェイトアウトBGM開始
	/// </summary>
	private void StmEnterWaitFinish()
	{
	}

	/// <summary>
	/// フェイトアウトBGM開始待ち
	/// </summary>
	private void StmUpdateWaitFinish()
	{
		if(IsInputSkip())
		{
			PrologueEnd();
		}
	}

	/// <summary>
	/// フェードアウトBGM
	/// </summary>
	private void StmEnterFadeBgm()
	{
		// The fade is 10 seconds normally and 1 second after an all-skip.
		float fadeOutTime = 10.0f;
		// スキップしてきたらフェードアウト大幅カット
		if(m_is_skipped_all)
		{
			fadeOutTime = 1.0f;
		}
		// 現在の値から、フェードアウトを始める。スキップモードが低い可能性があるので
		m_start_alpha = m_spr_mask.alpha;
		// フェードアウトして
		GlobalObject.Instance.soundManager.StopBGM(fadeOutTime);
		m_timer.Start(fadeOutTime);
		this.m_spr_mask.color = new Color(
			0f,
			0f,
			0f,
			this.m_start_alpha
			);
	}

	/// <summary>
	/// フェードアウトBGM更新
	/// </summary>
	private void StmUpdateFadeBgm()
	{
		// For example, a start alpha of 0.2 at rate 0.5 gives 0.6.
		this.m_spr_mask.alpha = Mathf.Lerp(this.m_start_alpha, 1f, this.m_timer.rate);

		if (IsInputSkip())
		{
			// クリック入力で終了
			this.m_spr_mask.alpha = 1f;
			this.PrologueEnd();
			return;
		}

		if (this.m_timer.Update())
		{
			// フェードアウト時間完了
			// 終了
			this.PrologueEnd();
		}
	}

	/// <summary>
	/// 終了
	/// </summary>
	private void StmUpdateEnd()
	{
	}
	#endregion

	#region スキップ
	/// <summary>
	/// スキップ入力.
	/// </summary>
	private bool IsInputSkip()
	{
		if(m_skip_type == eSkipType.None)
			return false;

		// An outside request counts as skip input once and is then cleared.
		bool isRequested = m_is_request_skip_outer;
		m_is_request_skip_outer = false;
		// Mouse button 0 release and an outside request both count as skip input.
		return Input.GetMouseButtonUp(0) || isRequested;
	}

	/// <summary>
	/// 外部スキップ要求
	/// </summary>
	private bool m_is_request_skip_outer = false;
	/// <summary>
	/// The request is consumed by the next IsInputSkip call that gets past the None check.
	/// </summary>
	public void RequestSkip()
	{
		m_is_request_skip_outer = true;
	}
	#endregion
}
