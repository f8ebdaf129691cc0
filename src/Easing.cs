using UnityEngine;

/// -------------------------------------------------
/// @brief イージング関数
///
///		補間メソッドは任意に追加してください
///
/// -------------------------------------------------
/// <summary>
/// Easing.
/// </summary>
public static class Easing {

	public enum EASING_TYPE{
		LINEAR,
		IN,
		OUT,
		INOUT,
	}

	/// <summary>
	/// Ease In
	/// </summary>
	/// <param name="ratio"></param>
	public static float EaseIn( float ratio )
	{
		// For ratio 0.5 this gives 0.25, slow at the start.
		return ratio * ratio;
	}

	/// <summary>
	/// Ease Out.
	/// </summary>
	/// <param name="ratio"></param>
	public static float EaseOut( float ratio )
	{
		// Equal to 1-(1-r)^2; for ratio 0.5 it gives 0.75 and reaches 1 at ratio 1.
		return -1f * ratio * (ratio - 2f);
	}	

	/// @brief イージング（float値）
	///
	/// @param[in] from	:	開始値
	/// @param[in] to	:	終了値
	/// @param[in] ratio:	移動割合（0.0f:始点～1.0f:終点）
	/// @param[in] easing : イージングの種類
	///
	public static float Ease(float from,
	                            float to,
	                            float ratio,
	                            EASING_TYPE		easing)
	{
		if (easing==EASING_TYPE.IN) {
			// Mathf.Lerp clamps, so the result stays between from and to even for ratio outside 0
			// to 1.
			return Mathf.Lerp(from, to, Easing.EaseIn(ratio) );
		}
		else if (easing == EASING_TYPE.OUT) {
			return Mathf.Lerp(from, to, Easing.EaseOut(ratio) );
		}
		else if (easing == EASING_TYPE.INOUT) {
			return Mathf.SmoothStep(from, to, ratio);
		}

		// linear式。それ以外の仕様が認められていなくてもこれがデフォルト。
		return Mathf.Lerp(from, to, ratio);
	}


	/// @brief イージング（Vector3）
	///
	/// @param[in] from	:	開始位置
	/// @param[in] to	:	終了位置
	/// @param[in] ratio:	移動割合（0.0f:始点～1.0f:終点）
	/// @param[in] easing : イージングの種類
	///
	public static Vector3 Ease(Vector3	from,
	                        Vector3	to,
	                        float	ratio,
	                        EASING_TYPE		easing)
	{
		if (easing==EASING_TYPE.IN) {
			return Vector3.Lerp(from, to, Easing.EaseIn(ratio) );
		}
		else if (easing == EASING_TYPE.OUT) {
			return Vector3.Lerp(from, to, Easing.EaseOut(ratio) );
		}
		else if (easing == EASING_TYPE.INOUT) {
			// SmoothStep over 0 to 1 gives the same curve as the float version.
			return Vector3.Lerp(from,to,Mathf.SmoothStep(0f,1f,ratio) );
		}

		// linear式。それ以外の仕様が認められていなくてもこれがデフォルト。
		return Vector3.Lerp(from, to, ratio);
	}
	
	// 3次元ベジエ
	public static Vector3 Bezier(Vector3 p0,Vector3 p1,Vector3 p2,Vector3 p3,float t) {
		// t is clamped, so values past either end return p0 or p3.
		t = Mathf.Clamp01(t);
		float	u = 1.0f - t;
		// Cubic Bernstein form; at t 0.5 the weights are 1/8, 3/8, 3/8, 1/8.
		return u*u*u*p0 + 3.0f*u*u*t*p1 + 3.0f*u*t*t*p2 + t*t*t*p3;
	}
}
