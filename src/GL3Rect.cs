/*
 * An axis-aligned box kept as two corner points, m_pt1 and m_pt2, plus a cached array of the four
 * 2D corners that FlushArray2D rebuilds whenever a constructor or setter changes x or y. The size
 * setters keep the point with the smaller coordinate fixed and move the other one. The center
 * setter keeps the size and moves both points. The static Overlap2D compares two boxes on x and y
 * only, and an explicit cast turns a box into a Unity Rect.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GL3Rect : GL3IShape {
	// Public Const.
	public static readonly int RECT_VERTEX_COUNT = 4;

	// Private val.
	private Vector3 m_pt1;
	private Vector3 m_pt2;
	/// <summary>
	/// Corner cache in the order leftTop, rightTop, rightBottom, leftBottom, read by the four
	/// corner properties and by GetRectangularPoint.
	/// </summary>
	private Vector2[] m_array_2d = new Vector2[RECT_VERTEX_COUNT];

	
	// Public function.
	public Vector2 p1 {
		get { return m_pt1; }
		set {
			// Assigning a Vector2 to the stored Vector3 sets this point's z to 0.
			m_pt1 = value;
			FlushArray2D();
		}
	}
	public Vector2 p2 {
		get { return m_pt2; }
		set {
			m_pt2 = value;
			FlushArray2D();
		}
	}

	// 個別の各値を変えた場合はこちらからやって下さい
	public float left {
		// These return the raw point coordinates, not the minimum and maximum, so with m_pt1.x = 5
		// and m_pt2.x = 2, left is 5 and right is 2.
		get { return m_pt1.x; }
	}
	public float top {
		get { return m_pt1.y; }
	}
	public float right {
		get { return m_pt2.x; }
	}
	public float bottom {
		get { return m_pt2.y; }
	}

	public Vector2 leftTop {
		get{ return m_array_2d[0]; }
	}
	public Vector2 rightTop {
		get{ return m_array_2d[1]; }
	}
	public Vector2 rightBottom {
		get{ return m_array_2d[2]; }
	}
	public Vector2 leftBottom {
		get{ return m_array_2d[3]; }
	}
	

	// アクセス時のコストは低いはずなので、プロパティとして使用します。
	// 紐づける値も簡単なので、計算方法は統一します。
	public float width {
		// With m_pt1.x = 5 and m_pt2.x = 2, width is 3; setting it to 4 fixes the smaller point
		// and sets m_pt1.x to 2 + 4 = 6.
		get { return Mathf.Abs(m_pt1.x - m_pt2.x);}
		set {
			// 扱いやすいよう、座標の大きさは整えておきます。
			if(m_pt1.x <= m_pt2.x){
				m_pt2.x = m_pt1.x + value;
			}
			else {
				m_pt1.x = m_pt2.x + value;
			}

			// Only the x values of the corners are refreshed, because y did not change.
			FlushArray2D(true, false);
		}
	}
	public float height{
		get { return Mathf.Abs(m_pt1.y - m_pt2.y);}
		set {
			// 扱いやすいよう、座標の大きさは整えておきます。
			if(m_pt1.y <= m_pt2.y){
				m_pt2.y = m_pt1.y + value;
			}
			else {
				m_pt1.y = m_pt2.y + value;
			}

			FlushArray2D(false, true);
		}
	}
	public float depth {
		// The setter below does not refresh the corner cache, because the cached corners hold x
		// and y only.
		get { return Mathf.Abs(m_pt1.z - m_pt2.z);}
		set {
			// 扱いやすいよう、座標の大きさは整えておきます。
			if(m_pt1.z <= m_pt2.z){
				m_pt2.z = m_pt1.z + value;
			}
			else {
				m_pt1.z = m_pt2.z + value;
			}
		}
	}

	// 中心座標は高価です。
	public Vector3 center {
		get {
			// Each axis is its minimum plus half the extent, so points (0,0,0) and (4,2,0) give
			// center (2,1,0) in either order.
			return new Vector3(
				Mathf.Min(m_pt1.x, m_pt2.x) + (this.width / 2)
				,Mathf.Min(m_pt1.y, m_pt2.y) + (this.height / 2)
				,Mathf.Min(m_pt1.z, m_pt2.z) + (this.depth / 2)
			);
		}
		set {
			var half_size = new Vector3(this.width / 2, this.height / 2, this.depth / 2);
			// After this, m_pt1 always holds the smaller coordinate on every axis and m_pt2 the
			// larger.
			m_pt1 = value - half_size;
			m_pt2 = value + half_size;

			FlushArray2D();
		}
	}
	// サイズを丸ごと取得すると大きさを示せます。
	public Vector3 size {
		get { return new Vector3(width, height, depth); }
		set {
			// Each component goes through its own setter, so the corners are refreshed for x and
			// then for y.
			width = value.x;
			height = value.y;
			depth = value.z;
		}
	}


	// Public function.
	public GL3Rect() {
		m_pt1 = m_pt2 = Vector3.zero;
		FlushArray2D();
	}
	public GL3Rect(GL3Rect rect) {
		m_pt1 = rect.m_pt1;
		m_pt2 = rect.m_pt2;
		FlushArray2D();
	}

	public GL3Rect(Vector3 _p1, Vector3 _p2){
		m_pt1 = _p1;
		m_pt2 = _p2;
		FlushArray2D();
	}
	public GL3Rect(float _left, float _top, float _front, Vector3 _size) {
		m_pt1 = new Vector3(_left, _top, _front);
		// The size is added to the first point, so a negative size puts m_pt2 below m_pt1 on that
		// axis.
		m_pt2 = m_pt1 + _size;
		FlushArray2D();
	}
	public GL3Rect(float _left, float _top, float _front, float _width, float _height, float _depth)
		: this(_left, _top, _front, new Vector3(_width, _height, _depth)) { }

	public GL3Rect(Rect _rect)
		: this( _rect.x, _rect.y, 0f, new Vector3(_rect.width, _rect.height, 0f)) { }

	public GL3Rect(float _left, float _top, float _width, float _height)
		: this( _left, _top, 0f, new Vector3( _width, _height, 0f ) ) { }
	

	// Private function.
	private void FlushArray2D(bool _flush_x = true, bool _flush_y = true){
		if(_flush_x){
			m_array_2d[0].x = left;
			m_array_2d[1].x = right;
			m_array_2d[2].x = right;
			m_array_2d[3].x = left;
		}
		if(_flush_y){
			m_array_2d[0].y = top;
			m_array_2d[1].y = top;
			m_array_2d[2].y = bottom;
			m_array_2d[3].y = bottom;
		}
	}


	// Interface function.
	public GL3IShape Clone() {
		return new GL3Rect(this);
	}
	
	/// <summary>
	/// Overwrites an existing instance's points and rebuilds its corner cache.
	/// </summary>
	public void Copy(ref GL3Rect _dst) {
		_dst.m_pt1 = m_pt1;
		_dst.m_pt2 = m_pt2;
		_dst.FlushArray2D();
		return;
	}
	/// <summary>
	/// Returns the two corners next to _p0, or an empty list when _p0 is not a corner; Unity's
	/// Vector2 equality is approximate, and with zero width the first matching corner wins.
	/// </summary>
	public List<Vector2> GetRectangularPoint(Vector2 _p0) {
		List<Vector2> _lst = new List<Vector2>();

		// _p0 に隣接する2点を格納する
		if(_p0 == this.leftTop){
			_lst.Add(this.rightTop);
			_lst.Add(this.leftBottom);
		}
		else if(_p0 == this.rightTop){
			_lst.Add(this.rightBottom);
			_lst.Add(this.leftTop);
		}
		else if(_p0 == this.rightBottom){
			_lst.Add(this.leftBottom);
			_lst.Add(this.rightTop);
		}
		else if(_p0 == this.leftBottom){
			_lst.Add(this.leftTop);
			_lst.Add(this.rightBottom);
		}

		return _lst;
	}

	// 2D以外処理保留
	public static bool Overlap2D(GL3Rect _src, GL3Rect _dest) 
	{
		// Assumes left <= right and top <= bottom on both boxes; boxes that only touch on an edge
		// count as overlapping.
		bool ret = false;
		if( (_dest.left <= _src.right) &&
			(_dest.right >= _src.left) &&
			(_dest.top <= _src.bottom) &&
			(_dest.bottom >= _src.top) ) 
		{
			ret = true;
		}
		return ret;
	}




	/*==============================
	 * 型キャスト
	===============================*/
	//GL3Rect->Rect
	public static explicit operator Rect(GL3Rect _rect){
		return new Rect(_rect.left, _rect.top, _rect.width, _rect.height);
	}
}
