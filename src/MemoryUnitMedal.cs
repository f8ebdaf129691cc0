/*
 * Shows a requirement description while this medal is held down. SetDescription finds the numbered
 * item under the parent PopupTownMemory, writes the text into its label, and keeps that item as
 * the target OnPress shows and hides.
 */
using UnityEngine;

public class MemoryUnitMedal : MonoBehaviour
{
    private GameObject m_target;

    private void OnPress(bool isDown)
	{
        if (m_target != null)
        {
            m_target.SetActive(isDown);
        }
    }

	public void SetDescription(int _number, string _desc)
	{
        this.m_target = this.transform.GetComponentInParent<PopupTownMemory>().transform.Find("TransformObject/MemoryMedals/Requirement/Item" + _number).gameObject;
        UILabel label = this.m_target.transform.Find("Lbl1_Content").GetComponent<UILabel>();
        label.text = _desc;
	}
}
