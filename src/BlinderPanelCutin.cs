/*
 * Plays the CutinBlind and CutinClear Animator states on this object; OnOpenEnd and OnCloseEnd do
 * nothing here.
 */
using UnityEngine;

/// 画面暗転のコントローラ
public class BlinderPanelCutin : GMonoBehaviour
{
	private CacheComponent<Animator> animator;
	
	private void Awake()
	{
		animator = new CacheComponent<Animator>(transform);
	}
	public void FadeBlackOut()
	{
		animator.Cache.Play("CutinBlind");
	}
	public void FadeBlackIn()
	{
		animator.Cache.Play("CutinClear");
	}

	public void OnOpenEnd() {}
	public void OnCloseEnd() {}
}
