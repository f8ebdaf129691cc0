/*
 * A circle or sphere given by a center and a radius, with 2D overlap tests against another sphere
 * and against a GL3Rect. Overlap2DRect first rejects the sphere when its center lies outside the
 * rectangle grown by the radius. It then accepts the sphere when the center's x or y lies inside
 * the rectangle's span, and otherwise compares the distance to the nearest corner with the radius.
 */
using UnityEngine;

public class GL3Sphere : GL3IShape {
	// Public val.
	public Vector3 center;
	public float radius;


	// Public function.
	public float x {
		get { return center.x; }
		set { center.x = value; }
	}
	public float y {
		get { return center.y; }
		set { center.y = value; }
	}

	/// <summary>
	/// Diameter is derived from radius, so setting it halves the value into radius.
	/// </summary>
	public float diameter {
		get { return radius * 2; }
		set { radius = value / 2; }
	}

	public GL3Sphere() {
		center = Vector3.zero;
		radius = 0f;
	}
	public GL3Sphere(Vector3 _center, float _radius) {
		center = _center;
		radius = _radius;
	}


	// Interface function.
	public GL3IShape Clone() {
		return new GL3Sphere(center, radius);
	}
	public void Copy(ref GL3Sphere _dst) {
		_dst.center = center;
		_dst.radius = radius;
		return;
	}


	#region Overlap2D
	public static bool Overlap2D(
		GL3Sphere  _shpere,
		GL3Sphere  _target
	)
	{
		bool ret = false;

		var dir = _target.center - _shpere.center;
		float total_r = (_target.radius + _shpere.radius);
		// The cast to Vector2 drops z, and the strict comparison means circles that only touch do
		// not overlap.
		if(((Vector2)dir).sqrMagnitude < (total_r * total_r)) {
			ret = true;
		}
		return ret;
	}
	
	/// <summary>
	/// Gives the two corners next to _pn, in the same order as GL3Rect.GetRectangularPoint; both
	/// stay zero when _pn is not a corner.
	/// </summary>
	public static void Overlap2DRectGetEtcPoint(
		GL3Rect _rect
		,Vector2 _pn
		,out Vector2 _p1
		,out Vector2 _p2
	) {
		_p1 = Vector2.zero;
		_p2 = Vector2.zero;
		if(_pn == _rect.leftTop){
			_p2 = _rect.rightTop;
			_p1 = _rect.leftBottom;
		}
		else if(_pn == _rect.rightTop){
			_p2 = _rect.rightBottom;
			_p1 = _rect.leftTop;
		}
		else if(_pn == _rect.rightBottom){
			_p2 = _rect.leftBottom;
			_p1 = _rect.rightTop;
		}
		else if(_pn == _rect.leftBottom){
			_p2 = _rect.leftTop;
			_p1 = _rect.rightBottom;
		}
		
	}

	public static bool Overlap2DRect(
		GL3Sphere  _shpere,
		GL3Rect  _rect
	)
	{
		//当たりやすいものから判定を行う
		//--------------------------
		//   ↑   左
		//   ↑  左上
		//左←直線→右
		//	 右下 ↓
		//	 下   ↓
		//--------------------------
		
		//右方向に当たる場合
		if(_rect.left - _shpere.radius  > _shpere.center.x){
			return false;
		}
		//左方向に当たる場合
		if(_rect.right + _shpere.radius < _shpere.center.x) {
			return false;
		}
		
		// 上方向に当たる場合
		if(_rect.top - _shpere.radius > _shpere.center.y){
			return false;
		}
		//下方向に当たる場合
		if(_rect.bottom + _shpere.radius < _shpere.center.y) {
			return false;
		}
		
		//上方向直接
		if(_rect.left <= _shpere.center.x && _rect.right >= _shpere.center.x)
		{
			// This is reached only after the bounds tests, so a center whose x is inside the span
			// is within radius of the top or bottom edge.
			return true;
		}
		
		//左方向直接
		if(_rect.top <= _shpere.center.y && _rect.bottom >= _shpere.center.y)
		{
			return true;
		}

		bool ret = false;
		// Picks the nearer x edge and the nearer y edge, and a tie picks right or bottom. For a
		// rectangle 0..10 on both axes, with center (12,13) and radius 4, the corner is (10,10),
		// dir is (-2,-3), and 13 < 16 gives true.
		float interview = (Mathf.Abs(_rect.left - _shpere.center.x)
							< Mathf.Abs(_rect.right - _shpere.center.x))
			?_rect.left : _rect.right;
		float interview_y = (Mathf.Abs(_rect.top - _shpere.center.y)
							 < Mathf.Abs(_rect.bottom - _shpere.center.y))
			?_rect.top : _rect.bottom;

		var dir = new Vector2(interview, interview_y)
		 - new Vector2(_shpere.center.x, _shpere.center.y);

		if(dir.x*dir.x + dir.y*dir.y < _shpere.radius*_shpere.radius) {
			ret = true;
		}

		return ret;
	}
	
	#endregion	
		
}
