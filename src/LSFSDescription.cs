/*
 * Shows or hides a frame, and keeps one object from a list of description objects active at a
 * time.
 */
using UnityEngine;
using System.Collections.Generic;

public class LSFSDescription : MonoBehaviour
{
	[SerializeField] private GameObject m_frame;
	[SerializeField] private List<GameObject> m_descriptions;

	public void View( bool _view )
	{
		if( m_frame != null ){
			m_frame.SetActive (_view);
		}
	}

	public void ChangeDescription( int _index )
	{
		if( m_descriptions == null || m_descriptions.Count <= 0 ){ return; }
		// Out-of-range indexes are clamped: -1 selects the first entry, and 10 with three entries
		// selects the last. Every entry is deactivated before the chosen one is switched on.
		int index = Mathf.Clamp(_index, 0, m_descriptions.Count - 1);
		m_descriptions.ForEach (delegate(GameObject desc) { desc.SetActive( false ); });
		m_descriptions [index].SetActive (true);
	}
}
