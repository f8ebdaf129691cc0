// Stands in for NGUI's UIWidgetContainer: the common base of NGUI's controls and layouts.
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}
