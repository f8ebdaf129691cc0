/*
 * Cycles tip text on a UILabel. Setup finds the label, hides it and, for FirstInvoke, caches
 * fifteen localized strings; Start picks an index and enables the cycle. Update fades the label in
 * for 0.2 s, holds it for 4 s, fades it out and moves to the next tip; it is a plain class, so its
 * owner must call Update each frame. End forces a fade-out and blocks the restart. NormalTips
 * draws a random record instead of using the index for its text.
 */
using UnityEngine;
using System;

public class TipsController
{
    private const int TIPS_COUNT = 15;
    //フェードの時間
    private const float FADE_TIME = 0.2f;

    //Tips表示時間
    private const float DISP_TIME = 4.0f;

    //Tips表示Label
    private UILabel m_label_tips = null;

    //経過時間
    private float m_elapse;

    //現在インデックス
    private int m_current_idx;

    //ローカライズデータ
    private string[] m_cache_text_tbl = new string[TIPS_COUNT];

    private enum ePhase
    {
        FadeIn = 0,
        Wait = 1,
        FadeOut = 2,
    }

    private ePhase m_phase;

    /// <summary>
    /// Update returns at once until Start sets this; Setup clears it again.
    /// </summary>
    private bool m_request_start = false;
    /// <summary>
    /// Set by End so a finished fade-out does not start the next tip.
    /// </summary>
    private bool m_request_end = false;

    private eType m_type;

    /// <summary>
    /// 表示タイプを増やすときは、呼び出し元で場合分けをして、使用しない処理を返すようにしてください。
    /// </summary>
    public enum eType
    {
        FirstInvoke,    // 初回表示用
        NormalTips,     // 通常のトリビア用
    }


    public TipsController()
	{
	}
    /// <summary>
    /// 更新処理
    /// </summary>
    public void Update()
    {
        if (m_request_start == false)
        {
            return;
        }
        //経過時間更新
        m_elapse += Time.fixedDeltaTime;

        //フェーズ
        switch (m_phase)
        {
            case ePhase.FadeIn:
                {
                    this._UpdateUI();
                    if (m_elapse >= FADE_TIME)
                    {
                        this._ChangePhase(ePhase.Wait);
                    }
                }
                break;

            case ePhase.Wait:
                {
                    // Wait never calls _UpdateUI, so the label keeps alpha 1 from the last FadeIn
                    // frame, where t reached 1.
                    if (m_elapse >= DISP_TIME)
                    {
                        this._ChangePhase(ePhase.FadeOut);
                    }
                }
                break;

            case ePhase.FadeOut:
                {
                    this._UpdateUI();
                    if (m_elapse >= FADE_TIME)
                    {
                        if (m_request_end == false)
                        {
                            // Wraps past the last tip: at index 14 the next call gets 15 % 15 = 0.
                            // After End the phase stays FadeOut and the label rests at alpha 0.
                            this._Start((m_current_idx + 1) % TIPS_COUNT);
                        }
                    }
                }
                break;
        }
    }
    /// <summary>
    /// 初期設定
    /// </summary>
    public void Setup(GameObject _root, eType _type)
    {
        m_type = _type;
        m_request_start = false;

        //多言語対応
        if( m_type == eType.FirstInvoke )
        {
            for (int i = 0; i < TIPS_COUNT; ++i)
            {
                // Keys run from Tips01 to Tips15 because D2 pads i + 1 to two digits.
                m_cache_text_tbl[i] = StaticTextLoader.GetLocalTextByKey("Tips" + (i + 1).ToString("D2"));
            }
        }
        else if( m_type == eType.NormalTips )
        {
        }

        // The label is looked up only once, inactive children included; later Setup calls keep the
        // first label found.
        if (m_label_tips == null && _root != null)
        {
            m_label_tips = _root.GetComponentInChildren<UILabel>(true);
        }

        if (m_label_tips != null)
        {
            //alphaを0
            m_label_tips.alpha = 0;
        }
    }

    /// <summary>
    /// 開始
    /// </summary>
    public void Start()
    {
        this.Start(0);
    }

    /// <summary>
    /// 開始
    /// </summary>
    /// <param name="idx"></param>
    public void Start(int idx)
    {
        m_request_start = true;
        m_request_end = false;

        this._Start(idx);
    }

    /// <summary>
    /// 終了
    /// </summary>
    public void End()
    {
        // Restarting the timer in FadeOut begins a 0.2 s fade from full alpha, whatever phase was
        // running.
        m_request_end = true;
        this._ChangePhase(ePhase.FadeOut);
    }

    private void _Start(int idx)
    {
        //インデックスを0～14に制限する
        idx = Mathf.Clamp(idx, 0, TIPS_COUNT -1);

        m_current_idx = idx;

        if (m_label_tips != null)
        {
            if( m_type == eType.FirstInvoke)
            {
                // FirstInvoke shows the cached text for the clamped index; for example, Start(20)
                // shows slot 14.
                m_label_tips.text = m_cache_text_tbl[m_current_idx];
            }
            else if( m_type == eType.NormalTips )
            {
                // NormalTips ignores the index for its text, though m_current_idx still advances
                // each cycle.
                m_label_tips.text = GetRandomTipsMessage();
            }
        }

        this._ChangePhase(ePhase.FadeIn);
    }

    /// <summary>
    /// 段階を変更
    /// </summary>
    /// <param name="_phase"></param>
    private void _ChangePhase(ePhase _phase)
    {
        m_phase = _phase;
        m_elapse = 0;
    }

    /// <summary>
    /// UI表示を更新する
    /// </summary>
    private void _UpdateUI()
    {
        if (m_label_tips != null)
        {
            //ラベルのアルファを変更する
            float a1 = (m_phase == ePhase.FadeIn) ? 0f : 1f;
            float a2 = 1f - a1;

            // Mathf.Lerp clamps t to 0..1. In FadeOut at 0.05 s, t is 0.25 and alpha 0.75; past
            // 0.2 s, alpha rests at 0.
            m_label_tips.alpha = Mathf.Lerp(a1, a2, (m_elapse / FADE_TIME));
        }
    }

    // テーブルから抽選してメッセージを取る
    string GetRandomTipsMessage()
    {
        s_tips_text.Record[] records = StaticTextLoader.GetTipsTexts(null);

        if( 0 < records.Length )
        {
            int r_idx = UnityEngine.Random.Range(0, records.Length);
            return records[r_idx].text;
        }

        // An empty table gives an empty label instead of indexing an empty array.
        return string.Empty;
    }
}
