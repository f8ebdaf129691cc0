/*
 * Pins this object to the inspector's world position and rotation every frame, overriding any
 * motion from its parents.
 */
using UnityEngine;

///*
// * 毎フレーム定数を入力しまくるだけの動きをさせたいだけのスクリプトクラス。
// */

public class WorldPlane : GMonoBehaviour
{

    //世界座標
    public Vector3 worldPosition;

    //オイラー角度
    public Vector3 worldRotation;

    void Update()
    {
        transformex.position = worldPosition;
        transformex.eulerAngles = worldRotation;
    }
}
