/*
 * Covers or uncovers the screen with a grid of mask sprites that grow or shrink column by column.
 * SetScreenMask builds the grid from a prefab and records each tile's column index in x; FadeExec
 * sets the direction, a speed derived from the duration and an optional completion callback.
 * ExecFade then has to be called with a time step each frame until the last tile reaches MAX_SIZE
 * or zero, when the callback runs once and is dropped. FadeFinished and ExecFade both judge
 * completion only by that last tile, which sits in the last column.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScreenMask : MonoBehaviour
{
	const float BASE_HEIGHT = 720.0f;
	const float MAX_SIZE = 3.0f;
	const float MIN_SIZE = 0.0f;
	const float DIFF = 10.0f;
	const float DEFAULT_MASK_SIZE = 40.0f;

	float scale_speed = 4.0f;
	private string mask_pattern;
	private bool fade;

	private List<GameObject> objs = new List<GameObject>();
	private List<int> x = new List<int>();

	private EventDelegate m_ed = null;

	void Awake()
	{
		objs = new List<GameObject>();
		x = new List<int>();
	}

	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{

	}

	public void ExecFade(float _time)
	{
		// Each call advances tiles by step = _time * scale_speed; when the loop enters a new
		// column it stops if any tile so far is under 10% of MAX_SIZE (0.3), otherwise, until some
		// tile hits MAX_SIZE, the step drops by a tenth of the base step, e.g. 0.064 then 0.0576
		// for _time 0.016 and speed 4.
		float scale = _time * scale_speed;

		bool start_flag = false;
		bool last_flag = false;
		int i = 0;
		int temp = 0;

		float last_scale = objs[objs.Count - 1].transform.localScale.x;

		if(fade == true) {
			if(last_scale >= MAX_SIZE) {
				if(m_ed != null) {
					m_ed.Execute();
					m_ed = null;
				}
				return;
			}
			foreach(GameObject obj in objs) {

				if(temp < x[i]) {
					if(start_flag == true) {
						break;
					}
					else if(last_flag == false) {
						scale -= _time * scale_speed * DIFF * 0.01f;
					}
				}
				obj.transform.localScale = new Vector3(
					Mathf.Min(MAX_SIZE, obj.transform.localScale.x + scale),
					Mathf.Min(MAX_SIZE, obj.transform.localScale.y + scale),
					obj.transform.localScale.z);
				if(obj.transform.localScale.x < (MAX_SIZE * DIFF * 0.01f)) {
					start_flag = true;
				}
				if(obj.transform.localScale.x >= MAX_SIZE) {
					last_flag = true;
				}
				temp = x[i];
				i++;
			}
		}
		else {
			if(last_scale <= MIN_SIZE) {
				if(m_ed != null) {
					m_ed.Execute();
					m_ed = null;
				}
				return;
			}
			// Shrinking mirrors the growing branch: later columns wait while any earlier tile is
			// above 2.7 (MAX_SIZE less 10%), and tiles are clamped at MIN_SIZE.
			foreach(GameObject obj in objs) {
				if(temp < x[i]) {
					if(start_flag == true) {
						break;
					}
					else if(last_flag == false) {
						scale -= _time * scale_speed * DIFF * 0.01f;
					}
				}
				obj.transform.localScale = new Vector3(
					Mathf.Max(MIN_SIZE, obj.transform.localScale.x - scale),
					Mathf.Max(MIN_SIZE, obj.transform.localScale.y - scale),
					obj.transform.localScale.z);
				if(obj.transform.localScale.x > (MAX_SIZE - MAX_SIZE * DIFF * 0.01f)) {
					start_flag = true;
				}
				if(obj.transform.localScale.x <= MIN_SIZE) {
					last_flag = true;
				}
				temp = x[i];
				i++;
			}
		}
	}


	public void SetScreenMask(string _pattern, Camera _camera, Color _color, float _size)
	{
		if(float.IsNaN(_size)){ _size = DEFAULT_MASK_SIZE; }											//!< _size が NaN の場合は初期化
		if(_pattern == null) { return; }

		// A repeat call with the current pattern only recolours the existing tiles; camera and
		// size are ignored then.
		if(_pattern.CompareTo(mask_pattern) == 0) {
			foreach(GameObject obj in objs) {
				UISprite uis = obj.GetComponentInChildren<UISprite>();
				uis.color = _color;
			}
			return;
		}
		mask_pattern = _pattern;

		foreach(GameObject obj in objs) {
			if(obj != null) { Destroy(obj); }
		}
		objs.Clear();

		// Converts the 720-high layout units to pixels, e.g. a 1080-pixel-high screen gives 1.5.
		float rate = Screen.height / BASE_HEIGHT;

		try {
			GameObject pref = Load<GameObject>(mask_pattern);
			int xi = 0;
			// The layout width is taken as 720 times the world x at the viewport's far corner.
			int sWidth  = (int)(BASE_HEIGHT * _camera.ViewportToWorldPoint(Vector3.one).x);
			int sHeight = (int)BASE_HEIGHT;
			// Leftovers after fitting size-wide tiles; a non-zero one becomes half of (leftover +
			// size) and shifts the grid, e.g. size 40 and width 1270: 1270 % 40 = 30, shift (30 +
			// 40) / 2 = 35.
			int x_surplus = (int)sHeight % (int)_size;
			int y_surplus = (int)sWidth  % (int)_size;
			
			if (x_surplus != 0){
				// When one tile exceeds the screen, the shift becomes size minus half the screen
				// instead.
				if (BASE_HEIGHT < _size){
					x_surplus = (int)_size;
					x_surplus -= 720/2;
				}else{
					float f;
					f = x_surplus + _size;
					x_surplus = (int)f;
					x_surplus /= 2;
				}
			}
			
			if (y_surplus != 0){
				if (sWidth < _size){
					y_surplus = (int)_size;
					y_surplus -= (int)(sWidth/2.0f);
				}else{
					float f;
					f = y_surplus + _size;
					y_surplus = (int)f;
					y_surplus /= 2;
				}
			}

			// Tiles are placed every 2 * size units in both directions starting at size; each
			// outer step is one column, and xi numbers them for ExecFade's stagger.
			for(int j = 0; j < (BASE_HEIGHT * _camera.ViewportToWorldPoint(Vector3.one).x) + _size; j += (int)(_size + _size)) {
				for(int i = 0; i < (sHeight + (int)_size); i += (int)(_size + _size)) {
					GameObject obj = GL3UIUtility.CreateInstance(pref, gameObject.transform);

					obj.transform.position = _camera.ScreenToWorldPoint(new Vector3((j + _size) * rate, (i + _size) * rate, 0.0f) - new Vector3((y_surplus)*rate, (x_surplus)*rate, 0.0f));
					// New tiles start at zero scale, or at MAX_SIZE when the last requested
					// direction was towards full cover.
					obj.transform.localScale = Vector3.zero;
					if(fade == true) {
						obj.transform.localScale = new Vector3(MAX_SIZE, MAX_SIZE, obj.transform.localScale.z);
					}
					objs.Add(obj);
					x.Add(xi);

					UISprite uis = obj.GetComponentInChildren<UISprite>();
					uis.color = _color;
				}
				xi++;
			}
		}catch(System.Exception e) {
			// Forgetting the pattern makes the next call rebuild rather than take the recolour
			// shortcut.
			mask_pattern = null;
			Debug.LogException(e);
		}
	}

	public void FadeExec(bool _flag, float _time, EventDelegate _ed = null)
	{
		Debug.Log("FADEEXEC@MASK " + _time + " " + _flag);
		m_ed = _ed;

		fade = _flag;
		scale_speed = 1000.0f;

		if(_time > 0.0f) {
			// Speed covers MAX_SIZE plus 10% per column of lag in _time, e.g. last column 9 and
			// _time 0.5: 3 * 1.9 / 0.5 = 11.4 per second.
			scale_speed = (MAX_SIZE * (1.0f + x[x.Count - 1] * DIFF * 0.01f)) / _time;
		}
		else {
			// A zero or negative duration snaps every tile to the end scale and fires the callback
			// at once.
			float size = 0.0f;
			if(_flag == true) {
				size = MAX_SIZE;
			}
			foreach(GameObject o in objs) {
				o.transform.localScale = new Vector3(size, size, 1.0f);
			}
			if(m_ed != null) {
				m_ed.Execute();
			}
			m_ed = null;
		}
	}

	public bool FadeFinished()
	{
		if(fade == true) {
			if(objs[objs.Count - 1].transform.localScale.x >= MAX_SIZE) {
				return true;
			}
		}
		else {
			if(objs[objs.Count - 1].transform.localScale.x <= 0.0f) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Resourcesフォルダ以下->Streamingassets以下にある規定の中に入っているアセットのロード.
	/// 両方にあるならResourcesを優先.
	/// </summary>
	public static T Load<T>(string _path) where T : UnityEngine.Object
	{
		// Resources wins when both exist; otherwise the path splits at its last slash into
		// directory and asset name, e.g. "Mask/A/B" gives "Mask/A" and "B", and a path with no
		// slash uses the same string for both.
		T res = Resources.Load<T>(_path);
		if(res != null)
			return res;

		string[] tmp = _path.Split('/');
		string _dir = tmp[0];
		for(int i = 1; i < tmp.Length - 1; i++) {
			_dir += "/" + tmp[i];
		}

		res = ABLoader.Load<T>(_dir, tmp[tmp.Length - 1], true);
		return res;
	}
}
