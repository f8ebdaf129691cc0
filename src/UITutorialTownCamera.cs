/*
 * Runs the town camera tutorial as a state machine that moves forward once per Run call. Each
 * state's enter handler either shows a tutorial line (key "Camera", index 10 to 100) or highlights
 * a button and hooks OnTap to it. The matching update handler then waits for the line to finish or
 * for m_tap_flag, clears the highlight and changes state. m_scene_root is found on entering
 * START_WAIT, and later lookups of popups, buttons and the town field go through it. The normal
 * end, and some missing-object checks, set endFlag and controllerDestroyFlag and jump to FINISH.
 */
using UnityEngine;

public class UITutorialTownCamera : UITutorialController {

	/// <summary>
	/// Every tutorialSerif setup call here passes this key, with a second argument in steps of ten
	/// choosing the line.
	/// </summary>
	private const string TUTORIAL_TEXT_KEY = "Camera";
	
	/*
	 *　チュートリアルステートマシーン
	 */
	private StateMachine<eState> m_state_machine;

	/*
	 *　ボタン押したかどうか
	 */
	private bool m_tap_flag;

	/*
	 *	待つ時間
	 */
	private float m_wait_time;

	/// <summary>
	/// Set in StmEnterStartWait, so it must be found before any later state touches the scene.
	/// </summary>
	private GameObject m_scene_root;

	/*
	 *　内部で使用するステート
	 */
	private enum eState
	{
		START_WAIT,				// 開始待ち
		FIRST_DESC,				// 最初の説明
		FOUCS_CAMERA,			// カメラにフォーカス
		FOUCS_MOVE,				// 動かすことができるフォーカス
		PLAY_CAMERA,			// カメラ起動
		SECOND_DESC,			// 二回目の説明
		PHOTO_STORAGE,			// 写真保存
		WAIT_TIME,				// ⇒待ち
		NOT_SHARE,				// シェア決定しない
		EXIT_CAMERA,			// カメラ終了
		THIRD_DESC,				// 3回目の説明
		MOVE_TEMPLE,			// 寺院の場所へ
		TAP_TEMPLE,				// 寺院押して
		FOURTH_DESC,			// 4回目の説明
		TAP_ALBUM,				// アルバム押して
		TAP_PHOTO,				// 写真押して
		FIFTH_DESC,				// 5回目の説明
		CLOSE_PHOTO,			// 写真閉じて
		CLOSE_TEMPLE,			// 寺院画面閉じて
		FINAL_DESC,				// 終わりと説明
		FINISH,
	}

	/// <summary>
	/// Built on first access, starting in START_WAIT, with each state's update and enter handler
	/// registered; FINISH has no handlers, so the machine stays there once reached.
	/// </summary>
	private StateMachine<eState> stm { get {
			if(m_state_machine == null)
			{
				m_state_machine = new StateMachine<eState>(eState.START_WAIT);
				m_state_machine.Add( eState.START_WAIT, StmUpdateStartWait, null, null, StmEnterStartWait, null );
				m_state_machine.Add( eState.FIRST_DESC, StmUpdateFirstDesc, null, null, StmEnterFirstDesc, null );
				m_state_machine.Add( eState.FOUCS_CAMERA, StmUpdateFoucsCamera, null, null, StmEnterFoucsCamera, null );
				m_state_machine.Add( eState.FOUCS_MOVE, StmUpdateFoucsMove, null, null, StmEnterFoucsMove, null );
				m_state_machine.Add( eState.PLAY_CAMERA, StmUpdatePlayCamera, null, null, StmEnterPlayCamera, null );
				m_state_machine.Add( eState.SECOND_DESC, StmUpdateSecondDesc, null, null, StmEnterSecondDesc, null );
				m_state_machine.Add( eState.PHOTO_STORAGE, StmUpdatePhotoStorage, null, null, StmEnterPhotoStorage, null );
				m_state_machine.Add( eState.WAIT_TIME, StmUpdateWaitTime, null, null, StmEnterWaitTime, null );
				m_state_machine.Add( eState.NOT_SHARE, StmUpdateNotShare, null, null, StmEnterNotShare, null );
				m_state_machine.Add( eState.EXIT_CAMERA, StmUpdateExitCamera, null, null, StmEnterExitCamera, null );
				m_state_machine.Add( eState.THIRD_DESC, StmUpdateThirdDesc, null, null, StmEnterThirdDesc, null );
				m_state_machine.Add( eState.MOVE_TEMPLE, StmUpdateMoveTemple, null, null, StmEnterMoveTemple, null );
				m_state_machine.Add( eState.TAP_TEMPLE, StmUpdateTapTemple, null, null, StmEnterTapTemple, null );
				m_state_machine.Add( eState.FOURTH_DESC, StmUpdateFourthDesc, null, null, StmEnterFourthDesc, null );
				m_state_machine.Add( eState.TAP_ALBUM, StmUpdateTapAlbum, null, null, StmEnterTapAlbum, null );
				m_state_machine.Add( eState.TAP_PHOTO, StmUpdateTapPhoto, null, null, StmEnterTapPhoto, null );
				m_state_machine.Add( eState.FIFTH_DESC, StmUpdateFifthDesc, null, null, StmEnterFifthDesc, null );
				m_state_machine.Add( eState.CLOSE_PHOTO, StmUpdateClosePhoto, null, null, StmEnterClosePhoto, null );
				m_state_machine.Add( eState.CLOSE_TEMPLE, StmUpdateCloseTemple, null, null, StmEnterCloseTemple, null );
				m_state_machine.Add( eState.FINAL_DESC, StmUpdateFinalDesc, null, null, StmEnterFinalDesc, null );
				m_state_machine.Add( eState.FINISH, null, null, null, null, null );
			}
			return m_state_machine;
		} }

	/// <summary>
	/// The serif runs before the state machine, so update handlers read isFinish after this frame's
	/// serif progress.
	/// </summary>
	public override void Run() {

		tutorialSerif.Run();
		stm.ExecUpdate();
	}

	public override int GetCurrentPage() {
		
		// The page is the enum ordinal: START_WAIT is 0, FINISH is 20.
		return (int)stm.stateCur;
	}

	public override int GetLastPage() {
		
		// Fixed at FINISH's ordinal (the last of 21 states); adding or removing states shifts it.
		return 20;
	}

	/*
	 * 寄せ付け防止
	 */
	private readonly float TUTORIAL_SERIF_UNDER_POS_Y = -200f;

	#region Enter
	/// <summary>
	/// 開始を待つ
	/// </summary>
	private void StmEnterStartWait() {

		// The camera stays locked and the controller kept alive until the final description ends.
		UITutorialManager.controllerDestroyFlag = false;
		TownUtility.canMoveCameraForTutorial = false;

		m_scene_root = GameObject.FindGameObjectWithTag("SceneRoot");
		// Without the root no later lookup can work, so the tutorial ends at once and restores
		// camera movement and the destroy flag.
		if(m_scene_root == null)
		{
			TownUtility.canMoveCameraForTutorial = true;
			UITutorialManager.controllerDestroyFlag = true;
			endFlag = true;
			m_state_machine.ChangeState(eState.FINISH);
			return;
		}
		// Town colliders, pinch and capture, and the cancel button are turned off, so only the
		// guided targets take input.
		TownColActive(false);
		IsMoveCamera(false);
		IsCameraCancleButton(false);
	}
	
	/*
	 * 最初の説明
	 */
	private void StmEnterFirstDesc() {

		tutorialSerif.Setup(TUTORIAL_TEXT_KEY,10,TUTORIAL_SERIF_POS_Y);
	}
	
	/*
	 * カメラにフォーカス
	 */
	private void StmEnterFoucsCamera() {
		
		// Highlights the camera frame before its line is shown; this may itself jump to FINISH if
		// the frame is missing.
		FoucsCameraFrame();

		tutorialSerif.Setup(TUTORIAL_TEXT_KEY,20,TUTORIAL_SERIF_POS_Y,0,true);
	}
	
	/*
	 * 動かすことができるフォーカス
	 */
	private void StmEnterFoucsMove() {

		tutorialSerif.Setup(TUTORIAL_TEXT_KEY,30,TUTORIAL_SERIF_POS_Y);
	}

	/*
	 * カメラ起動
	 */
	private void StmEnterPlayCamera() {

		//　今回はカメラ起動
		TapCamera();

		// Pinch and capture are turned back on here so the user can take the photo. The update
		// handler waits for the confirmation popup, not for this text.
		tutorialSerif.SetupAutoNext(TUTORIAL_TEXT_KEY,40,0,false,TUTORIAL_SERIF_POS_Y);
		IsMoveCamera(true);
	}

	/*
	 * 二度目の説明
	 */
	private void StmEnterSecondDesc() {

		tutorialSerif.Setup(TUTORIAL_TEXT_KEY,50,TUTORIAL_SERIF_UNDER_POS_Y);
	}

	/*
	 * 写真の保存
	 */
	private void StmEnterPhotoStorage() {

		// Highlights the save OK button; the update waits for a tap on it.
		TapStorage();
	}

	/*
	 * 待ち時間
	 */
	private void StmEnterWaitTime() {

		// Shown after the save tap, once the mask has been turned back on.
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY,60,TUTORIAL_SERIF_UNDER_POS_Y);
	}

	/*
	 * シェアしない
	 */
	private void StmEnterNotShare() {

		// Highlights the share Cancel button, then hides the mask that StmUpdatePhotoStorage
		// turned on.
		TapShareCancle();

		tutorialMask.SetActive(false);
	}

	/*
	 * カメラ終了
	 */
	private void StmEnterExitCamera() {

		// May end the tutorial itself if the cancel button is not found.
		TapExitCamera();
	}

	/*
	 *　3度目の説明
	 */
	private void StmEnterThirdDesc() {

		tutorialSerif.Setup(TUTORIAL_TEXT_KEY,70,TUTORIAL_SERIF_POS_Y);
	}

	/*
	 * 寺院地点へ
	 */
	private void StmEnterMoveTemple() {

		// Hooks the Area02 footer button; the half second below only starts counting after it is
		// tapped.
		TapMoveTemple();

		m_wait_time = 0.5f;
	}

	/*
	 * 寺院画面を開く
	 */
	private void StmEnterTapTemple() {

		// May end the tutorial if the temple object is missing.
		TapTemple();
	}

	/*
	 *　4度目の説明
	 */
	private void StmEnterFourthDesc() {

		// Shown after the temple popup has been opened.
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY,80,TUTORIAL_SERIF_POS_Y);
	}

	/*
	 *　アルバムを開く
	 */
	private void StmEnterTapAlbum() {

		// Highlights the Album button in the PopupTownMemory header.
		TapAlbum();
	}

	/*
	 *　アルバムから写真をタップ
	 */
	private void StmEnterTapPhoto() {

		// Highlights the first photo button in the album list.
		TapPhoto();
	}

	/*
	 *　5度目の説明
	 */
	private void StmEnterFifthDesc() {

		// Highlights Share without hooking it, so this step moves on only when the text finishes.
		FoucsCameraShare();
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY,90,TUTORIAL_SERIF_POS_Y);
	}

	/*
	 * アルバムの写真を閉じる
	 */
	private void StmEnterClosePhoto() {

		// Highlights the photo popup's Close button.
		TapClosePhoto();
	}

	/*
	 * 寺院画面を閉じる
	 */
	private void StmEnterCloseTemple() {

		// Highlights the album's Close button inside PopupTownMemory.
		TapPopClose();
	}

	/*
	 * 終わりの説明
	 */
	private void StmEnterFinalDesc() {

		// The update restores every lock when this last line finishes.
		tutorialSerif.Setup(TUTORIAL_TEXT_KEY,100,TUTORIAL_SERIF_POS_Y);
	}
	#endregion


	#region Update
	/*
	 * 開始待ち
	 */
	void StmUpdateStartWait() {

		// Moves on during the first update, since the enter handler has already found the root and
		// locked input.
		stm.ChangeState(eState.FIRST_DESC);
	}
	
	/*
	 * 最初の説明
	 */
	void StmUpdateFirstDesc() {
		
		// Text-only steps move on only once the serif reports isFinish.
		if( tutorialSerif.isFinish ) {
			stm.ChangeState(eState.FOUCS_CAMERA);
		}
	}
	
	/*
	 * カメラにフォーカス
	 */
	void StmUpdateFoucsCamera() {
		
		if( tutorialSerif.isFinish ) {
			stm.ChangeState(eState.FOUCS_MOVE);
		}
	}

	/*
	 * 動かすことができるフォーカス
	 */
	void StmUpdateFoucsMove() {

		if( tutorialSerif.isFinish ) {
			// Clears the camera frame highlight set by FoucsCameraFrame before the camera is used.
			tutorialAttention.Clear ();
			stm.ChangeState(eState.PLAY_CAMERA);
		}
	}

	/*
	 * カメラ起動
	 */
	void StmUpdatePlayCamera() {

		// カメラ起動したら次へ
		if( m_scene_root.GetComponentInChildren<PopupTownCameraConfimation>() != null ) {
			// Polled every frame: the step ends once a PopupTownCameraConfimation exists under the
			// root, which means a photo was taken.
			tutorialSerif.Clear();
			stm.ChangeState(eState.SECOND_DESC);
		}
	}

	/*
	 * 二度目の説明
	 */
	void StmUpdateSecondDesc() {
		
		if( tutorialSerif.isFinish ) {
			stm.ChangeState(eState.PHOTO_STORAGE);
		}
	}

	/*
	 * 写真の保存
	 */
	void StmUpdatePhotoStorage() {
		
		// The mask is turned back on after the save tap; StmEnterNotShare turns it off again.
		if( m_tap_flag ) {
			tutorialMask.SetActive(true);
			tutorialAttention.Clear ();
			stm.ChangeState(eState.WAIT_TIME);
		}
	}

	/*
	 * 待ち時間
	 */
	void StmUpdateWaitTime() {
		
		if( tutorialSerif.isFinish ) {
			stm.ChangeState(eState.NOT_SHARE);
		}
	}

	/*
	 * シェアしない
	 */
	void StmUpdateNotShare() {
		
		if( m_tap_flag ) {

			// Shows the cancel button hidden at start, so the next step can highlight it and the
			// user can tap it.
			IsCameraCancleButton(true);

			tutorialAttention.Clear ();
			stm.ChangeState(eState.EXIT_CAMERA);
		}
	}

	/*
	 * カメラ終了
	 */
	void StmUpdateExitCamera() {
		
		// A tap on the camera cancel button leaves the camera and moves to the third description.
		if( m_tap_flag ) {
			tutorialAttention.Clear ();
			stm.ChangeState(eState.THIRD_DESC);
		}
	}

	/*
	 * 3度目の説明
	 */
	void StmUpdateThirdDesc() {

		if( tutorialSerif.isFinish ) {
			stm.ChangeState(eState.MOVE_TEMPLE);
		}
	}
	
	/*
	 * 寺院地点へ
	 */
	void StmUpdateMoveTemple() {

		// m_tap_flag stays set after the tap, so the countdown keeps running on every later frame.
		if( m_tap_flag ) {

			tutorialAttention.Clear ();
			// At 60 fps this takes about 30 frames from 0.5 to zero.
			m_wait_time -= Time.deltaTime;
		}

		// Also waits for the town camera to stop moving, so the temple highlight is placed after
		// the view has settled.
		if( m_wait_time <= 0 && TownCamera.instance.is_move_camera == false) {
			stm.ChangeState(eState.TAP_TEMPLE);
		}
	}
	
	/*
	 * 寺院画面を開く
	 */
	void StmUpdateTapTemple() {
		
		// A touch on the temple, via MemoriesHouse, opens the fourth description.
		if( m_tap_flag ) {

			tutorialAttention.Clear ();
			stm.ChangeState(eState.FOURTH_DESC);
		}
	}

	/*
	 * 4度目の説明
	 */
	void StmUpdateFourthDesc() {

		if( tutorialSerif.isFinish ) {
			stm.ChangeState(eState.TAP_ALBUM);
		}
	}

	/*
	 * アルバムを開く
	 */
	void StmUpdateTapAlbum() {

		// A tap on Album moves to the photo step.
		if( m_tap_flag ) {
			tutorialAttention.Clear ();
			stm.ChangeState(eState.TAP_PHOTO);
		}
	}

	/*
	 * アルバムから写真をタップ
	 */
	void StmUpdateTapPhoto() {

		// A tap on the first photo moves to the fifth description.
		if( m_tap_flag ) {

			tutorialAttention.Clear ();
			stm.ChangeState(eState.FIFTH_DESC);
		}
	}

	/*
	 * 5度目の説明
	 */
	void StmUpdateFifthDesc() {

		if( tutorialSerif.isFinish ) {
			// Clears the Share highlight, which had no tap hook.
			tutorialAttention.Clear ();
			stm.ChangeState(eState.CLOSE_PHOTO);
		}
	}

	/*
	 * アルバムの写真を閉じる
	 */
	void StmUpdateClosePhoto() {

		// A tap on the photo's Close button moves to closing the temple popup.
		if( m_tap_flag ) {
			tutorialAttention.Clear ();
			stm.ChangeState(eState.CLOSE_TEMPLE);
		}
	}

	/*
	 * 寺院画面を閉じる
	 */
	void StmUpdateCloseTemple() {
		
		if( m_tap_flag ){

			// Touch stays blocked while the final line is shown.
			TownUtility.canTouchForTutorial = false;

			tutorialAttention.Clear ();
			stm.ChangeState(eState.FINAL_DESC);
		}
	}

	/*
	 * 終わりの説明
	 */
	void StmUpdateFinalDesc() {

		// Restores touch, camera movement, the destroy flag and the town colliders, then marks the
		// end.
		if( tutorialSerif.isFinish ) {

			TownUtility.canTouchForTutorial = true;
			UITutorialManager.controllerDestroyFlag = true;
			TownUtility.canMoveCameraForTutorial = true;
			TownColActive(true);

			endFlag = true;
			stm.ChangeState(eState.FINISH);
		}
	}
	#endregion

	#region Method

	#region TAP
	/*
	 * カメラ起動
	 */
	void TapCamera() {
		
		//その位置使ってないので。。
	}

	/*
	 *　写真の保存
	 */
	void TapStorage() {

		// The button's position is projected by the BackCamera to screen space, then back into
		// tutorial camera space, so the highlight lines up with the button.
		PopupTownCameraConfimation confimation = m_scene_root.GetComponentInChildren<PopupTownCameraConfimation>();

		UIButton button = confimation.transform.FindChild ("TransformObject/SaveConfimation/Buttons/Ok").GetComponent<UIButton> ();
		Vector2 pos = button.transform.position;
		Vector2 size = button.GetComponent<BoxCollider> ().size;
		
		Vector3 w_pos = GameObject.FindGameObjectWithTag ("BackCamera").GetComponent<Camera> ().WorldToScreenPoint (pos);
		Vector3 w_uv = tutorialCamera.ScreenToWorldPoint (w_pos);
		
		// The highlight is 1.2 times the collider size, so a 100 by 40 collider gives 120 by 48.
		tutorialAttention.SetUpByWorldPos (w_uv, size * 1.2f, true, false, false);

		// The delegate adds to the click list; the flag is cleared after hooking, so the tap that
		// ended the previous step does not carry over.
		button.onClick.Add(new EventDelegate(delegate () {
			OnTap();
		}));
		m_tap_flag = false;
	}
	
	/*
	 *　シェアしない
	 */
	void TapShareCancle() {
		
		PopupTownCameraConfimation confimation = m_scene_root.GetComponentInChildren<PopupTownCameraConfimation>();
		
		// Same projection and 1.2 scale as TapStorage, aimed at the share Cancel button.
		UIButton button = confimation.transform.FindChild ("TransformObject/ShareConfimation/Buttons/Cancel").GetComponent<UIButton> ();
		Vector2 pos = button.transform.position;
		Vector2 size = button.GetComponent<BoxCollider> ().size;
		
		Vector3 w_pos = GameObject.FindGameObjectWithTag ("BackCamera").GetComponent<Camera> ().WorldToScreenPoint (pos);
		Vector3 w_uv = tutorialCamera.ScreenToWorldPoint (w_pos);
		
		tutorialAttention.SetUpByWorldPos (w_uv, size * 1.2f, true, false, false);

		button.onClick.Add(new EventDelegate(delegate () {
			OnTap();
		}));
		m_tap_flag = false;
	}
	
	/*
	 *　カメラ終了
	 */
	void TapExitCamera() {
		
		// The same path that IsCameraCancleButton shows and hides.
		UIButton button = m_scene_root.transform.FindChild ("Camera(10)UI/Panel(02)UI/Buttons/LeftButton/CameraCancel").GetComponent<UIButton> ();

		if( button == null)
		{
			endFlag = true;
			UITutorialManager.controllerDestroyFlag = true;
			m_state_machine.ChangeState(eState.FINISH);
			return;
		}
		Vector2 pos = button.transform.position;
		Vector2 size = button.GetComponent<BoxCollider> ().size;
		
		Vector3 w_pos = GameObject.FindGameObjectWithTag ("BackCamera").GetComponent<Camera> ().WorldToScreenPoint (pos);
		Vector3 w_uv = tutorialCamera.ScreenToWorldPoint (w_pos);
		
		// Unlike the two popup buttons, this highlight is not scaled up.
		tutorialAttention.SetUpByWorldPos (w_uv, size, true, false, false);

		button.onClick.Add(new EventDelegate(delegate () {
			OnTap();
		}));
		m_tap_flag = false;
	}
	
	/*
	 *　寺院に移動するボタンをタップ
	 */
	void TapMoveTemple() {
		
		// Area02 is found under the BackCamera object, not under the scene root.
		Transform trans = GameObject.FindGameObjectWithTag ("BackCamera").transform.FindChild ("Panel(02)UI/AreaButton/Footer/Area02");
		UIButton button = trans.gameObject.GetComponent<UIButton>();
		button.onClick.Add(new EventDelegate(delegate () {
			OnTap();
		}));

		Vector2 pos = button.transform.position;
		Vector2 size = button.GetComponent<BoxCollider> ().size;
		
		Vector3 w_pos = GameObject.FindGameObjectWithTag ("BackCamera").GetComponent<Camera> ().WorldToScreenPoint (pos);
		Vector3 w_uv = tutorialCamera.ScreenToWorldPoint (w_pos);
		
		tutorialAttention.SetUpByWorldPos (w_uv, size, true, false, false);
		
		m_tap_flag = false;
	}
	
	/*
	 *　寺院画面を開く
	 */
	void TapTemple() {
		
		Transform trans = m_scene_root.transform.FindChild ("TownField/Area/MBg002_01D");

		if( trans == null)
		{
			endFlag = true;
			UITutorialManager.controllerDestroyFlag = true;
			m_state_machine.ChangeState(eState.FINISH);
			return;
		}
		// The collider has to be turned on again because TownColActive(false) disabled every town
		// collider at start.
		trans.GetComponent<BoxCollider>().enabled = true;
		trans.GetComponent<MemoriesHouse> ().AddDelegateForOnTouchEvent (OnTap);
		
		Vector2 pos = new Vector2(trans.position.x,trans.position.y);
		Vector2 size = trans.GetComponent<BoxCollider> ().size;

		// The temple sits in the town field, so it is projected with TownCamera rather than the
		// BackCamera.
		Vector3 w_pos = TownCamera.WorldToScreenPoint (pos);
		Vector3 w_uv = tutorialCamera.ScreenToWorldPoint (w_pos);
		
		// The highlight is moved up 0.75 and shrunk to 70% width and 60% height; a 4 by 2 collider
		// gives 2.8 by 1.2.
		tutorialAttention.SetUpByWorldPos (new Vector2(w_uv.x,w_uv.y + 0.75f), new Vector2(size.x * 0.7f,size.y * 0.6f), true, false, false);
		
		m_tap_flag = false;
	}
	
	/*
	 *　アルバムを開く
	 */
	void TapAlbum() {
		
		// The album button is in the temple popup's header.
		PopupTownMemory town_memory = m_scene_root.GetComponentInChildren<PopupTownMemory>();
		
		UIButton button = town_memory.transform.FindChild ("Header/Buttons/Album").GetComponent<UIButton> ();
		Vector2 pos = button.transform.position;
		Vector2 size = button.GetComponent<BoxCollider> ().size;
		
		Vector3 w_pos = GameObject.FindGameObjectWithTag ("BackCamera").GetComponent<Camera> ().WorldToScreenPoint (pos);
		Vector3 w_uv = tutorialCamera.ScreenToWorldPoint (w_pos);
		
		tutorialAttention.SetUpByWorldPos (w_uv, size, true, false, false);

		button.onClick.Add(new EventDelegate(delegate () {
			OnTap();
		}));
		m_tap_flag = false;
	}
	
	/*
	 *　アルバムから写真をタップ
	 */
	void TapPhoto() {
		
		PopupTownMemory town_memory = m_scene_root.GetComponentInChildren<PopupTownMemory>();
		
		Transform content = town_memory.transform.FindChild ("TransformObject/Album/ListAnchor");
		// Takes the first UIButton found under ListAnchor as the photo to tap.
		UIButton button = content.GetComponentInChildren<UIButton> ();
		Vector2 pos = button.transform.position;
		Vector2 size = button.GetComponent<BoxCollider> ().size;
		
		Vector3 w_pos = GameObject.FindGameObjectWithTag ("BackCamera").GetComponent<Camera> ().WorldToScreenPoint (pos);
		Vector3 w_uv = tutorialCamera.ScreenToWorldPoint (w_pos);
		
		tutorialAttention.SetUpByWorldPos (w_uv, size, true, false, false);

		button.onClick.Add(new EventDelegate(delegate () {
			OnTap();
		}));
		m_tap_flag = false;
	}


	/*
	 * アルバムの写真を閉じる
	 */
	void TapClosePhoto() {
		
		// The photo popup is found again under the root, since it opened on the previous tap.
		PopupTownPhotoConfimation confimation = m_scene_root.GetComponentInChildren<PopupTownPhotoConfimation>();
		
		UIButton button = confimation.transform.FindChild ("TransformObject/Buttons/Close").GetComponent<UIButton> ();
		Vector2 pos = button.transform.position;
		Vector2 size = button.GetComponent<BoxCollider> ().size;
		
		Vector3 w_pos = GameObject.FindGameObjectWithTag ("BackCamera").GetComponent<Camera> ().WorldToScreenPoint (pos);
		Vector3 w_uv = tutorialCamera.ScreenToWorldPoint (w_pos);
		
		tutorialAttention.SetUpByWorldPos (w_uv, size, true, false, false);

		button.onClick.Add(new EventDelegate(delegate () {
			OnTap();
		}));
		m_tap_flag = false;
	}
	
	/*
	 *　寺院画面を閉じる
	 */
	void TapPopClose() {
		
		PopupTownMemory town_memory = m_scene_root.GetComponentInChildren<PopupTownMemory>();
		
		// The Close button lives under the Album subtree of PopupTownMemory.
		UIButton button = town_memory.transform.FindChild ("TransformObject/Album/Buttons/Close").GetComponent<UIButton> ();
		Vector2 pos = button.transform.position;
		Vector2 size = button.GetComponent<BoxCollider> ().size;
		
		Vector3 w_pos = GameObject.FindGameObjectWithTag ("BackCamera").GetComponent<Camera> ().WorldToScreenPoint (pos);
		Vector3 w_uv = tutorialCamera.ScreenToWorldPoint (w_pos);
		
		// Shifted 0.1 to the right in tutorial camera space.
		tutorialAttention.SetUpByWorldPos (new Vector2(w_uv.x + 0.1f,w_uv.y),size, true, false, false);

		button.onClick.Add(new EventDelegate(delegate () {
			OnTap();
		}));
		m_tap_flag = false;
	}
	#endregion

	#region FOUCS
	/*
	 * カメラにフォーカス
	 */
	void FoucsCameraFrame() {

		// Missing frame ends the tutorial the same way as the other missing-object checks.
		Transform trans = m_scene_root.transform.FindChild ("Camera(10)UI/Panel(02)UI/TownCamera/BackGround");
		if( trans == null)
		{
			endFlag = true;
			UITutorialManager.controllerDestroyFlag = true;
			m_state_machine.ChangeState(eState.FINISH);
			return;
		}
		Vector2 pos = trans.transform.position;
		Vector2 size = trans.GetComponent<BoxCollider> ().size;
		
		Vector3 w_pos = GameObject.FindGameObjectWithTag ("BackCamera").GetComponent<Camera> ().WorldToScreenPoint (pos);
		Vector3 w_uv = tutorialCamera.ScreenToWorldPoint (w_pos);
		
		// No tap is hooked here; this highlight only marks the frame while its text plays.
		tutorialAttention.SetUpByWorldPos (w_uv, size, false, false, true);
	}

	/*
	 * 写真シェアをフォーカス
	 */
	void FoucsCameraShare() {

		// Found under the root because the photo popup is open during FIFTH_DESC.
		PopupTownPhotoConfimation confimation = m_scene_root.GetComponentInChildren<PopupTownPhotoConfimation>();
		
		UIButton button = confimation.transform.FindChild ("TransformObject/Buttons/Share").GetComponent<UIButton> ();
		Vector2 pos = button.transform.position;
		Vector2 size = button.GetComponent<BoxCollider> ().size;
		
		Vector3 w_pos = GameObject.FindGameObjectWithTag ("BackCamera").GetComponent<Camera> ().WorldToScreenPoint (pos);
		Vector3 w_uv = tutorialCamera.ScreenToWorldPoint (w_pos);
		
		tutorialAttention.SetUpByWorldPos (new Vector2(w_uv.x,w_uv.y),size,false, false, false);
	}
	#endregion

	/*
	 * タップを受け取ったらフラグを立てる
	 */
	void OnTap() {
		
		// The single tap sink for all hooked buttons and the temple; each Tap method clears the
		// flag when it sets up its target.
		m_tap_flag = true;
	}

	/// <summary>
	/// TownColActive
	/// </summary>
	private void TownColActive(bool _is_active)
	{
		// Toggles every BoxCollider returned by GetComponentsInChildren under TownField, so it
		// covers the temple collider too.
		Transform field =  m_scene_root.transform.FindChild("TownField");
		var colliders = field.GetComponentsInChildren<BoxCollider>();
		foreach(BoxCollider col in colliders)
		{
			col.enabled = _is_active;
		}
	}

	private void IsMoveCamera(bool _is_active)
	{
		// Pinch and capture on the TownCamera UI object are switched together.
		Transform camera =  m_scene_root.transform.FindChild ("Camera(10)UI/Panel(02)UI/TownCamera");
		camera.GetComponent<PinchRecognizer>().enabled = _is_active;
		camera.GetComponent<TownCaptureCamera>().enabled = _is_active;
	}

	private void IsCameraCancleButton(bool _is_active)
	{
		// Toggles the whole cancel button object, not just its collider.
		GameObject cancle = m_scene_root.transform.FindChild ("Camera(10)UI/Panel(02)UI/Buttons/LeftButton/CameraCancel").gameObject;
		cancle.SetActive(_is_active);
	}
	#endregion
}
