/*
 * Evaluates a quadratic Bézier curve from start to end with mSelectPos as the control point.
 * CalcSelect places the control point at fraction middle along the straight line plus an offset,
 * and ignores a middle outside 0 to 1. SetPosition does not move the control point, so CalcSelect
 * has to be called again afterwards.
 */
using UnityEngine;


public class Spline {
	private Vector2 mStartPos;
	private Vector2 mSelectPos;
	private Vector2 mEndPos;

	public Spline()
		:this(Vector2.zero, Vector2.zero) {
	}
	
	public Spline(Vector2 start, Vector2 end) {
		SetPosition(start, end);
	}

	public Vector2 startPos {
		get {
			return mStartPos;
		}
	}

	public Vector2 selectPos {
		get {
			return mSelectPos;
		}
	}
	
	public Vector2 endPos {
		get {
			return mEndPos;
		}
	}

	public void SetPosition(Vector2 start, Vector2 end) {
		mStartPos = start;
		mEndPos = end;
	}

	public void CalcSelect(float middle, float offset_x, float offset_y) {
		if (middle < 0 || middle > 1) {
			return;
		}
		mSelectPos.x = mStartPos.x + (mEndPos.x - mStartPos.x) * middle + offset_x;
		mSelectPos.y = mStartPos.y + (mEndPos.y - mStartPos.y) * middle + offset_y;
	}

	public Vector2 GetBSplineDataPlane(float weight) {
		// 重みの値が開始か終了座標を指していたら、その座標を返す

		if(weight <= 0) {
			return mStartPos;
		}
		
		if(weight >= 1) {
			return mEndPos;
		}
		
		float sw = 1 - weight;
		// With start (0,0), end (10,0) and select (5,4), a weight of 0.5 gives x = 0.5·5 + 0.25·10
		// = 5 and y = 0.5·4 = 2.
		float x = sw * sw * mStartPos.x + 2 * weight * sw * mSelectPos.x + weight * weight * mEndPos.x;
		float y = sw * sw * mStartPos.y + 2 * weight * sw * mSelectPos.y + weight * weight * mEndPos.y;
		return new Vector2(x, y);
	}
}
