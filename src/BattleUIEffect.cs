/*
 * Shows battle presentation effects under this object: a result window with a win or lose
 * animation, start, boss, target and weakpoint effect prefabs, and wave-clear effects. Start, boss
 * and target effects share one Animator field, so each new one overwrites the reference and the
 * finish check and delete act only on the most recent one. Weakpoint effects build up in a list
 * until DeleteWeakpointEffect destroys them together. Callers play an effect, poll the matching
 * IsFinished method, then call the matching Delete method.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// [ゲーム]演出系処理
/// </summary>
public class BattleUIEffect : GMonoBehaviour
{
    private GameObject m_battle_result;
    private Animator m_wave_start_effect_anim;
    private Animator m_wave_clear_effect_anim;
    /// <summary>
    /// Holds the Animator of every weakpoint effect spawned since the last DeleteWeakpointEffect.
    /// </summary>
    private List<Animator> m_wave_weakpoint_anim = new List<Animator>(); // 弱点ターゲットアニメーション
    /// <summary>
    /// Its Camera turns weakpoint screen positions into world positions in
    /// PlayStartWeakpointEffect.
    /// </summary>
    private CacheGameObject m_back_camera = new CacheGameObject("BackCamera", FindType.WithTag, null);

    /// <summary>
	/// [ゲーム]戦闘結果ウィンドウ
	/// </summary>
    private GameObject battleResult
    {
        get
        {
            // Looks up the child named "BattleResult" on first use and reuses it afterwards; the
            // child must exist, since gameObject is read from the lookup result.
            if (m_battle_result == null)
            {
                m_battle_result = transformex.transform.FindChild("BattleResult").gameObject;
            }
            return m_battle_result;
        }
    }

    /// <summary>
    /// [ゲーム]戦闘結果を開く
    /// </summary>
    /// <param name="_is_win">自軍勝利</param>
    public void OpenResult(bool _is_win)
    {
        Debug.Log("OpenResult " + _is_win);
        string ani_name = _is_win ? "ResultWin" : "ResultLose";
        // The window is activated before Play so that its Animator is enabled when the state is
        // requested.
        battleResult.SetActive(true);
        battleResult.GetComponent<Animator>().Play(ani_name);
    }

    /// <summary>
    /// [ゲーム]戦闘結果を閉じる
    /// </summary>
    public void CloseResult()
    {
        battleResult.SetActive(false);
    }

    /// <summary>
    /// [ゲーム]戦闘結果が開かれているか
    /// </summary>
    public bool IsOpened()
    {
        // activeSelf reads only this object's own flag and ignores whether its parents are active.
        return battleResult.activeSelf;
    }

    /// <summary>
    /// [ゲーム]バトル開始演出再生
    /// </summary>
    public void PlayStartEffect()
    {
        // Instantiated as a child of this transform; the stored Animator replaces the reference to
        // any earlier start effect.
        var obj = GL3UIUtility.LoadPrefab(OKUtility.PATH_EFFECT_WAVE, transform, null);
        obj.SetActive(true);
        m_wave_start_effect_anim = obj.GetComponent<Animator>();
    }

    public void PlayStartBossEffect()
    {
        var obj = GL3UIUtility.LoadPrefab(OKUtility.PATH_EFFECT_BOSS, transform, null);
        obj.SetActive(true);
        m_wave_start_effect_anim = obj.GetComponent<Animator>();
    }

    public void PlayStartTargetEffect(Vector3 _vec, Camera _main_camera, UnitEnemyBase _unit)
    {
        var obj = GL3UIUtility.LoadPrefab(OKUtility.PATH_EFFECT_TARGET, transform, null);
        var gauge = obj.AddComponent<MatchTarget>();
        gauge.Init(_vec, _main_camera);
        m_wave_start_effect_anim = obj.GetComponent<Animator>();
        obj.SetActive(true);
    }

    public void PlayStartWeakpointEffect(Vector3 _vec, Camera _main_camera, UnitEnemyBase _unit, int _id)
    {
        var obj = GL3UIUtility.LoadPrefab(OKUtility.PATH_EFFECT_WEAKPOINT, transform, null);
        // ScreenToWorldPoint uses _vec.z as the distance from the back camera; the prefab keeps
        // its own z, so only x and y follow the target.
        Camera camera = m_back_camera.Cache.GetComponent<Camera>();

        Vector3 vec_back = camera.ScreenToWorldPoint(_vec);
        obj.transform.position = new Vector3(vec_back.x, vec_back.y, obj.transform.position.z);

        var gauge = obj.AddComponent<TargetGauge>();
        gauge.Init(camera, _main_camera, _unit, _id);
        obj.SetActive(true);
        // Appended rather than stored in the shared field, so several weakpoint markers can exist
        // at once.
        m_wave_weakpoint_anim.Add(obj.GetComponent<Animator>());
    }

    /// <summary>
    /// [ゲーム]バトル開始演出が終了したか
    /// </summary>
    public bool IsFinishedStartEffect()
    {
        // アニメーションが無い場合も終了扱い
        if (m_wave_start_effect_anim == null)
        {
            return true;
        }
        // Layer 0's normalizedTime reaches 1 once the current state has played through one full
        // length; for example, 0.5 means halfway through.
        return m_wave_start_effect_anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1;
    }

    /// <summary>
    /// [ゲーム]バトル開始演出を削除
    /// </summary>
    public void DeleteStartEffect()
    {
        // The field is not cleared, but after Unity finishes the destruction the Animator compares
        // equal to null, so the finish check then reports true.
        if (m_wave_start_effect_anim != null)
        {
            GameObject.Destroy(m_wave_start_effect_anim.gameObject);
        }
    }

    /// <summary>
    /// [ゲーム]弱点演出を削除
    /// </summary>
    public void DeleteWeakpointEffect()
    {
        // Entries already destroyed elsewhere compare equal to null and are skipped; clearing the
        // list afterwards drops every reference.
        for (int i = 0; i < m_wave_weakpoint_anim.Count; ++i)
        {
            if (m_wave_weakpoint_anim[i] != null)
            {
                GameObject.Destroy(m_wave_weakpoint_anim[i].gameObject);
            }
        }
        m_wave_weakpoint_anim.Clear();
    }

    public void PlayWaveClear()
    {
        // The child is looked up on every call instead of being cached like battleResult.
        var obj = transformex.transform.FindChild("Waveclear").gameObject;
        obj.SetActive(true);
    }

    public void HideWaveClear()
    {
        var obj = transformex.transform.FindChild("Waveclear").gameObject;
        obj.SetActive(false);
    }

    /// <summary>
    /// [ゲーム]ウェーブクリア演出再生
    /// </summary>
    public void PlayWaveClearEffect(int waveMax,int waveCount)
    {
        GameObject obj;
        // waveMax picks the prefab for 2 to 5 waves; any other value logs an error and returns
        // with m_wave_clear_effect_anim left unchanged.
        switch (waveMax)
        {
            case 2:
                obj = GL3UIUtility.LoadPrefab(OKUtility.PATH_EFFECT_WAVE_CLEAR02, transform, null);
                break;
            case 3:
                obj = GL3UIUtility.LoadPrefab(OKUtility.PATH_EFFECT_WAVE_CLEAR03, transform, null);
                break;
            case 4:
                obj = GL3UIUtility.LoadPrefab(OKUtility.PATH_EFFECT_WAVE_CLEAR04, transform, null);
                break;
            case 5:
                obj = GL3UIUtility.LoadPrefab(OKUtility.PATH_EFFECT_WAVE_CLEAR05, transform, null);
                break;
            default:
                Debug.LogError("WAVECLEARの数がおかしいです");
                return;
        }
        obj.SetActive(true);
        m_wave_clear_effect_anim = obj.GetComponent<Animator>();

        // スコア計算用
        var timeLbl = obj.transform.Find("Pivot/TimeCount/Lbl1_Count");
        if (timeLbl != null)
        {
            var lblCount = timeLbl.GetComponent<UILabel>();
            if (lblCount != null)
            {
                int count = BattleActionManager.playTime.GetTime();
                lblCount.text = count.ToString();
            }
        }

        // The state name is one step behind waveCount; for example, waveCount 3 plays "2ndClear".
        // Any other value logs an error, but the prefab stays active and the field has already
        // been set.
        switch (waveCount)
        {
            case 2:
                m_wave_clear_effect_anim.Play("1stClear");
                break;
            case 3:
                m_wave_clear_effect_anim.Play("2ndClear");
                break;
            case 4:
                m_wave_clear_effect_anim.Play("3rdClear");
                break;
            case 5:
                m_wave_clear_effect_anim.Play("4thClear");
                break;
            default:
                Debug.LogError("waveCountがおかしいです");
                return;
        }
        
    }

    /// <summary>
    /// [ゲーム]ウェーブクリア演出が終了したか
    /// </summary>
    public bool IsFinishedWaveClearEffect()
    {
        // アニメーションが無い場合も終了扱い
        if (m_wave_clear_effect_anim == null)
        {
            return true;
        }
        // Same completion rule as the start effect, applied to the wave-clear Animator.
        return m_wave_clear_effect_anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1;
    }

    /// <summary>
    /// [ゲーム]ウェーブクリア演出を削除
    /// </summary>
    public void DeleteWaveClearEffect()
    {
        // As with the start effect, the field is left set, and the finish check reads it as null
        // once destruction completes.
        if (m_wave_clear_effect_anim != null)
        {
            GameObject.Destroy(m_wave_clear_effect_anim.gameObject);
        }
    }
}
