// Stands in for NGUI's UIRoot: marks the top of a user-interface tree.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
}
