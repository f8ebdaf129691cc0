using UnityEngine;

/// <summary>
/// 街内の建物情報表示ポップアップ.
/// </summary>
public class PopupTownBuildingInfoSmall : PopupTownBuildingInfo
{



}
