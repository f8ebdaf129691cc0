/*
 * Plays one fixed finish voice clip, from a fixed sound folder, through the global sound manager's
 * PlayVoice.
 */
using UnityEngine;

/// <summary>
/// ハミィを管理するアセットマネージャ
/// </summary>
public class HammyManager : MonoBehaviour
{
	private const string VOICE_PATH = "Sounds/VOICE/ABDownload";
	private const string FINISH_VOICE_FILE_NAME = "hammy_finish001";

	public void PlayHammyFinishVoice()
	{
		GlobalObject.Instance.soundManager.PlayVoice( VOICE_PATH, FINISH_VOICE_FILE_NAME, false );
	}
}
