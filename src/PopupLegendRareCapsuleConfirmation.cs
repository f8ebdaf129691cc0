using UnityEngine;

/// <summary>
/// クラスパワーアップの特殊カプセル使用確認ダイアログ.
/// </summary>
public class PopupLegendRareCapsuleConfirmation : PopupController
{
}
