/*
 * Base for icon components that draw a sprite from an atlas, route clicks through a short-press
 * wrapper and detect long presses on their button. While the button stays pressed, Update counts
 * down unscaled time. After 0.17 s it spawns a particle indicator under the "TapEffect" camera at
 * the icon's screen position and steps its particles by hand. After 0.4 s it fires the long-press
 * event once and blocks the short-press event until release. Static Create methods instantiate
 * icon prefabs under a parent or pick a concrete icon type for an asset kind, and SetIcon records
 * an asset bundle that Dispose later unloads.
 */
using UnityEngine;

abstract public class IconBase : GMonoBehaviour
{
    private const float LONG_PRESS_TIME = 0.4f; 			/// 何秒でロングタップと判定するか
    private const float LONG_PRESS_DETECT_TIME = 0.17f;     /// ロングタップ判定を出し始める時間

    protected const string ITEM_ATLAS_AB_PATH = "IconItem/NAtlas";

    #region フィールド変数
    //----------------------------------------
    [SerializeField] private UISprite   m_icon_sprite;          // アイコン表示用

    /// <summary>
    /// Recorded by the bundle SetIcon so that Dispose can unload the same atlas; if either string
    /// is empty, nothing is unloaded.
    /// </summary>
    private string                      m_ab_path;              // AssetBunbleのパス
    private string                      m_ab_name;              // AssetBunbleの名前

    //ロングタッチイベント
    EventDelegate m_long_press_event;      // 長押しイベント
    /// <summary>
    /// Run by ShortPress, which is the handler added to the button's onClick.
    /// </summary>
    EventDelegate m_short_press_event; 		// ボタンイベント

    /// <summary>
    /// Each expansion event runs just before its main event, and only when it is valid.
    /// </summary>
    EventDelegate m_long_press_expansion;	// 長押しボタン拡張イベント
    EventDelegate m_short_press_expansion;	// ボタン拡張イベント

	Transform m_tap_effect_trans;			/// タップエフェクト用トランスフォーム

	GameObject m_long_press_obj;			/// 長押しエフェクト

	Camera m_tap_camera;					/// タップエフェクトを表示しているカメラ
	Camera m_icon_camera;					/// アイコンを表示しているカメラ

	UIButton m_button;						/// UIButton

    /// <summary>
    /// Time left before the long press fires; it goes back to LONG_PRESS_TIME whenever the button
    /// is not pressed.
    /// </summary>
    float m_long_press_timer                = LONG_PRESS_TIME;
    float m_long_press_detect_timer         = LONG_PRESS_DETECT_TIME;
    /// <summary>
    /// Cleared once the long press fires and set again on release; while it is cleared, ShortPress
    /// ignores clicks.
    /// </summary>
    bool m_long_press_active                = true;

    /// <summary>
    /// The indicator for the current press. Null means none is shown, which is also the condition
    /// for creating one.
    /// </summary>
    GameObject m_current_effect             = null;
    /// <summary>
    /// Kept after the indicator is destroyed; Dispose and OnDestroy destroy these components.
    /// </summary>
    ParticleSystem[] m_particles            = null;
    //----------------------------------------
    #endregion

    #region プロパティ
    //----------------------------------------
    // バトンコライダー
    public bool buttonCollider
    {
        set
        {
            // Expects a BoxCollider on this same GameObject; toggling it turns hit detection on or
            // off.
            base.gameObject.GetComponent<BoxCollider>().enabled = value;
        }
    }
    //----------------------------------------
    #endregion

    /// <summary>
    /// 初期化処理
    /// </summary>
    public void Start()
    {
        // アタッチしてるカメラ限定でTapEffectTransを探すように変更
        m_tap_effect_trans = GameObject.FindWithTag("TapEffect").transform;
		// The object tagged "TapEffect" must also carry the camera that renders the indicator.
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

        // Without a registered long-press event or a found button, the whole mechanism stays idle.
        if( m_long_press_event != null && m_button != null )
        {
            // Example: holding for 0.3 s shows the indicator from 0.17 s. Releasing then destroys
            // it and resets both timers, so no long press fires.
            if ( m_button.state == UIButtonColor.State.Pressed )
            {
                // Unscaled time keeps the countdown running while Time.timeScale is zero.
                m_long_press_detect_timer -= deltaTime;
                if ( m_long_press_detect_timer < 0f )
                {
                    // まだ処理が実施されていなければ
                    if (m_current_effect == null )
                    {
                        if (m_tap_effect_trans != null)
                        {
                            if (m_long_press_obj == null)
                            {
                                // Loads again here if the load in Start returned nothing.
                                m_long_press_obj = Resources.Load<GameObject>("Ui/CommonIndicator/Prefab/Eff_UI_LongTap");
                            }

                            // On this first frame the indicator is only created and placed; its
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
                        foreach(var value in m_particles )
                        {
                            // Advances these particles and their children by this frame's unscaled
                            // time without restarting them, so they play even while the game is
                            // paused.
                            value.Simulate(deltaTime, true, false);
                        }
                    }

                }

                m_long_press_timer -= deltaTime;
                // The long press uses its own 0.4 s timer, and m_long_press_active limits it to
                // once per press.
                if ( m_long_press_timer < 0 && m_long_press_active )
                {
                    LongPress();    // イベント発動
                    // Stays false until release, which also drops a click that ShortPress receives
                    // before the reset.
                    m_long_press_active = false;    // イベント発動を使用不可に
                }
            }
            else
            {
                // リセット
                m_long_press_timer          = LONG_PRESS_TIME;
                // Both timers restart, so each press is measured from zero.
                m_long_press_detect_timer   = LONG_PRESS_DETECT_TIME;
                m_long_press_active         = true;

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

    #region アイコン表示
    //----------------------------------------
    /// <summary>
    /// AssetBunble指定でアイコン表示
    /// </summary>
    protected void SetIcon(string _ab_path, string _ab_name, string _sprite_name = "")
    {
        m_ab_path = _ab_path;
        m_ab_name = _ab_name;

        // Path and name are stored even when no atlas is found, so Dispose still attempts to
        // unload them.
        UIAtlas atlas_data = ResourceABLoadList.GetLoadObject<UIAtlas>( _ab_path, _ab_name );
        if ( atlas_data != null && m_icon_sprite != null)
        {
            m_icon_sprite.atlas = atlas_data;
            // Example: SetIcon(path, "abc") uses sprite "abc", while SetIcon(path, "abc", "def")
            // uses "def".
            m_icon_sprite.spriteName = string.IsNullOrEmpty(_sprite_name) ? _ab_name : _sprite_name;
        }
    }

    /// <summary>
    /// UIAtrasAssetBunbleつかうよ
    /// </summary>
    protected void SetIcon(string _sprite_name, UIAtlas _atlas_data = null )
    {
        // With a null atlas, the sprite is left untouched.
        if ( _atlas_data != null && m_icon_sprite != null)
        {
            m_icon_sprite.atlas = _atlas_data;
            m_icon_sprite.spriteName = _sprite_name;
        }
    }
    //----------------------------------------
    #endregion

    /// <summary>
    /// リソースの解放処理
    /// </summary>
    public void Dispose()
    {
        if( !string.IsNullOrEmpty(m_ab_path) && !string.IsNullOrEmpty(m_ab_name) )
        {
            // Unloads only when both strings were recorded by SetIcon.
            ResourceABLoadList.UnloadObject(m_ab_path, m_ab_name);
        }

        if( m_particles != null )
        {
            foreach( var value in m_particles )
            {
                // Destroys the ParticleSystem components, not the indicator GameObject.
                Destroy(value);
            }
        }
    }

	// アイコンの表示切替
	public void SetActiveIcon( bool _flag ) {
		// Toggles only the sprite's GameObject; the button and collider keep their state.
		m_icon_sprite.gameObject.SetActive( _flag );
	}

    #region ロングタップ操作
    //----------------------------------------
    /// <summary>
    /// ボタンイベントをセットする
    /// </summary>
    public void SetButtonEvent(MonoBehaviour _target, string _method, object _param = null)
    {
        // The method is resolved by name on _target.
        EventDelegate delegate_method = new EventDelegate( _target, _method );

        if (_param != null)
        {
            // The given value fills the delegate's first parameter slot.
            delegate_method.parameters[0] = new EventDelegate.Parameter(_param);
        }

        SetButtonEvent(delegate_method);
    }

    public void  SetButtonEvent( EventDelegate _button_event )
    {
        // イベント登録
        m_short_press_event             = _button_event;

        // The button calls ShortPress rather than the event itself, so the long-press block and
        // the expansion event are applied.
        EventDelegate delegate_method   = new EventDelegate(ShortPress);

        UIButton button_com             = base.gameObject.GetComponent<UIButton>();

        // Each call appends another ShortPress entry to this GameObject's UIButton, whereas
        // SetButtonEventSafe adds one only when onClick is empty.
        button_com.onClick.Add( delegate_method );
    }

    public void SetButtonEventSafe( EventDelegate _button_event )
    {
        m_short_press_event             = _button_event;

        UIButton button_com             = base.gameObject.GetComponent<UIButton>();

        // If onClick already holds any entry, nothing is added and only the stored event changes.
        if ( button_com != null && button_com.onClick.Count == 0 )
        {
            button_com.onClick.Add( new EventDelegate(ShortPress) );
        }
    }

    protected void SetButtonExpansionEvent( EventDelegate _event ) // ボタン拡張イベント登録
    {
        m_short_press_expansion = _event;
    }

    protected void SetButtonLongExpansionEvent(EventDelegate _event)
    {
        m_long_press_expansion  = _event;
    }

    /// <summary>
    /// ロングタップのイベント登録
    /// </summary>
    public void SetLongPress(EventDelegate _event)
    {
        // Registering an event here is what turns on the long-press timers in Update.
        m_long_press_event      = _event;
    }

    private void OnLongPress()
    {
    }

    /// <summary>
    /// ボタンイベント発行
    /// </summary>
    public void ShortPress()
    {
        // A click that arrives right after a long press is dropped, because m_long_press_active is
        // still false.
        if (m_short_press_event != null && m_long_press_active )
        {
            if (m_short_press_expansion != null && m_short_press_expansion.isValid)
            {
                m_short_press_expansion.Execute();
            }

            m_short_press_event.Execute();
        }
    }

    /// <summary>
    /// ロングタップイベント発行
    /// </summary>
    private void LongPress()
    {
        if (m_long_press_event != null)
        {
            if (m_long_press_expansion != null && m_long_press_expansion.isValid)
            {
                m_long_press_expansion.Execute();
            }

            m_long_press_event.Execute();
        }
    }
    //----------------------------------------
    #endregion

    #region static関数
    //----------------------------------------
    /// <summary>
    /// アイテムアイコン生成
    /// </summary>
    protected static T Create<T>(GameObject _resource, Transform _parent, string _name, Vector3? _position = null) where T : IconBase
    {
        GameObject instance = Instantiate(_resource) as GameObject;

        // ローカルポジションは保存してあげないとアトラスの大きさが破綻する
        Vector3 beforePos = instance.transform.localPosition;
        Vector3 beforeScale = instance.transform.localScale;
        Vector3 beforeRotate = instance.transform.localEulerAngles;
        // SetParent keeps the world transform, so the prefab's local position, scale and rotation
        // are restored afterwards to keep its size under the new parent.
        instance.transform.SetParent(_parent);

        instance.transform.localPosition = beforePos;
        instance.transform.localScale = beforeScale;
        instance.transform.localEulerAngles = beforeRotate;

        instance.name = _name;
        instance.SetActive(true);
        
        // レイヤーの設定
        OKUtility.SetLayerRecursive(instance.gameObject, _parent.gameObject.layer);

        //子アイテムアイコン用のコンポーネントが無かったら作る
        T data = instance.GetComponent<T>();
        // A prefab without the component gets one added, so the return value is not null.
        if ( data == null ){ data = instance.AddComponent<T>(); }
        return data;
    }

    /// <summary>
    /// 指定アセットのIconをInstantiateして生成
    /// </summary>
    public static IconBase Create(Transform _parent, GameClass.eAssetType _asset_type, int id = 0)
    {
        // JEWEL, CAPSULE and USER_EXP look up a fixed item type and ignore id; WEAPON and the item
        // kinds look up id.
        switch (_asset_type)
        {
            case GameClass.eAssetType.JEWEL:    // 宝珠
                GameClass.ItemInfo.ItemData jewel_item_data = ServerCache.cacheGameData.itemInfo.FindItemType(GameClass.ItemInfo.eItemType.RAINBOW_SHIORI);
                IconItem jewel_item = IconItem.Create(_parent, "ItemIcon");
                jewel_item.SetData(jewel_item_data);
                return jewel_item;

            case GameClass.eAssetType.CAPSULE:      // 記念のカプセル
                GameClass.ItemInfo.ItemData capsule_item_data = ServerCache.cacheGameData.itemInfo.FindItemType(GameClass.ItemInfo.eItemType.MEMORIAL_CAPSILE);
                IconItem capsule_item = IconItem.Create(_parent, "ItemIcon");
                capsule_item.SetData(capsule_item_data);
                return capsule_item;

            case GameClass.eAssetType.MONEY:    // 賽銭
                IconCommon money = IconCommon.Create(_parent, "CommonIcon");
                money.SetData(_asset_type);
                return money;

            case GameClass.eAssetType.USER_EXP: // 影紋に変更
                GameClass.ItemInfo.ItemData USER_item_data = ServerCache.cacheGameData.itemInfo.FindItemType(GameClass.ItemInfo.eItemType.GR_EXP);
                IconItem user_item = IconItem.Create(_parent, "ItemIcon");
                user_item.SetData(USER_item_data);
                return user_item;

            case GameClass.eAssetType.WEAPON:   // 武器
                GameClass.WeaponParams weapon_item_data = ServerCache.GetWeapon(id);
                IconWeapon weapon_item = IconWeapon.Create(_parent, "WeaponIcon");
                weapon_item.SetData(weapon_item_data);
                return weapon_item;

            case GameClass.eAssetType.ITEM: // アイテム
            case GameClass.eAssetType.TOWN_ITEM:
            case GameClass.eAssetType.JEWELRY_BOX:
            case GameClass.eAssetType.CARD_PACK:
            case GameClass.eAssetType.RUNE_SET:
            case GameClass.eAssetType.ELEMENTAL_SET:
                GameClass.ItemInfo.ItemData item_data = ServerCache.cacheGameData.itemInfo.Find(id);
                IconItem item = IconItem.Create(_parent, "ItemIcon");
                item.SetData(item_data);
                return item;

            // Asset types not listed here get no icon, and null is returned, so callers must check
            // for it.
            default:
                // ここに到達したらassetの追加を実施する
                return null;
        }
    }
    //----------------------------------------
    #endregion

    private void OnDestroy() {
        if (m_particles != null) {
            foreach (var value in m_particles) {
                Destroy(value);
            }
            // GC is requested only when particle components were present.
            GlobalObject.RequestGC();
        }
    }
}
