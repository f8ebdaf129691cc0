/*
 * Controls a slide-out board of scene-jump buttons. Awake stores the instance in a static field so
 * that StartOpen and StartClose can reach it, and finds the board's Close button for back-key
 * handling. Open shows the board, marks the current scene's button and registers a back handler;
 * Update then slides the board right until it rests at x 675 and the state becomes MAIN. Close
 * removes the handler, and Update slides the board left until ResetPos hides it and restores the
 * open button. The OnPress methods are button targets that play a sound and boot a scene.
 */
using UnityEngine;
using System.Collections.Generic;
public class OptionButton : GMonoBehaviour
{
	#region Constant

	/// <summary>
	/// Board speed in local units per second. At 60 fps one update moves about 50 units, so opening
	/// from x 0 reaches 675 on the fourteenth update and is clamped there.
	/// </summary>
	private const float ADD_VALUE_PER_SECOND = 3000f;
	private readonly int GRID_BUTTONS_OPEN_X  = 675;
	/// <summary>
	/// This field is never assigned, so as a readonly int it is 0. The closing slide stops at that
	/// x.
	/// </summary>
	private readonly int GRID_BUTTONS_CLOSE_X;

	#endregion




	#region Variable

	private static OptionButton _instance = null;
 
	private eState m_state = eState.HIDE;

	[SerializeField] private GameObject m_open_close = null;
	[SerializeField] private GameObject m_menu_board = null;
	[SerializeField] private Transform  m_grid       = null;
	
	[SerializeField] private UIWidget[] m_wigets = new UILabel[]{};
	
	// 戻るボタン登録情報
	private uint m_back_button_id = 0;

	// 戻るボタンの処理を取得する為の値
	private UIButton m_close_button = null;

	static Dictionary<string,int> arn;

	#endregion




	#region Property

	public UIButton btnOpenClose
	{
		get
		{
			if ( m_open_close != null )
			{
				return m_open_close.GetComponent<UIButton>();
			}

			return null;
		}
	}

	public Transform transGrid
	{
		get { return m_grid; }
	}

	#endregion




	#region Unity

	void Awake()
	{
		// The last Awake wins. StartOpen and StartClose act on whichever instance set this field.
		_instance = this;

		m_state = eState.HIDE;

		if ( m_menu_board != null )
		{
			var close = m_menu_board.transform.Find( "Close" );

			if ( close != null )
			{
				m_close_button = close.GetComponent<UIButton>();
			}
		}
	}

	void Update()
	{
		switch( m_state )
		{
			case eState.OPENNING:
			{
				Vector3 pos = m_menu_board.transform.localPosition;
				pos.x += ADD_VALUE_PER_SECOND*Time.deltaTime;

				if( pos.x < GRID_BUTTONS_OPEN_X )
				{
					m_menu_board.transform.localPosition = pos;
				}
				else
				{
					pos.x = GRID_BUTTONS_OPEN_X;
					m_menu_board.transform.localPosition = pos;
					m_state = eState.MAIN;
				}
			}
			break;

			case eState.CLOSING:
			{
				Vector3 pos = m_menu_board.transform.localPosition;
				pos.x -= ADD_VALUE_PER_SECOND*Time.deltaTime;

				if( pos.x > GRID_BUTTONS_CLOSE_X  )
				{
					m_menu_board.transform.localPosition = pos;
				}
				else
				{
					pos.x = GRID_BUTTONS_CLOSE_X;
					m_menu_board.transform.localPosition = pos;
					m_state = eState.HIDE;
					// ResetPos also puts the board back at x 0, hides it and shows the open
					// button. The next Open therefore starts from the same position.
					ResetPos();
				}
			}
			break;

			case eState.MAIN:
			{

			}
			break;

			case eState.HIDE:
			{

			}
			break;

			default:
			{

			}
			break;
		}

	}
	
	#endregion

	public void ResetPos()
	{
		m_open_close.SetActive( true );
		m_menu_board.SetActive( false );
		m_menu_board.transform.localPosition = Vector3.zero;
		m_state = eState.HIDE;
	}
	

	/// <summary>
	/// 開く
	/// </summary>
	public void Open()
	{
		m_state = eState.OPENNING;
		ReflectButton();
		m_open_close.SetActive( false );
		m_menu_board.SetActive( true );
		// The id is kept so that Close can remove the handler. 0 means no handler is registered.
		m_back_button_id = BackButtonDispatcher.Add( OnPressBackButton );
	}	
	
	
	public static void StartOpen()
	{
		if(_instance)
			_instance.Open();
	}

	/// <summary>
	/// 閉じる
	/// </summary>
	public void Close()
	{
		m_state = eState.CLOSING;
		// The open button comes back as soon as closing starts, while the board is still sliding.
		// The board itself stays active until ResetPos.
		m_open_close.SetActive( true );
		if( m_back_button_id != 0 )
		{
			BackButtonDispatcher.Remove( m_back_button_id );
			m_back_button_id = 0;
		}
	}


	public static void StartClose()
	{
		if(_instance)
			_instance.Close();
	}
	
	public void SceneBoot( GameObject _scene_prefab )
	{
		// A null prefab is ignored without a message. A prefab with no SceneRoot is logged and not
		// booted.
		if( _scene_prefab == null ) return;

		var root = _scene_prefab.GetComponent<SceneRoot>();

		if( root == null )
		{
			Debug.Log("SceneRootが無いゲームオブジェクトです -> "+_scene_prefab.name);
			return;
		}

		root.Boot();

		// BGM、BGS鳴らしすぎ対策
		SoundUtil.StopAll(1.0f);
		// Sound is stopped only after Boot has run, and then the confirm sound plays.
		SoundUtil.PlaySE_PositiveButton();
	}

	#region OnClick

	public void OnPressOpen()
	{
		SoundUtil.PlaySE(SoundInfo.eSeId.UI_MENU_SLIDE);
		Open();
	}

	public void OnPressClose()
	{
		SoundUtil.PlaySE(SoundInfo.eSeId.UI_MENU_SLIDE);
		Close();
	}

	public void OnPressWorldMap()
	{
		SoundUtil.PlaySE_PositiveButton();
		// ワールドマップのBoot
		BootLoader.SceneBoot(BootLoader.Scenes.WorldMap);
	}

	public void OnPressParty()
	{
		SoundUtil.PlaySE_PositiveButton();
		// パーティ編成(パーティ選択)のBoot
		BootLoader.SceneBoot(BootLoader.Scenes.SelectContent);
	}

	public void OnPressTown()
	{
		SoundUtil.PlaySE_PositiveButton();
		// タウンのBoot
		BootLoader.SceneBoot(BootLoader.Scenes.Town);
	}

	public void OnPressGacha()
	{
		SoundUtil.PlaySE_PositiveButton();
		// ガチャ・魔王石パック(ガチャ画面)のBoot
		BootLoader.SceneBoot(BootLoader.Scenes.Gacha);
	}

	public void OnPressOther()
	{
		SoundUtil.PlaySE_PositiveButton();
		// その他(各種設定、お問い合わせ、図鑑)のBoot
		BootLoader.SceneBoot(BootLoader.Scenes.OtherSelect);
	}

	#endregion




	#region BackButton

	private bool OnPressBackButton()
	{
		// Only acts while the board is fully open: it runs the Close button's own onClick
		// delegates, slides the menu closed and returns true. While the board is opening, closing
		// or hidden, it returns false and does nothing.
		if ( m_state == eState.MAIN )
		{
			if ( m_close_button != null && m_close_button.onClick.Count > 0 )
			{
				EventDelegate.Execute(m_close_button.onClick);
			}

			OnPressClose();
			return true;
		}

		return false;
	}
	#endregion




	#region Enum

	private enum eSceneState
	{
		NONE,
		QUEST,
		TOWN,
		GACHA,
		PARTY,
		OTHER,
	}

	public enum eState
	{
		OPENNING,
		CLOSING,
		MAIN,
		HIDE,
	}

	#endregion

	public void EndSound()
	{
		SoundUtil.StopAll(1.0f);
	}


	#region 選択中状態反映	

	private void ReflectButton()
	{
		// Stays empty when no object is tagged SceneRoot or when the root's name is not listed,
		// and then no button shows its Select marker. Example: a root named DeckEdit maps to
		// Party, so only the grid child named Party shows Select.
		var sceneState = string.Empty;

		// 今どのシーンを表示しているかを判定
		{
			var sceneRoot = GameObject.FindGameObjectWithTag("SceneRoot");

			if( sceneRoot )
			{
				switch( sceneRoot.name )
				{
				case "WorldMap":
					sceneState = "Quest";
					break;

				case "SelectContent":
				case "DeckEdit":
				case "CannonDock":
				case "ItemSale":
				case "HeroPowerUp":
				case "ClassSpecialPowerUp":
				case "ClassPowerUp":
					sceneState = "Party";
					break;

				case "Town":
					sceneState = "Town";
					break;

				case "Gacha":
				case "CapsuleShop":
					sceneState = "Gacha";
					break;

				case "OtherSelect":
				case "OtherProfile":
				case "OtherFriend":
				case "OtherInputCode":
				case "OtherHelp":
				case "OtherOption":
					sceneState = "Other";
					break;
				}
			}
		}

		//  表示処理
		Dictionary<string,bool> nowUsing = new Dictionary<string, bool>(){
			{"Town",
				FunctionReleaseManager.Instance.IsEnable(FunctionReleaseManager.eFunction.TOWN)},
			{"Party",
				FunctionReleaseManager.Instance.IsEnable(FunctionReleaseManager.eFunction.PATRY)},
			{"Gacha",
				FunctionReleaseManager.Instance.IsEnable(FunctionReleaseManager.eFunction.GACHA)},
		};
		// Grid children are matched by name against the keys below. Only Town, Party and Gacha
		// have their collider switched by the release check; Quest and Other keep whatever
		// collider state they already had.
		foreach( Transform TR in m_grid.transform ) {
			var select = TR.FindChild("Select");
			if(select) {
				// The marker's first collider, inactive ones included, is turned off so the marker
				// itself takes no taps.
				var boxCol = select.GetComponentsInChildren<BoxCollider>(true)[0];
				boxCol.enabled = false;
				select.gameObject.SetActive(TR.name == sceneState);
			}

			foreach( var data in nowUsing ) {
				if( TR.name == data.Key ) {
					var BC = TR.GetComponent<BoxCollider>();
					if( BC ) BC.enabled = data.Value;
				}
			}
		}

		ResetPosWidgets();
	}
	
	#endregion
	
	
	/// <summary>
	/// Marks each listed widget as changed so that it is redrawn after the buttons update.
	/// </summary>
	private void ResetPosWidgets()
	{
		if( m_wigets == null ) return;
		
		foreach(UIWidget w in m_wigets)
		{
			w.MarkAsChanged();
		}
	}
}
