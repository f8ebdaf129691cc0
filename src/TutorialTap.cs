/*
 * Tracks whether a tutorial tap target has been touched, pairing a flag with a box collider so
 * that a consumed tap also stops the target from taking further hits. Load instantiates the prefab
 * under a parent, activates it and returns its component. SetTap(true) arms the target, Tap marks
 * it consumed, and tap_flag reads or overrides the result.
 */
using UnityEngine;

public class TutorialTap : MonoBehaviour
{
	/*==========================================================================*/
	/* CONST                                                                    */
	/*==========================================================================*/
	const string  PREFAB_PATH = "Ui/Tutorial/Prefab/TutorialTap";

	/*==========================================================================*/
	/* SerializeField                                                           */
	/*==========================================================================*/
	[SerializeField] BoxCollider  m_collider;

	/// <summary>
	/// True once the tap is consumed. Tap and SetTap keep it opposite to the collider's enabled
	/// state, but the property setter changes only the flag.
	/// </summary>
	bool  m_tap_flag;

	/*==========================================================================*/
	/* public Property                                                          */
	/*==========================================================================*/
	public bool  tap_flag			{ get { return m_tap_flag; } set { m_tap_flag = value; } }

	/*==========================================================================*/
	/* public Method                                                            */
	/*==========================================================================*/
	public void  Tap()
	{
		// Disabling the collider after recording the tap stops a second touch from reaching this
		// target.
		m_tap_flag = true;
		m_collider.enabled = false;
	}
	public void  SetTap(bool _flag)
	{
		// Arming (true) enables hits and clears the flag. Disarming (false) disables hits and
		// reports the tap as already done.
		m_collider.enabled = _flag;
		m_tap_flag = !_flag;
	}
	public static TutorialTap  Load(Transform _parent)
	{
		GameObject  obj = GL3UIUtility.LoadPrefab(PREFAB_PATH, _parent);

		// The instance is activated before its component is fetched, so the caller receives a live
		// object.
		obj.SetActive(true);

		return obj.GetComponent<TutorialTap>();
	}
}
