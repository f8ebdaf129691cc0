/*
 * Animates a displayed integer toward a target that is polled each frame. The caller calls Start
 * once to snap to a value, then calls Update every frame with the current target. PollingValue
 * detects a change from the previous frame's target, and StartCount turns the size of that change
 * into a duration and a rate. CountValue then moves Value by a rounded step each frame until
 * EndCount snaps it to the target. Optional delegates run when a count begins and ends, and a
 * per-direction cut flag makes a count finish at once.
 */
using UnityEngine;
using System.Collections.Generic;

class CountChanger {
	private int m_before_frame_value = 0;
	private int m_value = 0;
	private int m_end_value = 0;
	private EventDelegate m_count_start_delegate;
	private EventDelegate m_count_finished_delegate;
	private bool m_is_counting = false;
	private Direction m_direction;
	private float m_value_per_sec;
	private float m_extension_scale = 1.0f;
	private float m_changed_value_abs;
	/// <summary>
	/// Fraction left over after rounding a frame's step; it is added to the next step so slow rates
	/// still advance.
	/// </summary>
	private float m_step_carry = 0.0f;

	/// <summary>
	/// Both directions start uncut; SetCutCount overwrites these entries.
	/// </summary>
	private readonly Dictionary<Direction, bool> m_is_cut_count = new Dictionary<Direction, bool>{
		{ Direction.Up,false },
		{ Direction.Down,false },		
	};

	public enum Direction {
		Up,
		Down,
	}

	public int Value {
		get {
			return this.m_value;
		}
	}

	public bool Counting {
		get {
			return this.m_is_counting;
		}
	}

	public float NeedSecond {
		get;
		private set;
	}

	public float GetExtensionScale() {
		return this.m_extension_scale;
	}
	
	public void SetExtensionScale(float _time_sec) {
		this.m_extension_scale = _time_sec;
	}

	/// <summary>
	/// オブザーバーを指定した値に設定し、カウントをスキップする
	/// </summary>
	/// <param name="_value">指定値</param>
	public void Start(int _value){
		// Setting the previous-frame value too keeps the next Update from seeing a change, so no
		// count starts.
		this.m_value = this.m_end_value = this.m_before_frame_value = _value;
	}

	public void Update(int _value){
		this.PollingValue(_value);
		if(!this.m_is_counting){
			return;
		}

		CountValue();
	}

	/// <summary>
	/// オブザーバーを常に監視している間メソッド
	/// </summary>
	/// <param name="_value"></param>
	private void PollingValue(int _value){
		if( this.m_before_frame_value != _value){
			// Direction is judged against the displayed value, not the old target, so a new target
			// that arrives mid-count can reverse the count.
			StartCount(_value,(_value - this.m_value > 0 ? Direction.Up : Direction.Down));
		}
		this.m_before_frame_value = _value;
	}

	private void StartCount(int _endvalue,Direction _state) {
		this.m_direction = _state;
		this.m_end_value = _endvalue;
		this.m_is_counting = true;
		this.m_changed_value_abs = Mathf.Abs(this.m_end_value - this.m_value);

		// Digit count of the change. Example: a change of 250 gives Log10 2.39 + 1, so 3 digits;
		// NeedSecond is 0.05*3*3 = 0.45 s at scale 1, and the rate is about 555.6 per second.
		int order_of_magnitude = (int)(Mathf.Log10(m_changed_value_abs) + 1);
		//0.05秒 * 桁数 * 桁数 * 拡張スケール
		this.NeedSecond = 0.05f * order_of_magnitude * order_of_magnitude * this.m_extension_scale;

		this.m_value_per_sec = this.m_changed_value_abs / this.NeedSecond;
		this.m_step_carry = 0.0f;

		if(this.m_count_start_delegate != null) {
			this.m_count_start_delegate.Execute();
		}

		// The start delegate has already run, so with a cut both delegates fire in the same call.
		if(this.m_is_cut_count[_state]) {
			this.EndCount();
		}
	}

	/// <summary>
	/// The per-frame step is rounded to a whole number and the remainder carries to the next
	/// frame. The count finishes when the step would
	/// reach or pass the target, so it never overshoots.
	/// </summary>
	private void CountValue(){
		//今回のフレームで更新する値
		float step = Time.deltaTime * this.m_value_per_sec * ((this.m_direction == Direction.Up) ? 1 : -1) + this.m_step_carry;
		// Example: deltaTime 0.016 at 555.6 per second gives 8.89, which rounds to 9; the carry
		// becomes -0.11.
		int update_vale = Mathf.RoundToInt(step);
		this.m_step_carry = step - update_vale;

		//数え終わるかどうかの判定
		bool is_counting = (this.m_direction == Direction.Up) ?
							this.m_value + update_vale >= this.m_end_value :
							this.m_value + update_vale <= this.m_end_value;

		// Once the step would reach or pass the target, the final frame sets the exact end value
		// instead of adding the step.
		if(is_counting){
			this.EndCount();
		}else{
			this.m_value += update_vale;
		}
	}

	private void EndCount(){
		this.m_value = this.m_end_value;
		this.m_is_counting = false;

		if(this.m_count_finished_delegate != null) {
			this.m_count_finished_delegate.Execute();
		}
	}

	public void SetStartDelegate(EventDelegate _event_delegate) {
		this.m_count_start_delegate = _event_delegate;
	}

	public void SetEndDelegate(EventDelegate _event_delegate) {
		this.m_count_finished_delegate = _event_delegate;
	}

	/// <summary>
	/// The flag is only read in StartCount, so a change takes effect from the next count.
	/// </summary>
	public bool SetCutCount(bool _is_cut,Direction _direction) {
		this.m_is_cut_count[_direction] = _is_cut;

		return this.m_is_cut_count[_direction];
	}
}
