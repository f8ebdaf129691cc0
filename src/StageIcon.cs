/*
 * Drives one stage marker on the world map. Init attaches a StageIconSymbol, collects its sprites
 * and their starting colors, and fills in any parameter-change event badge. It then leaves the
 * object inactive with every decoration hidden. UpdateIconVisible later uses stage or special-warp
 * data to decide whether the marker counts as visible, whether its collider takes clicks, which
 * badges show and what brightness it aims for. Brightness is a multiplier on the stored colors,
 * faded by a coroutine and lowered while pressed. CheckIsInCameraView is what actually activates
 * or deactivates the GameObject, from the visible flag and the spawn position, while coin-event
 * timers run as coroutines on the owning WorldMap.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class StageIcon : MonoBehaviour
{
  /// <summary>
  /// Length of a brightness fade in seconds; UpdateBrightness divides the accumulated
  /// Time.deltaTime by it, so a change completes in about 0.15 s.
  /// </summary>
  private const float CHANGE_COLOR_COUNT = 0.15f;
  /// <summary>
  /// Brightness multiplier for a normal stage that is not playable.
  /// </summary>
  public static readonly float BRIGHTNESS_STAGE_NOT_SELECT = 0.35f;
  /// <summary>
  /// Brightness multiplier for a special warp that cannot be selected, and for a coin stage whose
  /// event has ended.
  /// </summary>
  public static readonly float BRIGHTNESS_SPECIAL_STAGE_NOT_SELECT = 0.5f;
  /// <summary>
  /// Added to the aim brightness while pressed, so a fully bright icon at 1 heads toward 0.5.
  /// </summary>
  public static readonly float BRIGHTNESS_PRESS_OFFSET = -0.5f;
  /// <summary>
  /// Margin in world units added on each side of the camera bounds in CheckIsInCameraView; Init
  /// also divides event descriptions by this value.
  /// </summary>
  private const float VIEW_CLIP_RANGE_OFFSET = 100f;

  /// <summary>
  /// Parent for the symbol in Init; every SpriteRenderer under it is collected for tinting and sort
  /// order.
  /// </summary>
  [SerializeField]
  private Transform m_stage_icon_symbol_root;

  [SerializeField]
  private UILabel m_stage_name;

  [SerializeField]
  private Transform m_new_icon_root;

  [SerializeField]
  private Transform m_flag_icon_root;

  /// <summary>
  /// Holds children named EventNN, one per parameter-change event category, which Init picks from.
  /// </summary>
  [SerializeField]
  private Transform m_event_parent;

  [SerializeField]
  private SpriteRenderer m_event_quest_icon;

  [SerializeField]
  private Transform m_event_enemy_icon;
  
	// コンプリートアイコン
	[SerializeField]
  private Transform m_complete_icon;

	// イベント開始当該ワープゾーンのイベント開始時刻・残り時間
	[SerializeField]
	private Transform m_event_remain_to_start;

	// イベント開始当該ワープゾーンのイベント開始時刻・残り時間
	[SerializeField]
	private UILabel m_event_remain_to_start_label;

  [SerializeField]
  private Transform m_prepared_icon;

  /// <summary>
  /// Resized in Init to the symbol's collider center and size; SetBoxColliderEnable looks the
  /// BoxCollider up separately with GetComponent.
  /// </summary>
  [SerializeField]
  private BoxCollider m_collider;

  /// <summary>
  /// Disabled in Awake and only switched on together with the GameObject.
  /// </summary>
  [SerializeField]
  private Animator m_animator;

  /// <summary>
  /// True only when the collected sprites include one named ON and one named OFF; SwitchIcon does
  /// nothing otherwise.
  /// </summary>
  public bool isSwitchable { get; private set; }

  public GameClass.Stage stageData { get; private set; }

  public StageIconData stageIconData { get; private set; }

  public StageIconSpecialData specialStageIconData { get; private set; }

  public GameClass.Quest.eBattleDifficultyMode difficulty { get; private set; }

  /// <summary>
  /// Supplies the active stage for the flag icon and hosts the coin-event coroutines.
  /// </summary>
  private WorldMap m_owner_map;

  private StageIconSymbol m_symbol;

  /// <summary>
  /// Seconds elapsed in the current fade; SetAimBrightness resets it.
  /// </summary>
  private float m_time_count;

  /// <summary>
  /// The EventNN child chosen in Init; stays null when the stage has no enabled parameter-change
  /// event or its category is rejected.
  /// </summary>
  private Transform m_event_child;

  private List<SpriteRenderer> m_stage_icons;

  /// <summary>
  /// Colors captured in Init before any dimming; SetBrightness always scales from these, so
  /// repeated calls never compound.
  /// </summary>
  private Dictionary<UIWidget, Color> m_widget_default_color_map;

  private Dictionary<SpriteRenderer, Color> m_sprite_default_color_map;

  /// <summary>
  /// Target brightness from the stage state: 1 or one of the NOT_SELECT constants.
  /// </summary>
  private float m_sprites_aim_brightness;

  /// <summary>
  /// 0 normally and BRIGHTNESS_PRESS_OFFSET while pressed; it is added to the aim.
  /// </summary>
  private float m_sprites_press_brightness;

  /// <summary>
  /// Brightness a fade starts from; updated only when a fade finishes or SetBrightnessImmediately
  /// runs.
  /// </summary>
  private float m_sprites_brightness;

  /// <summary>
  /// Compared with the stage's destination_id, so the stage at the current destination is shown
  /// even when not playable.
  /// </summary>
  private int m_current_destination_id;

  /// <summary>
  /// Guard so only one start countdown runs per icon.
  /// </summary>
  private bool m_updating_remain_time;

  /// <summary>
  /// Guard so only one end-time watcher runs per icon.
  /// </summary>
  private bool m_checking_remain_time;

  /// <summary>
  /// Logical visibility set by SetVisible; it shows or hides nothing by itself unless SetVisible is
  /// told to apply it.
  /// </summary>
  private bool m_visible;

  /// <summary>
  /// Last active state applied by CheckIsInCameraView, so SetActive runs only when the result
  /// changes.
  /// </summary>
  private bool m_prev_gameobject_active;

	// 示現時点の位置を保持
	private Vector3 m_spawn_pos;

	// ※一時対応
	private SpriteRenderer m_switch_icon_on;
	/// <summary>
	/// Found by name among the collected sprites in Init; both must exist for isSwitchable.
	/// </summary>
	private SpriteRenderer m_switch_icon_off;

	/// <summary>
	/// Localized day and hour format strings, fetched on first use and then reused.
	/// </summary>
	private string m_hour_string = string.Empty;
	private string m_day_string = string.Empty;
	/// <summary>
	/// Last values written to the countdown label; -1 means nothing has been written yet, so the
	/// first frame always formats.
	/// </summary>
	private int m_prev_days = -1;
	private int m_prev_hours = -1;
	private int m_prev_minutes = -1;
	private int m_prev_seconds = -1;

  public Transform stageIconSymbolRoot
  {
    get
    {
      return m_stage_icon_symbol_root;
    }
  }

  public Animator animator
  {
    get
    {
      return m_animator;
    }
  }

  /// <summary>
  /// The animator stays off until the icon is shown, either by SetVisible with an immediate change
  /// or by CheckIsInCameraView.
  /// </summary>
  private void Awake()
  {
    if (m_animator != null)
    {
      m_animator.enabled = false;
    }
  }

  /// <summary>
  /// Must run before any other method, because it creates the sprite list and color maps the others
  /// iterate; _event is added to the UIButton's onClick only when stage or special data exists.
  /// </summary>
  public void Init(WorldMap _world_map, StageIconSymbol _symbol, GameClass.Stage _stage_data, StageIconData _stage_icon_data, StageIconSpecialData _specialStageData, int _current_destination_id, GameClass.Quest.eBattleDifficultyMode _difficulty, EventDelegate _event = null)
  {
    this.m_owner_map = _world_map;
    this.stageData = _stage_data;
    this.stageIconData = _stage_icon_data;
    this.specialStageIconData = _specialStageData;
    this.m_current_destination_id = _current_destination_id;
    this.m_sprites_aim_brightness = this.m_sprites_brightness = 1f;
    this.m_sprites_press_brightness = 0.0f;
    this.difficulty = _difficulty;
    this.m_symbol = _symbol;

    if (!(this.m_symbol == null))
    {
      // Reparented with an identity local transform so the symbol sits exactly on the root.
      this.m_symbol.transform.parent = this.m_stage_icon_symbol_root;
      this.m_symbol.transform.localPosition = Vector3.zero;
      this.m_symbol.transform.localRotation = Quaternion.identity;
      this.m_symbol.transform.localScale = Vector3.one;
      if (this.m_collider != null)
      {
        this.m_collider.center = this.m_symbol.colliderCenter;
        this.m_collider.size = this.m_symbol.colliderSize;
      }
    }
    this.m_stage_icons = new List<SpriteRenderer>();
    // Collected after parenting so the symbol's own sprites are included.
    this.m_stage_icons.AddRange((IEnumerable<SpriteRenderer>)this.m_stage_icon_symbol_root.GetComponentsInChildren<SpriteRenderer>());
    if ((this.stageData != null || this.specialStageIconData != null) && _event != null)
    {
      UIButton component = this.GetComponent<UIButton>();
      EventDelegate.Add(component.onClick, _event);
    }
    if (this.stageData != null)
    {
      GameClass.EventTimes enableEventByCatgegory = EventManager.GetEnableParamChangeEventData(this.stageData.event_group_id);
      if (enableEventByCatgegory != null)
      {
        // NOTE: スリムにしてもいいが、ここからはパラメータアップイベントのみを想定しているのでエラー条件を入れておく
        if (enableEventByCatgegory.category <= EventManager.eCategory.PARAM_CHANGE_EVENT_START)
        {
          Debug.LogError("ステージに設定されているイベントに、パラメータ変動イベント以外の不正なデータが入っています。stageid:" + this.stageData.id + " groupid:" + this.stageData.event_group_id + " eventcategory:" + enableEventByCatgegory.category);
        }
        else
        {
          // The child name is "Event" plus the category's distance from PARAM_CHANGE_EVENT_START
          // in two digits; a distance of 3 looks up "Event03".
          this.m_event_child = this.m_event_parent.FindChild("Event" + ((int)(enableEventByCatgegory.category - EventManager.eCategory.PARAM_CHANGE_EVENT_START)).ToString("D2"));
          // スタミナ半減とアイテムはDescriptionで取ることのできない値なのでここでは処理しない
          if (enableEventByCatgegory.category != EventManager.eCategory.STAMINA_HALF
            && enableEventByCatgegory.category != EventManager.eCategory.TREASURE_ADD)
          {
            // The label and its shadow copy receive the same text.
            Transform child_transform1 = this.m_event_child.FindChild("Text/Lbl1_Count");
            UILabel event_text_label = child_transform1.GetComponent<UILabel>();

            Transform child_transform2 = this.m_event_child.FindChild("Text/Shadow/Lbl1_Count");
            UILabel event_ditto_label = child_transform2.GetComponent<UILabel>();
            //今の設定だと数字がすべて整数という前提で処理しています。小数点を含む場合仕様変更が必要です
            float value = float.Parse(enableEventByCatgegory.description) / VIEW_CLIP_RANGE_OFFSET;
            string val = string.Format("{0:D1}", (int)value);
            event_text_label.text = val;
            event_ditto_label.text = val;
          }
        }
      }
    }
    this.m_widget_default_color_map = new Dictionary<UIWidget, Color>();
    this.m_sprite_default_color_map = new Dictionary<SpriteRenderer, Color>();
    // The stage name is the only UI widget tinted by brightness.
    if ((UnityEngine.Object)this.m_stage_name != (UnityEngine.Object)null)
      this.m_widget_default_color_map.Add((UIWidget)this.m_stage_name, this.m_stage_name.color);
    foreach (SpriteRenderer key in this.m_stage_icons)
    {
      // Null renderers are skipped so the color map holds only real sprites.
      if ((UnityEngine.Object)key != (UnityEngine.Object)null)
        this.m_sprite_default_color_map.Add(key, key.color);
    }

		// ※一時対応
		foreach(var each in this.m_stage_icons)
		{
			if(each.name == "ON")
				m_switch_icon_on = each;
			if(each.name == "OFF")
				m_switch_icon_off = each;
		}
		this.isSwitchable = this.m_switch_icon_on != null && this.m_switch_icon_off != null;

    // Badge positions depend on the symbol, so offsets are applied only when one was given.
    if ((UnityEngine.Object)this.m_symbol != (UnityEngine.Object)null)
      this.SetupOffset(this.m_symbol);
    // Starts inactive, and m_prev_gameobject_active matches, so the first CheckIsInCameraView that
    // finds the icon visible activates it.
    this.gameObject.SetActive(false);
    this.m_prev_gameobject_active = false;
    this.SetVisible(false, false);
    if ((bool)((UnityEngine.Object)this.m_stage_name))
    {
      this.m_stage_name.gameObject.SetActive(false);
      // The name label is drawn at 1.5 scale.
      this.m_stage_name.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
    }
    if ((bool)((UnityEngine.Object)this.m_event_parent))
      this.m_event_parent.gameObject.SetActive(false);
    if ((bool)((UnityEngine.Object)this.m_event_child))
      this.m_event_child.gameObject.SetActive(false);
    if ((bool)((UnityEngine.Object)this.m_flag_icon_root))
      this.m_flag_icon_root.gameObject.SetActive(false);
    if ((bool)((UnityEngine.Object)this.m_new_icon_root))
      this.m_new_icon_root.gameObject.SetActive(false);
    if ((UnityEngine.Object)this.m_event_quest_icon != (UnityEngine.Object)null)
      this.m_event_quest_icon.gameObject.SetActive(false);
    if ((UnityEngine.Object)this.m_event_enemy_icon != (UnityEngine.Object)null)
      this.m_event_enemy_icon.gameObject.SetActive(false);
    if ((UnityEngine.Object)this.m_complete_icon != (UnityEngine.Object)null)
      this.m_complete_icon.gameObject.SetActive(false);
    if ((UnityEngine.Object)this.m_event_remain_to_start != (UnityEngine.Object)null)
      this.m_event_remain_to_start.gameObject.SetActive(false);
    if ((UnityEngine.Object)this.m_event_remain_to_start_label != (UnityEngine.Object)null)
      this.m_event_remain_to_start_label.gameObject.SetActive(false);
    if ((bool)((UnityEngine.Object)this.m_prepared_icon))
      this.m_prepared_icon.gameObject.SetActive(false);

		// 示現時点の位置情報を保持します
		m_spawn_pos = this.transform.localPosition;
  }

  /// <summary>
  /// Runs the stage path, the special path or both, depending on which data Init received; with
  /// neither it does nothing, and _set_brightness_immediate skips the fade.
  /// </summary>
  public void UpdateIconVisible(bool _set_brightness_immediate = false)
  {
    if (this.stageData != null)
      this.UpdateIconVidibleStage(_set_brightness_immediate);
    if (this.specialStageIconData == null)
      return;
    this.UpdateIconVidibleSpecial(_set_brightness_immediate);
  }

  /// <summary>
  /// 表示状態を更新
  /// </summary>
  private void UpdateIconVidibleStage(bool _set_brightness_immediate)
  {
    // Debug-category stages are never shown.
    if (this.stageData != null && this.stageData.category == GameClass.Stage.eCategory.DEBUG)
    {
      SetVisible(false);
      return;
    }
    //プレイ可能の場合、プレイ不可能の場合、それ以外の場合により色を変える
    bool playable = this.stageData.IsPlayable(this.difficulty, false, true, true);
    bool releasableOnCurrentVersion = false;
    // A playable NORMAL stage that is not releasable on the current version is dimmed and shows
    // the prepared icon, but releasableOnCurrentVersion becomes true, so its collider stays
    // enabled below.
    if (playable && this.stageData.category == GameClass.Stage.eCategory.NORMAL)
    {
      if (!this.stageData.IsReleasableOnCurrentVersion(this.difficulty))
      {
        playable = false;
        releasableOnCurrentVersion = true;
				if ((bool)m_prepared_icon)
					m_prepared_icon.gameObject.SetActive(releasableOnCurrentVersion);
			}
      SetVisible(true);
    }
    else if (playable || this.m_current_destination_id == this.stageData.destination_id || (this.stageData.category == GameClass.Stage.eCategory.CANNON || this.stageData.category == GameClass.Stage.eCategory.QUEST_COUNTER || this.stageData.category == GameClass.Stage.eCategory.LOCK && this.stageData.IsReleasableOnCurrentVersion(this.difficulty)))
    {
      SetVisible(true);
      foreach (ParticleSystem componentsInChild in this.GetComponentsInChildren<ParticleSystem>(true))
        componentsInChild.gameObject.SetActive(playable);
    }
    // The label text comes from the stage icon data only when the symbol asks for a label.
    if (this.m_symbol.labelDrawFlag)
    {
      this.m_stage_name.gameObject.SetActive(true);
      this.m_stage_name.text = this.stageIconData.LabelText;
    }
    float _brightness = 1f;
    // Unplayable stages lose their collider except in the not-yet-releasable normal case, and all
    // of them are dimmed to 0.35.
    if (!playable)
    {
      if (!releasableOnCurrentVersion)
        this.SetBoxColliderEnable(false);
      else
        this.SetBoxColliderEnable(true);
      _brightness = StageIcon.BRIGHTNESS_STAGE_NOT_SELECT;
    }
    else
      this.SetBoxColliderEnable(true);
    if (_set_brightness_immediate)
      this.SetBrightnessImmediately(_brightness);
    else
      this.SetAimBrightness(_brightness);
    // The flag marks the stage the manager currently holds as active.
    if ((UnityEngine.Object)this.m_owner_map.stageIconManager.activeStage == (UnityEngine.Object)this)
      this.m_flag_icon_root.gameObject.SetActive(true);
    else
      this.m_flag_icon_root.gameObject.SetActive(false);
    if (playable)
    {
      // Complete takes priority over new; when the stage is complete, the new icon is left as it
      // was.
      if (this.stageData.IsComplete(this.difficulty))
        this.m_complete_icon.gameObject.SetActive(true);
      else if (this.stageData.IsNew(this.difficulty))
        this.m_new_icon_root.gameObject.SetActive(true);
      else
        this.m_new_icon_root.gameObject.SetActive(false);
      // The event badge is shown only while the group's event is enabled; this method never hides
      // it.
      if (EventManager.IsEnableParamChangeEvents(this.stageData.event_group_id))
      {
        this.m_event_parent.gameObject.SetActive(true);
        if ((UnityEngine.Object)this.m_event_child != (UnityEngine.Object)null)
          this.m_event_child.gameObject.SetActive(true);
      }
			// どっちも有効の場合は、イベントクエエリをイベントエアリア表示にします
			bool isEnableEventQuestIcon = false;
			bool isEnableEventEnemyIcon = false;
			// For EVENT stages, each enabled quest sets one flag: a boss-stage event marks the
			// enemy icon and any other event marks the quest icon.
			if(this.stageData.category == GameClass.Stage.eCategory.EVENT) {
				List<GameClass.Quest> questList = this.stageData.GetMyStageQuests(difficulty, true, true);
				if(questList != null) {
					foreach(GameClass.Quest quest in questList) {
						// 有効であるか
						if(quest.isEnableEvent) {
							if(EventManager.IsEnableEventsByCategory(quest.event_time_id, EventManager.eCategory.BOSS_STAGE)) {
								isEnableEventEnemyIcon = true;
							} else {
								isEnableEventQuestIcon = true;
							}
						}
					}
				}
			}
			// 上下のアイコンの描画切り替え
			if(isEnableEventQuestIcon && isEnableEventEnemyIcon) {
				isEnableEventQuestIcon = false;
			}
			// Both icons are written for every playable stage, so a badge from an earlier update
			// is cleared.
			m_event_quest_icon.gameObject.SetActive(isEnableEventQuestIcon);
			m_event_enemy_icon.gameObject.SetActive(isEnableEventEnemyIcon);
		}
    // Only a logically visible coin stage starts the end-time watcher, and only when some event
    // time still ends in the future.
    if (!this.m_visible || this.stageData == null || this.stageData.category != GameClass.Stage.eCategory.COIN)
      return;
    GameClass.EventTimes eventTimes = this.GetNearestEventTime(this.stageData);
    if (eventTimes == null)
      return;
    // Started on the owning map, so deactivating this icon's GameObject does not stop it.
    this.m_owner_map.StartCoroutine(this.CheckEventRemainTime(eventTimes));
  }

  /// <summary>
  /// 特殊ワープ表示情報更新
  /// </summary>
  private void UpdateIconVidibleSpecial(bool _set_brightness_immediate)
  {
    float _brightness = 1f;
    // DEACTIVE leaves visibility as it was and does not show the label, while both other states
    // make the icon visible.
    switch (StageIconSpecialStateChecker.Check(this.specialStageIconData))
    {
      case StageIconSpecialStateChecker.State.DEACTIVE:
        this.SetBoxColliderEnable(false);
        _brightness = StageIcon.BRIGHTNESS_SPECIAL_STAGE_NOT_SELECT;
        break;
      case StageIconSpecialStateChecker.State.VISIBLE:
        this.SetBoxColliderEnable(true);
        this.SetVisible(true);
        this.m_stage_name.gameObject.SetActive(true);
        break;
      case StageIconSpecialStateChecker.State.VISIBLE_DEACTIVE:
        this.SetVisible(true);
        this.m_stage_name.gameObject.SetActive(true);
        this.SetBoxColliderEnable(false);
        _brightness = StageIcon.BRIGHTNESS_SPECIAL_STAGE_NOT_SELECT;
        break;
    }
    this.m_stage_name.text = this.specialStageIconData.LabelText;
    // Both branches apply the brightness in this frame without a fade; only the false branch also
    // records it as the aim.
    if (_set_brightness_immediate)
      this.SetBrightness(_brightness);
    else
      this.SetBrightnessImmediately(_brightness);
    // The new icon never shows for special warps.
    this.m_new_icon_root.gameObject.SetActive(false);
    // The countdown to the coin event start appears only when the coin function is released, the
    // icon is logically visible, the countdown object exists and the special icon id is 1.
    if (!FunctionReleaseManager.Instance.IsEnable(FunctionReleaseManager.eFunction.COIN) || !this.m_visible || this.m_event_remain_to_start == null || this.specialStageIconData.SpecialIconId != 1)
      return;
    this.CheckStartUpdateEventRemainTime();
  }

  private void CheckStartUpdateEventRemainTime()
  {
    // Takes the first COIN stage in the cached world map data.
    GameClass.Stage stage1 = System.Array.Find<GameClass.Stage>(ServerCache.cacheGameData.worldMapQuestInfo.stages, (Predicate<GameClass.Stage>)(s => s.category == GameClass.Stage.eCategory.COIN));
    if (stage1 == null)
      Debug.LogError((object)"coin stage data not found.");
    GameClass.EventTimes nearestEventTime = this.GetNearestEventTime(stage1);
    // No countdown when no coin event time ends in the future or the nearest one is already
    // running.
    if (nearestEventTime == null || EventManager.IsEnableEventById(nearestEventTime.event_time_id))
      return;
    // Runs on the owning map so it survives this icon being deactivated by culling.
    this.m_owner_map.StartCoroutine(this.UpdateEventRemainTimeToStart(nearestEventTime));
    this.m_event_remain_to_start.gameObject.SetActive(true);
    this.m_event_remain_to_start_label.gameObject.SetActive(true);
  }

  /// <summary>
  /// 装飾表示情報を非表示にするメソッド
  /// </summary>
  public void SetDecoIconInvisible()
  {
    // Hides every badge and skips any missing one; CheckEventRemainTime calls it when the coin
    // event ends.
    if ((bool)((UnityEngine.Object)this.m_new_icon_root))
      this.m_new_icon_root.gameObject.SetActive(false);
    if ((bool)((UnityEngine.Object)this.m_flag_icon_root))
      this.m_flag_icon_root.gameObject.SetActive(false);
    if ((bool)((UnityEngine.Object)this.m_event_parent))
      this.m_event_parent.gameObject.SetActive(false);
    if ((bool)((UnityEngine.Object)this.m_event_child))
      this.m_event_child.gameObject.SetActive(false);
    if ((bool)((UnityEngine.Object)this.m_event_quest_icon))
      this.m_event_quest_icon.gameObject.SetActive(false);
    if ((UnityEngine.Object)this.m_event_enemy_icon != (UnityEngine.Object)null)
      this.m_event_enemy_icon.gameObject.SetActive(false);
    if ((UnityEngine.Object)this.m_complete_icon != (UnityEngine.Object)null)
      this.m_complete_icon.gameObject.SetActive(false);
    if ((UnityEngine.Object)this.m_event_remain_to_start != (UnityEngine.Object)null)
      this.m_event_remain_to_start.gameObject.SetActive(false);
    if ((UnityEngine.Object)this.m_event_remain_to_start_label != (UnityEngine.Object)null)
      this.m_event_remain_to_start_label.gameObject.SetActive(false);
    if (!(bool)((UnityEngine.Object)this.m_prepared_icon))
      return;
    this.m_prepared_icon.gameObject.SetActive(false);
  }

  public void SetBoxColliderEnable(bool _flag)
  {
    // Uses whichever BoxCollider is on this GameObject and does nothing without one.
    BoxCollider component = this.GetComponent<BoxCollider>();
    if (component == null)
      return;
    component.enabled = _flag;
  }

  public void SetAimBrightness(float _brightness)
  {
    // An unchanged aim restarts nothing, so repeated UpdateIconVisible calls do not reset a fade
    // in progress.
    if ((double) _brightness == (double) this.m_sprites_aim_brightness)
      return;
    this.m_sprites_aim_brightness = _brightness;
    // Timing restarts from zero so the new fade lasts the full duration.
    this.m_time_count = 0.0f;
    this.StopCoroutine(this.UpdateBrightness());
    this.StartCoroutine(this.UpdateBrightness());
  }

  public void SetBrightnessImmediately(float _brightness)
  {
    // Any press offset is included, so an icon held down stays darkened.
    this.m_sprites_aim_brightness = _brightness;
    this.m_sprites_brightness = this.m_sprites_aim_brightness + this.m_sprites_press_brightness;
    this.SetBrightness(this.m_sprites_brightness);
  }

  /// <summary>
  /// Multiplies each stored default color by the factor and forces alpha to 1, because scaling a
  /// Color also scales alpha; white at 0.35 becomes (0.35, 0.35, 0.35, 1). The brightness fields
  /// are not changed here.
  /// </summary>
  private void SetBrightness(float brightness)
  {
    Color color;
    foreach (KeyValuePair<UIWidget, Color> keyValuePair in this.m_widget_default_color_map)
    {
      color = keyValuePair.Value * brightness;
      Color color1 = new Color(color.r, color.g, color.b, 1f);
      keyValuePair.Key.color = color1;
    }
    foreach (KeyValuePair<SpriteRenderer, Color> keyValuePair in this.m_sprite_default_color_map)
    {
      color = keyValuePair.Value * brightness;
      Color color2 = new Color(color.r, color.g, color.b, 1f);
      keyValuePair.Key.color = color2;
    }
  }

  private IEnumerator UpdateBrightness()
  {
    while (true)
    {
      // The target is recomputed every frame, so a press or release during a fade redirects it.
      float aim = this.m_sprites_aim_brightness + this.m_sprites_press_brightness;
      if ((double) aim != (double) this.m_sprites_brightness)
      {
        this.m_time_count += Time.deltaTime;
        // Linear interpolation from m_sprites_brightness, which stays fixed until the end; going
        // from 1 to 0.35, at 0.075 s the rate is 0.5 and the value is (0.35 - 1) * 0.5 + 1 =
        // 0.675.
        float rate = this.m_time_count / CHANGE_COLOR_COUNT;
        float brightness = (aim - this.m_sprites_brightness) * rate + this.m_sprites_brightness;
        // At or past the full duration the value snaps to the target and is stored, so the next
        // frame finds them equal and the loop ends.
        if ((double) rate >= 1.0)
        {
          brightness = aim;
          this.m_sprites_brightness = brightness;
        }
        this.SetBrightness(brightness);
      }
      else
        break;
      yield return null;
    }
  }

  /// <summary>
  /// イベント開始までの残り時間を更新します
  /// </summary>
  /// <param name="event_times">対象となるイベントの開催時間</param>
  private IEnumerator UpdateEventRemainTimeToStart(GameClass.EventTimes event_times)
  {
    // A second start while one countdown runs exits at once.
    if (this.m_updating_remain_time)
      yield break;
    this.m_updating_remain_time = true;
    // Resetting these forces the first frame to rewrite the label.
    this.m_prev_hours = -1;
    this.m_prev_minutes = -1;
    this.m_prev_seconds = -1;
    while (true)
    {
      DateTime start_time = event_times.start_time_dt;
      TimeSpan remainTime = start_time - GlobalObject.Instance.serverTime.serverDateTime;
      // Starting from the current text means a frame with no change keeps what is shown.
      string str = this.m_event_remain_to_start_label.text;
      if (start_time <= GlobalObject.Instance.serverTime.serverDateTime)
      {
        str = "00:00";
        // The stage whose event_time_id matches this event has its quest data requested again.
        GameClass.Stage stage = System.Array.Find<GameClass.Stage>(ServerCache.cacheGameData.worldMapQuestInfo.stages, (Predicate<GameClass.Stage>)(s => s.event_time_id == event_times.event_time_id));
        WorldMapDataGetter dataGetter = new WorldMapDataGetter();
        dataGetter.RequestGetQuestDataByStage(stage.id, this.difficulty);
        // The request is driven by hand each frame until it no longer needs waiting.
        while (dataGetter.IsNeedWait())
        {
          dataGetter.Update();
          yield return null;
        }
        // Waits until no popup is open and the map is in STANDBY before asking the player.
        while (PopupListManager.instance.isOpen || WorldMapState.stateCur != WorldMapState.eState.STANDBY)
          yield return null;
        // If the refreshed data still does not show the event as enabled, the guard is cleared
        // first so the restarted check can begin a new countdown.
        if (!EventManager.IsEnableEventById(event_times.event_time_id))
        {
          this.m_updating_remain_time = false;
          this.CheckStartUpdateEventRemainTime();
          yield break;
        }
        // Confirmation popup; title, body and button labels come from the "ConfirmCoinStageOpen"
        // window text when it exists.
        PopupCommonWindow.CommonWindowParam windowParam = new PopupCommonWindow.CommonWindowParam(PopupCommonWindow.eButtonType.OK_CANCEL, string.Empty, string.Empty);
        s_window_text.Record windowText = StaticTextLoader.GetWindowText("ConfirmCoinStageOpen");
        if (windowText != null)
        {
          windowParam.title = windowText.title;
          windowParam.comment = windowText.contents;
        }
        PopupCommonWindow window = PopupListManager.instance.Open<PopupCommonWindow>((object)windowParam, (EventDelegate)null);
        if (windowText != null)
        {
          window.SetOkButtonLabel(windowText.ok);
          window.SetCancelButtonLabel(windowText.cancel);
        }
        // OK selects the stage's first quest and then boots the WorldMap scene again; Cancel only
        // reboots the scene.
        window.SetOkButtonEvent(new EventDelegate(new EventDelegate.Callback(() =>
        {
          WorldMapSelectQuest.Change(stage.GetMyStageQuests(this.difficulty, true, true)[0], true, false, false);
          ResourceManager.LoadToLocal<GameObject>("Scenes/WorldMap").GetComponent<SceneRoot>().Boot();
        })));
        window.SetCancelButtonEvent(new EventDelegate(new EventDelegate.Callback(() =>
        {
          ResourceManager.LoadToLocal<GameObject>("Scenes/WorldMap").GetComponent<SceneRoot>().Boot();
        })));
        break;
      }
      // One day or more shows the localized day format with Days, under one hour shows minutes and
      // seconds, and anything else shows the hour format; 2 days 3 hours gives Days = 2, 0 h 4 m 7
      // s gives "04:07", and 5 h 20 m gives Hours = 5.
      if (remainTime.Days >= 1)
      {
        if (string.IsNullOrEmpty(this.m_day_string))
          this.m_day_string = StaticTextLoader.GetCommonTextByKey("Day");
        if (this.m_prev_days != remainTime.Days)
        {
          str = string.Format(this.m_day_string, (object)remainTime.Days);
          this.m_prev_days = remainTime.Days;
        }
      }
      else if (remainTime.Hours < 1)
      {
        if (this.m_prev_minutes != remainTime.Minutes || this.m_prev_seconds != remainTime.Seconds)
        {
          str = string.Format("{0:D2}:{1:D2}", (object)remainTime.Minutes, (object)remainTime.Seconds);
          this.m_prev_minutes = remainTime.Minutes;
          this.m_prev_seconds = remainTime.Seconds;
        }
      }
      else
      {
        if (string.IsNullOrEmpty(this.m_hour_string))
          this.m_hour_string = StaticTextLoader.GetCommonTextByKey("Hour");
        if (this.m_prev_hours != remainTime.Hours)
        {
          str = string.Format(this.m_hour_string, (object)remainTime.Hours);
          this.m_prev_hours = remainTime.Hours;
        }
      }
      // The label is assigned only when its text actually changes.
      if (str != this.m_event_remain_to_start_label.text)
        this.m_event_remain_to_start_label.text = str;
      yield return (object)null;
    }
    // Reached only after the start time passes, which frees the guard.
    this.m_updating_remain_time = false;
  }

  private IEnumerator CheckEventRemainTime(GameClass.EventTimes event_times)
  {
    // A second watcher for the same icon exits at once.
    if (this.m_checking_remain_time)
      yield break;
    this.m_checking_remain_time = true;
    this.m_prev_seconds = -1;
    while (true)
    {
      // Polls every frame until server time passes the end, then hides the badges, dims to 0.5
      // directly and disables the collider.
      if (GlobalObject.Instance.serverTime.serverDateTime > event_times.end_time_dt)
      {
        this.SetDecoIconInvisible();
        this.SetBrightness(StageIcon.BRIGHTNESS_SPECIAL_STAGE_NOT_SELECT);
        this.SetBoxColliderEnable(false);
        break;
      }
      yield return null;
    }
    this.m_checking_remain_time = false;
  }

  /// <summary>
  /// Among cached event times sharing the stage's event_time_id, it takes the first entry that ends
  /// after now, then switches to any later entry that starts earlier but still after now. With now
  /// at 10:00, A starting 12:00 and B at 11:00, A is picked first and B replaces it. It returns
  /// null when no entry ends after now.
  /// </summary>
  private GameClass.EventTimes GetNearestEventTime(GameClass.Stage _stage_data)
  {
    GameClass.EventTimes eventTimes1 = (GameClass.EventTimes)null;
    GameClass.EventTimes[] numArray = System.Array.FindAll<GameClass.EventTimes>(ServerCache.cacheGameData.event_times, (Predicate<GameClass.EventTimes>)(a => a.event_time_id == _stage_data.event_time_id));
    // No matching entry is only logged; the loop then runs over nothing and null is returned.
    if (numArray == null || numArray.Length == 0)
      Debug.LogError((object)("stage event_data not found. event_time_id = " + (object)_stage_data.event_time_id));
    foreach (GameClass.EventTimes eventTimes2 in numArray)
    {
      if (eventTimes1 == null)
      {
        if (eventTimes2.end_time_dt > GlobalObject.Instance.serverTime.serverDateTime)
          eventTimes1 = eventTimes2;
      }
      else
      {
        DateTime date1 = eventTimes1.start_time_dt;
        DateTime date2 = eventTimes2.start_time_dt;
        if (date1 > date2 && date2 > GlobalObject.Instance.serverTime.serverDateTime)
          eventTimes1 = eventTimes2;
      }
    }
    return eventTimes1;
  }

  /// <summary>
  /// このスレート上のワープゾーンかの判断に使用するワープのビジビリティ
  /// 描画を決定するのは gameObject.setActive なので、注意
  /// </summary>
  public void SetVisible(bool @set, bool changeActiveImmidiataly = false)
  {
    // Without changeActiveImmidiataly only the flag changes, and CheckIsInCameraView applies it
    // later.
    m_visible = @set;
    if (changeActiveImmidiataly)
    {
      gameObject.SetActive(m_visible);

      if (m_animator)
        m_animator.enabled = m_visible;
    }
  }

  public bool GetVisible()
  {
    return m_visible;
  }

  public void SetFoundationEnable(bool @set)
  {
    // Needs the symbol and both foundation objects; otherwise nothing changes.
    if ((UnityEngine.Object) this.m_symbol == (UnityEngine.Object) null || (UnityEngine.Object) this.m_symbol.foundationOn == (UnityEngine.Object) null || (UnityEngine.Object) this.m_symbol.foundationOff == (UnityEngine.Object) null)
      return;
    if (@set)
    {
      this.m_symbol.foundationOn.gameObject.SetActive(true);
      this.m_symbol.foundationOff.gameObject.SetActive(false);
    }
    else
    {
      this.m_symbol.foundationOn.gameObject.SetActive(false);
      this.m_symbol.foundationOff.gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Applies one sorting order to every collected sprite; the list exists only after Init.
  /// </summary>
  public void SetSortOrder(int order)
  {
    foreach (SpriteRenderer stageIcon in this.m_stage_icons)
      stageIcon.sortingOrder = order;
  }

  /// <summary>
  /// Switchのアイコンのアクティブ/非アクティブを切り替える
  /// </summary>
  public void SwitchIcon(bool @set)
  {
    if (!isSwitchable) return;

    // Exactly one of the ON and OFF sprites stays active.
    m_switch_icon_on.gameObject.SetActive(@set);
    m_switch_icon_off.gameObject.SetActive(!@set);
  }

  /// <summary>
  /// フラグアイコンのアクティブ・非アクティブを切り替える
  /// </summary>
  public void SetFlagIconEnable(bool @set)
  {
    if ((UnityEngine.Object) this.m_flag_icon_root == (UnityEngine.Object) null)
      return;
    this.m_flag_icon_root.gameObject.SetActive(@set);
  }

  /// <summary>
  /// Moves each badge to the symbol's offset and skips missing ones; the event parent takes the
  /// conflicted offset when the quest icon is active in the hierarchy at call time.
  /// </summary>
  public void SetupOffset(StageIconSymbol symbol)
  {
    if ((UnityEngine.Object) this.m_event_parent != (UnityEngine.Object) null)
    {
      if ((UnityEngine.Object) this.m_event_quest_icon != (UnityEngine.Object) null && this.m_event_quest_icon.gameObject.activeInHierarchy)
        this.m_event_parent.localPosition = symbol.eventParentCouflictedPosOffset;
      else
        this.m_event_parent.localPosition = symbol.eventParentPosOffset;
    }
    if ((UnityEngine.Object) this.m_flag_icon_root != (UnityEngine.Object) null)
      this.m_flag_icon_root.localPosition = symbol.flagIconPosOffset;
    if ((UnityEngine.Object) this.m_new_icon_root != (UnityEngine.Object) null)
      this.m_new_icon_root.localPosition = symbol.newIconPosOffset;
    if ((UnityEngine.Object) this.m_event_quest_icon != (UnityEngine.Object) null)
      this.m_event_quest_icon.transform.localPosition = symbol.eventQuestIconPosOffset;
    if ((UnityEngine.Object) this.m_stage_name != (UnityEngine.Object) null)
      this.m_stage_name.transform.localPosition = symbol.stageNamePosOffset;
    if ((UnityEngine.Object) this.m_event_enemy_icon != (UnityEngine.Object) null)
      this.m_event_enemy_icon.localPosition = symbol.eventEnemyIconPosOffset;
    if ((UnityEngine.Object) this.m_complete_icon != (UnityEngine.Object) null)
      this.m_complete_icon.localPosition = symbol.completeIconPosOffset;
    if ((UnityEngine.Object) this.m_event_remain_to_start != (UnityEngine.Object) null)
      this.m_event_remain_to_start.localPosition = symbol.eventTimeRemainToStartOffset;
    if (!((UnityEngine.Object) this.m_prepared_icon != (UnityEngine.Object) null))
      return;
    this.m_prepared_icon.localPosition = symbol.prepareIconPosOffset;
  }

  /// <summary>
  /// Intentionally empty hover handlers.
  /// </summary>
  public void OnHoverOver()
  {
  }

  public void OnHoverOut()
  {
  }

  /// <summary>
  /// Plays the Hover animation if there is an animator, and the restarted fade moves toward the aim
  /// lowered by 0.5.
  /// </summary>
  public void OnPress()
  {
    if ((bool) ((UnityEngine.Object) this.animator))
      this.animator.Play("Hover");
    this.m_sprites_press_brightness = StageIcon.BRIGHTNESS_PRESS_OFFSET;
    this.StopCoroutine(this.UpdateBrightness());
    this.StartCoroutine(this.UpdateBrightness());
  }

  public void OnRelease()
  {
    if ((bool) ((UnityEngine.Object) this.animator))
      this.animator.Play("HoverRelease");
    // Removing the offset lets the fade return to the plain aim.
    this.m_sprites_press_brightness = 0.0f;
    this.StopCoroutine(this.UpdateBrightness());
    this.StartCoroutine(this.UpdateBrightness());
  }

	// カメラのクリッピングに表示するワープを切り替える
	public void CheckIsInCameraView(float left, float right, float top, float bottom)
	{
		// Starts from logical visibility; only visible icons are tested against the bounds.
		var isVisible = m_visible;

		if(m_visible)
		{
			// Tests the spawn position, not the current one, against bounds widened by 100 on each
			// side, with top as the lower y limit and bottom as the upper; with left 0 and right
			// 800, x = -150 is culled and x = -50 kept.
			if(m_spawn_pos.x < left - VIEW_CLIP_RANGE_OFFSET
				|| m_spawn_pos.x > right + VIEW_CLIP_RANGE_OFFSET
				|| m_spawn_pos.y < top - VIEW_CLIP_RANGE_OFFSET
				|| m_spawn_pos.y > bottom + VIEW_CLIP_RANGE_OFFSET)
				isVisible = false;
		}

		// WorldMap側のfixedUpdateでUpdateが行われなくなるため
		this.enabled = isVisible;

		// SetActive and the animator change only when the result differs from the last applied
		// state.
		if(isVisible != m_prev_gameobject_active)
		{
			gameObject.SetActive(isVisible);

			if (m_animator)
				m_animator.enabled = isVisible;

			m_prev_gameobject_active = isVisible;
		}
	}
}
