/*
 * Shows one notice in detail through a single GameInformationDetailItem inside a scroll view, and
 * fades its UIPanel one alpha step per frame. FadeOut also disposes the item's generated
 * description once the panel is fully transparent, so SetData must run again before the next
 * FadeIn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameInformationDetail : MonoBehaviour
{
	[SerializeField]
	private GameInformationDetailItem m_information_detail_item;

	[SerializeField]
	private UIScrollView m_scroll;

	public void SetData(GameClass.AbstractNoticeInfo.AbstractNotice _notice)
	{
		this.m_information_detail_item.SetData(_notice);
	}

	public void Dispose()
	{
		this.m_information_detail_item.Dispose();
	}


	public IEnumerator FadeIn(float _alpha_speed)
	{

		UIPanel panel = this.GetComponent<UIPanel>();
		while (1.0f > panel.alpha)
		{
			panel.alpha += _alpha_speed;
			yield return null;
		}

		panel.alpha = 1.0f;
		yield break;
	}

	public IEnumerator FadeOut(float _alpha_speed)
	{

		gameObject.SetActive(true);
		UIPanel panel = this.GetComponent<UIPanel>();
		while (0.0f < panel.alpha)
		{
			panel.alpha -= _alpha_speed;
			yield return null;
		}

		panel.alpha = 0.0f;
		this.m_information_detail_item.Dispose();
		yield break;
	}

	public IEnumerator Reposition()
	{
		// Waits for the item's tables to finish their staged layout and one more frame before
		// resetting the scroll view and setting its vertical bar to 0.
		yield return this.m_information_detail_item.Reposition();
		yield return null;
		this.m_scroll.ResetPosition();
		this.m_scroll.verticalScrollBar.value = 0.0f;
	}
}
