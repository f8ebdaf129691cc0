/*
 * Rescales this object every frame by defaultScale times the battle camera's reverseZoom.
 */
using UnityEngine;

public class AntiZoom : BattleBehaviour
{
	public float	defaultScale	=	1f;
	
	void Update()
	{
		transform.localScale	=	Vector3.one * defaultScale * battleCamera.reverseZoom;	
	}
}
