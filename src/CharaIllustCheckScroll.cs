/*
 * Forwards press state to the checker set by Init, which must run before OnPress.
 */
using UnityEngine;

public class CharaIllustCheckScroll : MonoBehaviour
{
	private SceneCharaIllustCheck m_chara_checker;

	public void Init(SceneCharaIllustCheck checker)
	{
		m_chara_checker = checker;
	}

	public void OnPress(bool flag)
	{
		m_chara_checker.OnCharaDragging(flag);
	}
}
