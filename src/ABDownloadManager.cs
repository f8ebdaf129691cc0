/*
 * Runs a per-frame state machine that checks which of the given asset bundles need an update and
 * downloads them through ABLoader, at most MAX_CONCURRENT_DL at a time, while showing progress on
 * NGUI labels and sprites. StartDownload resets counters and retry counts, turns off
 * resume-connect and screen sleep, and enters SETUP_AB_LOADER; Update then calls the handler for
 * the current state. Pending bundles move from m_needUpdateABList into concurrent when they are
 * requested, and a failed one goes back to the front of m_needUpdateABList. A bundle whose retry
 * limit is reached leads to DOWNLOAD_ERROR, which shows a restart popup and waits in
 * DOWNLOAD_ERROR_WAIT until RetryDownload. Entering STANDBY through ChangeState runs
 * OnFinishDownload, which hides the bar and restores the sleep and resume settings.
 */
using UnityEngine;
using System.Collections.Generic;

public class ABDownloadManager : MonoBehaviour
{
	/// <summary>
	/// 同時に最大でダウンロード可能なAssetBundle数
	/// </summary>
	const int MAX_CONCURRENT_DL = 4;

	/// <summary>
	/// リトライ可能な最大数
	/// </summary>
	const int MAX_RETRY_COUNT = 5;

	/// <summary>
	/// 状態
	/// </summary>
	enum eState
	{
		/// <summary>
		/// First member, so it is the state of a new component; UpdateIdle does nothing, and
		/// nothing happens until StartDownload.
		/// </summary>
		IDLE,
		SETUP_AB_LOADER,			//!< ABLoaderの準備
		SETUP_AB_LOADER_WAIT,		//!< ABLoaderの準備を待つ
		DOWNLOAD_AB,				//!< AssetBundleのダウンロードを要求する
		DOWNLOAD_AB_WAIT,			//!< AssetBundleのダウンロード完了待ち
		STANDBY,					//!< 待機状態
		DOWNLOAD_ERROR,				//!< ダウンロードエラー
		DOWNLOAD_ERROR_WAIT,		//!< ダウンロードエラー完了待ち
	}

	/// <summary>
	/// ダウンロード対象
	/// </summary>
	public class ABVersion
	{
		public int id;
		public string ab_name;		//!< アセットバンドル名
		public int ver;	//!< バージョン
		public bool is_encrypt;		//!< 暗号化されているかどうか
		public string folder_name;	//!< ABLoaderは何ダウンロード中などの情報を持っていて 既にダウンロード関わる一連の処理を要求しているものがある場合にABLoader.ReqDownloadすると 上書きしてしまいます これを回避する為に、別フォルダ以下に置いているので、そのフォルダ名を指定して下さい
		public float ratio;	//!< ダウンロード容量比

		/// <summary>
		/// ファイルをパック化したか否か。
		/// これがfalseだとマルチDL時にエラーになり、ダウンロードしているファイルが壊れる。
		/// 真の場合はその限りではない。
		/// </summary>
		public bool is_pack;

		/// <summary>
		/// Counts requests sent, not failures. With MAX_RETRY_COUNT at 5, the fifth RequestDownload
		/// makes isRetryMaxOver true, so each bundle gets at most five requests between resets.
		/// </summary>
		private int dl_count = 0;		//!< ダウンロード回数
    
		// <summary>
		// リトライが最大値を超えているか
		// </summary>
		public bool isRetryMaxOver { get { return dl_count >= MAX_RETRY_COUNT; } }
		
		//! ダウンロードを要求した場合にtrueを返却
		public bool RequestDownload()
		{
			// Once the limit is reached, no ABLoader request is made and the count stays
			// unchanged.
			if(isRetryMaxOver)
				return false;

			// is_pack chooses the ABLoader download type; folder_name is passed through so
			// requests for the same bundle name from other callers are not overwritten.
			ABLoader.ReqDownload( ab_name , ver , folder_name ,is_encrypt, is_pack ? ABLoader.DL_TYPE.PACK : ABLoader.DL_TYPE.ASSET_BUNDLE );
			dl_count++;
			return true;
		}
		
		//! ダウンロードのリトライ数をリセット
		public void ResetDownloadCount()
		{
			dl_count = 0;
		}
	}

	// 状態
	eState m_state;

	// ダウンロード中のバージョンデータ
	ABVersion[] m_abVersionDatas;

	/// <summary>
	/// ダウンロードを終了した総ファイル数
	/// </summary>
	int m_finishedDownloadFileCount;

	/// <summary>
	/// 現在のダウンロード済みファイルの進捗度
	/// </summary>
	float m_downloadProgress;

	/// <summary>
	/// 総ファイル数
	/// </summary>
	float m_totalFileCount;

	/// <summary>
	/// 最大の同時ダウンロード数
	/// </summary>
	int m_maxConcurrentDownload;

	/// <summary>
	/// 更新が必要なAssetBundleのリスト
	/// </summary>
	private List<ABVersion> m_needUpdateABList = new List<ABVersion>();

	/// <summary>
	/// 同時ダウンロード中のファイル
	/// </summary>
	private List<ABVersion> concurrent = new List<ABVersion>();

	public float m_progress_total;

	public int finishedDownloadFileCount
	{
		get {
			return m_finishedDownloadFileCount;
		}
	}

	public float totalFileCount
	{
		get {
			return m_totalFileCount;
		}
	}

	public float progressRate
	{
		get {
			// Ratio of completed files to the files that needed updating, e.g. 3 finished of 12
			// gives 0.25; m_totalFileCount is a float, so this is not integer division.
			return m_finishedDownloadFileCount / m_totalFileCount;
		}
	}

	/// <summary>
	/// ダウンロード成功時のフラグ
	/// </summary>
	private bool IsDownAbSuccess;

	[SerializeField]
	private UILabel m_totalDownloadFileCountLabel;
	[SerializeField]
	private UILabel m_finishedDownloadFileCountLabel;
	[SerializeField]
	private UILabel m_separatorLabel;
	[SerializeField]
	private UISprite m_progressBarSprite;
	[SerializeField]
	private UISprite m_progressBarFrameSprite;

	/// <summary>
	/// ダウンロードを開始
	/// </summary>
	public void StartDownload(ABVersion[] _m_abVersionDatas)
	{
		// m_totalFileCount is not reset here; SetupABLoaderWait sets it once the version check has
		// counted the bundles to download.
		m_finishedDownloadFileCount = 0;
		m_downloadProgress = 0.0f;
		m_abVersionDatas = _m_abVersionDatas;

		// A null array is accepted, and SetupABLoaderWait then goes straight to STANDBY.
		if( m_abVersionDatas != null ) {
			for( int i = 0, max = m_abVersionDatas.Length; i < max; i++ ){
				m_abVersionDatas[i].ResetDownloadCount();
			}
		}

		// ダウンロード中のスリープ防止
		GlobalObject.Instance.SetEnableResumeConnect( false );
		// Records that resume-connect and sleep were changed, so OnDestroy restores them if the
		// component is destroyed before OnFinishDownload runs.
		is_stop_resume = true;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		ChangeState( eState.SETUP_AB_LOADER );	
	}

	/// <summary>
	/// リトライのダウンロードを開始
	/// </summary>
	public void RetryDownload()
	{
		// Only bundles still in m_needUpdateABList get fresh counts; DownLoadError has already
		// moved in-flight bundles there. It then jumps to DOWNLOAD_AB without repeating the setup
		// or version check.
		for( int i = 0, max = m_needUpdateABList.Count; i < max; i++ ){
			m_needUpdateABList[i].ResetDownloadCount();
		}
		ChangeState( eState.DOWNLOAD_AB );
	}
	
	/// <summary>
	/// ダウンロードが完了しているか
	/// </summary>
	public bool IsFinishDownload()
	{
		// STANDBY is also reached when the input is null or nothing needs updating, so this alone
		// does not mean a file was downloaded.
		return m_state == eState.STANDBY;
	}
	
	/// <summary>
	/// エラーが存在するか
	/// </summary>
	public bool IsError()
	{
		return m_state == eState.DOWNLOAD_ERROR || m_state == eState.DOWNLOAD_ERROR_WAIT;
	}
	
	public bool IsSuccessDownload()
	{
		// Set to true only in DownLoadABWait when the last file finishes, so a run with nothing to
		// download leaves it as it was.
		return IsDownAbSuccess;
	}

	/// <summary>
	/// バージョンチェックだけ行う
	/// </summary>
	public bool IsCheckAbUpdate( ABVersion[] _m_abVersionDatas )
	{
		// ABLoaderのセットアップ
		ABLoader.SetUp( gameObject , Application.persistentDataPath , GlobalObject.Instance.server_ab_url , 20 );
		
		// Sets ABLoader up and immediately asks IsNeedUpdate for each bundle, returning true at
		// the first one that needs updating; unlike SetupABLoaderWait, it does not poll
		// ABLoader.IsReady first.
		for (int i = _m_abVersionDatas.Length, l = 0; l < i; ++l)
		{
			ABVersion data = _m_abVersionDatas[l];
			if(ABLoader.IsNeedUpdate(data.ab_name, data.ver)) {
				return true;
			}
		}
		return false;
	}

	bool is_stop_resume = false;

	private void Awake()
	{
		// Each progress widget stays hidden until a download actually starts; any unassigned field
		// is skipped.
		if( m_totalDownloadFileCountLabel != null ){ m_totalDownloadFileCountLabel.gameObject.SetActive(false); }
		if( m_finishedDownloadFileCountLabel != null ){ m_finishedDownloadFileCountLabel.gameObject.SetActive(false); }
		if( m_separatorLabel != null ){ m_separatorLabel.gameObject.SetActive(false); }
		if( m_progressBarSprite != null ){ m_progressBarSprite.gameObject.SetActive(false); }
		if( m_progressBarFrameSprite != null ){ m_progressBarFrameSprite.gameObject.SetActive(false); }
	}


	private void Update()
	{
		// Only one handler runs per frame, so a state set inside a handler is acted on in the next
		// frame.
		switch ( m_state )
		{
		case eState.IDLE:
			UpdateIdle();
			break;
		case eState.SETUP_AB_LOADER:
			SetupABLoader();
			break;
		case eState.SETUP_AB_LOADER_WAIT:
			SetupABLoaderWait();
			break;
		case eState.DOWNLOAD_AB:
			DownLoadAB();
			break;
		case eState.DOWNLOAD_AB_WAIT:
			DownLoadABWait();
			break;
		case eState.STANDBY:
			UpdateStandby();
			break;
		case eState.DOWNLOAD_ERROR:
			DownLoadError();
			break;
		case eState.DOWNLOAD_ERROR_WAIT:
			DownLoadErrorWait();
			break;
		default:
			Debug.LogError ("m_state => " + m_state + " ： 定義されていないステートですよ");
			break;
		}
	}

	private void OnDestroy()
	{
		// Restores the settings only if StartDownload changed them and OnFinishDownload has not
		// yet put them back; GlobalObject may already be gone during teardown.
		if( is_stop_resume == true ){
			if( GlobalObject.Instance != null ){
				GlobalObject.Instance.SetEnableResumeConnect( true );
			}

			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			is_stop_resume = false;
		}
	}

	/// <summary>
	/// アイドル中
	/// </summary>
	private void UpdateIdle()
	{
	}

	/// <summary>
	/// ABLoader のセットアップ
	/// </summary>
	private void SetupABLoader()
	{
		// プログレスバーの初期化
		if( m_progressBarSprite != null ){
			// Clears any fill left from an earlier run before the bar is shown again.
			m_progressBarSprite.fillAmount = 0.0f;
		}

		// ABLoaderのセットアップ
		ABLoader.SetUp(gameObject, Application.persistentDataPath, GlobalObject.Instance.server_ab_url, 20);
		// SetUp is only called here; the next state polls ABLoader.IsReady every frame before any
		// version check.
		ChangeState( eState.SETUP_AB_LOADER_WAIT );
	}

	/// <summary>
	/// ABLoader のセットアップ完了待ち
	/// </summary>
	private void SetupABLoaderWait()
	{
		// Stays in this state, returning each frame, until ABLoader reports ready.
		if ( !ABLoader.IsReady() ) return;


		// 何もファイルがないなら終了
		if ( m_abVersionDatas == null ){

			ChangeState( eState.STANDBY  );
			return;
		}


		// 最大DL可能数を設定
		m_maxConcurrentDownload = MAX_CONCURRENT_DL;

		// バージョンチェック/
		m_progress_total = 0.0f;
		m_needUpdateABList.Clear();
		// Only bundles for which ABLoader.IsNeedUpdate is true are queued, in input order.
		for (int i = m_abVersionDatas.Length, l = 0; l < i; ++l)
		{
			ABVersion data = m_abVersionDatas[l];

			// 更新が必要ならダウンロードリストへ
			if(ABLoader.IsNeedUpdate(data.ab_name, data.ver)) {
				// The list is cleared before this loop, so a second StartDownload on the same
				// component does not keep bundles left in the list from the last run.
				m_needUpdateABList.Add(data);
			}
		}

		// 更新が必要なものがなければ終了
		if ( m_needUpdateABList.Count <= 0 ){
			// Goes to STANDBY without downloading, so IsDownAbSuccess is left unchanged.
			ChangeState( eState.STANDBY  );
			return;
		}

		// UIの活性化
		ChangeState ( eState.DOWNLOAD_AB );

		// Shows the percentage label at a fixed local offset, starting from 0.0%.
		if( m_finishedDownloadFileCountLabel != null ){
			m_finishedDownloadFileCountLabel.gameObject.SetActive(true);
			m_finishedDownloadFileCountLabel.transform.localPosition = new Vector3( 100.0f , 0.0f , 0.0f );
			m_finishedDownloadFileCountLabel.text = "0.0%";
		}

		// The total is the number of bundles needing an update, not the input length: 10 passed
		// with 3 outdated gives 3. It is set before the next Update runs DOWNLOAD_AB.
		m_totalFileCount = m_needUpdateABList.Count;
	}

	
	/// <summary>
	/// Fills free slots from the front of the queue up to m_maxConcurrentDownload. With 6 pending
	/// and none in flight it requests 4 and leaves 2; after one finishes, the next call requests
	/// one more. DownLoadABWait passes false to top up slots without changing state.
	/// </summary>
	private void DownLoadAB( bool changeState = true )
	{
		// ダウンロード終了
		if ( m_needUpdateABList.Count <= 0 && concurrent.Count <= 0 ){
			ChangeState ( eState.STANDBY  );
			return;
		}
		
		// ダウンロード開始可能キューがあるなら
		while ( m_needUpdateABList.Count > 0 && concurrent.Count < m_maxConcurrentDownload )
		{
			// ダウンロード
			ABVersion data = m_needUpdateABList[0];
			concurrent.Add(data);
			// Removes the entry at index 0, the one just read.
			m_needUpdateABList.Remove(data);
			
			// ダウンロードを要求
			data.RequestDownload();
		}
		
		// ダウンロード待機へ
		if( changeState ){
			// The state is set before the progress widgets are activated; both happen in the same
			// frame.
			ChangeState ( eState.DOWNLOAD_AB_WAIT );
		}
		
		// プログレスバーの活性化
		if( m_progressBarFrameSprite != null ){
			m_progressBarFrameSprite.gameObject.SetActive(true);
			m_progressBarSprite.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Walks concurrent backwards, so RemoveAt(i) and entries appended at the end by DownLoadAB do
	/// not shift the indices still to be visited; newly requested bundles are first polled on the
	/// next frame.
	/// </summary>
	private void DownLoadABWait()
	{	
		
		int i = concurrent.Count-1;
		float progress_total = 0.0f;
		// ダウンロードが完了したものから削除
		for (; i >= 0; --i)
		{
			ABVersion data = concurrent[i];
			
			// ダウンロードの経過
			m_downloadProgress = ABLoader.GetProgressDownload( data.ab_name );

			// ダウンロード終了
			if( ABLoader.IsDoneDownload (data.ab_name))
			{
				// ダウンロード成功
				if (ABLoader.IsSuccessDownload( data.ab_name )) {

					// Count, release the ABLoader entry, then remove it from the in-flight list,
					// in that order.
					m_finishedDownloadFileCount += 1;
					ABLoader.FinishDownload ( data.ab_name );
					concurrent.RemoveAt (i);

					// ダウンロード終了かどうか
					if ( m_needUpdateABList.Count <= 0 && concurrent.Count <= 0 )
					{
						// Success is recorded only here, when the queue and the in-flight list are
						// both empty.
						IsDownAbSuccess = true;
						ChangeState ( eState.STANDBY );
						return;
					}

					// 新規ダウンロード開始
					DownLoadAB(false);
				}
				else
				{
					
					// ダウンロード失敗したので終了
					ABLoader.FinishDownload ( data.ab_name );
					// The failed bundle goes back to the front so it is retried before other
					// pending bundles, keeping its request count.
					m_needUpdateABList.Insert ( 0, data );
					concurrent.Remove (data );

					// After the fifth failed request the count is 5, so the run goes to
					// DOWNLOAD_ERROR; break stops polling, and DownLoadError moves the remaining
					// in-flight bundles back to the queue.
					if( data.isRetryMaxOver ) {
						ChangeState ( eState.DOWNLOAD_ERROR );
						break;
					}

					// 再度ダウンロード挑戦
					DownLoadAB ();
				}

			}
			else {
				// Each unfinished bundle adds its own progress divided by the total. With 4 files,
				// 1 finished and two at 0.5, this gives 0.25, and the bar fills to 0.25 + 0.25 =
				// 0.5.
				progress_total += m_downloadProgress / m_totalFileCount;
			}
		}

		
		// プログレスバー更新
		if( m_progressBarSprite != null )
		{
			// Whole files finished plus the partial share, as a 0 to 1 fill.
			m_progressBarSprite.fillAmount = (float)m_finishedDownloadFileCount / ((float)m_totalFileCount) + progress_total;

			// The cast truncates, so a fill of 0.499 shows as 49%.
			int percent = (int)( m_progressBarSprite.fillAmount * 100.0f );
			if( m_finishedDownloadFileCountLabel != null ){
				m_finishedDownloadFileCountLabel.text = percent + "%";
			}
		}

	}

	private void UpdateStandby()
	{
	}

	/// <summary>
	/// Runs for one frame only, because it sets DOWNLOAD_ERROR_WAIT itself; the popup uses
	/// localized title and text and an app-restart button.
	/// </summary>
	private void DownLoadError()
	{
		// エラー表示
		GameObject go = ResourceManager.LoadToLocal<PopupServerError>( OKUtility.PATH_ERROR_POPUP_PREFAB ).OpenByChildAndGetInstance();
		if (go != null)
		{
		string title = StaticTextLoader.GetLocalTextByKey("FailDL_Title");
		string desc = StaticTextLoader.GetLocalTextByKey("FailDL_Desc");
		PopupServerError error = go.GetComponent<PopupServerError>();
			if (error != null) {
				error.Init(title, desc, ServerErrorManager.eButtonType.APP_RESTART, null, null);
			}
		}

		// ダウンロード中に失敗したデータをリトライ対象に挿入する
		for( int i = 0 , max = concurrent.Count; i < max ; i++ ){
			// Null entries are skipped.
			if( concurrent[i] == null ){
				continue;
			}

			// Each in-flight bundle is released in ABLoader and inserted at index 0, so the last
			// in-flight bundle ends up first in the queue.
			ABLoader.FinishDownload( concurrent[i].ab_name );
			m_needUpdateABList.Insert( 0 , concurrent[i] );
		}
		concurrent.Clear();

		// Set directly, not through ChangeState, so no STANDBY handling runs; RetryDownload leaves
		// this state and resets the retry counts.
		m_state = eState.DOWNLOAD_ERROR_WAIT;
	}

	private void DownLoadErrorWait()
	{

	}



	/// <summary>
	/// Only STANDBY has an entry action; every other state is just stored.
	/// </summary>
	private void ChangeState ( eState newm_state )
	{
		m_state = newm_state;
		
		switch ( m_state )
		{
		case eState.STANDBY:
						
			// ダウンロードを終了
			OnFinishDownload ();
			break;
		}
	}
	
	
	/// <summary>
	/// ダウンロード終了
	/// </summary>
	void OnFinishDownload ()
	{
		// The count labels are hidden only after a successful run, but the progress bar is hidden
		// every time STANDBY is entered.
		if (IsSuccessDownload ()) {

			if( m_totalDownloadFileCountLabel != null ){ m_totalDownloadFileCountLabel.gameObject.SetActive(false); }
			if( m_finishedDownloadFileCountLabel != null ){ m_finishedDownloadFileCountLabel.gameObject.SetActive(false); }
			if( m_separatorLabel != null ){ m_separatorLabel.gameObject.SetActive(false); }
		}

		// プログレスバーの非活性
		if( m_progressBarSprite != null ){ m_progressBarSprite.gameObject.SetActive(false); }
		if( m_progressBarFrameSprite != null ){ m_progressBarFrameSprite.gameObject.SetActive(false); }

		// スリープ防止の解除
		GlobalObject.Instance.SetEnableResumeConnect( true );
		// Clearing the flag stops OnDestroy from restoring the same settings a second time.
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		is_stop_resume = false;
	}

}
