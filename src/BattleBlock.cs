/*
 * Runs a breakable block through a cycle of showing, shrinking away, waiting and regrowing. Once
 * Damaged brings hit points to zero, Dead starts the shrink and turns off the colliders. Update
 * drives the states and turns the colliders back on at full size. SetDie forces the shrink from
 * any state.
 */
using UnityEngine;
using System;

public class BattleBlock : GMonoBehaviour
{
    [SerializeField]
    int m_hp;
    //ブロックの初期座標
    Vector3 default_position;

    //ブロックの初期スケール
    Vector3 default_scale;

    //ブロックの保持Collider
    CircleCollider2D[] cols;

    //状態
    enum eState
    {
        INIT,
        IDLE,	//表示
        DIE,	//消える
        WAIT,	//待ち
        REBORN	//再出現
    }
    eState state;

    //待ち時間
    float m_wait_time;
    const float    WAIT_TIME        = 1f;

    public void Awake()
    {
        default_position = transformex.localPosition;
        default_scale = transformex.localScale;

        // The true argument includes inactive children, so colliders on disabled objects are
        // toggled too.
        cols = GetComponentsInChildren<CircleCollider2D>(true);
    }

    public void Update()
    {
        float delta = Time.deltaTime;
        switch (state)
        {
            case eState.IDLE:
                {
                    break;
                }
            case eState.DIE:
                {
                    // Both axes lose default_scale.x / 3 per second, so a block at its default
                    // size vanishes in about 3 seconds while sinking 10 units per second.
                    var n = (delta * default_scale.x) / 3.0f;
                    var scl = new Vector3(Mathf.Max(0, transformex.localScale.x - n), Mathf.Max(0, transformex.localScale.y - n), transformex.localScale.z);
                    transformex.localScale = scl;
                    transformex.localPosition = new Vector3(transformex.localPosition.x, transformex.localPosition.y - delta * 10f, transformex.localPosition.z);
                    if (transformex.localScale.x == 0)
                    {
                        state = eState.WAIT;
                    }
                    break;
                }
            case eState.REBORN:
                {
                    transformex.localPosition = default_position;
                    // Growth runs at default_scale.x per WAIT_TIME seconds, so a full regrow takes
                    // 1 s; Mathf.Min lets the equality test below match exactly.
                    var n = (delta * default_scale.x) / WAIT_TIME;
                    var scl = new Vector3(Mathf.Min(default_scale.x, transformex.localScale.x + n), Mathf.Min(default_scale.y, transformex.localScale.y + n), transformex.localScale.z);
                    transformex.localScale = scl;
                    if (transformex.localScale.x == default_scale.x)
                    {
                        state = eState.IDLE;

                        foreach (Collider2D c in cols)
                        {
                            c.enabled = true;
                        }
                    }
                    break;
                }
            case eState.WAIT:
                {
                    // m_wait_time is refilled to WAIT_TIME only when a wait ends, so each wait
                    // uses whatever value it held on entry.
                    m_wait_time -= delta;
                    if (m_wait_time < 0)
                    {
                        m_wait_time = WAIT_TIME;
                        state = eState.REBORN;
                    }
                    break;
                }
            default:
                {
                    // INIT, the default value of state, becomes IDLE on the first Update.
                    state = eState.IDLE;
                    break;
                }
        }
    }

    //攻撃された時の処理
    public void Damaged(int value)
    {
        m_hp = Mathf.Max(0, m_hp - value);

        if (m_hp <= 0)
        {
            Dead();
        }
    }

    private void Dead()
    {
        // Only an idle block dies, so hits during the shrink, wait or regrow do nothing more.
        if (state == eState.IDLE)
        {
            state = eState.DIE;

            foreach (Collider2D c in cols)
            {
                c.enabled = false;
            }
        }
    }
    /// <summary>
    /// リュビステックのstun時、攻撃範囲が拡大するバグを対処
    /// </summary>
    public void SetDie()
    {
        // This is about 11.6 days in seconds, and it keeps the block in WAIT once it has shrunk.
        m_wait_time = 999999.9f;

        state = eState.DIE;
        foreach (Collider2D c in cols)
        {
            try
            {
                c.enabled = false;
            }
            catch (Exception e)
            {
                Debug.Log("BattleBlock Exception\n" + e);
            }
        }
    }
}
