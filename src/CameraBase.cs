using UnityEngine;

/// バトルに組み込まれるカメラの基底クラス
public class CameraBase : BattleBehaviour
{
}
