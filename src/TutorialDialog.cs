/*
 * Shows one line of tutorial text at a given height. SetUp places the dialog, expands the nickname
 * and color tags through TutorialSerif.ReplaceColorCode, wraps the result in a color tag, writes
 * it to both labels and shows the dialog. Clear hides it.
 */
using UnityEngine;


public class TutorialDialog : GMonoBehaviour {

    private const string PREFAB_PATH = "Ui/Tutorial/Prefab/TutorialDialog";

	[SerializeField] private UnityEngine.Transform	m_transform;
	[SerializeField] private UILabel	m_label_dummy;
	[SerializeField] private UILabel	m_label;

	public void Clear(){
		m_transform.gameObject.SetActive(false);
	}

	public void SetUp(float _pos_y, string _text){

		m_transform.localPosition = new Vector3(0.0f, _pos_y, 0.0f);
		m_label.text = m_label_dummy.text = "[000000]" + TutorialSerif.ReplaceColorCode(_text, ServerCache.cacheUserData.nickname) + "[-]";

		m_transform.gameObject.SetActive(true);
	}

	public static TutorialDialog Load( Transform _parent ) {

		GameObject prefab = GL3UIUtility.LoadPrefab( PREFAB_PATH, _parent );

		return prefab.GetComponent<TutorialDialog>();
	}
}
