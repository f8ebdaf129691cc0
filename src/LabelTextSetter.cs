/*
 * On Start, fills the sibling UILabel with the text found for m_key in the table that m_type
 * selects, then disables itself so this runs only once.
 */
using UnityEngine;

/// <summary>
/// ラベル初期化
/// </summary>
[RequireComponent (typeof (UILabel))]
public class LabelTextSetter : MonoBehaviour
{
	private enum eType
	{
		Common,		// 共通
		Local,		// 外部化
		System		// システム
	}
	
	[SerializeField]private eType m_type;		// UILabelにセットするときのタイプ
	[SerializeField] private string m_key = string.Empty;

	void Start()
	{
		// キー無かったら即上がれ～♪
		if (string.IsNullOrEmpty(m_key)) {
			// With no key, the method returns before disabling itself, and the label keeps its
			// current text.
			return;
		}

		UILabel _label = GetComponent<UILabel> ();
		if (_label != null) {
			string emm_string = string.Empty;

			if (m_type == eType.Common) {
				emm_string = StaticTextLoader.GetCommonTextByKey(m_key);
			} else if (m_type == eType.Local) {
				emm_string = StaticTextLoader.GetLocalTextByKey(m_key);			// 外部テキストから取る
			} else if (m_type == eType.System) {
				emm_string = StaticTextLoader.GetSystemTextByKey(m_key);				// システムテキストから取る
			}
			
			// If the lookup returns an empty result, the label also keeps its current text.
			if (! string.IsNullOrEmpty(emm_string)) {
				_label.text = emm_string;
			}
		}

		this.enabled=false;
	}
}
