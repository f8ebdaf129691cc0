using UnityEngine;

/// <summary>
/// 大砲ドック画面の大砲レイヤー最適化クラス.
/// </summary>
public class CannonDockShipLayerOptimize : MonoBehaviour
{
    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        var spriteRenderer = GetComponent<SpriteRenderer>();
        // Moves the cannon sprite onto this sorting layer so it draws in order with the other
        // town-style sprites.
        spriteRenderer.sortingLayerName = "Town_Charactor";
    }
}
