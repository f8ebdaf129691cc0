/*
 * Shows or hides this object on the world map from one stage's state for the given difficulty: the
 * playable-stage check comes first, then the cleared-stage check, and if neither is set the object
 * is shown. It starts hidden and registers itself with the assigned map.
 */
using UnityEngine;

using GameClass;

public class WorldMapGimmick : MonoBehaviour {
    [SerializeField] private WorldMap world_map = null;
    [SerializeField, Tooltip("この指定IDのクエストがプレイ可能なら表示する(-1で無効).")] private int open_playable_stage_id = -1;
    [SerializeField, Tooltip("この指定IDのクエストがクリアされたら表示する(-1で無効).")] private int open_cleared_stage_id = -1;
    private void Awake() {
        // Stays hidden until ApplyVisible decides otherwise.
        gameObject.SetActive(false);
        world_map.RegisterGimmick(this);
    }
    public void ApplyVisible(Quest.eBattleDifficultyMode _difficulty) {
        var open_playable_stage = WorldMapQuestInfo.FindStage(open_playable_stage_id);
        var open_cleared_stage = WorldMapQuestInfo.FindStage(open_cleared_stage_id);
        // Only positive IDs enable a check, so -1 or 0 skips it; when both are set, only the
        // playable check applies.
        if (open_playable_stage_id > 0) {
            if(open_playable_stage == null) {
                Debug.LogError("stage not found. id:" + open_playable_stage_id);
                // A missing stage leaves the current visibility unchanged.
                return;
            }
            gameObject.SetActive(open_playable_stage.IsPlayable(_difficulty, false, true, true));
        }
        else if (open_cleared_stage_id > 0) {
            if(open_cleared_stage == null) {
                Debug.LogError("stage not found. id:" + open_cleared_stage_id);
                return;
            }
            gameObject.SetActive(open_cleared_stage.IsCleared(_difficulty));
        }
        else {
            gameObject.SetActive(true);
        }
    }
}
