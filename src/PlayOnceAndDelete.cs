/*
 * Awake turns off looping on every child particle system and picks the emitting one with the
 * longest duration. Update then destroys the object once the first child Animator has finished its
 * current base-layer state and that particle system has stopped with no live particles left.
 */
using UnityEngine;

/// <summary>
/// 再生が終わったら自身を削除する。
/// アニメーションとパーティクルに対応
/// </summary>
public class PlayOnceAndDelete : MonoBehaviour {
    private Animator m_anim;
    private ParticleSystem m_particle;
    /// <summary>
    /// Clearing isCheck pauses the destroy check without affecting playback.
    /// </summary>
    private bool m_is_check = true;

    public bool isCheck
    {
        get { return m_is_check; }
        set { m_is_check = value; }
    }

    void Awake()
    {
        m_anim = GetComponentInChildren<Animator>();


        //再生されるすべてのパーティクルのうち、一番長い時間のやつをセットする。
        ParticleSystem[] backupsary = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem backups in backupsary)
        {
            // Looping is switched off on all systems, emitting or not, so playback can end.
            if (backups.loop)
            {
                backups.loop = false;
            }
            if (backups.emission.enabled == false)
            {
                continue;
            }
            if (m_particle == null ||
                m_particle.duration < backups.duration)
            {
                m_particle = backups;
            }
        }
    }

    void Update()
    {
        if (!m_is_check)
        {
            return;
        }

        if (m_anim != null)
        {
            AnimatorStateInfo states = m_anim.GetCurrentAnimatorStateInfo(0);
            // normalizedTime reaches 1 at the end of one pass through the current state, so a
            // looping state also counts as done after its first pass.
            if (states.normalizedTime < 1.0f)
            {
                return;
            }
        }
        if (m_particle != null)
        {
            if (m_particle.isPlaying)
            {
                return;
            }
            if (m_particle.particleCount > 0)
            {
                return;
            }
        }
        // With neither an Animator nor an emitting particle system, this runs on the first checked
        // Update.
        Destroy(gameObject);
    }
}
