/*
 * Shows the running total damage from BattleUI.smTotalDamage in a panel that slides in, waits and
 * slides out. A four-state StateMachine drives the panel, stepped each frame with unscaled time.
 * When the total changes to a positive value, the old number is copied to a back display, the
 * front shows the new one, a scale tween restarts and a decaying random shake starts. Frames widen
 * for long numbers. When the total drops to zero or below during WAIT, the panel slides out and
 * IDLE hides it. Start builds the state machine that Update uses.
 */
using UnityEngine;

public class TotalDamage : MonoBehaviour
{
	//################################################################################
	// パブリック変数
    public BattleEffectPoints points;
    public BattleEffectPoints backPoints;
    public TweenScale scaler;
    public Transform mover;
    public Transform shaker;
    
    [System.Serializable]
    public class Frame
    {
        public UISprite frame;
        public int defaultWidth;
    }
    public Frame[] frames;
    /// <summary>
    /// Digit count up to which frames keep their default width. offset is the width added for each
    /// extra digit.
    /// </summary>
    public int borderDigit = 5;
    public int offset = 30;
    
	//################################################################################
	// プライベート変数
	
	//====================================================================
	//参照    
   	BattleUI m_battle_ui;
	
	//====================================================================
	//表示    
   	int m_damage;
	
	//====================================================================
	//ムーヴ
	const int MOVE_IN_POS = 0;
	/// <summary>
	/// The mover's hidden x (420) and shown x (0). The slides run between them over 0.3 s in and
	/// 0.5 s out.
	/// </summary>
	const int MOVE_OUT_POS = 420;
	const float MOVE_TIMER_MAX_IN = 0.3f;
	const float MOVE_TIMER_MAX_OUT = 0.5f;
	float m_move_timer = 0.0f;

	//====================================================================
    //シェイク
    Randomizer m_xRd, m_yRd;

    /// <summary>
    /// Both shake parameters feed the Randomizers and the maximum shake displacement.
    /// </summary>
    float m_shake_ex_frequency = 20;
    float m_shake_ex_amplitude = 30;
    const float SHAKE_TIMER_MAX = 0.3f;
    float m_shake_ex_timer = 0.0f;

	//経過時間
	float m_dt = 0;
	
	//状態
    enum State
    {
        IDLE,
        IN,
        WAIT,
        OUT,
    }
    
    StateMachine<State> m_state;

	//################################################################################
	// プライベートメソッド

	// 初期化
	void Start()
	{
		// シェイク
        m_xRd = new Randomizer();
        m_yRd = new Randomizer();
        m_xRd.Init(m_shake_ex_frequency / 1000f, true, true);
        m_yRd.Init(m_shake_ex_frequency / 1000f, true, true);

        //表示
        points.Init(BattleEffectPoints.eType.ATTACKER_PLAYER);
        points.Value = 0;
        points.SetupValue();

        //裏表示
        backPoints.Value = 0;
        backPoints.SetupValue();
        backPoints.gameObject.SetActive(false);

		//参照
        m_battle_ui = GetComponentInParent<BattleUI>();
        
        //状態制御
        m_state = new StateMachine<State>(State.IDLE);
        m_state.Add(State.IDLE, StateIdle_Update, null, null, StateIdle_Enter, null);
        m_state.Add(State.IN, StateIn_Update, null, null, StateIn_Enter, null);
        m_state.Add(State.WAIT, StateWait_Update, null, null, StateWait_Enter, null);
        m_state.Add(State.OUT, StateOut_Update, null, null, StateOut_Enter, null);
	}

	void Update()
	{
		// An unscaled delta of 1 s or more counts as zero, so one long stall does not finish the
		// slides or the shake at once.
		m_dt = Time.unscaledDeltaTime < 1f ? Time.unscaledDeltaTime : 0f;
		m_state.ExecUpdate();
        
        UpdateShake();
	}

	private void UpdateTotalValue()
	{
	    // ・0ならすぐさま非表示
	    // ・新しく1以上を指示されたら良しなに
	    //   IDLEなら初期化しつつIN
	    //   それ以外なら、「表面を裏面にコピー -> シェイク -> 数値更新」
	    
        backPoints.gameObject.SetActive(true);
        // The back display gets the old m_damage before it is overwritten below. This order is
        // what keeps the previous number visible during the shake.
        backPoints.Value = m_damage;
        backPoints.SetupValue();

        m_damage = m_battle_ui.smTotalDamage;
        points.Value         = m_damage;
        points.SetupValue();

        // The scale tween restarts from its beginning on every value update.
        scaler.ResetToBeginning();
        scaler.enabled = true;
                
        m_shake_ex_timer = SHAKE_TIMER_MAX;
        
        UpdateFrames(m_damage);
    }
    
    private void UpdateFrames(int num)
    {
        if(frames == null) { return; }
        
        // Counts decimal digits. Example: 123456 has 6 digits, which with borderDigit 5 is one
        // extra, so each frame's width becomes default + 30. Zero and negative values count as 1
        // digit.
        int digit = 1;
        int t = num;
        while (10 <= t)
        {
            t /= 10;
            digit++;
        }
        int borderExtraDigit = digit - borderDigit;
        
        foreach( Frame frame in frames )
        {
	        int defaultWidth = frame.defaultWidth;
			if (0 < borderExtraDigit)
			{
				defaultWidth += offset * borderExtraDigit;
			}
            
			frame.frame.width = defaultWidth;
        }
    }

	private void UpdateShake()
	{
		//シェイク
		if (m_shake_ex_timer > 0)
		{
		    //タイマ
			m_shake_ex_timer -= m_dt;
			// The back display is hidden once the shake ends.
			if (m_shake_ex_timer < 0)
			{
				m_shake_ex_timer = 0;
                
                backPoints.gameObject.SetActive(false);
			}

			float amplitude = m_shake_ex_amplitude;

            // Amplitude is eased between 0 and m_shake_ex_amplitude by the ratio of remaining
            // shake time, which runs from 1 down to 0.
            amplitude = Easing.Ease(0, m_shake_ex_amplitude, m_shake_ex_timer / SHAKE_TIMER_MAX, Easing.EASING_TYPE.OUT);

			//方向
			Vector3 pos = Vector3.zero;
			pos.x = m_xRd.Lerp();
			pos.y = m_yRd.Lerp();
			// Two random values form a direction, normalized and scaled by the amplitude. A zero
			// vector stays at zero.
			pos = pos.normalized * amplitude;
			
			shaker.localPosition = pos;
		}
	}

	//================================
	//状態
	//--------------------------------
	
	private void StateIdle_Enter()
	{
   	    // Reset so the next positive total counts as a change.
   	    m_damage = 0;
   	    
   	    mover.gameObject.SetActive(false);
	}

	private void StateIdle_Update()
	{
	    // A positive total starts the slide-in from x = 420 and shows the new value.
	    if (0 < m_battle_ui.smTotalDamage)
	    {
	        m_move_timer = MOVE_TIMER_MAX_IN;
	        mover.localPosition = new Vector3(MOVE_OUT_POS, mover.localPosition.y);
	        
	        UpdateTotalValue();
	        m_state.ChangeState(State.IN);
	    }
	}
	
	private void StateIn_Enter()
	{
   	    mover.gameObject.SetActive(true);
	}

	private void StateIn_Update()
	{
        // During the slide-in, a new positive total refreshes the numbers without restarting the
        // slide. A drop to zero is only handled in WAIT.
        if ((m_battle_ui.smTotalDamage != m_damage) && (0 < m_battle_ui.smTotalDamage)) { UpdateTotalValue(); }

        //移動
		m_move_timer -= m_dt;
		// When the timer expires, WAIT is requested. The switch happens on the next ExecUpdate,
		// and this frame still places the mover with the timer at 0.
		if (m_move_timer < 0)
		{
			m_move_timer = 0;
            m_state.ChangeState(State.WAIT);
		}
		// The ratio runs from 1 down to 0 over MOVE_TIMER_MAX_IN.
		mover.localPosition = new Vector3(Easing.Ease(MOVE_IN_POS, MOVE_OUT_POS, m_move_timer / MOVE_TIMER_MAX_IN, Easing.EASING_TYPE.IN), mover.localPosition.y);
	}

	private void StateWait_Enter()
	{
   	    mover.gameObject.SetActive(true);
	}

	private void StateWait_Update()
	{
	    // Any change is handled: a positive total refreshes the numbers, and zero or below starts
	    // the slide-out.
	    if (m_battle_ui.smTotalDamage != m_damage)
	    {
	        if (0 < m_battle_ui.smTotalDamage)
	        {
	            UpdateTotalValue();
	        }
	        else
	        {
    	        m_move_timer = MOVE_TIMER_MAX_OUT;
                m_state.ChangeState(State.OUT);
	        }
        }
	}

	private void StateOut_Enter()
	{
   	    mover.gameObject.SetActive(true);
	}

	private void StateOut_Update()
	{
        //移動
		m_move_timer -= m_dt;
		if (m_move_timer < 0)
		{
			m_move_timer = 0;
            m_state.ChangeState(State.IDLE);
		}
		// The ratio runs from 0 up to 1 over MOVE_TIMER_MAX_OUT, the reverse of the slide-in.
		mover.localPosition = new Vector3(Easing.Ease(MOVE_IN_POS, MOVE_OUT_POS, 1.0f - (m_move_timer / MOVE_TIMER_MAX_OUT), Easing.EASING_TYPE.IN), mover.localPosition.y);
	}
}
