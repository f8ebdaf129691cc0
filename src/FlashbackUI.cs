/*
 * Battle UI for flashback scenes. Each frame it runs the state machine and readies the scenario
 * button once the button's open animation ends. It dims by placing a mask in front of the camera
 * while effects and shells hide. ShowChoice sets choiceLock around the mission choice and
 * OnClickSelect clears it.
 */
using UnityEngine;

public class FlashbackUI : BattleUI {
	/// <summary>マスクのレイヤー.</summary>
	public enum FLASHBACK_MASK_LAYER {
		FRONT = 0,
		CENTER,
		BACK,
	}
	public ScenarioSelectButton				scenarioButton;
	bool									buttonReady;

	/// <summary>ミッションの選択しをしている判定フラグ.</summary>
	public bool choiceLock = false;

	/// <summary>フラッシュバックで演出をするかどうかのフラグ.</summary>
	public bool useCutIn = true;

    public override void Init()
	{
	}

	public override void Run()
	{
		stateMachine.ExecUpdate();

		// buttonReady flips once, so Ready is called a single time for each instance.
		if (!buttonReady) {
			if (scenarioButton.IsOpenAnimationFinished()) {
				buttonReady = true;
				scenarioButton.Ready();
			}
		}
	}

	/// <summary>マスクのレイヤーを入れ替える.</summary>
	public void SetMaskLayer(FLASHBACK_MASK_LAYER z) {
		switch (z) {
		case FLASHBACK_MASK_LAYER.BACK:
			m_mask.sortingLayerName = "Effect_Back";
			break;
		case FLASHBACK_MASK_LAYER.CENTER:
			m_mask.sortingLayerName = "Default";
			break;
		case FLASHBACK_MASK_LAYER.FRONT:
			m_mask.sortingLayerName = "Effect";
			break;
		}
	}

	public override void BeginDim( float _alpha = 0.7f, bool _is_foreground = true, float time = 0f ) {
		// The mask follows the camera's x and y at z -10000. The stored default is its world
		// position after this move.
		m_mask.transform.localPosition = new Vector3(
			battleCamera.transform.position.x,
			battleCamera.transform.position.y,
			-10000f );
		m_default_mask_position = m_mask.transform.position;
		m_mask.gameObject.SetActive( true );
		effectGenerator.OnCutSceneHide( true );
		shellManager.OnCutSceneHide( true );
		AddUnitEffectsCutSceneHide();
	}

	public override void StartCutIn() {
		// With useCutIn false the state stays unchanged and no cut-in plays.
		if (useCutIn) {
			stateMachine.ChangeState (eState.SM_CUTIN);
		}
	}

	/// <summary>ミッション選択の表示.</summary>
	public void ShowChoice() {
		string next_donk_str = "目標ヘイトレッド、進軍せよ！";
		scenarioButton.Init( 0, next_donk_str, 0.0f, null, string.Empty );
		scenarioButton.gameObject.SetActive(true);
		choiceLock = true;
	}

	/// <summary>ミッション選択のロック解除.</summary>
	public void OnClickSelect() {
		choiceLock = false;
	}
}
