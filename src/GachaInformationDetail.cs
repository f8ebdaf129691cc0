/*
 * Drives the notice detail panel: Awake makes it transparent and scrolls it to the top, the
 * SetData coroutine fills the single detail item and then hands the outer table relayout to the
 * item's Reposition, and FadeIn or FadeOut step the panel alpha once per frame. Dispose only
 * clears the item's description content.
 */
using System.Collections;
using UnityEngine;

public class GachaInformationDetail : MonoBehaviour
{
    [SerializeField]
    private GachaInformationDetailItem m_information_detail_item;

    [SerializeField]
    private UIScrollBar m_scroll;
    [SerializeField]
    private UITable m_grid_table;


    private void Awake()
    {
        GetComponent<UIPanel>().alpha = 0.0f;
        m_scroll.value = 0;
    }

    public IEnumerator SetData(GameClass.GachaInfo.Gacha _gacha)
    {
        gameObject.SetActive(true);

        m_information_detail_item.gameObject.SetActive(true);
        yield return m_information_detail_item.SetData(_gacha);
        // The outer table relayout is passed as a delegate for the item's Reposition coroutine to
        // invoke.
        yield return m_information_detail_item.Reposition(new EventDelegate(() =>
        {
            m_grid_table.Reposition();
        }));
    }

    public void Dispose()
    {
        m_information_detail_item.Dispose();
    }

    public IEnumerator FadeIn(float _alpha_speed)
    {
        gameObject.SetActive(true);

        m_scroll.value = 0;

        UIPanel panel = GetComponent<UIPanel>();

        // Example: speed 0.3 from 0 gives 0.3, 0.6, 0.9, 1.2 over four frames; the assignment
        // after the loop sets the overshoot back to exactly 1.
        while (1.0f > panel.alpha)
        {
            panel.alpha += _alpha_speed;
            yield return null;
        }
        panel.alpha = 1.0f;
    }

    public IEnumerator FadeOut(float _alpha_speed)
    {
        gameObject.SetActive(true);

        UIPanel panel = GetComponent<UIPanel>();

        while (0.0f < panel.alpha)
        {
            panel.alpha -= _alpha_speed;
            yield return null;
        }
        panel.alpha = 0.0f;
    }
}
