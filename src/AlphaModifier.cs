/*
 * Sets the alpha of one sprite renderer, or of all child sprite renderers, and turns every child
 * animator on or off. Both lists are filled once in Awake and reused by the public methods.
 */
using System.Collections.Generic;
using UnityEngine;


public class AlphaModifier : MonoBehaviour {
	public bool useChild = false;
	List<Animator> animList = new List<Animator>();

	List<SpriteRenderer> spriteList = new List<SpriteRenderer>();
	// Use this for initialization
	void Awake () {
		// With useChild set, inactive children are collected too, so hidden sprites also receive
		// the alpha.
		if(useChild) {
			SpriteRenderer[] srArray = transform.GetComponentsInChildren<SpriteRenderer>(true);
			for(int i = 0, max = srArray.Length; i < max; i++) {
				spriteList.Add(srArray[i]);
			}

		} else {
			spriteList.Add(this.GetComponent<SpriteRenderer>());
		}

		Animator[] animArray = transform.GetComponentsInChildren<Animator>(true);
		for(int i = 0, max = animArray.Length; i < max; i++) {
			animList.Add(animArray[i]);
		}

	}

	public void SetActiveAnimator(bool active) {
		Animator anim = null;
		for(int i = 0, max = animList.Count; i < max; i++) {
			anim = animList[i];
			anim.enabled = active;
		}
	}

	public void SetAlpha(float alpha, bool objActive) {
		SpriteRenderer sr = null;
		for(int i = 0, max = spriteList.Count; i < max; i++) {
			sr = spriteList[i];
			Color color = sr.color;
			color.a = alpha;
			sr.color = color;
			// SetActive is called only when the state actually differs.
			if(sr.gameObject.activeSelf != objActive) sr.gameObject.SetActive(objActive);
		}
	}
}
