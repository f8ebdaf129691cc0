/*
 * Popup for a first-clear reward that plays a sound when loading finishes and animates an icon
 * flying to a header counter that then counts up. The animation is an iterator stepped once per
 * frame from Update, not a Unity coroutine, and OK and the back key are ignored while it runs.
 * StartResultOrb creates that iterator, and the routine waits until the popup state reaches
 * OPEN_DONE before it shows anything. Closing asks HeaderMenuController to move a fixed count,
 * starting from the close button's transform.
 */
using UnityEngine;
using System.Collections;

public class PopupBattleFirstClearItem : PopupController
{
	[SerializeField]
	UILabel					m_shiori_count;

	[SerializeField]
	UIButton				m_button_close = null;
	
	[SerializeField]
	Animator m_anim_header = null;

	[SerializeField]
	UILabel m_label_bookmark_num = null;


	/// <summary>
	/// 左にとんできた時は+mになる.
	/// </summary>
	[SerializeField]
	UILabel m_label_bookmark_add_num = null;

	[SerializeField]
	Transform	m_icon_move_target = null;

	[SerializeField]
	Transform	m_icon = null;



	/// <summary>
	/// Iterator advanced by hand in Update; non-null means the fly animation is still running.
	/// </summary>
	IEnumerator m_routine = null;
	int m_display_bookmark_num = 0;


	const int ADD_ORB_NUM = 1;
	/// <summary>
	/// Amount shown on the label and added by the animation; it starts at 1 and is replaced in the
	/// tutorial case below.
	/// </summary>
	int add_orb_num = 1;

	protected override void Load()
	{
		if (m_shiori_count) { 
			m_shiori_count.text = ADD_ORB_NUM.ToString (); 
		}

		//新手引导时修正。
		if(!UITutorialManager.IsFinishBasicTutorial() && BattleTutorialManager.activeTutorialController == null) {
			// Here the label shows the player's whole cached jewel count, and StartResultOrb then
			// starts the counter at jewel minus jewel, which is 0.
			add_orb_num = ServerCache.cacheUserData.jewel;
			m_shiori_count.text = add_orb_num.ToString();
		}
			
		m_anim_header.gameObject.SetActive(false);
	}

	protected override bool IsFinishLoad()
	{
		// The base result is discarded, so this always reports finished and plays the reward sound
		// each time it is called.
		base.IsFinishLoad();

		SoundUtil.PlaySE(SoundInfo.eSeId.BATTLE_FIRST_REWARD);

		return true;
	}

	//--------------------------------------------------
	//
	//--------------------------------------------------
	public void OnPressOK()
	{
		// Ignore OK until the fly animation has finished.
		if ( m_routine != null ) { return; }

		SoundUtil.PlaySE_PositiveButton ();
		Close ( false );

		if ( m_button_close != null )
		{
			// The header receives the constant ADD_ORB_NUM together with the close button's
			// transform as the start point.
			HeaderMenuController.instance.StackMoveOrb ( m_button_close.transform, Vector2.zero, ADD_ORB_NUM );
		}
	}

	public override bool OnPushBackButton()
	{
		if( !IsOpened() ) { return false; }
		if ( m_routine != null ) { return false; }

        SoundUtil.PlaySE_PositiveButton();
		Close ( false );
		
		if ( m_button_close != null )
		{
			HeaderMenuController.instance.StackMoveOrb ( m_button_close.transform, Vector2.zero, ADD_ORB_NUM );
		}

		return true;
	}
	
	//---------------------------------------------------
	// unity
	//---------------------------------------------------
	/// <summary>
	/// 
	/// </summary>
	public override void Update()
	{
		base.Update();

		if ( m_routine != null )
		{
			// MoveNext runs the routine up to its next yield; once it returns false the routine is
			// over, and OK and the back key work again.
			if ( !m_routine.MoveNext() )
			{
				m_routine = null;
			}
		}
	}

	public void StartResultOrb()
	{
		m_routine = RoutineMove();

		// Counter starts at the value before the reward. For example, 10 cached jewels with
		// add_orb_num 1 gives 9, which becomes 10 when the icon arrives.
		m_display_bookmark_num = ServerCache.cacheUserData.jewel - add_orb_num;
	}
	
	/// <summary>
	/// 
	/// </summary>
	/// <returns></returns>
	IEnumerator RoutineMove()
	{
		// 開くの待つ場所
		while ( state != eState.OPEN_DONE )
		{
			// Waits one frame at a time until the popup has finished opening.
			yield return null;
		}

		// SE
		SoundUtil.PlaySE ( SoundInfo.eSeId.UI_SHIORI_FLY );

		// コンポーネントの初期化
		m_anim_header.gameObject.SetActive ( true );
		m_label_bookmark_num.text = m_display_bookmark_num.ToString();

		// 開くてなんのアニメーション情報もないからヘッダーの開くだけ。
		m_anim_header.Play("Open");


		//-------------------------------------------------------------------------
		float time = 0.2f;
		// Clicks in every phase set skip, but only the final one-second wait acts on it.
		bool	skip = false;

		while ( 0 < time ) 
		{
			if (Input.GetMouseButtonDown(0))
			{
				skip = true;
			}
			
			time -= Time.deltaTime;
			yield return null;
		}

		//-------------------------------------------------------------------------
		time = 0.0f;
		{
			float move_time = 0.2f;

			m_icon.gameObject.SetActive( true );
			// The start point is captured once, while the target position is read again each
			// frame, so the icon follows a moving target.
			Vector3 from = m_icon.position;

			// 移動
			while( time < move_time )
			{
				if (Input.GetMouseButtonDown(0))
				{
					skip = true;
				}
				time += Time.deltaTime;
				// タイム
				float t = Mathf.Clamp01( time / move_time );
				// 座標
				Vector3 to = m_icon_move_target.position;
				Vector3 pos = Vector3.Lerp( from, to, t );

				// 反映
				m_icon.position = pos;

				yield return null;
			}

			SoundUtil.PlaySE ( SoundInfo.eSeId.UI_SHIORI_ARRIVE );
			// The counter steps up only when the icon arrives, for example from 9 to 10.
			m_display_bookmark_num = m_display_bookmark_num + add_orb_num;
			m_label_bookmark_num.text = m_display_bookmark_num.ToString();
			m_label_bookmark_add_num.text = "+" + add_orb_num;

			// カウントアップ
			m_anim_header.Play ( "CountUp",0 , 0 );

			// 消して
			{
				float	scale_time = 0.05f;

				time = scale_time;

				// スケール
				while( 0 < time )
				{
					if (Input.GetMouseButtonDown(0))
					{
						skip = true;
					}
					time -= Time.deltaTime;
					// タイム
					float t = Mathf.Clamp01( time / scale_time );
					// Shrinks the icon from full size to zero over 0.05 s as time counts down.
					Vector3 scale = Vector3.one * t;
					// 反映
					m_icon.localScale = scale;

					yield return null;
				}

				m_icon.gameObject.SetActive( false );
			}
		}



		//-------------------------------------------------------------------------
		time = 0.5f;
		while ( 0 < time ) 
		{
			if (Input.GetMouseButtonDown(0))
			{
				skip = true;
			}
			time -= Time.deltaTime;
			yield return null;
		}
		
		//-------------------------------------------------------------------------
		time = 1.0f;
		while ( 0 < time ) 
		{
			if (Input.GetMouseButtonDown(0))
			{
				skip = true;
			}
			// A click sets time to 0, so the loop ends after this frame's yield instead of waiting
			// out the full second.
			if(skip) { time = 0.0f; }

			time -= Time.deltaTime;
			yield return null;
		}

		//-------------------------------------------------------------------------
		// 閉じる。
		// 閉じるアニメのみ。
		m_anim_header.Play("Close");

		// One last frame after the close animation starts; then MoveNext returns false and Update
		// clears m_routine.
		yield return null;
	}

}
