/*
 * Lets an animation event destroy the effect object and ask GlobalObject for a garbage collection.
 */
using UnityEngine;

public class EventReceiverEffect : MonoBehaviour
{
    public void OnDestroyMe()
    {
        // エフェクトのアニメーションから呼ばれるので、終了処理は内部で行うようにします
        Destroy(this.gameObject);  // 自身を消去
        GlobalObject.RequestGC();
    }
}
