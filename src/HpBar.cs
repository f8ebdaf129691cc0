/*
 * Shows a unit's HP as a gauge that follows the unit, built on BattleGauge, whose m_elapsed_time,
 * DISP_TIME and front and center sprites it drives. Init must run first: it binds the unit,
 * anchors the bar above the collider at index 3, collects every child sprite for depth shifting
 * and looks up the two boss edge markers, and several methods later use m_unit with no null check.
 * Each Update runs a DISPLAY → HIDE_WAIT → HIDE state machine for normal bars and for any bar in
 * arts mode, while boss bars are re-placed every frame, kept below the screen top and scaled with
 * camera zoom. m_depth_priority is set to DISP_TIME when the bar is shown, counted down in
 * UpdateHp and read through DepthPriority.
 */
using UnityEngine;

/*
 * HPバー表示クラス
 */

public class HpBar : BattleGauge {
    protected const float HP_BAR_POS_OFFSET_Y = 70f;
    protected const float HP_BAR_POS_OFFSET_Y_BOSS = 100f;
    private const float defaultZoom = 0.6f;
    /// <summary>
    /// Scale runs from defaultZoom at the smallest camera size to defaultZoom times this ratio at
    /// the largest, so the bar grows with the orthographic size; if MAX were twice MIN, the scale
    /// would span 0.6 to 1.2.
    /// </summary>
    private float maxZoom = OKUtility.BATTLE_CAMERA_SIZE_MAX / OKUtility.BATTLE_CAMERA_SIZE_MIN;
    private const float TOP_MARGIN = 75f;
    protected const int DEPTH_OFFSET = 15;
    public enum eDispMode {
        NORMAL,     //! 通常
        BOSS, //! BOSS
    };

    private enum eDispState {
        DISPLAY,    //! 表示
        HIDE_WAIT,  //! 非表示待ち
        HIDE,       //! 非表示
    }

    /// <summary>
    /// Remembers each sprite's depth as it was when wrapped, so SetSpriteDepth always offsets from
    /// that base and repeated calls never add up.
    /// </summary>
    public class SpritePart {
        private UISprite sprite;
        private int default_depth;
        public SpritePart(UISprite _sprite) {
            sprite = _sprite;
            default_depth = sprite.depth;
        }

        public void SetSpriteDepth(int offset) {
            sprite.depth = default_depth + offset;
        }
    };

    [SerializeField]
    protected UISprite m_sub_gauge;

    private eDispMode m_disp_mode = eDispMode.NORMAL;
    private eDispState m_disp_state = eDispState.DISPLAY;
    private UnitBase m_unit = null;

    // Billboard的な挙動の回転保管用
    private Quaternion quate;
    // HPBar表示位置オフセット用
    private float m_offset = 0f;
    /// <summary>
    /// 敵のHP位置
    /// </summary>
    private float posY = 0;

    /// <summary>
    /// 強制表示フラグ
    /// </summary>
    private bool m_force_disp_flag;

    [SerializeField]
    protected System.Collections.Generic.List<string> m_gauge_sprite_name_list = new System.Collections.Generic.List<string>();

    private System.Collections.Generic.List<SpritePart> m_sprite_parts = new System.Collections.Generic.List<SpritePart>();
    private bool m_is_arts_mode;
    private int m_depth_offset_num = 0;
    /// <summary>
    /// Seconds of display priority left: DISP_TIME when shown, lowered by frame time in UpdateHp,
    /// never below 0.
    /// </summary>
    private float m_depth_priority;
    public float DepthPriority {
        get { return m_depth_priority; }
    }

    protected override void Awake() {
        // Copies the starting world rotation; both display states reapply it every frame so the
        // bar keeps this orientation whatever its parents do.
        quate = new Quaternion(this.transformex.transform.rotation.x, this.transformex.transform.rotation.y, this.transformex.transform.rotation.z, this.transformex.transform.rotation.w);
    }

    /*
     * 更新
     */
    public override void Update() {
        base.Update();
        
        UpdateDisplay();

        if(m_unit != null && m_disp_mode == eDispMode.BOSS) {
            UpdateBarPositionBoss();
        }
    }
    Transform m_enemy_boss_key_l;
    Transform m_enemy_boss_key_r;
    GameObject m_obj_enemy_boss_key_l;
    GameObject m_obj_enemy_boss_key_r;
    /// <summary>
    /// Boss placement: Y sits above the key collider but never above a margin under the viewport
    /// top, the scale follows camera zoom, X follows the collider at index 4, and the edge markers
    /// pull the bar back on screen when the boss straddles an edge.
    /// </summary>
    private void UpdateBarPositionBoss() {
        if (m_unit != null) {
            // The collider at index 3 must be a CircleCollider2D here, since the as cast gives
            // null otherwise; while it is disabled, Y and scale are left as they were.
            CircleCollider2D key_area = m_unit.checkedColliders[3] as CircleCollider2D;
            if(key_area.enabled) {
                posY = key_area.bounds.max.y + HP_BAR_POS_OFFSET_Y_BOSS * m_unit.transformex.lossyScale.x;
                float CameraSize = m_unit.battleCamera.mainCamera.orthographicSize;
                Vector3 vec3 = new Vector3(0.5f, 1.0f, m_unit.battleCamera.mainCamera.transform.position.z);
                float hp_offset_Top = m_unit.battleCamera.mainCamera.ViewportToWorldPoint(vec3).y - (TOP_MARGIN * this.transformex.lossyScale.y);
                // 0 at BATTLE_CAMERA_SIZE_MIN and 1 at MAX; Mathf.Lerp clamps it, so sizes outside
                // that range keep the end scale.
                float ratio = (CameraSize - OKUtility.BATTLE_CAMERA_SIZE_MIN) / (OKUtility.BATTLE_CAMERA_SIZE_MAX - OKUtility.BATTLE_CAMERA_SIZE_MIN);
                this.transformex.localScale = Vector3.one * Mathf.Lerp(defaultZoom, defaultZoom * maxZoom, ratio);
                // Taking the lower value keeps the bar under the top margin when the boss is tall
                // or the camera is zoomed in.
                this.transformex.positionY = Mathf.Min(posY, hp_offset_Top);
            }
            this.transformex.positionX = m_unit.checkedColliders[4].bounds.center.x;

            // The markers are children found by name in Init, so they move with the bar; if either
            // is missing, this block is skipped.
            if(m_enemy_boss_key_l != null && m_enemy_boss_key_r != null) {
                var left = m_unit.battleCamera.mainCamera.WorldToViewportPoint(m_enemy_boss_key_l.position);
                var right = m_unit.battleCamera.mainCamera.WorldToViewportPoint(m_enemy_boss_key_r.position);
                // Both markers past the same edge: the bar stays centred on collider 4 and marker
                // visibility is left unchanged.
                if((left.x < 0f && right.x < 0f) || (1f < left.x && 1f < right.x)) {
                    return;
                }
                // Right marker past the right edge: the bar slides left so that marker lands
                // exactly on the viewport's right edge, keeping its distance from the bar centre,
                // and only the right marker is shown; the next branch mirrors this for the left
                // edge.
                if(left.x < 1f && 1f < right.x) {
                    float offset = Mathf.Abs(this.transformex.positionX - m_enemy_boss_key_r.position.x);
                    Vector3 pos = m_unit.battleCamera.mainCamera.ViewportToWorldPoint(new Vector3(1, right.y, right.z));
                    this.transformex.positionX = pos.x - offset;

                    if(m_obj_enemy_boss_key_l.activeSelf) {
                        m_obj_enemy_boss_key_l.SetActive(false);
                    }
                    if(!m_obj_enemy_boss_key_r.activeSelf) {
                        m_obj_enemy_boss_key_r.SetActive(true);
                    }
                } else if(left.x < 0f && 0f < right.x) {
                    float offset = Mathf.Abs(this.transformex.positionX - m_enemy_boss_key_l.position.x);
                    Vector3 pos = m_unit.battleCamera.mainCamera.ViewportToWorldPoint(new Vector3(0, left.y, left.z));
                    this.transformex.positionX = pos.x + offset;

                    if(!m_obj_enemy_boss_key_l.activeSelf) {
                        m_obj_enemy_boss_key_l.SetActive(true);
                    }
                    if(m_obj_enemy_boss_key_r.activeSelf) {
                        m_obj_enemy_boss_key_r.SetActive(false);
                    }
                } else {
                    // Both markers on screen: both are hidden.
                    if(m_obj_enemy_boss_key_l.activeSelf) {
                        m_obj_enemy_boss_key_l.SetActive(false);
                    }
                    if(m_obj_enemy_boss_key_r.activeSelf) {
                        m_obj_enemy_boss_key_r.SetActive(false);
                    }
                }
            }
        }
    }

    /*
     * 初期化
     */
    public void Init(UnitBase _unit, eDispMode _mode = eDispMode.NORMAL, int hp_bar_size = -10) {
        m_unit = _unit;
        m_iloaded = true;
        m_elapsed_time = 0;
        m_disp_mode = _mode;

        this.SetBarSize(hp_bar_size);

        // World Y at the top of the collider at index 3, then the mode's offset (70 or 100) added
        // in local units.
        this.transformex.positionY = m_unit.checkedColliders[3].bounds.max.y;
        this.transformex.localPositionY += (_mode == eDispMode.BOSS ? HP_BAR_POS_OFFSET_Y_BOSS : HP_BAR_POS_OFFSET_Y);
        posY = this.transformex.positionY;
        // Local vertical gap to the unit image; UpdateBarPosition re-adds it each frame to keep
        // the bar at this height over the unit.
        m_offset = transformex.localPosition.y - m_unit.unitImage.localPosition.y;
        // In boss mode this still shows the bar, since SetVisible ignores the argument there.
        this.SetVisible(false);

        // Cleared first so a second Init doesn't wrap sprites twice; inactive children are
        // included so hidden sprites get depth offsets too.
        m_sprite_parts.Clear();
        UISprite[] sprite_parts = GetComponentsInChildren<UISprite>(true);
        foreach(UISprite sprite in sprite_parts) {
            SpritePart part = new SpritePart(sprite);
            m_sprite_parts.Add(part);
        }
        // Level 0 hides the sub gauge and puts the first name on the front sprite.
        SetHpBarLevel(0);

        m_enemy_boss_key_l = this.transformex.transform.Find("EnemyKey_L");
        if(m_enemy_boss_key_l) {
            m_obj_enemy_boss_key_l = m_enemy_boss_key_l.gameObject;
        }
        m_enemy_boss_key_r = this.transformex.transform.Find("EnemyKey_R");
        if(m_enemy_boss_key_r) {
            m_obj_enemy_boss_key_r = m_enemy_boss_key_r.gameObject;
        }
    }

    /// <summary>
    /// Re-anchors above collider 3 with the normal offset whatever the mode; needs m_unit from an
    /// earlier Init.
    /// </summary>
    public void Init() {
        this.transformex.positionY = m_unit.checkedColliders[3].bounds.max.y;
        this.transformex.localPositionY += HP_BAR_POS_OFFSET_Y;
        posY = this.transformex.positionY;
    }

    public void SetHpBarLevel(int level = 0) {
        // Out-of-range levels fall back to 0, so the list needs at least one name or the front
        // lookup fails. With three names, level 2 puts name 2 on the front and name 1, full, on
        // the sub gauge behind it; level 5 acts as 0.
        if(level < 0 || m_gauge_sprite_name_list.Count <= level) {
            level = 0;
        }

        if(m_sub_gauge != null) {
            m_sub_gauge.gameObject.SetActive(level > 0);
            if(level > 0) {
                m_sub_gauge.spriteName = m_gauge_sprite_name_list[level-1];
                m_sub_gauge.fillAmount = 1;
            }
        }

        m_sprt_gauge_front.spriteName = m_gauge_sprite_name_list[level];
    }

    public void SetDepth(int num) {
        // Skipped when unchanged; otherwise every sprite gets its original depth plus 15 × num, so
        // num 2 adds 30.
        if(m_depth_offset_num == num) {
            return;
        }

        m_depth_offset_num = num;
        int offset = DEPTH_OFFSET * num;
        foreach(SpritePart part in m_sprite_parts) {
            part.SetSpriteDepth(offset);
        }
    }

    /*
     * HP状態更新
     */
    public void UpdateImmediate() {
        // Front and center get the same clamped ratio, so the center gauge shows no trailing
        // drain.
        m_sprt_gauge_front.fillAmount = Mathf.Clamp01(m_unit.lifeHp / m_unit.lifeHpMax);
        m_sprt_gauge_center.fillAmount = m_sprt_gauge_front.fillAmount;
    }

    /*
     * 表示
     */
    public void Display(eDispMode _mode) {
        m_disp_mode = _mode;
        m_elapsed_time = 0.0f;
        // Snapping center to front starts the display from the current value, not a stale one.
        m_sprt_gauge_center.fillAmount = m_sprt_gauge_front.fillAmount;
        this.SetVisible(true);
    }

    /*
     * 表示設定
     */
    public override void SetVisible(bool _visible) {
        // BOSS ignores _visible: the bar is always shown and put in DISPLAY.
        m_depth_priority = _visible ? DISP_TIME : 0;
        switch(m_disp_mode) {
            case eDispMode.NORMAL: {
                    base.SetVisible(_visible);
                    m_disp_state = _visible ? eDispState.DISPLAY : eDispState.HIDE;
                    if(m_unit != null && m_unit.isEnemy) {
                        UpdateBarPosition();
                    }
                } break;
            case eDispMode.BOSS: {
                    base.SetVisible(true);
                    m_disp_state = eDispState.DISPLAY;
                    UpdateBarPositionBoss();
                } break;
        }
    }

    /*
     * HP状態更新
     */
    protected override void UpdateHp() {
        // Only the front fill is set here; the center fill is left alone.
        m_sprt_gauge_front.fillAmount = Mathf.Clamp01(m_unit.lifeHp / m_unit.lifeHpMax);

        m_depth_priority -= Time.deltaTime;
        m_depth_priority = Mathf.Max(m_depth_priority, 0f);
    }

    /*
     * 表示更新
     */
    private void UpdateDisplay() {
        // Boss bars skip the state machine unless in arts mode, so they stay shown. HIDE does
        // nothing, so a hidden bar waits for SetVisible, Display, Hide, SetArtsMode or
        // ForceDisplayHpBar.
        if(m_disp_mode == eDispMode.NORMAL || m_is_arts_mode) {
            // 状態に応じて処理を分ける
            switch(m_disp_state) {
                case eDispState.DISPLAY: {// 表示中.
                        StateDisplay();
                    } break;

                case eDispState.HIDE_WAIT: {// 表示しているフレーム数経過.
                        StateHideWait();
                    } break;

                case eDispState.HIDE: {// 非表示.
                    } break;	// end case.
            }

        }

        if(m_disp_mode == eDispMode.BOSS) {
            UpdateBarPositionZ();
        }
    }

    /*
     * 表示している状態の処理
     */
    private void StateDisplay() {
        // A bar inactive in the hierarchy drops straight to HIDE.
        if(this.gameObject.activeInHierarchy == true) {
            this.transformex.transform.rotation = quate;
            if(m_unit != null && m_unit.isEnemy) {
                // Enemies start the hide countdown on their first displayed frame; the force flag
                // keeps them in DISPLAY.
                if(!m_force_disp_flag) {
                    // 表示時間設定.
                    m_elapsed_time = 0f;
                    m_disp_state = eDispState.HIDE_WAIT;
                }

                // 敵のHPバー更新
                UpdateBarPosition();
            } else {
                if(!m_is_arts_mode) {
                    // Outside arts mode an ally starts the countdown only once its front fill is
                    // full, so a damaged ally's bar stays up.
                    if(m_sprt_gauge_front.fillAmount > 0.999f) {
                        // 表示時間設定.
                        m_elapsed_time = 0f;
                        m_disp_state = eDispState.HIDE_WAIT;
                    }
                } else {
                    if(!m_force_disp_flag) {
                        // 表示時間設定.
                        m_elapsed_time = 0f;
                        m_disp_state = eDispState.HIDE_WAIT;
                    }
                }

                // 味方のHPバー更新
                UpdateBarPositionZ();
            }
        } else {
            m_disp_state = eDispState.HIDE;
        }
    }

    /*
     * 表示しているフレーム数経過状態の処理
     */
    private void StateHideWait() {
        this.transformex.transform.rotation = quate;
        if(m_unit.isEnemy) {
            // 敵のHPバー更新
            UpdateBarPosition();
        } else {
            // 味方のHPバー更新
            UpdateBarPositionZ();
        }

        // m_elapsed_time is not advanced here; once it reaches DISP_TIME the bar is hidden.
        if(m_elapsed_time >= DISP_TIME) {
            base.SetVisible(false);
            m_disp_state = eDispState.HIDE;
        }
    }

    /// <summary>
    /// ゲージ強制表示
    /// </summary>
    /// <param name="disp">強制表示フラグ</param>
    public void ForceDisplayHpBar(bool disp) {
        // Sets visibility without touching m_disp_state: a forced bar in HIDE stays visible
        // because HIDE does nothing, and the flag keeps DISPLAY from counting down.
        base.SetVisible(disp);
        m_force_disp_flag = disp;
        m_depth_priority = 0f;
        switch(m_disp_mode) {
            case eDispMode.NORMAL: {
                    if(m_unit != null && m_unit.isEnemy) {
                        UpdateBarPosition();
                    }
                } break;
            case eDispMode.BOSS: {
                    UpdateBarPositionBoss();
                } break;
        }
    }

    public void SetArtsMode(bool _is_arts) {
        m_is_arts_mode = _is_arts;
        if(m_is_arts_mode) {
            // Entering arts mode hides the bar unless it is forced.
            if(!m_force_disp_flag) {
                base.SetVisible(false);
                m_disp_state = eDispState.HIDE;
            }
        } else {
            if(m_disp_mode == eDispMode.BOSS) {
                base.SetVisible(true);
                m_disp_state = eDispState.DISPLAY;
            } else {
                // Leaving arts mode reshows only allies below max HP; enemies and full-HP allies
                // are left as they are.
                if(!m_unit.isEnemy && m_unit.lifeHp < m_unit.lifeHpMax) {
                    SetVisible(true);
                }
            }
        }
    }

    /// <summary>
    /// 表示モードに応じて非表示する
    /// </summary>
    /// <param name="time">タイマー更新分</param>
    public void Hide(float time = 0) {
        switch(m_disp_mode) {
            case eDispMode.NORMAL: {
                    // A positive time hides after that much more elapsed time: if DISP_TIME were
                    // 3, time 1 sets elapsed to 2. Zero or less hides at once. The force flag is
                    // cleared on every path.
                    if(time > 0f) {
                        m_disp_state = eDispState.HIDE_WAIT;
                        m_elapsed_time = DISP_TIME - time;
                    } else {
                        m_disp_state = eDispState.HIDE;
                        base.SetVisible(false);
                    }
                    m_force_disp_flag = false;
                } break;
            case eDispMode.BOSS: {
                    if(m_is_arts_mode) {
                        if(time > 0f) {
                            m_disp_state = eDispState.HIDE_WAIT;
                            m_elapsed_time = DISP_TIME - time;
                        } else {
                            m_disp_state = eDispState.HIDE;
                            base.SetVisible(false);
                        }
                        m_force_disp_flag = false;
                    } else {
                        // A boss outside arts mode is never hidden: it is reshown and set to
                        // DISPLAY.
                        base.SetVisible(true);
                        m_disp_state = eDispState.DISPLAY;
                        m_force_disp_flag = false;
                    }
                } break;
        }
    }

    /// <summary>
    /// 敵キャラのHPバー位置を更新
    /// </summary>
    private void UpdateBarPosition() {
        if(m_unit == null) { return; }

        // Copies the image's local position plus m_offset, so the bar follows the unit.
        Vector3 pos = m_unit.unitImage.localPosition;
        pos.y += m_offset;
        transformex.localPosition = pos;

        float pos_z = m_unit.unitImage.position.z;
        // Units deeper than Z -10 get the bar 0.5 lower in Z, so -12 gives -12.5; any other Z
        // gives -10.
        transformex.positionZ = pos_z < -10f ? pos_z - 0.5f : -10f;
    }

    /// <summary>
    /// 味方キャラのHPバー位置を更新
    /// </summary>
    private void UpdateBarPositionZ() {
        if(m_unit == null) { return; }

        // Same depth rule as UpdateBarPosition, leaving X and Y alone.
        float pos_z = m_unit.unitImage.position.z;
        transformex.positionZ = pos_z < -10f ? pos_z - 0.5f : -10f;
    }
}
