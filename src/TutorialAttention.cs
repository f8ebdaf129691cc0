/*
 * Highlights a spot on a tutorial screen with a frame, a z-write texture that fills the frame's
 * inside, tap and plain icons, and an optional mask. The three SetUp variants differ only in how
 * the frame is placed: from a local position, from a transform's position converted into this
 * object's space, or from a world position. After that they share the same sizing,
 * SetDisplayObject and SetIconPosition steps. Clear hides the highlight and hands the mask back to
 * the tutorial serif, and Load instantiates the prefab inactive.
 */
using UnityEngine;

//============================================================
//フィールド上での注視点強調クラス
//============================================================
public class TutorialAttention : MonoBehaviour {

    private const string PREFAB_PATH = "Ui/Tutorial/Prefab/TutorialAttention02";
	/// <summary>
	/// The frame grows by this many units on each axis beyond the given size, while the z-write
	/// texture shrinks by twice it. A 100 by 60 target gives a 112 by 72 frame and a 76 by 36
	/// texture.
	/// </summary>
	private readonly int FRAME_SIZE_ADD = 12;

	[SerializeField] UISprite			m_frame;
	[SerializeField] UITexture			m_zwrite;

	[SerializeField] GameObject			m_attention_tap;
	[SerializeField] GameObject			m_attention_tap_icon;
	private UILabel						m_icon_label;
	[SerializeField] GameObject			m_attention_simple_icon;
	[SerializeField] GameObject			m_attention_simple_icon_under;
	
	[SerializeField] GameObject			m_mask;

	//============================================================
	//プロパティ
	//============================================================
	public UITexture zwrite	   {get{return m_zwrite;   }}
	/// <summary>
	/// The label is fetched from the tap icon object on first use and cached.
	/// </summary>
	public UILabel icon_label {
		get {
			if (m_icon_label == null){
				m_icon_label = m_attention_tap_icon.GetComponent<UILabel>();
			}
			return m_icon_label;
		}
	}

	//============================================================
	//初期化
	//============================================================
	public void Clear(){
		gameObject.SetActive(false);
		ActiveMask(false);

		// The serif's mask is turned back on only when the serif is showing, since
		// SetDisplayObject switched it off.
		if(UITutorialManager.activeTutorialController.tutorialSerif.gameObject.activeSelf)UITutorialManager.activeTutorialController.tutorialSerif.ActiveMask(true);
	}

	//============================================================
	//位置指定の場合
	//============================================================
	public void SetUp(Vector2 _position, Vector2 _size, bool _disp_tap = false, bool _is_mask = false, bool _under_flag = false){
		gameObject.SetActive(true);
		m_frame.transform.localPosition = new Vector3(_position.x, _position.y, 0.0f);
		m_frame.width	= (int)_size.x + FRAME_SIZE_ADD;
		m_frame.height	= (int)_size.y + FRAME_SIZE_ADD;
		//Widthは幅、Heightは奥行を意味する
		m_zwrite.width	= (int)_size.x - FRAME_SIZE_ADD * 2;
		m_zwrite.height	= (int)_size.y - FRAME_SIZE_ADD * 2;

		//アイコンの表示状態決める
		SetDisplayObject(_disp_tap, _is_mask, _under_flag);

		//アイコンの位置をフレームの大きさに対応して調整する
		SetIconPosition(_size);
	}

	//============================================================
	//設置物情報(trans)を参照する場合
	//============================================================
	public void SetUp(Transform _transform, Vector2 _size, bool _disp_tap = false, bool _is_mask = false, bool _under_flag = false){
		gameObject.SetActive(true);
		// InverseTransformPoint maps the target's world position into this object's local space,
		// and the result becomes the frame's local position with z set to 0.
		Vector3 position = transform.InverseTransformPoint(_transform.position);
		m_frame.transform.localPosition = new Vector3(position.x, position.y, 0.0f);
		m_frame.width	= (int)_size.x + FRAME_SIZE_ADD;
		m_frame.height	= (int)_size.y + FRAME_SIZE_ADD;
		//Widthは幅、Heightは奥行を意味する
		m_zwrite.width	= (int)_size.x - FRAME_SIZE_ADD * 2;
		m_zwrite.height	= (int)_size.y - FRAME_SIZE_ADD * 2;

		//アイコンの表示状態決める
		SetDisplayObject(_disp_tap, _is_mask, _under_flag);

		//アイコンの位置をフレームの大きさに対応して調整する
		SetIconPosition(_size);
	}

	//============================================================
	//ワールド座標を参照する場合
	//============================================================
	public void SetUpByWorldPos(Vector2 _position, Vector2 _size, bool _disp_tap = false, bool _is_mask = false, bool _under_flag = false){
		gameObject.SetActive(true);
		// Keeps the frame's current world z, so only x and y follow the given position.
		m_frame.transform.position = new Vector3(_position.x, _position.y, m_frame.transform.position.z);
		m_frame.width	= (int)_size.x + FRAME_SIZE_ADD;
		m_frame.height	= (int)_size.y + FRAME_SIZE_ADD;
		//Widthは幅、Heightは奥行を意味する
		m_zwrite.width	= (int)_size.x - FRAME_SIZE_ADD * 2;
		m_zwrite.height	= (int)_size.y - FRAME_SIZE_ADD * 2;

		//アイコンの表示状態決める
		SetDisplayObject(_disp_tap, _is_mask, _under_flag);

		//アイコンの位置をフレームの大きさに対応して調整する
		SetIconPosition(_size);
	}
	//============================================================
	//ZオフセットをセットするZ
	//============================================================
	public void SetPositionZ(float _z){
		// Only the local z changes; x and y keep their values.
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, _z);
	}


	//============================================================
	//限定メソッド
	//============================================================
	//表示物の切り替え
	private void SetDisplayObject(bool _disp_tap, bool _is_mask, bool _under_flag){
		// The tap marker and the numbered icon show together. Otherwise one plain icon shows,
		// above or below the frame per _under_flag. The mask is forced on by _is_mask and
		// otherwise shows when there is no tap marker, both subject to ActiveMask's UseMask check.
		m_attention_tap.SetActive(_disp_tap);
		m_attention_tap_icon.SetActive(_disp_tap);
		if (_under_flag) {
			m_attention_simple_icon_under.SetActive(!_disp_tap);
			m_attention_simple_icon.SetActive(false);
		} else {
			m_attention_simple_icon.SetActive(!_disp_tap);
			m_attention_simple_icon_under.SetActive(false);
		}

		if(_is_mask){
			ActiveMask(true);
		}else{
			ActiveMask(!_disp_tap);
		}

		//タウンは2個目のチュートリアルのみマスクを先に設定できない
		if(UITutorialManager.currentTutorialFlag == Tutorial.eFlags.TOWN_DESC2){
			// For TOWN_DESC2 the mask follows _is_mask directly, bypassing both the tap rule and
			// UseMask.
			m_mask.SetActive(_is_mask);
		}


		// The serif's mask is turned off so that only this object's mask can show.
		UITutorialManager.activeTutorialController.tutorialSerif.ActiveMask(false);
	}

	//アイコンを大きさに対応して調整する
	private void SetIconPosition(Vector2 _size){
		//タップアイコン
		m_attention_tap.transform.position = m_frame.transform.position;
		// Each icon starts at the frame's world position and is then offset in local units by
		// _size. The tap marker moves a third of the height down, the numbered icon half the
		// height up less a quarter of its label height, and the plain icon half the height up.
		m_attention_tap.transform.localPosition += new Vector3(0.0f, - _size.y/3.0f, 0.0f);
        //画面を飛び出さないように調整
        Camera cam = GetComponentInParent<Camera>();
        var screenPos = cam.WorldToViewportPoint(m_attention_tap.transform.position);
        // If the tap marker lands in the bottom tenth of the camera viewport, it is hidden and the
        // plain icon is shown instead.
        if (screenPos.y < 0.1f){
            m_attention_tap.SetActive(false);
            m_attention_simple_icon.SetActive(true);
        }

		//タップアイコンの数値部分
		m_attention_tap_icon.transform.position = m_frame.transform.position;
		m_attention_tap_icon.transform.localPosition += new Vector3(0.0f, _size.y * 0.5f - icon_label.localSize.y * 0.25f, 0.0f);

		//数値なしアイコン
		m_attention_simple_icon.transform.position = m_frame.transform.position;
		m_attention_simple_icon.transform.localPosition += new Vector3(0.0f, _size.y * 0.5f, 0.0f);

		//数値なしアイコン下方
		m_attention_simple_icon_under.transform.position = m_frame.transform.position;
		// The under icon sits half the height below the frame plus the height of its Sprite01
		// child, so it clears the frame's bottom edge.
		m_attention_simple_icon_under.transform.localPosition -= new Vector3(0.0f, _size.y * 0.5f + m_attention_simple_icon_under.transform.FindChild("Sprite01").GetComponent<UISprite>().localSize.y, 0.0f);
	}

	// マスクの表示切替
	public void ActiveMask(bool _is_active){
		// The mask can show only when UITutorialManager.UseMask allows it; otherwise it is forced
		// off.
		if(UITutorialManager.UseMask()){
			m_mask.SetActive(_is_active);
		}else{
			m_mask.SetActive(false);
		}
	}

	public static TutorialAttention Load( Transform _parent ) {

		GameObject prefab = GL3UIUtility.LoadPrefab( PREFAB_PATH, _parent );
		// Deactivated right after loading, so it stays hidden until a SetUp call.
		prefab.SetActive( false );
		return prefab.GetComponent<TutorialAttention>();
	}
}
