using UnityEngine;
using ServerDataDefine;
using ServerDataDefineUtil;

/// <summary>
/// 街内の建物情報表示ポップアップ.
/// </summary>
public class PopupTownBuildingInfoSmall : PopupTownBuildingInfo
{



}
