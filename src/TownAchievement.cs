/*
 * Shows one medal icon among the children of a serialized parent by hiding all of them and then
 * activating the one that matches a 1-based medal type.
 */
using UnityEngine;


/// <summary>
/// アチーブメント.
/// </summary>
public class TownAchievement : MonoBehaviour
{   // ===========================================================
    // Constants
    // ==========================================================
    

    // ===========================================================
    // Fields
    // ===========================================================
	/// <summary>
	/// メダルアイコンの親GO
	/// </summary>
	[SerializeField]
	private GameObject			m_parent_icon;

    // ===========================================================
    // Methods for/from SuperClass/Interfaces
    // ===========================================================

    // ===========================================================
    // Methods
    // ===========================================================
	/// <summary>
	/// メダル色の設定.
	/// メダルの種類を変更
	/// </summary>
	public void SetMedalType(int _medal_type)
	{
		// With no parent assigned, the call changes nothing.
		if( m_parent_icon == null)
		{
			return;
		}

		for( int i = 0; i < m_parent_icon.transform.childCount; i++)
		{
			Transform medal =  m_parent_icon.transform.GetChild( i);
			medal.gameObject.SetActive( false);
		}

		// A type of 1 selects child 0; a type of 0, or one above the child count, is outside
		// GetChild's range.
		m_parent_icon.transform.GetChild( _medal_type-1 ).gameObject.SetActive( true);

	}

}
