/*
 * Adds long-press detection to an icon button. After 0.17 s of holding in unscaled time, it spawns
 * a particle indicator under the camera tagged "TapEffect" at the icon's screen position and
 * advances its particles by hand each frame. After 0.4 s it runs the registered event once per
 * press. Releasing the button resets both timers and removes the indicator. Nothing happens until
 * SetLongPressEvent registers an event and the basic tutorial is finished, and the button's click
 * handling is left alone.
 */
using UnityEngine;

public class IconBaseLongTapEvent : MonoBehaviour
{
    /// <summary>
    /// Counted in unscaled seconds from when the button enters the Pressed state.
    /// </summary>
    private const float LONG_PRESS_TIME = 0.4f; 			/// 何秒でロングタップと判定するか
    private const float LONG_PRESS_DETECT_TIME = 0.17f;     /// ロングタップ判定を出し始める時間

    //ロングタッチイベント
    EventDelegate           m_long_press_event; /// 長押し

    Transform               m_tap_effect_trans; /// タップエフェクト用トランスフォーム

    GameObject              m_long_press_obj;   /// 長押しエフェクト

    Camera                  m_tap_camera;       /// タップエフェクトを表示しているカメラ
    Camera                  m_icon_camera;      /// アイコンを表示しているカメラ

    UIButton                m_button;           /// UIButton

    float                   m_long_press_timer                = LONG_PRESS_TIME;
    float                   m_long_press_detect_timer         = LONG_PRESS_DETECT_TIME;
    /// <summary>
    /// Set false after the event fires, so holding longer does not repeat it; restored on release.
    /// </summary>
    bool                    m_long_press_active               = true;

    GameObject              m_current_effect                  = null;
    ParticleSystem[]        m_particles                       = null;

    /// <summary>
    /// 初期化処理
    /// </summary>
    public void Start()
    {
        // アタッチしてるカメラ限定でTapEffectTransを探すように変更
        m_tap_effect_trans = GameObject.FindWithTag("TapEffect").transform;
        // The tagged object must also carry the camera that renders the indicator.
        m_tap_camera = m_tap_effect_trans.GetComponent<Camera>();

        // ロングタップエフェクトロード
        m_long_press_obj = Resources.Load<GameObject>("Ui/CommonIndicator/Prefab/Eff_UI_LongTap");

        // カメラ取得
        m_icon_camera = transform.GetComponentInParent<Camera>();

        // ボタン取得
        m_button = transform.GetComponentsInChildren<UIButton>(true)[0];
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    public void Update()
    {
        // 基本チュートリアル終了までは長押し無効
        if (!UITutorialManager.IsFinishBasicTutorial())
        {
            // Before the basic tutorial is finished, the timers are neither advanced nor reset.
            return;
        }

        // 長押し機能
        float deltaTime = Time.unscaledDeltaTime;

        // With no registered event or no button found, nothing is timed.
        if (m_long_press_event != null && m_button != null)
        {
            if (m_button.state == UIButtonColor.State.Pressed)
            {
                // 何秒間か長押ししたら演出の表示開始
                m_long_press_detect_timer -= deltaTime;
                // Example: a 0.25 s hold passes 0.17 s and shows the indicator but stays below 0.4
                // s, so releasing fires nothing.
                if (m_long_press_detect_timer < 0f)
                {
                    // まだ処理が実施されていなければ
                    if (m_current_effect == null)
                    {
                        if (m_tap_effect_trans != null)
                        {
                            if (m_long_press_obj == null)
                            {
                                // Loads again if the load in Start returned nothing.
                                m_long_press_obj = Resources.Load<GameObject>("Ui/CommonIndicator/Prefab/Eff_UI_LongTap");
                                Debug.Log("Load prefab " + m_long_press_obj);
                            }

                            // On this frame the indicator is only created and placed; its
                            // particles start stepping on the next frame.
                            m_current_effect = GL3UIUtility.CreateInstance(m_long_press_obj, m_tap_effect_trans.transform, null);

                            // イベントを受けるアイコンから瞬間のポジションを求め、エフェクトを発動するカメラにその位置を詰める
                            Vector3 iconPosToTexturePosition = m_tap_camera.ViewportToWorldPoint(m_icon_camera.WorldToViewportPoint(this.transform.position));

                            // Zポジションはパーティクルカメラからの距離
                            m_current_effect.transform.position = new Vector3(iconPosToTexturePosition.x, iconPosToTexturePosition.y, m_current_effect.transform.position.z);

                            // 再生に使用するパーティクルシステムを配列で保持
                            m_particles = m_current_effect.GetComponentsInChildren<ParticleSystem>(true);
                        }
                    }
                    else
                    {
                        // パーティクルをシミュレートし更新
                        foreach (var value in m_particles)
                        {
                            // Steps the particles and their children by unscaled time without
                            // restarting them, so they play even while the game is paused.
                            value.Simulate(deltaTime, true, false);
                        }
                    }
                }

                m_long_press_timer -= deltaTime;
                // Fires once per press, when the hold passes 0.4 s.
                if (m_long_press_timer < 0f && m_long_press_active)
                {
                    LongPress();    // イベント発動
                    m_long_press_active = false;    // イベント発動を使用不可に
                }
            }
            else
            {
                // リセット
                m_long_press_timer = LONG_PRESS_TIME;
                // Both timers restart, so the next press is measured from zero.
                m_long_press_detect_timer = LONG_PRESS_DETECT_TIME;
                m_long_press_active = true;

                // インジケータが残っている場合は消す
                if (m_current_effect != null)
                {
                    // Nulling the field lets the next press create a fresh indicator.
                    Destroy(m_current_effect);
                    m_current_effect = null;
                }
            }
        }
    }

    /// <summary>
    /// 無効化・破棄時にインジケータを消す
    /// </summary>
    private void OnDisable()
    {
        if (m_current_effect != null)
        {
            // Keeps an indicator from staying on screen if the icon is disabled in the middle of a
            // press.
            Destroy(m_current_effect);
            m_current_effect = null;
        }
    }

    private void OnLongPress()
    {

    }

    /// <summary>
    /// ロングタップイベント発行
    /// </summary>
    private void LongPress()
    {
        if (m_long_press_event != null)
        {
            m_long_press_event.Execute();
        }
    }

    /// <summary>
    /// ロングタップのイベント登録
    /// </summary>
    public void SetLongPressEvent(EventDelegate _event)
    {
        // Replaces any earlier event; passing null switches detection off.
        m_long_press_event = _event;
    }
}
