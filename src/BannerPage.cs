/*
 * Toggles the selected-state marker of one carousel page indicator.
 */
using UnityEngine;

public class BannerPage : MonoBehaviour {
	[SerializeField]
	private GameObject m_select_on;

	public void SetSelectFlag(bool _flag)
	{
		m_select_on.SetActive(_flag);
	}
}
