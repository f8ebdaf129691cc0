/*
 * Base for UI scene managers that drives a small load state machine from Update. Start clears the
 * loaded flag and enters LOAD. Load waits for the global object's standby flag. LoadWait shows the
 * common header, marks the scene loaded and enters STANDBY. InitFooterEvent links the footer
 * menu's open and close buttons to Animator states on a given scene-button object. The back-button
 * override returns false in every state.
 */
#region Usings

using System.Collections;
using System.Collections.Generic;

using UnityEngine;

#endregion Usings

/// <summary>
/// UIシーン クラス.
/// </summary>
public abstract class AbstractUIManager : SceneRootManagerBase
{
	#region Defines

#endregion Defines

	#region Fields & Properties

	/// <summary>
	/// 状態.
	/// </summary>
	protected eState m_state;

	/// <summary>
	/// シーン切り替え可能判定.
	/// </summary>
	protected bool m_scene_change;

	/// <summary>
	/// ロード済み.
	/// </summary>
	bool m_is_loaded = false;

	/// <summary>
	/// Setting true first sends OnAnnounceLoaded to this GameObject, so receivers still read false
	/// while handling it. With the default SendMessage options, Unity logs an error if no component
	/// handles the message.
	/// </summary>
	public bool isLoaded
	{
		get { return m_is_loaded; }
		set
		{
			// ロード完了を通知
			if( value == true )
			{
				this.SendMessage("OnAnnounceLoaded");
			}
			m_is_loaded = value;
		}
	}

	/// <summary>
	/// シーン切り替え可能かどうか.
	/// </summary>
	public bool canSceneChange
	{
		// Within this class only SceneChange sets the flag, and nothing here clears it.
		get{ return m_scene_change; }
	}

#endregion Fields & Properties

	#region Event

	/// <summary>
	/// 開始時処理.
	/// </summary>
	protected virtual void Start()
	{
		// Assigning false sends no message. The state then starts at LOAD, so Update polls Load
		// every frame.
		isLoaded = false;
		
		// ロード.
		m_state		= eState.LOAD;
	}

	/// <summary>
	/// 更新時処理.
	/// </summary>
	protected virtual void Update()
	{
		// 状態別の更新処理.
		switch( m_state )
		{
		// STANDBY has no case, so Update does nothing here once loading ends.
		case eState.LOAD:		Load();				break;
		case eState.LOAD_WAIT:	LoadWait();			break;
		}
	}

	/// <summary>
	/// ロード.
	/// </summary>
	protected virtual void Load()
	{
		// Stays in LOAD and retries on the next frame until standby is reported.
		if( GlobalObject.Instance.isStandby == false ) return;

		m_state		= eState.LOAD_WAIT;
	}

	/// <summary>
	/// ロード終了待ち.
	/// </summary>
	protected virtual void LoadWait()
	{

		// 汎用ヘッダーの表示
	    HeaderMenuController.instance.SetActive(true);

		// ロード後.
		isLoaded	= true;
		// LOAD_WAIT lasts one frame: the header is shown and the state moves on at once.
		m_state 	= eState.STANDBY;


	}

	/// <summary>
	/// シーン切り替え.
	/// </summary>
	public virtual IEnumerator SceneChange()
	{
		// Only marks that the scene may change. The coroutine yields once and ends.
		m_scene_change	= true;
		yield return 0;
	}
	#endregion Event

	#region Other

	/// <summary>
	/// シーン切り替え完了.
	/// </summary>
	void OnSceneChanged()
	{
	}

	/// <summary>
	/// フッターメニューの切替アニメーションをイベントに追加
	/// </summary>
	/// <param name="_scene_buttons">シーンボタンのPrefab</param>
	protected void InitFooterEvent( GameObject _scene_buttons )
	{
		// シーンボタンのAnimator判定
		Animator animator = _scene_buttons.GetComponent<Animator>();

		// Without an Animator on the scene buttons, no footer events are added.
		if( animator == null )
		{
			return;
		}

		// 開閉ボタンの取得
		UIButton open_button	= NullcheckGetComponent<UIButton>( SceneManager.Search().transform.FindChild( "UIRoot/Camera(19)CommonUi/Panel(90)CommonUi/Footer/Menu/Open" ) );
		UIButton close_button	= NullcheckGetComponent<UIButton>( SceneManager.Search().transform.FindChild( "UIRoot/Camera(19)CommonUi/Panel(90)CommonUi/Footer/Menu/MenuBoard/Close" ) );
		
		// 無効なイベントの除去
		if( open_button != null ) { RemoveNoValidEvents( open_button ); }
		// Invalid or null delegates are pruned before new ones are added.
		if( close_button != null ) { RemoveNoValidEvents( close_button ); }

		// 生成したボタンの動作を追加
		if( open_button != null )
		{
			// The delegate finds PlayAnim by name and passes two preset arguments: the Animator
			// and the state name "Open".
			EventDelegate event_delegate	= new EventDelegate( this, "PlayAnim" );
			event_delegate.parameters[0]	= new EventDelegate.Parameter( animator );
			event_delegate.parameters[1]	= new EventDelegate.Parameter( "Open" );
			open_button.onClick.Add( event_delegate );
		}

		if( close_button != null )
		{
			EventDelegate event_delegate	= new EventDelegate( this, "PlayAnim" );
			event_delegate.parameters[0]	= new EventDelegate.Parameter( animator );
			event_delegate.parameters[1]	= new EventDelegate.Parameter( "Close" );
			close_button.onClick.Add( event_delegate );
		}
	}

	/// <summary>
	/// Animatorイベント
	/// </summary>
	/// <param name="_animator">フッターメニューのAnimator</param>
	/// <param name="_state">切り替えるステート</param>
	void PlayAnim( Animator _animator, string _state )
	{
		// The == check is also true for an Animator destroyed after the delegate was built.
		if( _animator == null )
		{
			return;
		}

		_animator.Play( _state );
	}

#endregion Other

	#region Subclass

	/// <summary>
	/// 状態.
	/// </summary>
	protected enum eState
	{
		LOAD,		// ロード
		LOAD_WAIT,	// ロード完了
		STANDBY		// 各シーンの準備完了
	}

	/// <summary>
	/// Nullcheck Component取得.
	/// </summary>
	private T NullcheckGetComponent<T>( Transform _transform )
	{
		if(
			_transform == null
		)
		{
			// For component types default(T) is null, which the callers check.
			return default(T);
		}

		return _transform.GetComponent<T>();
	}

	/// <summary>
	/// ボタンに登録されているデリゲートがNULLではないか確認する.
	/// </summary>
	private void RemoveNoValidEvents( UIButton _button )
	{
		if( _button == null )
		{
			return;
		}

		// FindAll builds a new list, which replaces the old onClick list.
		_button.onClick = _button.onClick.FindAll( _click_event => _click_event != null && _click_event.isValid );
	}

	/// <summary>
	/// バックボタンの挙動を変えたいシーンはこちらを継承
	/// </summary>
	public override bool OnPushBackButton()
	{
		// ロード中ならスルー.
		if( m_state != eState.STANDBY ) return false;

		// フェード中ならスルー.
		if(
			BlinderPanel.instance != null &&
			BlinderPanel.instance.IsFade()
		) return false;

		// 画面遷移するのでNGで返します.
		return false;
	}

#endregion Subclass
}
