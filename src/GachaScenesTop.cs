/*
 * Drives the gacha top menu. Ready shows the header, plays the BGM, fills the price label, lays
 * out notice banners for the main gacha and starts the looping pickup character animation. It also
 * uses server time to decide whether the mascot offers a login bonus. Most button handlers pass
 * the same gate (no popup open, state IDLE, empty popup stack, no scene change) before they play a
 * sound and either open a popup or start a draw through GachaScenesManager. Update moves the
 * banner carousel forward every three seconds unless the user is dragging it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using GameClass;

/// <summary>
/// ガチャトップメニュー
/// </summary>
public class GachaScenesTop : GMonoBehaviour
{
	[SerializeField] private UILabel            m_once_gacha_label;
	[SerializeField] private UILabel            m_gacha_label;
	[SerializeField] private UIButton           m_change_event_gacha_button;
	[SerializeField] private UIButton           m_change_main_gacha_button;
	[SerializeField] private UIScrollView       m_scroll_view;
	[SerializeField] private UIWrapContent      m_wrap_banner_parent;
	[SerializeField] private GachaCharacterIntroduction m_gacha_character_introduction;	// キャラ紹介系
	[SerializeField] private UILabel m_mascot_serif;            // マスコットのセリフ
	[SerializeField] private GameObject m_mascot_login_bonus;	// マスコットのログインボーナス
	[SerializeField] private GameObject m_serif_change_button;  // セリフ変更ボタン
	[SerializeField] private GameObject[] m_banner_objects;
	/// <summary>
	/// Set in Start and used to play the ChangeChara animation.
	/// </summary>
	private Animator	m_animator;
	private SceneRoot	m_scene_root;
	/// <summary>
	/// Taken from the banner wrap content in Start; the carousel reads its children and centered
	/// object.
	/// </summary>
	private UICenterOnChild	m_center_on_child;	// ガチャバナーなどのフォーカス
	/// <summary>
	/// Time of the last automatic move or drag; BunnerScrollUpdate compares it against three
	/// seconds.
	/// </summary>
	private float		m_bunner_time;

	/// <summary>
	/// Seconds of frame time between pickup character swaps.
	/// </summary>
	private const float PICKUP_CHARACTER_WAIT_TIME = 6f;

	/// <summary>
	/// Starts at -1 so the first random pick can never be treated as a repeat.
	/// </summary>
	private int m_last_character_idel_serif_number = -1;      // 最後に選んだキャラのアイドルセリフ番

	// ガチャトップの状態
	public enum eState
	{
		IDLE = 0,			// 通常
		DRAW_GACHA,			// ドローのガチャ中
		DRAW_LOGIN_BONUS,	// ログインボーナス
	}

	private eState	m_eState;

	/// <summary>
	/// Read-only from outside; only Ready, the draw handlers and StateToLoginBonusDraw change it.
	/// </summary>
	public eState	EState
	{
		get
		{
			return m_eState;
		}
	}

	private SceneRoot	scene
	{
		get
		{
			// The scene root is found on first use through the object tagged "SceneManager" and
			// then cached.
			if( m_scene_root == null )
			{
				m_scene_root = GameObject.FindGameObjectWithTag( "SceneManager" ).GetComponent<SceneManager>().sceneRoot;
			}
			return	m_scene_root;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	void Start()
	{
		// The banner timer and carousel references are set up here, before the first Update reads
		// them.
		m_animator = GetComponent<Animator>();
		m_center_on_child = m_wrap_banner_parent.GetComponent<UICenterOnChild>();
		m_bunner_time = Time.time;
	}

	/// <summary>
	/// 開始準備
	/// </summary>
	public void Ready()
	{
		// Reactivated here because the draw coroutines deactivate this object.
		gameObject.SetActive (true);

		// 演出開始
		HeaderMenuController.instance.SetActive(true);
		SoundUtil.PlayBGM((int)SoundInfo.eBGMId.BGM_ID_GACHA, 1.0f, 1.0f);

		m_once_gacha_label.text = GachaScenesManager.instance.gachaInfo.once_gacha_price.ToString();
		// Forces the label to rebuild its text at once after the change.
		m_once_gacha_label.MarkAsChanged();
		m_once_gacha_label.ProcessText();
		if( m_gacha_label )
		{
			m_gacha_label.MarkAsChanged();
			m_gacha_label.ProcessText();
		}
		// The event gacha switch button shows only while the event gacha is active.
		m_change_event_gacha_button.gameObject.SetActive( GachaScenesManager.instance.gachaInfo.event_gacha.active );

		// ガチャの情報をセット
		SetGachaInfo( GachaScenesManager.instance.gachaInfo.main_gacha );
		// Deactivating this object stops the loop, so each Ready starts it again.
		StartCoroutine( ChangeGachaCharacter() );

		// ログインボーナスが可能か調べる
		bool get_login_bonus = false;
		// A bonus is considered only when a previous get time is recorded and the basic tutorial
		// is finished.
		if( string.IsNullOrEmpty( ServerCache.cacheGameData.loginBonus.loginBonusGetTime ) == false && UITutorialManager.IsFinishBasicTutorial() )
		{
			// Elapsed time is server time minus the last get time. For example, with an interval
			// of 86400 and 90000 seconds elapsed, the bonus is offered.
			System.TimeSpan timeSpan = GlobalObject.Instance.serverTime.serverDateTime - DateTime.Parse (ServerCache.cacheGameData.loginBonus.loginBonusGetTime);
			double elapsedTime = timeSpan.TotalSeconds;

			if( elapsedTime >= ServerCache.cacheGameData.loginBonus.loginBonusIntervalSec )
			{
				get_login_bonus = true;
			}
		}

		EnableLoginBonus( get_login_bonus
			? GachaScenesManager.eMascotState.LOGIN_BONUS
			: GachaScenesManager.eMascotState.IDEL );

		// Set last, so the gated handlers accept input only after setup is done.
		m_eState = eState.IDLE;
	}

	// ログインボーナス状態 on/off 設定
	public void EnableLoginBonus( GachaScenesManager.eMascotState _state )
	{
		switch ( _state )
		{
		// Idle shows the line change button and a random idle line.
		case GachaScenesManager.eMascotState.IDEL:
			Common.GoSetActive(	m_serif_change_button, true			);
			Common.GoSetActive(	m_mascot_login_bonus, false			);
			ChangeIdelSerif();
			break;
		// Login bonus hides the line button, shows the bonus object and starts the background's
		// bonus effect.
		case GachaScenesManager.eMascotState.LOGIN_BONUS:
			Common.GoSetActive(	m_serif_change_button, false		);
			Common.GoSetActive(	m_mascot_login_bonus, true			);
			Common.GoSetLabelText( m_mascot_serif.gameObject, StaticTextLoader.GetCommonTextByKey ( "GachaLoginBonusCheckSerif" ) );
			GachaScenesManager.instance.backGroundTop.GachaLoginBonusStart();
			break;
		// Reward selection hides both objects and shows the selection line; other values change
		// nothing.
		case GachaScenesManager.eMascotState.SELECT_REWARD:
			Common.GoSetActive(	m_serif_change_button, false		);
			Common.GoSetActive(	m_mascot_login_bonus, false			);
			Common.GoSetLabelText( m_mascot_serif.gameObject, StaticTextLoader.GetCommonTextByKey ( "GachaLoginBonusSelectSerif" ) );
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// 待機時セリフ変更
	/// </summary>
	private void ChangeIdelSerif()
	{
		// Picks 0, 1 or 2. A repeat of the last pick moves one up and wraps, so a last pick of 2
		// and a roll of 2 give 0, and no line shows twice in a row.
		int random = UnityEngine.Random.Range( 0, 3 );
		if( random == m_last_character_idel_serif_number )
		{
			++random;
			if( random > 2 )
			{
				random = 0;
			}
		}
		m_last_character_idel_serif_number = random;
		Common.GoSetLabelText( m_mascot_serif.gameObject, 
			StaticTextLoader.GetCommonTextByKey ( "GachaDefaultSerif" + random ) );
	}

	/// <summary>
	/// セリフ変更（ボタン用）
	/// </summary>
	public void OnClickChangeSerif()
	{
		// Only in IDLE; this handler skips the popup and scene change checks.
		if( m_eState != eState.IDLE ) return;

		SoundUtil.PlaySE( SoundInfo.eSeId.TOWN_TAP_CHARA, false, 0f );
		ChangeIdelSerif();
	}
	
	/// <summary>
	/// ガチャの情報をセットする
	/// </summary>
	private void SetGachaInfo( GameClass.GachaInfo _gacha_info )
	{
		// ガチャ告知バナーをセットする
		if( _gacha_info.gacha_notices != null )
		{
			UICenterOnChild wrap_center_child = m_wrap_banner_parent.GetComponent<UICenterOnChild>();

			// Every banner is hidden and moved back under the scroll view, so only banners for
			// valid notices are attached again.
			foreach(var banner in m_banner_objects)		// 親を退避
			{
				banner.SetActive(false);
				banner.transform.parent = m_scroll_view.transform;
			}

			// The n-th usable notice takes the object named "Gacha" plus n in two digits; the
			// third becomes "Gacha03". A missing object skips the notice without advancing n.
			int banner_count = 0;
			for( int i = 0; i < _gacha_info.gacha_notices.Length; i++ )
			{
				// 無効データならば飛ばす
				if( _gacha_info.gacha_notices[i].gacha_master_id <= 0) continue;
				if( _gacha_info.gacha_notices[i].notice == null) continue;

				// バナーのオブジェクトがない物は飛ばす
				var imagePath = new UIContentsMaker.ImagePathData( _gacha_info.gacha_notices[i].notice.title_banner_path );
				if( !imagePath.canReadDataPath ) continue;

				GameObject banner = Array.Find( m_banner_objects,
					_object => _object.name == "Gacha" + (banner_count + 1).ToString( "D2" ) );
				if( banner == null ) continue;

				banner_count++;

				// Moved under the wrap content with its scale reset, so the carousel lays it out.
				banner.transform.parent = m_wrap_banner_parent.transform;
				banner.transform.localScale = Vector3.one;
				banner.gameObject.SetActive(true);
				
				// バナー
				BannerIllust thumbnail = banner.GetComponentInChildren<BannerIllust>();
				UIButton button = banner.GetComponentInChildren<UIButton>();
				thumbnail.Init( _gacha_info.gacha_notices[i].notice.title_banner_path, true );

				if( button != null )
					button.normalSprite = imagePath.spriteName;

				// Sorting, wrapping and recentering run after each added banner, so the order
				// follows the object names.
				m_wrap_banner_parent.SortAlphabetically();
				m_wrap_banner_parent.WrapContent();
				wrap_center_child.Recenter();

				if( button == null ) continue;
				// Every banner opens the same main gacha information.
				EventDelegate.Add( button.onClick, new EventDelegate( ShowGachaInfo ) );
			}
			// バナー（が複数かどうか）によりスクロール可能か変える
			m_scroll_view.movement = UIScrollView.Movement.Custom;
			// Horizontal scrolling is allowed only with more than one banner; with a single banner
			// the movement is zero.
			m_scroll_view.customMovement = m_wrap_banner_parent.transform.childCount > 1 ?
				Vector2.right
				: Vector2.zero;
		}

		// ガチャ中キャラ紹介の報をセットする
		m_gacha_character_introduction.SetData( _gacha_info.pickup_weapon_ids );
		
		Debug.Log(_gacha_info);
	}
	
	/// <summary>
	/// ガチャの詳細表示
	/// </summary>
	private void ShowGachaInfo()
	{
		if(PopupListManager.instance.isOpen || m_eState != eState.IDLE || scene.popupStack.Count != 0)
			return;
		
		if(GachaScenesManager.instance.sceneChange)
			return;
		
		SoundUtil.PlaySE_PositiveButton();
		// Always shows the main gacha, whichever banner was tapped.
		PopupListManager.instance.Open<PopupGachaInformation>( GachaScenesManager.instance.gachaInfo.main_gacha, null );
	}

	/// <summary>
	/// ガチャに紐づくキャラクター情報を変更する
	/// </summary>
	private IEnumerator ChangeGachaCharacter()
	{
		float time = 0f;

		// Counts frame time, so the wait lengthens while the game is paused or slow.
		while( time < PICKUP_CHARACTER_WAIT_TIME )
		{
			time += Time.deltaTime;
			yield return null;
		}

		m_animator.Play("ChangeChara");
		// Starts a new copy of itself so the swap repeats every six seconds.
		StartCoroutine( ChangeGachaCharacter() );
	}

	/// <summary>
	/// ガチャ実行
	/// </summary>
	private IEnumerator DrawGachaOneDelegate()
	{
		// Hidden first, and a frame later the draw effect takes over the screen.
		gameObject.SetActive(false);
		yield return null;
		GachaScenesManager.instance.gachaEffect.Ready();
	}
	
	/// <summary>
	/// チュートリアルガチャ実行
	/// </summary>
	private IEnumerator DrawTutorialGachaDelegate()
	{
		gameObject.SetActive(false);
		yield return null;
		GachaScenesManager.instance.gachaEffect.Ready();
	}
	
	/// <summary>
	/// キャラ変更
	/// </summary>
	public void ChangeCharacter()
	{
		// Forwards the swap to the introduction panel.
		m_gacha_character_introduction.ChangeCharacter();
	}

	/// <summary>
	/// １回引くボタンを押した時の処理
	/// </summary>
	public void OnDrawGacha1()
	{
		if( m_eState != eState.IDLE ) return;

		if(PopupListManager.instance.isOpen || scene.popupStack.Count != 0)
		   return;
		
		if(GachaScenesManager.instance.sceneChange)
			return;

		// Nothing happens when gacha info is missing.
		if( GachaScenesManager.instance.gachaInfo != null )
		{
			// チュートリアルガチャまだ引いていないので無料で引く
			if(!ServerCache.cacheGameData.tutorial.IsOnFlag(Tutorial.eFlags.GACHA))
			{
				SoundUtil.PlaySE( SoundInfo.eSeId.GACHA_PRESS_GACHA_BUTTON, false, 0f );
				// Setting DRAW_GACHA before the call blocks every gated handler until Ready sets
				// IDLE again.
				m_eState = eState.DRAW_GACHA;
				GachaScenesManager.instance.DrawTutorialGacha( DrawTutorialGachaDelegate(), false );
			}
			// ガチャ１回を引ける
			else if( GachaScenesManager.instance.gachaInfo.once_gacha_price <= ServerCache.cacheUserData.jewel )
			{
				SoundUtil.PlaySE( SoundInfo.eSeId.GACHA_PRESS_GACHA_BUTTON, false, 0f );
				m_eState = eState.DRAW_GACHA;
				GachaScenesManager.instance.DrawGachaOne( DrawGachaOneDelegate(), false );
			}
			// ガチャ１回を引けない
			else
			{
				// On this path the state stays IDLE and the not-enough popup opens.
				SoundUtil.PlaySE_PositiveButton();
				GachaScenesManager.instance.OpenNotEnoughPopup();
			}
		}
	}

	/// <summary>
	/// 情報ボタンを押した時の処理
	/// </summary>
	public void OnClickGachaInfo()
	{
		if(PopupListManager.instance.isOpen || m_eState != eState.IDLE || scene.popupStack.Count != 0)
		   return;
		
		if(GachaScenesManager.instance.sceneChange)
			return;
		
		SoundUtil.PlaySE_PositiveButton();
		PopupListManager.instance.Open<PopupGachaInformation>( GachaScenesManager.instance.gachaInfo.main_gacha, null );
	}

	/// <summary>
	/// 特定商取引法を表示する
	/// </summary>
	public void OpenCompliancePop()
	{
		if(PopupListManager.instance.isOpen || scene.popupStack.Count != 0 || m_eState != eState.IDLE)
		   return;

		SoundUtil.PlaySE_PositiveButton();
		// If the popup prefab fails to load, the handler returns quietly; otherwise the popup is
		// filled, opened and registered with the popup list.
		PopupHelpTextList help_text_list = ResourceManager.LoadToLocal<PopupHelpTextList>("Popup/PopupHelpTextList");
		if(help_text_list == null)return;
		help_text_list.SetData(PopupHelp.eCOMPLIANCE.TOKUSHOU_HOU);
		help_text_list.Open();
		PopupListManager.instance.Add(help_text_list);
	}
	

	/// <summary>
	/// ガチャヘルプ表示
	/// </summary>
	public void OnClickGachaHelp()
	{
		if(PopupListManager.instance.isOpen || m_eState != eState.IDLE || scene.popupStack.Count != 0)
			return;

		if(GachaScenesManager.instance.sceneChange)
			return;

		SoundUtil.PlaySE_PositiveButton();
		// The help address comes from the system text table under "Gacha_Help_URL".
		PopupListManager.instance.Open<PopupExternalConnect>( StaticTextLoader.GetSystemTextByKey( "Gacha_Help_URL" ), null );
	}

	/// <summary>
	/// ログインボーナス状態に遷移する
	/// </summary>
	public bool StateToLoginBonusDraw()
	{
		// Returns whether the state switched, so the caller learns if the bonus draw may start.
		if(PopupListManager.instance.isOpen || m_eState != eState.IDLE || scene.popupStack.Count != 0)
			return false;

		if(GachaScenesManager.instance.sceneChange)
			return false;

		m_eState = eState.DRAW_LOGIN_BONUS;
		return true;
	}
	public void Update()
	{
		BunnerScrollUpdate();
	}
	
	/// <summary>
	/// バナーを３秒ごとに動かす
	/// </summary>
	public void BunnerScrollUpdate()
	{
		// With one banner or none there is nothing to rotate.
		if(m_center_on_child.transform.childCount <= 1)
			return;

		if(m_scroll_view.isDragging)
		{
			// Dragging restarts the timer, so the automatic move waits three seconds after the
			// last drag.
			m_bunner_time = Time.time;
			return;
		}
		
		if(Time.time - m_bunner_time < 3f)
			return;
		
		// Moves to the next sibling and wraps. With three banners, index 1 goes to 2 and index 2
		// goes to 0. With nothing centered the index starts at 0 and becomes 1.
		int child_index = m_center_on_child.centeredObject == null
			? 0
			: m_center_on_child.centeredObject.transform.GetSiblingIndex();
		if(child_index >= m_center_on_child.transform.childCount - 1)
		{
			child_index = 0;
		}
		else
		{
			child_index++;
		}
		
		m_scroll_view.Scroll(1.0f);
		m_center_on_child.CenterOn(m_center_on_child.transform.GetChild(child_index));
		// The timer restarts after each move, so moves happen at three-second intervals.
		m_bunner_time = Time.time;
	}
	
	/// <summary>
	/// ロゴ枠から進行します
	/// </summary>
	public void DisplayUnitStatus()
	{
		if(PopupListManager.instance.isOpen || m_eState != eState.IDLE || scene.popupStack.Count != 0)
			return;
		
		if(GachaScenesManager.instance.sceneChange)
			return;
		
		SoundUtil.PlaySE_PositiveButton();
		// Shows hero info for the unit the introduction panel is currently displaying, looked up
		// by weapon id.
		PopupListManager.instance.Open<PopupHeroInfo>( 
			new PopupHeroInfo.ViewData( 
				PopupHeroInfo.ViewData.Mode.DefaultParams , 
				PopupHeroInfo.ViewData.UseMode.WeaponID , 
				m_gacha_character_introduction.GetDisplayUnitId() , 
				default(int) , 
				null ) , null );
	}
}
