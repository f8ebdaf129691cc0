using UnityEngine;

/// <summary>
/// Order in layer.
/// </summary>
public class GL3OrderInLayer {

	int				m_value;
	int				m_inc_value;

	/// <summary>
	/// Initializes a new instance of the <see cref="GL3OrderInLayer"/> class.
	/// </summary>
	/// <param name="_first_value">_first_value.</param>
	/// <param name="_increment_value">_increment_value 順番に並ぶとき、間隔が必要なら</param>
	public GL3OrderInLayer(int _first_value,int _increment_value) {
		m_value = _first_value;
		m_inc_value = _increment_value;
	}

	/// <summary>
	/// Set Order in layer.　sr.orderinlayer=int って書いて紹介。毎回NULLチェックをするために。
	/// </summary>
	public int Set(GameObject _target,bool _is_all=true) {
		// Returns 0 for a null target and does not advance the counter.
		if( _target==null ) {
			Debug.LogError("OrderInLayerを設定する対象がNULLです kato");
			return 0;
		}
		int	b_value = m_value;
		SpriteRenderer	b_sr = _target.GetComponent<SpriteRenderer>();
		if( b_sr!=null ) {
			// Without _is_all this sets only the target's own renderer.
			b_sr.GetComponent<Renderer>().sortingOrder = m_value;
		}

		// 子供も設定するか
		if( _is_all ) {
			// 取れるの配下のスプライトレンダラ全て
			// gameobjectでも。
			SpriteRenderer[]	sr_array = _target.GetComponentsInChildren<SpriteRenderer>(true);
			foreach( var sr in sr_array ) {
				sr.GetComponent<Renderer>().sortingOrder = m_value;
			}
		}

		// ずらしたい量。
		m_value += m_inc_value;

		// セットした値を返す
		return b_value;
	}
}
