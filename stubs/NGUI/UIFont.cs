// Stands in for NGUI's UIFont: a bitmap font asset that labels point at.
using UnityEngine;

public class UIFont : MonoBehaviour
{
}
