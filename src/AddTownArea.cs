/*
 * Plays the presentation shown when a town area is unlocked. Setup loads the effect prefab under
 * the town's indicator attach point and writes the area name into both of its labels. It also
 * blocks touch, disables the medal button and halves the BGM volume. Update then drives the state
 * machine: a short wait, a camera move to the area with a sparkle effect, the unlock animation
 * plus a server notice, and a wait until both are done. Finish can jump to an End animation
 * instead. Entering END undoes what Setup changed, callers poll isEnd, and Release destroys the
 * effect instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// タウンに追加エリアが出来た
/// </summary>
public class AddTownArea : GMonoBehaviour {

    /// <summary>
    /// 追加した時に表示するエフェクトのプレハブへのパス
    /// </summary>
    private const string PREFAB_PATH_INDICATE_EFFECT = "Ui/TownUi/Prefab/AreaLiberation";

    /// <summary>
    /// カメラ移動までの待ち時間
    /// </summary>
    private const float WAIT_TIME = 0.5f;

    /// <summary>
    /// エリア開放時の画面タッチを出来ない制御用のキー
    /// </summary>
    private const string TOUCH_ENABLE_KEY = "AddTownArea";

    #region Parameter
    /// <summary>
    /// 表示するエフェクトのインスタンス
    /// </summary>
    private GameObject m_indicate_object;

    /// <summary>
    /// Animator
    /// </summary>
    private Animator m_indicate_anim;

    /// <summary>
    /// 開放したエリアのID
    /// </summary>
    private int m_area_id;

    /// <summary>
    /// 表示する数
    /// </summary>
    private int m_add_count;

    /// <summary>
    /// 通信フラグ
    /// </summary>
    private bool m_is_connect = false;
    #endregion

    /// <summary>
    /// 経過時間
    /// </summary>
    private float m_elapse_time;

    /// <summary>
    /// タウンエリアのサーバーデータ
    /// </summary>
    private GameClass.TownArea m_area_data;

    /// <summary>
    /// BGMの音量。表示中は小さくする
    /// </summary>
    private float m_bgm_volume = 1.0f;

    #region State
    /// <summary>
    /// エリアを開放した時の演出の状態
    /// </summary>
    private enum eAddTownArea {
        STANDBY = 0,
        FADEOUT,
        FADEOUT_WAIT,
        ADD_AREA,
        FADEIN,
        FADEIN_WAIT,
        MOVE_CAMERA,
        MOVE_CAMERA_WAIT,
        POPUP,
        POPUP_WAIT,
        END,
    }
    /// <summary>
    /// Setup registers handlers only for TIME_WAIT through END and starts at TIME_WAIT, so STANDBY
    /// is never entered by this class.
    /// </summary>
    private enum eState
    {
        STANDBY = 0,
        TIME_WAIT,
        MOVE_CAMERA,
        MOVE_CAMERA_WAIT,
        INDICATE,
        INDICATE_WAIT,
        FINISH,
        END,
    }
    /// <summary>
    /// Stays null until Setup runs, so Update does nothing on a component that has not been set up.
    /// </summary>
    private StateMachine<eState> m_sm;
    #endregion

    /// <summary>
    /// 終わったか
    /// </summary>
    public bool isEnd {
        get{
            // Becomes true by either route into END: straight from IndicateWait, or through FINISH
            // after Finish is called.
            return m_sm.stateCur == eState.END;
        }
    }

    void Update () {
        if(m_sm != null) {
            m_sm.ExecUpdate();
        }
	}

    /// <summary>
    /// セットアップ
    /// </summary>
    /// <param name="_area_id">エリアのID</param>
    /// <param name="_count">表示数</param>
    public void Setup(int _area_id, int _count) {
        m_area_id = _area_id;
        m_add_count = _count;
        // Resetting the timer here lets a reused component run its full wait again.
        m_elapse_time = 0.0f;

        m_sm = new StateMachine<eState>(eState.TIME_WAIT);
        m_sm.Add(eState.TIME_WAIT, TimeWaitAddArea);
        m_sm.Add(eState.MOVE_CAMERA, MoveCameraAddArea);
        m_sm.Add(eState.MOVE_CAMERA_WAIT, MoveCameraAddAreaWait);
        m_sm.Add(eState.INDICATE, Indicate);
        m_sm.Add(eState.INDICATE_WAIT, IndicateWait);
        m_sm.Add(eState.FINISH, FinishUpdate, null, null, FininshEnter, null);
        // END has no update handler, only EndEnter, so the machine stays parked there once
        // reached.
        m_sm.Add(eState.END, null, null, null, EndEnter, null);

        // Without an attach point or prefab, m_indicate_object stays null: Indicate then plays no
        // animation, and IndicateWait waits only for the server notice.
        Transform attach = TownManager.instance.indicatorAttach;
        if(attach != null) {
            // インスタンス生成
            GameObject effect_object = ResourceManager.LoadToLocal<GameObject>(PREFAB_PATH_INDICATE_EFFECT);
            if(effect_object != null) {
                m_indicate_object = GL3UIUtility.CreateInstance(effect_object, attach, effect_object.name);
                // The instance is kept hidden while its labels are filled and is shown again
                // further down.
                m_indicate_object.SetActive(false);
                m_indicate_anim = m_indicate_object.GetComponent<Animator>();
            }
        }

        // Find returns null when no static area matches m_area_id; MoveCameraAddArea checks for
        // that, and the label text below falls back to an empty name.
        m_area_data = GlobalObject.Instance.serverTownStaticChache.town_areas.Find((GameClass.TownArea ta) =>
        {
            return ta.id == m_area_id;
        });

        if(m_indicate_object != null) {
            string area_key = "Town_Area";
            // The common text for the key "Town_Area" is used as a format string, with the area
            // name inserted as its argument.
            string name = string.Format(StaticTextLoader.GetCommonTextByKey(area_key), m_area_data != null ? m_area_data.name : string.Empty);

            m_indicate_object.transform.Find("Name/Lbl1_NameFore").GetComponent<UILabel>().text = name;
            m_indicate_object.transform.Find("Name/Lbl1_NameBack").GetComponent<UILabel>().text = name;
            m_indicate_object.SetActive(true);
            if(m_indicate_anim != null) {
                // Starting Idle at time 0 holds the effect in its idle pose until Indicate plays
                // the unlock clip.
                m_indicate_anim.Play("Idle", 0, 0.0f);
            }
        }

        //タッチ出来なくしておく
        TownUtility.PushCantTouchStack(TOUCH_ENABLE_KEY);

        //「勲章まとめよみ」ボタンを押せなくしておく
        TownManager.instance.SetEnableMedalButton(false);

        // BGMの音量を小さくする
        m_bgm_volume = GlobalObject.Instance.soundManager.GetBgmVolume();
        // The volume read here is stored so EndEnter can restore it; for example, 0.8 is stored,
        // 0.4 is set, and 0.8 comes back at END.
        GlobalObject.Instance.soundManager.SetBgmVolume(m_bgm_volume * 0.5f);
    }

    /// <summary>
    /// 破棄
    /// </summary>
    public void Release() {
        // Release only drops the Animator and destroys the effect; the volume, touch block and
        // medal button are restored only in EndEnter.
        if(m_indicate_anim != null) {
            m_indicate_anim = null;
        }

        if(m_indicate_object != null) {
            GameObject.Destroy(m_indicate_object);
            m_indicate_object = null;
        }
    }

    /// <summary>
    /// 終了する
    /// </summary>
    public void Finish() {
        // This moves to FINISH from whatever state is current. If it is called before INDICATE,
        // SetTownAreaAddCheck is not reached.
        m_sm.ChangeState(eState.FINISH);
    }

    /// <summary>
    /// 演出開始がカメラを動かすまでの間の待ち時間
    /// </summary>
    void TimeWaitAddArea() {
        // The timer adds the fixed timestep on each Update call, not the frame time; with a 0.02
        // step it takes about 25 to 26 calls to pass 0.5.
        m_elapse_time += Time.fixedDeltaTime;

        if(m_elapse_time > WAIT_TIME) {
            m_sm.ChangeState(eState.MOVE_CAMERA);
        }
    }

    /// <summary>
    /// エリア追加でカメラを移動する
    /// </summary>
    void MoveCameraAddArea() {
        if(m_area_data != null) {
            // If no static area matches the id, the camera is left where it is.
            TownCamera.instance.SetCameraPos(m_area_data.position);
        }

        TownAreaBase town_area = TownFieldManager.instance.GetTownArea(m_area_id);
        if(town_area != null) {
            // The sparkle effect is parented at the area's local origin, and the fireworks sound
            // plays only when the effect is created.
            TownEffect addEffect = TownEffectManager.instance.CreateEffect<TownEffect>("kirakira");
            if(addEffect != null) {
                addEffect.SetParent(town_area.trans);
                addEffect.SetLocalPos(Vector3.zero);
                addEffect.SetScale(Vector3.one);
                SoundInfo.eSeId se_id = SoundInfo.eSeId.TOWN_FIREWORKS;
                SoundUtil.PlaySE(se_id);
            }
        }
        // The state changes right after the camera request; the next state waits for the movement
        // to finish.
        m_sm.ChangeState(eState.MOVE_CAMERA_WAIT);
    }

    /// <summary>
    /// エリア追加でのカメラの移動の終了待ち
    /// </summary>
    void MoveCameraAddAreaWait() {
        // Polled on every Update, so the wait lasts as long as TownUtility reports the camera is
        // moving.
        if(TownUtility.isMoveCamera) {
            return;
        }
        m_sm.ChangeState(eState.INDICATE);
    }

    void Indicate() {
        if(m_indicate_object != null) {
            SoundInfo.eSeId se_id = SoundInfo.eSeId.TOWN_OPEN_AREA;
            SoundUtil.PlaySE(se_id);
            m_indicate_object.SetActive(true);

            // A count of 0 plays the "AreaLiberation" clip, and any other value plays
            // "StraightLiberation".
            if(m_add_count == 0) {
                m_indicate_anim.Play("AreaLiberation", 0, 0.0f);
            } else {
                m_indicate_anim.Play("StraightLiberation", 0, 0.0f);
            }
        }

        // The server notice is sent even when no effect instance exists.
        SetTownAreaAddCheck(m_area_id);

        m_sm.ChangeState(eState.INDICATE_WAIT);
    }

    void IndicateWait() {
        if(m_indicate_anim != null) {
            // normalizedTime reaches 1.0 when the first pass of the current clip has completed, so
            // the state holds until then.
            if(m_indicate_anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f) {
                return;
            }
        }

        // The state also waits for the notice request; m_is_connect is cleared by okFunc or when
        // the coroutine finishes normally.
        if(m_is_connect) {
            return;
        }
        // This path goes straight to END, so the End clip from FininshEnter does not play here.
        m_sm.ChangeState(eState.END);
    }

    void FininshEnter() {
        if(m_indicate_anim != null) {
            m_indicate_anim.Play("End", 0, 0.0f);
        }
    }

    void FinishUpdate() {
        if(m_indicate_anim != null) {
            // Waits for the End clip to reach normalizedTime 1.0 before ending. Without an
            // Animator it ends on the first update.
            if(m_indicate_anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f) {
                return;
            }
        }
        m_sm.ChangeState(eState.END);
    }

    void EndEnter() {
        // BGMの音量を戻す
        GlobalObject.Instance.soundManager.SetBgmVolume(m_bgm_volume);

        //操作不能を解除
        TownUtility.PopCantTouchStack(TOUCH_ENABLE_KEY);

        //「勲章まとめよみ」ボタンを押せるようにしておく
        if(!UITutorialManager.IsPlaying()) {
            // The medal button stays disabled while a tutorial is playing.
            TownManager.instance.SetEnableMedalButton(true);
        }
    }

    /// <summary>
    /// エリアを開放した事を通知する
    /// </summary>
    private void SetTownAreaAddCheck(int _area_id) {
        // The flag is set before the coroutine starts, so IndicateWait blocks from the same frame
        // on.
        m_is_connect = true;
        StartCoroutine(_SetTownAreaAddCheck(_area_id));
    }

    /// <summary>
    /// エリアを開放した事を通知する
    /// </summary>
    /// <returns></returns>
    private IEnumerator _SetTownAreaAddCheck(int _area_id) {
        ServerConnectController connect_ctrl = ServerManagerSingleton<ServerManager.SetTownAreaAddCheck>.instance.Request(GlobalObject.Instance.user_guid, _area_id);
        // The error dialog offers a retry. retryFunc calls SetTownAreaAddCheck again, which sets
        // the flag and starts a new request coroutine.
        connect_ctrl.errorButtonType = ServerErrorManager.eButtonType.YES_RETRY;
        connect_ctrl.okFunc = delegate () {
            m_is_connect = false;
        };
        connect_ctrl.retryFunc = delegate () {
            SetTownAreaAddCheck(_area_id);
        };

        // The controller is pumped by hand once per frame until it reports it has ended.
        while(!connect_ctrl.isEnd) {
            connect_ctrl.Update();
            if(connect_ctrl.isEndError) {
                // On error this coroutine exits without releasing the controller or clearing
                // m_is_connect. The flag is then cleared by okFunc or by a retried run that
                // completes.
                yield break;
            }

            yield return null;
        }

        ServerConnectControllerUtil.ReleaseSafe(connect_ctrl);

        m_is_connect = false;
    }
}
