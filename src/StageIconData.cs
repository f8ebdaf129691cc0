using UnityEngine;

/// <summary>
/// ステージマップのアイコンデータ
/// </summary>
[System.Serializable]
public class StageIconData
{
	/// <summary>
	/// アイコンサイズ
	/// </summary>
	[System.Serializable]
	public enum ICON_SIZE
	{
		/// <summary>
		/// 小
		/// </summary>
		SMALL,
		/// <summary>
		/// 大
		/// </summary>
		BIG
	}


	#region Field
	[SerializeField]
	private int stageId;

	[SerializeField]
	private int chapterId;

	[SerializeField]
	private string labelText;

	[SerializeField]
	private string iconSpriteName;

	[SerializeField]
	private string hardModeIconSpriteName;

	[SerializeField]
	private ICON_SIZE iconSize;
	#endregion


	#region Property
	/// <summary>
	/// ステージID
	/// </summary>
	public int StageId {
		get { return stageId; }
		private set { stageId = value; }
	}

	/// <summary>
	/// 章ID
	/// </summary>
	public int ChapterId {
		get { return chapterId; }
		private set { chapterId = value; }
	}

	/// <summary>
	/// アイコンに表示する文字
	/// </summary>
	public string LabelText {
		get { return labelText; }
		private set { labelText = value; }
	}

	/// <summary>
	/// 通常モードのアイコンのSprite名
	/// </summary>
	public string IconSpriteName {
		get { return iconSpriteName; }
		private set { iconSpriteName = value; }
	}

	/// <summary>
	/// ハードモードのアイコンのSprite名
	/// </summary>
	public string HardModeIconSpriteName {
		get { return hardModeIconSpriteName; }
		private set { hardModeIconSpriteName = value; }
	}

	/// <summary>
	/// アイコンサイズ
	/// </summary>
	public ICON_SIZE IconSize {
		get { return iconSize; }
		private set { iconSize = value; }
	}

	/// <summary>
	/// アイコンの表示位置
	/// </summary>
	public Vector3 IconPosition {
		// Unity does not serialize auto-property backing fields, so this stays zero until
		// LoadBehaviourData runs.
		get; private set;
	}

	/// <summary>
	/// 船表示位置の差分
	/// </summary>
	public Vector3 ShipPositionOffset {
		get; private set;
	}
	#endregion


	#region Method
	/// <summary>
	/// ビヘイビアデータを読み込む
	/// </summary>
	/// <param name="behaviour">ビヘイビア</param>
	public void LoadBehaviourData(StageIconDataBehaviour behaviour)
	{
		// Relative to the icon's parent, not world space.
		IconPosition = behaviour.transform.localPosition;
		// Needs at least one child, because GetChild(0) throws if the icon has none. The first
		// child's local position is already relative to the icon, so it is stored as the offset.
		ShipPositionOffset = behaviour.transform.GetChild(0).localPosition;
	}
	#endregion
}
