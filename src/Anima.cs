/*
 * Draws the mana count, the fill gauge and the generate, use and count-up effects from the values
 * held by animaManager. Child objects are found by path on first access and then cached. Init must
 * run before the bar updates, because it hands this object to AnimaBar, whose per-frame update
 * reads mana through it. After that, Run refreshes the label and the gauge whenever the manager
 * changes mana.
 */
using UnityEngine;

public class Anima : BattleBehaviour
{
	const string	mana_color	= "[87fddf]";							//	[87fddf] mana 色

	private	UILabel m_anima_label;											// マナ数字
	private	UILabel m_anima_label_max;										// マナ最大値 現在値計算用
	private	UISprite m_anima_gage;											// マナゲージ
	private	GameObject m_generate_effect;									// マナ生成中演出
	private	GameObject m_use_effect;										// マナ消費演出
	private AnimaBar m_anima_bar;											// マナバー					

	[SerializeField]
	private GameObject m_count_up;											// マナ回復数値

	/// <summary>
	/// Holds the floored mana last written to the label, or -1 while at maximum, so the text is
	/// rebuilt only when the whole number changes.
	/// </summary>
	private	int anima_cache	= 0;											// マナキャッシュ(表示上切り捨てた値)

	//ゲッター
	private UILabel animaLabel
	{
		get
		{
			if (!m_anima_label)
			{
				m_anima_label = transform.Find("Count").GetComponent<UILabel>();
			}
			return m_anima_label;
		}
	}

	private UILabel animaLabelMax
	{
		get
		{
			if (!m_anima_label_max)
			{
				m_anima_label_max = transform.Find("Label").GetComponent<UILabel>();
			}
			return m_anima_label_max;
		}
	}

	private UISprite animaGage
	{
		get
		{
			if (!m_anima_gage)
			{
				m_anima_gage = transform.Find("AnimaGage/GageFore").GetComponent<UISprite>();
			}
			return m_anima_gage;
		}
	}

	private GameObject generateEffect
	{
		get
		{
			if (m_generate_effect == null)
			{
				m_generate_effect = transform.Find("Effect/GenerationEther").gameObject;
			}
			return m_generate_effect;
		}
	}

	private GameObject useEffect
	{
		get
		{
			if (m_use_effect == null)
			{
				m_use_effect = transform.Find("Effect/ConsumptionEther").gameObject;
			}
			return m_use_effect;
		}
	}

	private AnimaBar animaBar
	{
		get
		{
			if(m_anima_bar == null)
			{
				m_anima_bar = transform.Find("AnimaGage").GetComponent<AnimaBar>();
			}
			return m_anima_bar;
		}
	}

    private GameObject CountUp
    {
        get
        {
            return m_count_up;
        }
    }

	// Use this for initialization
	public void Init()
	{
		this.SetLabel();
		this.animaBar.Init(this);
	}

	public void Run()
	{
		SetLabel();
	}

	// ラベル更新
	private void SetLabel()
	{
		if (animaManager.anima >= animaManager.animaMax)
		{
			// -1 marks the MAX display, so any later floored value other than -1 differs from it
			// and rewrites the number.
			anima_cache = -1;
			animaLabelMax.text = string.Format("/ {0}", animaManager.animaMax);
			animaLabel.text = string.Format("{0}MAX[-]", mana_color);
		}
		else if (anima_cache != (int)Mathf.FloorToInt(animaManager.anima))
        {
            anima_cache = (int)Mathf.FloorToInt(animaManager.anima);
            animaLabelMax.text = string.Format("/ {0}", animaManager.animaMax);
            animaLabel.text = string.Format("{0}", anima_cache);
        }

		// The ratio is capped at 1, so mana above the maximum still shows a full gauge.
		animaGage.fillAmount = Mathf.Min(1f, animaManager.anima / animaManager.animaMax);
	}

	public void PlayUseEffect()
	{
		// Deactivating first makes the object go through enable again even when it is already
		// active.
		useEffect.SetActive(false);
		useEffect.SetActive(true);
		animaBar.SetVisible(true);
	}

	public void PlayGenerateEffect(bool _is_active)
	{
		generateEffect.SetActive(_is_active);
	}

    public void PlayCountUpEffect(int value)
    {
        if (CountUp != null)
        {
            UILabel label = CountUp.GetComponent<UILabel>();
            label.text = "+"+value;

            // Every tweener on the object is rewound and replayed, so a repeated gain restarts the
            // animation from its beginning.
            foreach (UITweener tweener in CountUp.GetComponents<UITweener>())
            {
                tweener.ResetToBeginning();
                tweener.PlayForward();
            }

            CountUp.SetActive(true);
        }

    }

    public void CountUpOver()
    {
        CountUp.SetActive(false);
    }
}

public class AnimaBar : BattleGauge
{
	private Anima m_anima = null;


	public void Init(Anima _anima)
	{

		m_anima = _anima;
		m_iloaded = true;
		m_elapsed_time = 0f;
	}

	// Update HP bar per frame
	protected override void UpdateHp()
	{
		base.UpdateHp();

		// Fills the front sprite with the uncapped mana ratio; for example, 3 of 10 gives 0.3.
		m_sprt_gauge_front.fillAmount = (m_anima.animaManager.anima / m_anima.animaManager.animaMax);
	}
}
