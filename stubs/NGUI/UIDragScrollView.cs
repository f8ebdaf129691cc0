// Stands in for NGUI's UIDragScrollView: lets a drag on an item move the scroll view it belongs to.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}
