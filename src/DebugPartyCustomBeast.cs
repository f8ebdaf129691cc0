using UnityEngine;

/// <summary>
/// パーティー編成での仮饅理を設定するスクリプト
/// </summary>
public class DebugPartyCustomBeast : DebugPartyCustomObj
{
}
