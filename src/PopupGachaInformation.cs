/*
 * Popup that shows a GachaInfo as a list and switches between the list and a detail view by fading
 * one panel out and the other in. The static Instance, set in Awake, lets link handlers find the
 * popup. SetData must store the gacha info before OnPopupOpenDone builds the list. m_changing
 * drops any transition asked for while another runs, and closing destroys the list rows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class PopupGachaInformation : PopupController
{
	private const float ALPHA_SPEED = 0.2f;

	[SerializeField]
	private GachaInformationDetail m_information_detail = null;
	[SerializeField]
	private GachaInformationList m_information_list = null;

	private static PopupGachaInformation m_instance;
	private GameClass.GachaInfo m_gacha_info;
	private bool m_changing;

	public static PopupGachaInformation Instance
	{
		get{ return m_instance; }
	}

	public GameClass.GachaInfo gacha_info
	{
		get { return this.m_gacha_info; }
	}

	public override void SetData(object _arg)
	{
		base.SetData(_arg);

		this.m_gacha_info = (GameClass.GachaInfo)_arg;
	}

	protected override void Awake()
	{
		base.Awake();

		m_instance = this;
		// The list starts transparent so the first OpenListCol fades it in from zero.
		this.m_information_list.GetComponent<UIPanel>().alpha = 0.0f;
	}

	public override void OnPopupOpenDone()
	{
		if ( this.state != PopupController.eState.OPEN_DONE )
		{
			// The list is built and its fade-in started only while the state is not yet OPEN_DONE.
			m_information_list.SetData(this.m_gacha_info);

			StartCoroutine(this.OpenListCol());
		}
		base.OnPopupOpenDone();
	}

	public void OnPressClose()
	{
		SoundUtil.PlaySE_NegativeButton();
		Close();
	}
	
	public void OpenDetail(GachaInformationListItem _list_item)
	{
		this.StartCoroutine(this.OpenDetailCol(_list_item.noticeData));
	}

	public void OpenList()
	{
		this.StartCoroutine(this.OpenListCol());
	}

	private IEnumerator OpenDetailCol(GameClass.GachaInfo.Gacha _gacha)
	{

		// A request made during a transition is dropped, not queued.
		if (this.m_changing)
		{
			yield break;
		}
		m_changing = true;

		yield return this.m_information_detail.SetData(_gacha);
		yield return m_information_list.FadeOut(ALPHA_SPEED);
		yield return m_information_detail.FadeIn(ALPHA_SPEED);

		m_changing = false;
	}

	private IEnumerator OpenListCol()
	{
		if (this.m_changing)
		{
			yield break;
		}

		m_changing = true;

		yield return this.m_information_detail.FadeOut(ALPHA_SPEED);
		yield return this.m_information_list.FadeIn(ALPHA_SPEED);

		m_changing = false;
	}

	public override void OnPopupCloseDone()
	{
		// Returns early when the close is already done, skipping the base handler and the
		// disposal.
		if ( this.state == PopupController.eState.CLOSE_DONE )
		{
			return;
		}

		base.OnPopupCloseDone();
		this.m_information_list.Dispose();
	}

	public GachaInformationListItem FindItem(int _information_id)
	{
		return m_information_list.FindInfoItem(_information_id);
	}
}
