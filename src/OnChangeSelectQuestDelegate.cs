/// <summary>
/// Called by WorldMapSelectQuest.ChangeCoroutine once the selected quest has been changed.
/// </summary>
public delegate void OnChangeSelectQuestDelegate();
