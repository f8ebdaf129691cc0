/*
 * Controls the battle speed button. A short click toggles the camera's speed-up and swaps the
 * on/off sprites. Holding the button for LONG_PRESS_MINIMUM seconds switches to a separate
 * speed-up mode that lasts until release or drag-out. The hold is timed with unscaled delta time,
 * so the 0.3 second threshold stays in real seconds whatever the time scale is.
 */
using UnityEngine;

// バトル倍速ボタン
public class ButtonSpeed : GMonoBehaviour
{
	private const float	LONG_PRESS_MINIMUM	= 0.3f;	// 長押し判定
	
	/// <summary>
    /// ボタン押下時のbool
    /// </summary>
	private bool	m_toggle		= false;
	private bool	m_pressed		= false;
	private bool	m_long_pressed	= false;
	private float	m_long_press_timer;
	
    /// <summary>
    /// ボタン切り替え時のスプライトのゲームオブジェクト
    /// </summary>
    public GameObject m_sprite_on;
    public GameObject m_sprite_off;
	
    /// <summary>
    /// キャッシュクラス。カメラを検索しデータを取得/書き換えするためのクラス
    /// </summary>
    private CacheComponent<BattleCamera> m_battle_camera = new CacheComponent<BattleCamera>( "MainCamera", FindType.WithTag );
	
    private void Update()
	{
		// 長押し
		if( m_pressed && !m_long_pressed && m_long_press_timer > 0 )
		{
			m_long_press_timer -= Time.unscaledDeltaTime;
			if( m_long_press_timer <= 0 )
			{
				LongPress( true );
			}
		}
	}
	
	// ボタンが押された時
	public void OnClick()
    {
		// 長押し中は反応しない
		if( m_long_pressed )
		{
			// The click that ends a long press only leaves long mode and does not flip m_toggle.
			LongPress( false );
		}
        else
        {
            m_toggle = !m_toggle;
            m_battle_camera.Cache.SpeedUpToggle( m_toggle );

            if( m_toggle )
            {
                m_sprite_on.SetActive( true );
                m_sprite_off.SetActive( false );
            }
            else
            {
                m_sprite_on.SetActive( false );
                m_sprite_off.SetActive( true );
            }
        }
    }
    
    /// <summary>
    /// ゲーム開始時のクリア
    /// </summary>
    public void Clear()
    {
        m_toggle = false;
        m_sprite_on.SetActive( false );
        m_sprite_off.SetActive( true );
    }
	
	/// <summary>
	/// Each press restarts the 0.3 second countdown; releasing ends long mode if it is active.
	/// </summary>
	private void OnPress( bool on )
	{
		m_pressed = on;
		if( on )
		{
			m_long_press_timer = LONG_PRESS_MINIMUM;
		}else if( m_long_pressed )
		{
			LongPress( false );
		}
	}
	
	private void OnDragOut()
	{
		if( m_long_pressed )
		{
			LongPress( false );
		}
	}
	
	private void LongPress( bool on )
	{
		m_long_pressed = on;
		if( on )
		{
			// Entering long mode clears the toggle and the camera's speed-up but leaves the
			// sprites as they are; they are reset to off when long mode ends.
			m_toggle = false;
			m_battle_camera.Cache.SpeedUpToggle( false );
		}
		else
		{
			m_sprite_on.SetActive( false );
			m_sprite_off.SetActive( true );
		}
		
		// SpeedUpMode follows the long press state in both directions, on at fire and off at
		// release, click or drag-out.
		m_battle_camera.Cache.SpeedUpMode( on );
	}
}
