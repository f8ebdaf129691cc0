/*
 * On click, asks a ScenarioViewer to open the file named by the stored path prefix followed by the
 * child label's text.
 */
using UnityEngine;

/// <summary>
/// リソースファイルを読み込む
/// </summary>
public class ResourceSelectButton : MonoBehaviour
{
	private UILabel m_label = null;
	private ScenarioViewer sv = null;
	private string m_path = "";

	void Awake()
	{
		// Takes the first UILabel among the children, inactive ones included.
		m_label = this.transform.GetComponentsInChildren<UILabel>(true)[0];
	}

	public void SetViewer(ScenarioViewer _sv, string _path)
	{
		sv = _sv;
		m_path = _path;
	}

	public void OnClick()
	{
		// The prefix and the label are joined directly, so the prefix must end with any separator
		// it needs.
		sv.OpenFile(m_path + m_label.text);
	}
}
