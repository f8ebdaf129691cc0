// Stands in for NGUI's UIFont: a bitmap font asset that labels point at.
using UnityEngine;

public class UIFont : MonoBehaviour
{
	[SerializeField] Material mMat;

	public Material material
	{
		get { return mMat; }
		set { mMat = value; }
	}
}
