/*
 * Holds the battle's mana value, regenerates it over time and pushes every change to the Anima
 * display. Init sets the maximum, the start value and the rate, and must run before Run, which
 * adds speed times frame time on each unpaused frame. AddAnima caps mana at the maximum and drives
 * the generate and use effects. The delayed variants wait in coroutines before applying a gain or
 * showing its count-up.
 */
using UnityEngine;
using System.Collections;

public class AnimaManager : BattleBehaviour
{
	private	float	m_anima			= 0;				// マナ値
	private	float	m_default_anima = 0;				// マナデフォルト値
	[SerializeField]
	private Anima m_anima_disp_object;

    float m_anima_speed;
    int m_anima_max;
    

    public float anima
    {
        get
        {
            return m_anima;
        }
    }
    public float animaMax
    {
        get
        {
            return m_anima_max;
        }
    }
    public float defaultAnima
    {
        get
        {
            return m_default_anima;
        }
    }

    public void Init(int _anima_max, int _anima_default, float _anima_speed)
    {
        m_anima_max = _anima_max;
		m_default_anima = _anima_default;
        m_anima = _anima_default;
        m_anima_speed = _anima_speed;
		m_anima_disp_object.Init();
    }

	public void UpdateImmediate(float value) 
	{

		m_anima = value;
		m_anima_disp_object.Run();
	}


    public void Run()
    {
        // Any pause flag in the mask stops both regeneration and display updates for that frame.
        if (!IsEnableRun())
        {
            return;
        }

        if (Constants.DEBUG_MANA_FULL)
        {
            m_anima = m_anima_max;
        }

        // マナ生成
        AddAnima(m_anima_speed * Time.deltaTime);

		// マナ表示更新
		m_anima_disp_object.Run();
    }

    public void AddAnima(float value)
    {
        float prev_anima = m_anima;

        // Only the maximum is applied here; no lower bound is set.
        m_anima += value;
        m_anima = Mathf.Min(m_anima, m_anima_max);

		// マナ生成演出表示
		m_anima_disp_object.PlayGenerateEffect((prev_anima < m_anima));

		if (value < 0)
		{
			//	マナ消費エフェクトを表示
			m_anima_disp_object.PlayUseEffect();
		}
    }

    /// <summary>
    /// Shows only the "+value" number after the delay; mana itself is not changed.
    /// </summary>
    public void AddAnimaEffect(int value, float delay)
    {
        StartCoroutine(this._addAnimaEffect(value, delay));
    }
    private IEnumerator _addAnimaEffect(int value, float delay)
    {
        yield return new WaitForSeconds(delay);

        m_anima_disp_object.PlayCountUpEffect(value);
    }

    public void AddAnimaWithDelay(int value, float delay)
    {
        StartCoroutine(this._addAnima(value, delay));
    }
    private IEnumerator _addAnima(int value, float delay)
    {
        yield return new WaitForSeconds(delay);
        AddAnima(value);

		// マナ表示更新
		m_anima_disp_object.Run();
    }

    private bool IsEnableRun()
    {
        return !battleManager.pauseCtrl.IsPausing(BattleManager.PauseControl.ePauseFlag.FLAG_MASK);
    }
}
