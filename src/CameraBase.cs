using UnityEngine;
using NorvedexExtensions;
using NorvedexExtensions.StateMachine;

/// バトルに組み込まれるカメラの基底クラス
public class CameraBase : BattleBehaviour
{
}
