using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;

/// <summary>
/// AssetBundleの読み込みクラス
/// </summary>
public class ABLoader : MonoBehaviour
{
	public class AutoAttach
	{
		public GameObject mGoParent = null; //!< 自動アタッチするGameObjectの親になるGameObject
		public int mLayer = 0; //!< 自動アタッチするGameObjectのレイヤー設定
		public Vector3 mPosLocal = Vector3.zero; //!< 自動アタッチするGameObjectの親を元にした場合の座標

		/// <summary>
		/// アタッチを設定したAutoAttachを設定
		/// </summary>
		/// <param name="go_parent"></param>
		/// <param name="layer"></param>
		public AutoAttach(GameObject go_parent = null, int layer = 0)
		{
			mGoParent = go_parent;
			mLayer = layer;
		}
		/// <summary>
		/// アタッチとオフセットを設定したAutoAttachを設定
		/// </summary>
		public AutoAttach(GameObject go_parent, int layer, Vector3 pos_local)
		{
			mGoParent = go_parent;
			mLayer = layer;
			mPosLocal = pos_local;
		}
	}

	public class AbFile
	{
		public string mAbName = string.Empty; // abファイル名
		public int mVer; // abファイルのバージョン
		public string mFolderName; // ファイルを保存する階層
		public bool mIsEncrypt = false; // 暗号化されているか
		public string mHashKey = null; // hashキー

		public AbFile()
		{
		}
		public AbFile(string ab_name, int ver, string folder_name, bool is_encrypt, string hash_key)
		{
			mAbName = ab_name;
			mVer = ver;
			mFolderName = folder_name;
			mIsEncrypt = is_encrypt;
			mHashKey = hash_key;
		}
	}

	/**
	 * ABファイルのインデックスデータ
	 */ 
	private class AbFileIndexData {
		// インデックス値
		private int m_index = -1;
		// 子供
		private Dictionary<string, AbFileIndexData> mChild = new Dictionary<string, AbFileIndexData>();
		public AbFileIndexData()
		{
		}
		public void AddData(string[] _pathArray, int  index)
		{
			if (_pathArray == null || _pathArray.Length == 0) {
				m_index = index;
				return;
			}
			
			// ひとつめのパスを取得
			string t_key = _pathArray[0];

			// 一つめのパスをはずす
			string[] t_path = new string[_pathArray.Length - 1];
			for (int i = 0; i < t_path.Length; ++i)
			{
				t_path[i] = _pathArray[i+1];
			}

			// すでにあったら子供に追加
			if (mChild.ContainsKey(t_key))
			{
				mChild[t_key].AddData(t_path, index);
			}
			else
			// 無かったら子供を作って追加
			{
				var t_child = new AbFileIndexData();
				t_child.AddData(t_path, index);

				mChild.Add(t_key, t_child);
			}
		}
		public int FindIndex(string[] _pathArray)
		{
			// 表面データの場合
			if (m_index >= 0) return m_index;
			// もう探すパスが無かった場合
			if (_pathArray == null || _pathArray.Length == 0) return m_index;

			// 1つめは削って渡す
			string t_key = _pathArray[0];
			string[] t_path = new string[_pathArray.Length - 1];
			for (int i = 0; i < _pathArray.Length - 1; ++i)
			{
				t_path[i] = _pathArray[i+1];
			}

			// 対象があれば探して返す
			if (mChild.ContainsKey(t_key))
			{
				return mChild[t_key].FindIndex(t_path);
			}
			// 対象がなかった場合はすなおに-1を返す
			else
			{
				return -1;
			}
		}
		public void Clear()
		{
			mChild.Clear();
		}
	}
	/// <summary>
	/// データファイルの情報
	/// </summary>
	public class AbFileInfo {
		public ABLoader.AbFile[] mAbFiles = new ABLoader.AbFile[0];
		private ABLoader.AbFileIndexData mIndexData = new ABLoader.AbFileIndexData();

		public AbFileInfo()
		{
		}

		public void SetAbFiles(ABLoader.AbFile[] abFiles)
		{
			mAbFiles = abFiles;
		}

		/**
		 * サーバ上にないファイルを削除
		 */ 
		public void RemoveAbFiles(string[] ab_name_array)
		{
			// 残すファイルのリスト
			var vec = new List<ABLoader.AbFile>();
			// 削除するファイルのインデックス
			var rm_list = new List<int>();
			int length = ab_name_array.Length;
			// 削除するファイルのインデックスを集める
			for (int n = 0; n < length; ++n)
			{
				string[] paths = ab_name_array[n].Split('/');
				int idx = mIndexData.FindIndex(paths);
				if (0 <= idx && idx < mAbFiles.Length)
				{
					rm_list.Add(idx);
				}
			}
			// 削除するファイルが無かった場合、終わり
			if (rm_list.Count == 0) return;

			// 削除しないファイルを残す
			length = mAbFiles.Length;
			for (int n = 0; n < length; ++n)
			{
				// 削除リストにあったら除く
				if (rm_list.Contains(n)) continue;
				// 残す
				var data_file = mAbFiles[n];
				vec.Add(data_file);
			}
			// 上書き
			SetAbFiles(vec.ToArray());
			// インデックスデータを更新
			UpdateIndexData();
		}

		/**
		 * インデックスデータを作る
		 */ 
		public void UpdateIndexData()
		{
			mIndexData.Clear();

			int length = mAbFiles.Length;

			for (int n = 0; n < length; ++n)
			{
				string[] paths = mAbFiles[n].mAbName.Split('/');
				mIndexData.AddData(paths, n);
			}
		}

		/// <summary>
		/// 指定されたアセットバンドルのデータファイル上の情報を返す
		/// </summary>
		/// <param name="bundle_path">検索したいアセットバンドルのパス</param>
		/// <returns>アセットバンドルのデータファイル上の情報を返す</returns>
		public ABLoader.AbFile GetAbFile(string bundle_path)
		{
			string[] upper = bundle_path.Split('/');

			int idx = mIndexData.FindIndex(upper);

			if (0 <= idx && idx < mAbFiles.Length)
			{
				return mAbFiles[idx];
			}
			else return null;
		}

		/// <summary>
		/// 更新の必要があるか確認
		/// </summary>
		/// <param name="ab_name">アセットバンドル名</param>
		/// <param name="ver">データのバージョン(0で無効)</param>
		/// <returns>true/false</returns>
		public bool IsNeedUpdate(string ab_name, int ver)
		{
			if (ver == 0) return false;
			ABLoader.AbFile af = GetAbFile(ab_name);
			if (af == null) return true;
			if (af.mVer > 0 && af.mVer != ver
				|| !File.Exists(makeAssetBundlePath(ab_name))) {
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// ダウンロード状態
	/// </summary>
	public enum DL_STAT
	{
		IDLE = 0, //!< ダウンロードを予定していないなにもない状態
		REQ = 1, //!< ダウンロードセット
		EXEC, //!< ダウンロード中
		FINISHED, //!< ダウンロード終了
		ERROR_NOT_DOWNLOAD, //!< ダウンロードに失敗
		ERROR_TIMEOUT, //!< ダウンロードがタイムアウト
		ERROR_NOT_SAVE_ASSET_BUNDLE, //!< つくったアセットバンドルが保存できない
		ERROR_NOT_SAVE_INFO, //!< データファイル情報が保存できない
		ERROR_FILE_HASH_CHECK, //!< hashキーが一致しない
		SAVING, //!< データ書き込み準備中
	}

	public enum DL_TYPE
	{
		ASSET_BUNDLE = 0, //!< 単体ファイル用
		PACK, //!< パック用
		PACK_LIST, //!< パックリスト用
	}

	private class Downloader {
		public WWW mWww = null; //!< ダウンロード用WWWクラス
		public DL_STAT mDlStat = DL_STAT.REQ; //!< ダウンロード状態
		public AssetBundle mAbData = null; //!< ダウンロード先を受けるアセットバンドル
		public ABLoader.AbFile mAbFile = new ABLoader.AbFile(); //!< ダウンロード予約のファイルの名前とバージョン
		public OnCompleteDownload mOnCompleteDownload = null; //!< ダウンロード完了時のデリゲート
		public uint mTimeOutSec = 0; //!< タイムアウトするまでの秒数
		public double mTimeOutStart = 0.0; //!< タイムアウト計測の開始時刻
		public float mProgress = 0.0f; //!< 今のダウンロード進捗度
		public DL_TYPE mDownloadType = DL_TYPE.ASSET_BUNDLE; // ダウンロードアセットバンドルの種類 
		public float mSaveProgress = 0.0F; // データファイルの現在の保存進捗度 / 保存中のみ有効 

		public Downloader(string ab_name, int ver, string folder_name, bool is_encrypt, ABLoader.DL_TYPE pack, string hash_key, OnCompleteDownload on_complete_download) {
			mDlStat = DL_STAT.REQ;
			mAbFile = new ABLoader.AbFile(ab_name, ver, folder_name, is_encrypt, hash_key);
			mAbData = null;
			mOnCompleteDownload = on_complete_download;
			mDownloadType = pack;
		}
	}
	/// <summary>
	/// ダウンロード終了のコールバック引数
	/// </summary>
	/// <param name="ab_name">対象のAsset Bundle名</param>
	public delegate void OnCompleteDownload(string ab_name);
	/// <summary>
	/// データ読み込みのコールバック引数
	/// </summary>
	/// <param name="ab_name">対象のAsset Bundle名</param>
	/// <param name="obj_name">対象のオブジェクト名</param>
	/// <param name="obj">読み込んだオブジェクト</param>
	public delegate void OnCompleteLoad(string ab_name, string obj_name, object obj);
	/// <summary>
	/// 読み込みのコールバック引数
	/// </summary>
	/// <param name="ab_name">対象のAsset Bundle名</param>
	public delegate void OnCompleteOpen(string ab_name);

    private enum eLoadType{
        RESOURCES_ONLY,
        AB_ONLY,
        RESOURCES_AND_AB,
    }

	/// <summary>
	/// 開いたAsset Bundleのリスト
	/// </summary>
    public class OpenedAB{
		public AssetBundle mAssetBundle = null; //!< 終了済みの場合に入っているAsset Bundle
		public ABLinkInfo.Infos mInfos = null; //!< ABLinkInfoConf から読み込んだ情報 */
		public AssetBundleCreateRequest mABCR = null; //!< 非同期の場合にBundleを読み込んでいる間だけ使用
		public Dictionary<string, System.Object> m_ab_datas = new Dictionary<string, System.Object>();
		public string mAbName = string.Empty;

		public OpenedAB(string ab_name) {
			mAbName = ab_name;
			m_ab_datas.Clear();
		}

		public void AddABData(string key, System.Object obj) {
			if (!m_ab_datas.ContainsKey(key))
				m_ab_datas.Add(key, obj);

		}

		public System.Object FindABData(string name) {
			if (m_ab_datas.ContainsKey(name))
				return m_ab_datas[name];
			return null;
		}
    }
	/// <summary>
	/// 非同期で読み込んでいるOpenの管理
	/// </summary>
	private class AsyncOpener
	{
		public OpenedAB mOpenedAB = null; //!< OpenされたAssetBundleのリスト
		public OnCompleteOpen mOnCompleteOpen = null; //!< 終了時のコールバック
		public string mAbName = string.Empty; //!< Open中のAssetBundle名

		public AsyncOpener(string ab_name, OpenedAB open_list, OnCompleteOpen on_complete_open)
		{
			mAbName = ab_name;
			mOpenedAB = open_list;
			mOnCompleteOpen = on_complete_open;
		}
	}

	/// <summary>
	/// 非同期で読み込んでいるLoadの管理
	/// </summary>
	private class AsyncLoader
	{
		public OpenedAB mOpendAB = null; //!< 非同期で読み込み中のAssetBundle
		public AssetBundleRequest mABR = null; //!< アクセスするAssetBundleの要求
		public OnCompleteLoad mOnCompleteLoad = null; //!< 終了時のコールバック
		public string mAbName = string.Empty; //!< 非同期で読み込んでいるAssetBundle名
		public string mObjName = string.Empty; //!< Load中の対象
		public AutoAttach mAutoAttach = null; //!< ロードしたGameObjectを子供にする場合の情報

		public AsyncLoader(string ab_name, string obj_name, OpenedAB open_list, AssetBundleRequest abr, OnCompleteLoad on_complete_load, AutoAttach auto_attach)
		{
			mAbName = ab_name;
			mObjName = obj_name;
			mOpendAB = open_list;
			mABR = abr;
			mOnCompleteLoad = on_complete_load;
			mAutoAttach = auto_attach;
		}
	}

	public class PathAndFile
	{
		public string	path;
		public string	file;

		public PathAndFile(string _path = "", string _file = "")
		{
			path = _path;
			file = _file;
		}
	}

    private const string CLONE_NAME = "(Clone)";
	private const string AB_FILE_INFO_NAME = "info.dat";
	private const string AB_FILE_EXT = ".dat";
	private const string AB_PLATFORM_NAME_IOS = "ios";
	private const string AB_PLATFORM_NAME_ANDROID = "android";
	private const string AB_URL_FMT = "asset_bundles/{0}/{1}/{2}.unity3d";
	private const string PACK_URL_FMT = "asset_bundles/{0}/{1}/{2}.pack";
	private const uint AB_TIME_OUT_SEC_DEFAULT = 20;
	private const int SAVE_AB_FILE_INFO_COUNT = 20;
	
	// abファイルのダウンロードハッシュ用キー
    private const string HASH_KEY = "<ASSET_BUNDLE_HASH_KEY>";

	private static readonly Dictionary<System.Type, string> ExtensionTable = new Dictionary<System.Type, string>()
	{
		{ typeof(GameObject), ".prefab" },
		{ typeof(UIAtlas), ".prefab" },
		{ typeof(Texture), ".png" },
		{ typeof(Texture2D), ".png" },
		{ typeof(Material), ".mat" },
		{ typeof(Shader), ".shader" },
		{ typeof(RuntimeAnimatorController), ".controller" },
		{ typeof(TextAsset), ".bytes" },
        { typeof(AudioClip), ".mp3" },
		{ typeof(AnimationClip), ".anim" },
	};

	static string mDataStoragePath = null;
	static string mServerPath = "http://www.assets-server.example/";
	static uint mTimeOutSec = AB_TIME_OUT_SEC_DEFAULT;
	static uint mMaxWritePerFrame = AB_TIME_OUT_SEC_DEFAULT;
	static GameObject mScriptGo = null;
	static ABLoader mInstance = null; // シングルトン管理用
	static int mDLCounter = 0;
	static AbFileInfo mAbFileInfo = null;
	static List<Downloader> mDownloaders = new List<Downloader>(); //!< ダウンロードの状況保存
	static Dictionary<string, OpenedAB> mOpenedABs = new Dictionary<string, OpenedAB>(); //!< 読み込み済みAssetBundleを保存するDictionary
	static bool mIgnoreABLinkInfoConfLoadError = false; //!< アセットバンドルリンク情報のリソーソがないエラーを無視するか
	static List<AsyncOpener> mAsyncOpeners = new List<AsyncOpener>(); //!< 非同期ローダー
	static List<AsyncLoader> mAsyncLoaders = new List<AsyncLoader>(); //!< 非同期ローダー

    // LoadType の管理リストを追加するときは下記を編集してください
    /*** ここから ***/
    // ロード方法の設定用Dictionary
    static Dictionary<string, eLoadType> load_type_list = new Dictionary<string, eLoadType>();
    // ロード方法設定初期化のフラグ
    static bool is_initialized_load_type = false;
    /*** ここまで ***/

	public static Dictionary<string, OpenedAB> OpendABTable {
		get {
			return mOpenedABs;
		}
	}
	#region public function

	/// <summary>
	/// ハッシュ値を取得
	/// </summary>
	/// <param name="file_name">対象のアセットバンドルのファイル名</param>
	public static string ComputeHash(string file_name) {
		string hashString  = string.Empty;	
		var encoding = System.Text.Encoding.UTF8;
		// ハッシュ関数オブジェクトを作成
		using(HMACSHA256 hmac = new HMACSHA256( encoding.GetBytes(HASH_KEY) )) {
			using( FileStream fsSource = new FileStream(file_name, FileMode.Open) ) {
				var d = hmac.ComputeHash(fsSource);
				hashString = Convert.ToBase64String(d);
			}
		}
		return hashString;
	}
	private static string Anticache()
	{
		return "?atc=" + UnityEngine.Random.Range(1000, 999999);	
	}
	/// <summary>
	/// URLを作成
	/// </summary>
	/// <param name="ab_name">対象のアセットバンドル名</param>
	/// <returns>作成されたURL</returns>
	private static string makeAssetBundleUrl(string ab_name, string folder_name)
	{
#if UNITY_IOS && !UNITY_EDITOR
		string platform_name = AB_PLATFORM_NAME_IOS;
#else
		string platform_name = AB_PLATFORM_NAME_ANDROID;
#endif
		return mServerPath + string.Format(AB_URL_FMT, folder_name, platform_name, ab_name) + Anticache();
	}
	/// <summary>
	/// packのURLを作成
	/// </summary>
	/// <param name="ab_name">対象のアセットバンドル名</param>
	/// <returns>作成されたURL</returns>
	private static string makeAssetBundlePackUrl(string ab_name, string folder_name)
	{
#if UNITY_IOS && !UNITY_EDITOR
		string platform_name = AB_PLATFORM_NAME_IOS;
#else
		string platform_name = AB_PLATFORM_NAME_ANDROID;
#endif
		return mServerPath + string.Format(PACK_URL_FMT, folder_name, platform_name, ab_name);
	}

	/// <summary>
	/// テキストオブジェクトを保存
	/// </summary>
	/// <returns>成功したかどうか</returns>
	private static bool saveFileInfo()
	{
		if (mAbFileInfo == null) return false;

		try {
			string json = MiniJsonWrapper.ToJson(mAbFileInfo);
			string file_name = pathCombine(mDataStoragePath, AB_FILE_INFO_NAME);
			File.WriteAllText(file_name, json);
			return true;
		} catch (Exception e) {
			Debug.LogWarning("ABLoader/saveFileInfo/Exception=[" + e.ToString() + "]");
		}
		return false;
	}

	/// <summary>
	/// 指定されたアセットバンドルの情報を削除する
	/// フルパスで指定する
	/// </summary>
	/// <param name="ab_name">削除したいアセットバンドルのパス</param>
	public static void RemoveABFileInfo(string[] ab_name_array)
	{
		var pack_info = getFileInfo();
		pack_info.RemoveAbFiles(ab_name_array);
		saveFileInfo();
	}

	/// <summary>
	/// アセットバンドルを保存するフォルダを作成する
	/// </summary>
	/// <param name="ab_name"></param>
	private static void makeDir(string ab_name)
	{
		if (string.IsNullOrEmpty(ab_name)) return;
		var pathes = ab_name.Split('/');
		var create_path = mDataStoragePath;
		for (int i=0; i<pathes.Length-1; ++i)
		{
			create_path = pathCombine(create_path, pathes[i]);
			if (Directory.Exists(create_path)) continue;
			Directory.CreateDirectory(create_path);
		}
	}
	
	/// <summary>
	/// アセットバンドルを保存
	/// </summary>
	/// <param name="ab_name">対象のアセットバンドル名</param>
	/// <returns>成功したかどうか</returns>
	private static bool saveAssetBundle(string ab_name, byte[] bytes, bool is_encrypt = false)
	{
		if (string.IsNullOrEmpty(ab_name) || bytes == null) return false;

		if (!Directory.Exists(mDataStoragePath)) {
			Directory.CreateDirectory(mDataStoragePath);
		}
		try {
			// 暗号化する
			if(is_encrypt) {
				bytes = ABEncrypt.Encrypt(bytes, "<AB_ENCRYPT_KEY>");
			}

			// 保存先フォルダの外を指す名前は保存しない
			if (!isInsideStorage(ab_name)) {
				Debug.LogWarning("ABLoader/saveAssetBundle/invalid name=[" + ab_name + "]");
				return false;
			}

			// フォルダを必要なら追加
			makeDir(ab_name);

			string file = makeAssetBundlePath(ab_name);
			File.WriteAllBytes(file, bytes);
			return true;
		} catch (Exception e) {
			Debug.LogWarning("ABLoader/saveAssetBundle/Exception=[" + e.ToString() + "]");
		}
		return false;
	}

	/// <summary>
	/// アセットバンドルの保存先が保存フォルダの中にあるか
	/// </summary>
	private static bool isInsideStorage(string ab_name)
	{
		try {
			string root = Path.GetFullPath(string.IsNullOrEmpty(mDataStoragePath) ? "." : mDataStoragePath);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) root += Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(makeAssetBundlePath(ab_name));
			return full.StartsWith(root, StringComparison.Ordinal);
		} catch (Exception) {
			return false;
		}
	}

	private IEnumerator saveAssetBundlePack(Downloader downloader, string ab_name, byte[] ab_bytes)
	{
		ABLoader.DL_STAT ret = ABLoader.DL_STAT.FINISHED;
		if (!Directory.Exists(mDataStoragePath)) {
			Directory.CreateDirectory(mDataStoragePath);
		}
		var ab_files = new List<ABLoader.AbFile>();

		// ヘッダを調べて、個数、サイズをゲットなのだ
		// 最初の２バイトは、中に含まれるアセットバンドルの数
		int ptr = 0;
		int ab_count = AIBrain.Utils.ReadShort(ab_bytes, 0);
		ptr += 2;

		string name = string.Empty;
		int start = 0;
		int size = 0;
		int version = 0;

		// 1ファイルずつ展開して保存
		int counter = 0;
		for (int i=0; i<ab_count; ++i)
		{
			// 名前ちょうだい
			name = AIBrain.Utils.ReadString(ab_bytes, ptr);
			ptr += AIBrain.Utils.ReadShort(ab_bytes, ptr) + 2;
			// バージョンよこす
			version = AIBrain.Utils.ReadShort(ab_bytes, ptr);
			ptr += 2;
			// ファイルの位置ください
			start = AIBrain.Utils.ReadInt(ab_bytes, ptr);
			ptr += 4;
			// ファイルのバイト数ちょうだい
			size = AIBrain.Utils.ReadInt(ab_bytes, ptr);
			ptr += 4;

			// 保存フォルダの外を指す名前は展開しない
			if (!isInsideStorage(name)) {
				Debug.LogWarning("ABLoader/saveAssetBundlePack/invalid name=[" + name + "]");
				continue;
			}

			// 名前とバイト数が分かったので、ファイルを作成する
			byte[] data = new byte[size];
			Array.Copy(ab_bytes, start, data, 0, size);
			saveAssetBundle(name, data);

			// ファイルとして残すための情報を生成
			var inf = new ABLoader.AbFile();
			inf.mAbName = name;
			inf.mVer = version;
			inf.mHashKey = null;
			inf.mIsEncrypt = false;
			ab_files.Add(inf);

			// 一応捨てておく
			data = null;

			// counterがmMaxWritePerFrameの時に処理を停める
			if (counter >= mMaxWritePerFrame) {
				counter = 0;
				yield return null;
			} else {
				counter++;
			}

			// 進捗度を反映(ファイルの読み込みが終わっている状態なので、読み込み以降の確定済みの終わり分の進捗度は 100% )
			downloader.mSaveProgress = (i) * 1.0F / (ab_count * 1.0F) ;
		}

		// .pack ファイルを残さないと、info.dat のバージョンが中途半端になってDownload処理が走るので残す
		makeDir(ab_name);
		name = makeAssetBundlePath(ab_name);
		File.WriteAllBytes(name, new byte[1]);

		// データファイル情報をロードして
		var ab_file_info = getFileInfo();
		// 現在の情報と合わせる
		var ab_files_tmp = new List<ABLoader.AbFile>(ab_file_info.mAbFiles);
		// infoに同じファイルがあるかチェック
		var check_exists = new List<string>();
		for (int i=0; i<ab_files_tmp.Count; ++i)
		{
			check_exists.Add(ab_files_tmp[i].mAbName);
		}
		// それでオーバーライドしてゆく
		for (int i=0; i<ab_files.Count; ++i)
		{
			if (!check_exists.Contains(ab_files[i].mAbName)) {
				ab_files_tmp.Add(ab_files[i]);
			} else {
				// infoにファイルがあった場合、足りない情報(バージョンとか入力するよ)
				int ab_file_idx = check_exists.IndexOf(ab_files[i].mAbName);
				if (ab_files_tmp[ab_file_idx].mAbName == ab_files[i].mAbName) {
					ab_files_tmp[ab_file_idx].mVer = ab_files[i].mVer;
				}
			}
		}

		// 保存する
		ab_file_info.SetAbFiles(ab_files_tmp.ToArray());
		ab_file_info.UpdateIndexData();
		if (!saveFileInfo()) {
			ret = ABLoader.DL_STAT.ERROR_NOT_SAVE_INFO;
			Debug.LogWarning("ABLoader/downloader save info file error!");
		}

		// もういらないよね
		ab_bytes = null;
		// 不要なメモリを片付けて
		GC.Collect();

		yield return null;

		// ダウンロードステータスを終了にする
		downloader.mDlStat = ret;
		if (downloader.mOnCompleteDownload != null) {
			downloader.mOnCompleteDownload(downloader.mAbFile.mAbName);
			mDownloaders.Remove(downloader);
		}
	}

	/// <summary>
	/// アセットバンドルを削除
	/// </summary>
	/// <param name="ab_name">対象のアセットバンドル名</param>
	/// <returns>成功したかどうか</returns>
	private static bool removeAssetBundle(string ab_name)
	{
		if (string.IsNullOrEmpty(ab_name)) return false;
		try {
			string file = makeAssetBundlePath(ab_name);
			File.Delete(file);
			return true;
		} catch (Exception e) {
			Debug.LogWarning("ABLoader/removeAssetBundle/Exception=[" + e.ToString() + "]");
		}
		return false;
	}

	/// <summary>
	/// アセットバンドルを削除
	/// </summary>
	/// <param name="pack_name">対象のパック名</param>
	/// <returns>成功したかどうか</returns>
	public static bool removeAssetBundlePack(string pack_name)
	{
		if (string.IsNullOrEmpty(pack_name)) return false;
		try {
			string file = makeAssetBundlePackPath(pack_name);
			File.Delete(file);
			return true;
		} catch (Exception e) {
			Debug.LogWarning("ABLoader/removeAssetBundle/Exception=[" + e.ToString() + "]");
		}
		return false;
	}

	/// <summary>
	/// パスを/で連結する
	/// </summary>
	public static string pathCombine(string path1, string path2)
	{
		if (path1 == null && path2 == null) {
			return null;
		}
		if (path1 == null) {
			return path2;
		}
		if (path2 == null) {
			return path1;
		}

		if (path1.LastIndexOf('/') != path1.Length-1) path1 = path1 + '/';

		return path1 + path2;
	}
	/// <summary>
	/// アセットバンドルのフルパスを作成
	/// </summary>
	/// <param name="ab_name">対象のアセットバンドル名</param>
	/// <returns>アセットバンドルのフルパス</returns>
	private static string makeAssetBundlePath(string ab_name)
	{
		return pathCombine(mDataStoragePath, ab_name+AB_FILE_EXT);
	}
	private static string makeAssetBundlePackPath(string ab_name)
	{
		return pathCombine(mDataStoragePath, ab_name+".pack");
	}

	/// <summary>
	/// データファイルのインデックスデータを作り直す
	/// </summary>
	public static void RefreshIndexData()
	{
		ABLoader.AbFileInfo ab_info = getFileInfo();
		ab_info.UpdateIndexData();
	}

	/// <summary>
	/// データファイルの情報を返す
	/// </summary>
	/// <param name="is_reload">If set to <c>true</c> is reload.</param>
	public static ABLoader.AbFileInfo getFileInfo(bool is_reload = false)
	{
		if (is_reload) {
			mAbFileInfo = null;
		}

		if (mAbFileInfo != null) return mAbFileInfo;

		string file_name = pathCombine(mDataStoragePath, AB_FILE_INFO_NAME);
		if (File.Exists(file_name)) {
			try {
				string json = File.ReadAllText(file_name);
				mAbFileInfo = MiniJsonWrapper.ToObject<AbFileInfo>(json);

				if (mAbFileInfo == null) {
					Debug.LogWarning("ABLoader/getFileInfo/file load error!");
					mAbFileInfo = new AbFileInfo();
				}
				// indexデータの生成
				mAbFileInfo.UpdateIndexData();
				return mAbFileInfo;
			} catch (Exception e) {
				Debug.LogWarning("ABLoader/getFileInfo/Exception=[" + e.ToString() + "]");
			}
		}
		mAbFileInfo = new AbFileInfo();
		return mAbFileInfo;
	}

	/// <summary>
	/// データファイルの保存を消す
	/// </summary>
	/// <returns>意味があるかどうかわからない</returns>
	private static bool removeFileInfo()
	{
		bool ret = false;
		string file_name = pathCombine(mDataStoragePath, AB_FILE_INFO_NAME);
		if (!File.Exists(file_name)) return true;

		// いったん消して保存しなおすことで、保存か削除の二択にできる
		mAbFileInfo = new AbFileInfo();
		mAbFileInfo.UpdateIndexData();
		if (saveFileInfo()) {
			ret = true;
		}
		try {
			File.Delete(file_name);
			return true;
		} catch (Exception e) {
			Debug.LogWarning("ABLoader/removeFileInfo/Exception=[" + e.ToString() + "]");
		}
		return ret;
	}
	#endregion

	#region Local Functions

	/// <summary>
	/// アセットローダーの初期化
	/// 別シーンでも機能を継続するため、本関数は実質コンストラクタとして利用できる
	/// </summary>
	private static void init()
	{
		mAbFileInfo = null;
		mDownloaders.Clear();
		mOpenedABs.Clear();
		mAsyncOpeners.Clear();
		mAsyncLoaders.Clear();
		if (!is_initialized_load_type) {
			InitLoadSetting();
		}
	}

	/// <summary>
	/// アセットローダーの終了処理
	/// </summary>
	private static void dispose()
	{
		if (mInstance != null) {
			Destroy(mInstance);
			mInstance = null;
		}

		if (mScriptGo) {
			ABLoader abl = mScriptGo.GetComponent<ABLoader>();
			if (abl != null) {
				Destroy(abl);
			}
			mScriptGo = null;
		}

		// 必要ならここで全Close処理を付ける
		// 公開側でやらせたほうが良いと思ったのでここではやらない
	}

	/// <summary>
	/// 状態をダウンロードマネージャーに反映
	/// </summary>
	private void updateDownloader()
	{
		var remove_list = new List<Downloader>();
		// ダウンロードリクエストのあるアセットバンドル名のリストを作成
		foreach(Downloader downloader in mDownloaders.ToArray()) {

			string ab_name = downloader.mAbFile.mAbName;
			string folder_name = downloader.mAbFile.mFolderName;
			string url = (downloader.mDownloadType == DL_TYPE.ASSET_BUNDLE) ? makeAssetBundleUrl(ab_name, folder_name) : makeAssetBundlePackUrl(ab_name, folder_name);
			switch (downloader.mDlStat) {
				case DL_STAT.REQ:
					downloader.mWww = new WWW(url);
					downloader.mTimeOutSec = mTimeOutSec;
					downloader.mTimeOutStart = Time.realtimeSinceStartup;
					downloader.mProgress = 0.0f;
					downloader.mDlStat = DL_STAT.EXEC;
					break;
				case DL_STAT.EXEC:
					if (string.IsNullOrEmpty(downloader.mWww.error) && !downloader.mWww.isDone) {
						// タイムアウト判定
						if (downloader.mTimeOutSec > 0) {
							if (Mathf.RoundToInt(downloader.mProgress*10) != Mathf.RoundToInt(downloader.mWww.progress*10)) {
								downloader.mProgress = downloader.mWww.progress;
								downloader.mTimeOutStart = Time.realtimeSinceStartup;
							} else if (Time.realtimeSinceStartup >= downloader.mTimeOutStart + downloader.mTimeOutSec) {
								downloader.mDlStat = DL_STAT.ERROR_TIMEOUT;
								Debug.LogWarning("ABManager/downloader timeout! name=" + ab_name);
								if (downloader.mOnCompleteDownload != null) {
									downloader.mOnCompleteDownload(downloader.mAbFile.mAbName);
									remove_list.Add(downloader);
								}
								downloader.mWww.Dispose();
								downloader.mWww = null;
							}
						}
						continue;
					}
					downloader.mDlStat = DL_STAT.FINISHED;
					if (string.IsNullOrEmpty(downloader.mWww.error)) {
						byte[] bytes = downloader.mWww.bytes;
						if (bytes is byte[] && bytes.Length > 0) {
							// Packならパックを解凍して個別にダウン
							if (downloader.mDownloadType == DL_TYPE.PACK_LIST) {
								saveAssetBundle(ab_name, bytes);
							} else if (downloader.mDownloadType == DL_TYPE.PACK) {
								// 展開中のダウンロード状態に移行
								downloader.mDlStat = DL_STAT.SAVING;
								// 途中経過を監視してもらうために非同期でつぎつぎ保存
								StartCoroutine(saveAssetBundlePack(downloader, ab_name, bytes));
							} else if (saveAssetBundle(ab_name, bytes, downloader.mAbFile.mIsEncrypt)) {
								string dl_ab_name = null;
								if (!string.IsNullOrEmpty(downloader.mAbFile.mHashKey)) {
									dl_ab_name = ComputeHash(makeAssetBundlePath(ab_name));
								}
								if (!string.IsNullOrEmpty(dl_ab_name) && downloader.mAbFile.mHashKey != dl_ab_name) {
									downloader.mDlStat = DL_STAT.ERROR_FILE_HASH_CHECK;
									Debug.LogWarning("ABLoader/downloader file hash check error! name=" + ab_name);
									Debug.LogWarning(string.Format("  hash={0}, dl_hash={1}", downloader.mAbFile.mHashKey, dl_ab_name));
									removeAssetBundle(ab_name); //<! ダウンロードして暗号化したファイルの破棄
								} else {
									// 保存成功
									bool is_regist = false;
									var ab_file_info = getFileInfo();
									foreach(ABLoader.AbFile af in ab_file_info.mAbFiles) {
										// 既にリストに有るアセットバンドル名か比較
										if (af.mAbName == ab_name) {
											// リストになるものだと更新
											af.mVer = downloader.mAbFile.mVer;
											is_regist = true;
											break;
										}
									}
									// 名前が含まれていなかったとき、保存
									if (!is_regist) {
										var files = new List<ABLoader.AbFile>(ab_file_info.mAbFiles);
										files.Add(downloader.mAbFile);
										ab_file_info.SetAbFiles(files.ToArray());
									}
									// データが保存できなかった場合、次回DLしないといけなくなるので回避したほうがいい
									mDLCounter = (mDLCounter + 1) % SAVE_AB_FILE_INFO_COUNT;
									if (mDLCounter == 0 && !saveFileInfo()) {
										Debug.LogWarning("ABLoader/downloader save info file error!");
									}
								}
							} else {
								downloader.mDlStat = DL_STAT.ERROR_NOT_SAVE_ASSET_BUNDLE;
								Debug.LogWarning("ABLoader/downloader save asset_bundle file error! name=" + ab_name);
							}
						} else {
							downloader.mDlStat = DL_STAT.ERROR_NOT_DOWNLOAD;
							Debug.LogWarning("ABLoader/downloader not download! url=" + url);
						}
					} else {
						downloader.mDlStat = DL_STAT.ERROR_NOT_DOWNLOAD;
						Debug.LogWarning("ABLoader/downloader not download! url=" + url + ", error=" + downloader.mWww.error);
					}
					if (downloader.mOnCompleteDownload != null && downloader.mDlStat != DL_STAT.SAVING) {
						downloader.mOnCompleteDownload(downloader.mAbFile.mAbName);
						remove_list.Add(downloader);
					}
					downloader.mWww.Dispose();
					downloader.mWww = null;

					break;
			}
		}
		if (remove_list.Count != 0) {
			// コールバック完了のDLを削除
			var update_list = new List<Downloader>();
			foreach (var downloader in mDownloaders) {
				if (remove_list.Contains(downloader)) continue;
				update_list.Add(downloader);
			}
			mDownloaders = update_list;

			// データが保存できなかった場合、次回DLしないといけなくなるので回避したほうがいい
			if (mDownloaders.Count == 0 && !saveFileInfo()) {
				Debug.LogWarning("ABLoader/downloader save info file error!");
			}
		}
	}

	/// <summary>
	/// 準備できたAsseotBundlesを最新の情報にする
	/// </summary>
	private void updateAsyncOpener()
	{
		var new_ao = new List<AsyncOpener>();
		var old_ao = mAsyncOpeners;
		// 終了したAOはmAsyncOpenersから削除する
		mAsyncOpeners = new_ao;
		foreach (var ao in old_ao) {
			if (ao == null) continue;
			var open_list = ao.mOpenedAB;
			if (open_list == null || open_list.mABCR == null || open_list.mAssetBundle != null) continue;

			if (open_list.mABCR.isDone) {
				open_list.mAssetBundle = open_list.mABCR.assetBundle;
				if (open_list.mAssetBundle != null) {
					var text_asset = Load<TextAsset>(ao.mAbName, "ABLinkInfoConf", true);
					if (text_asset != null) {
						open_list.mInfos = ABLinkInfo.Get(text_asset.text);
					}
				}
				if (ao.mOnCompleteOpen != null) ao.mOnCompleteOpen(ao.mAbName);
			} else {
				new_ao.Add(ao);
			}
		}
	}
	private void updateAsyncLoader()
	{
		var new_al = new List<AsyncLoader>();
		var old_al = mAsyncLoaders;
		// 終了したALはmAsyncLoadersから削除する
		mAsyncLoaders = new_al;
		foreach (var al in old_al) {
			if (al == null || al.mABR == null) continue;
			if (al.mABR.isDone) {
				var o = al.mABR.asset;
				if (o != null && o is GameObject) {
					GameObject ret_go = Instantiate((GameObject)o) as GameObject;
					restoreInfo(al.mOpendAB.mInfos, ret_go, al.mAbName, al.mObjName);
					if (al.mAutoAttach != null) attachGo(ret_go, al.mAutoAttach);
					if (al.mOnCompleteLoad != null) al.mOnCompleteLoad(al.mAbName, al.mObjName, ret_go);
				} else if (al.mOnCompleteLoad != null) {
					al.mOnCompleteLoad(al.mAbName, al.mObjName, o);
				}
			} else {
				new_al.Add(al);
			}
		}
	}

	#endregion

	#region MonoBehaviour Functions
	private void Awake() {
		if (mInstance == null) {
			if (string.IsNullOrEmpty(mDataStoragePath)) mDataStoragePath = Application.persistentDataPath;
			mInstance = this;	// シングルトンとして登録
			init();
		} else {
			Destroy(this);
		}
	}
	private void Update() {
		updateDownloader();
		updateAsyncOpener();
		updateAsyncLoader();
	}
	private void OnDestroy() {
		if (mInstance == this) dispose();
		GlobalObject.RequestGC();
	}
	#endregion

	#region Public Functions

	/// <summary>
	/// 初期化
	/// シーン移行の際、ボタン押下の関数などにより呼び出された場合には動作しない注意
	/// </summary>
	/// <param name="script_go">本クラスのスクリプトを貼り付けるゲームオブジェクト GameScene等、ボタン処理などのあるスクリプト貼り付けオブジェクトよりわかりやすいほうが良い</param>
	/// <param name="data_storage_path">全リソースを保存しているディレクトリフルパス 指定しなければ application.persistentDataPath</param>
	/// <param name="server_path">サーバパス 指定しなければ既定のサーバ</param>
	/// <param name="time_out_sec">リソース読み込みコマンドのタイムアウト値[sec]</param>
	public static void SetUp(GameObject script_go, string data_storage_path, string server_path, uint time_out_sec = AB_TIME_OUT_SEC_DEFAULT)
	{
		if (!string.IsNullOrEmpty(data_storage_path)) mDataStoragePath = data_storage_path;
		if (string.IsNullOrEmpty(mDataStoragePath)) mDataStoragePath = Application.persistentDataPath;
		if (!Directory.Exists(mDataStoragePath)) Directory.CreateDirectory(mDataStoragePath);
		if (!string.IsNullOrEmpty(server_path)) mServerPath = server_path;
		mTimeOutSec = time_out_sec;
		if (!mScriptGo) {
			mScriptGo = script_go;
			mScriptGo.AddComponent<ABLoader>();
		}		
	}

	/// <summary>
	/// 準備できたか
	/// </summary>
	/// <returns>終わっているならtrue、まだならfalse</returns>
	public static bool IsReady()
	{
		return true;
	}

	/// <summary>
	/// 更新の必要があるか確認
	/// </summary>
	/// <param name="ab_name">アセットバンドル名</param>
	/// <param name="ver">データのバージョン(0で無効)</param>
	/// <returns>true/false</returns>
	public static bool IsNeedUpdate(string ab_name, int ver)
	{
		var ab_info = getFileInfo();
		return ab_info.IsNeedUpdate(ab_name, ver);
	}

	/// <summary>
	/// データ群ができているかチェック
	/// </summary>
	/// <returns>存在したらtrue</returns>
	/// <param name="id">Identifier.</param>
	public static bool IsPackExists(int id)
	{
		return System.IO.File.Exists(makeAssetBundlePath("packs/" + id));
	}

	/// <summary>
	/// アセットバンドルなどのダウンロードをセット
	/// </summary>
	/// <returns>成功したならtrue</returns>
	/// <param name="ab_name">アセットバンドル名</param>
	/// <param name="ver">取得したいバージョン(0で無効)</param>
	/// <param name="hash_key">hashキー</param>
	/// <param name="pack">.packファイルの場合は true</param>
	/// <param name="on_complete_download">ダウンロード終了時のコールバック関数</param>
	public static bool ReqDownload(string ab_name, int ver, string folder_name, bool is_encrypt = false, ABLoader.DL_TYPE pack = DL_TYPE.ASSET_BUNDLE, string hash_key = null, OnCompleteDownload on_complete_download = null)
	{
		if (string.IsNullOrEmpty(ab_name)) return false;
		foreach (Downloader downloader in mDownloaders) {
			if (downloader.mAbFile.mAbName == ab_name) {
				if (on_complete_download != null && IsDoneDownload(ab_name)) on_complete_download(ab_name);
				return false;
			}
		}
		mDownloaders.Add(new Downloader(ab_name, ver, folder_name, is_encrypt , pack, hash_key, on_complete_download));
		return true;
	}
	/// <summary>
	/// アセットバンドルなどのダウンロードをセット
	/// </summary>
	/// <returns>成功したならtrue</returns>
	/// <param name="ab_name">アセットバンドル名</param>
	/// <param name="ver">取得したいバージョン(0で無効)</param>
	/// <param name="hash_key">hashキー</param>
	/// <param name="on_complete_download">ダウンロード終了時のコールバック関数</param>
	public static bool ReqDownload(string ab_name, int ver, string folder_name, string hash_key, ABLoader.DL_TYPE pack = DL_TYPE.ASSET_BUNDLE, OnCompleteDownload on_complete_download = null)
	{
		return ReqDownload(ab_name, ver, folder_name, false , pack, hash_key, on_complete_download);
	}

	/// <summary>
	/// アセットバンドルなどのダウンロードが終わって落ち着いているか
	/// </summary>
	/// <returns>終わっているならtrue、まだなら(ダウンロード中、または開始していない)false</returns>
	public static bool IsDoneDownload(string ab_name)
	{
		if (string.IsNullOrEmpty(ab_name)) return true;
		foreach (Downloader downloader in mDownloaders) {
			if (downloader.mAbFile.mAbName == ab_name) {
				if (downloader.mDlStat == DL_STAT.REQ || downloader.mDlStat == DL_STAT.EXEC || downloader.mDlStat == DL_STAT.SAVING) {
					return false;
				}
				return true;
			}
		}
		return true;
	}

	/// <summary>
	/// アセットバンドルなどのダウンロードが正常に終了したか
	/// </summary>
	/// <returns>ダウンロード済みかつ割り込みが発生しなかった時trueを返す</returns>
	public static bool IsSuccessDownload(string ab_name)
	{
		if (string.IsNullOrEmpty(ab_name)) return false;
		foreach (Downloader downloader in mDownloaders) {
			if (downloader.mAbFile.mAbName == ab_name && downloader.mDlStat == DL_STAT.FINISHED)
				return true;
		}
		return false;
	}

	public static DL_STAT GetDlStatDownload(string ab_name) {
		if (ab_name != null) {
			foreach (Downloader downloader in mDownloaders) {
				if (downloader.mAbFile.mAbName == ab_name) {
					return downloader.mDlStat;
				}	
			}
		}
		return DL_STAT.IDLE;
	}

	/// <summary>
	/// ダウンロードの進捗度を調べる
	/// </summary>
	/// <returns>ダウンロードの進捗度(0.0~1.0)</returns>
	public static float GetProgressDownload(string ab_name)
	{
		if (string.IsNullOrEmpty(ab_name)) return 1.0f;
		foreach (var downloader in mDownloaders) {
			if (downloader.mAbFile.mAbName == ab_name) {
				// パックで展開中の場合はダウンロードの50%に加えて展開部分をプラス扱い
				if (downloader.mDownloadType == DL_TYPE.PACK) {
					// ダウンロード途中
					if (downloader.mWww != null) {
						return downloader.mWww.progress * 0.5F ;
					// ダウンロードを落としたのでパック展開中
					} else {
						return 0.5F + downloader.mSaveProgress * 0.5F;
					}
				} else {
					//  単体での保存だったら本来のダウンロード進捗を返す
					if (downloader.mWww != null) {
						return downloader.mWww.progress;
					}
				}
				break;
			}
		}
		return 1.0f; // ダウンロード対象でないならとりあえず終わってるとする
	}

	/// <summary>
	/// リクエストが終わったダウンロードを削除
	/// </summary>
	/// <param name="ab_name">remove download ab name.</param>
	public static void FinishDownload(string ab_name)
	{
		if (string.IsNullOrEmpty(ab_name)) return;
		var remove_list = new List<Downloader>();
		foreach (var downloader in mDownloaders) {
			if (downloader.mAbFile.mAbName == ab_name) continue;
			remove_list.Add(downloader);
		}
		// 件数が変わった = ダウンロード対象が存在する
		if (mDownloaders.Count != remove_list.Count) {
			// 削除する
			mDownloaders = remove_list;
			// データが保存できなかった場合、次回DLしないといけなくなるので回避したほうがいい
			if (mDownloaders.Count == 0 && !saveFileInfo()) {
				Debug.LogWarning("ABLoader/downloader save info file error!");
			}
		}
	}

	/// <summary>
	/// Asset Bundleのダウンロード先を変更
	/// </summary>
	/// <param name="server_path">サーバのパス</param>
	public static void SetAbDownLoadUrl(string server_path)
	{
		if (!string.IsNullOrEmpty(server_path)) mServerPath = server_path;
	}

	/// <summary>
	/// アセットローダーの初期化
	/// </summary>
	public static void Reset() 
	{
		init();
	}

	/// <summary>
	/// 保存しているアセットバンドルのキャッシュを全て削除
	/// </summary>
	/// <returns>成功したら true</returns>
	public static bool CleanCache()
	{
		bool ret = true;
		var ab_info = getFileInfo();
		foreach (var ab_file in ab_info.mAbFiles) {
			try {
				File.Delete(makeAssetBundlePath(ab_file.mAbName));
			} catch (Exception e) {
				ret = false;
				Debug.LogWarning("ABLoader/CleanCache/Exception=[" + e.ToString() + "]");
			}
		}
		// 残っている .pack ファイルの削除しようとしてみる
		try {
			if (Directory.Exists(pathCombine(mDataStoragePath, "packs"))) {
				var temp = pathCombine(mDataStoragePath, "packs");
				var files = Directory.GetFiles(temp);
				foreach ( var f in files ) {
					File.Delete(f);
				}
			}
		} catch (Exception e) {
			ret = false;
			Debug.LogWarning("ABLoader/CleanCache/Exception=[" + e.ToString() + "]");
		}


		// とりあえずエラーの場合は、アセットバンドルの削除なので何もしない
		// 失敗したことがわかればok
		if (!ret) return ret;

		// データファイルを保存
		return removeFileInfo();
	}

	/// <summary>
	/// goの子供についているゲームオブジェクトのレイヤーを設定する
	/// </summary>
	/// <param name="go">親としてレイヤーを設定するゲームオブジェクト</param>
	/// <param name="layer">レイヤーの設定する番号</param>
	/// <param name="is_children">子供の階層にも設定するかどうか</param>
	private static void setLayer(GameObject go, int layer, bool is_children = true) {
		go.layer = layer;

		if (is_children) {
			for (int i=0; i<go.transform.childCount; ++i) {
				GameObject child = go.transform.GetChild(i).gameObject;
				setLayer(child, layer);
			}
		}
	}

	/// <summary>
	/// goを子供としてアタッチする(位置設定付き)
	/// </summary>
	/// <param name="go">子供にするgo</param>
	/// <param name="auto_attach">親と座標とレイヤーの設定</param>
	private static void attachGo(GameObject go, AutoAttach auto_attach)
	{
		if (!go || auto_attach == null) return;

		// アセットバンドルのゲームオブジェクトにレイヤを再帰的に設定
		setLayer(go, auto_attach.mLayer);
		// 親指定がある場合には親の子として追加
		if (auto_attach.mGoParent) {
			go.transform.parent = auto_attach.mGoParent.transform;
			go.transform.localPosition = auto_attach.mPosLocal;
			go.transform.localScale = Vector3.one;
			go.transform.localRotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// GameObjectまでのフルパスを取得する
	/// </summary>
	/// <param name="go">ツリーを使う親GameObject</param>
	/// <returns>ツリーのフルパス</returns>
	public static string GetGoPath(GameObject go) {
		if (!go) {
			return string.Empty;
		}
		string path = go.name;
		while (go.transform.parent) {
			go = go.transform.parent.gameObject;
			path = go.name + "/" + path;
		}
		return path;
	}

	/// <summary>
	/// アセットバンドルリンク情報から、ゲームオブジェクトの前回保存から復元
	/// </summary>
	/// <param name="infos"></param>
	/// <param name="prefab"></param>
	/// <param name="ab_name"></param>
	/// <param name="obj_name"></param>
	private static bool restoreInfo(ABLinkInfo.Infos infos, GameObject prefab, string ab_name, string obj_name) {

		// 渡された値が正しくない ||
		// アセットバンドルのゲームオブジェクトではない || 
		// アセットバンドルの中にあるゲームオブジェクト名でない
		if (infos == null || !prefab || string.IsNullOrEmpty(obj_name)) {
			return false;
		}

		// 該当するものを持ってくる
		var ab_info = ABLinkInfo.GetInfo(infos.mDatas, obj_name);
		// 要素がないので終わる
		if (ab_info.Count == 0) {
			return false;
		}

		// リソース情報が一部でも復元されたことを示すフラグ
		bool is_restored = false;

		if (infos.mIsCutSprite) { // 切り出しのスプライト対応
			// SpriteRenderer系のスプライト/マテリアルの復元
			{
				SpriteRenderer[] components = prefab.transform.GetComponentsInChildren<SpriteRenderer>(true);
				var infos_tmp = ABLinkInfo.GetInfo(ab_info, ABLinkInfo.TYPE.SPRITE);
				int count = 0;
				foreach (var component in components) {
					if (component.sprite != null) continue;
					// 置き換えるものをもう持たない また Count が 0だったら終了
					if (count >= infos_tmp.Count) break;
					// 名前が違う場合は次を見てもらうため次へ
					if (GetGoPath(component.gameObject).Replace(CLONE_NAME, string.Empty) != infos_tmp[count].mObjName) continue;
					var info = infos_tmp[count];
					Texture2D tex = null;
					switch (info.mLinkTo) {
						case ABLinkInfo.LINK_TO.RESOURCES:
							tex = Resources.Load<Texture2D>(pathCombine(info.mSprTexPath, info.mSprTexName));
							break;
						case ABLinkInfo.LINK_TO.ASSET_BUNDLE:
							tex = Load<Texture2D>(info.mSprTexPath, info.mSprTexName, true);
							break;
						case ABLinkInfo.LINK_TO.HERO_BUNDLE:
							var aDynamicSprite = component.gameObject.GetComponent<ABDynamicSprite>();
							if (aDynamicSprite != null)
								aDynamicSprite.Setup(info.mSpriteName);
							break;
					}
					if (tex != null) {
						var rect = new Rect(info.mSprRect.mX, info.mSprRect.mY, info.mSprRect.mWidth, info.mSprRect.mHeight);
						var pivot = new Vector2(info.mSprPivot.mX, info.mSprPivot.mY);
						component.sprite = Sprite.Create(tex, rect, pivot, info.mSprPixelsPerUnit);
						is_restored = true;
					}
					if (!string.IsNullOrEmpty(info.mSprMatPath)) {
						Material mat = null;
						switch(info.mSprMatLinkTo) {
							case ABLinkInfo.LINK_TO.RESOURCES:
								mat = Resources.Load<Material>(pathCombine(info.mSprMatPath, info.mSprMatName));
								break;
							case ABLinkInfo.LINK_TO.ASSET_BUNDLE:
								mat = Load<Material>(info.mSprMatPath, info.mSprMatName, true);
								break;
						}
						if (mat != null) {
							component.sharedMaterial = mat;
						}
					}
					count++;
				}
			}
			// UI系のスプライト
			{
				UISprite[] components = prefab.transform.GetComponentsInChildren<UISprite>(true);
				var infos_tmp = ABLinkInfo.GetInfo(ab_info, ABLinkInfo.TYPE.UI_SPRITE);
				int count = 0;
				foreach (var component in components) {
					if (component.atlas != null) continue;
					// 置き換えるものをもう持たない また Count が 0だったら終了
					if (count >= infos_tmp.Count) break;
					// 名前が違う場合は次を見てもらうため次へ
					if (GetGoPath(component.gameObject).Replace(CLONE_NAME, string.Empty) != infos_tmp[count].mObjName) continue;
					var info = infos_tmp[count];
					UIAtlas atlas = null;
					switch (info.mLinkTo) {
						case ABLinkInfo.LINK_TO.RESOURCES:
							atlas = Resources.Load<UIAtlas>(pathCombine(info.mAtlasPath, info.mAtlasName));
							break;
						case ABLinkInfo.LINK_TO.ASSET_BUNDLE:
							atlas = Load<UIAtlas>(info.mAtlasPath, info.mAtlasName, true);
							break;
					}
					if (atlas != null) {
						component.atlas = atlas;
						is_restored = true;
					}
					count++;
				}
			}
			// パーティクル系スプライトの復元
			{
				ParticleSystem[] components = prefab.transform.GetComponentsInChildren<ParticleSystem>(true);
				var infos_tmp = ABLinkInfo.GetInfo(ab_info, ABLinkInfo.TYPE.PARTICLE);
				int count = 0;
				foreach (var component in components) {
					var renderer = component.GetComponent<ParticleSystemRenderer>();
					if (renderer == null || renderer.sharedMaterial != null) continue;
					// 置き換えるものをもう持たない また Count が 0だったら終了
					if (count >= infos_tmp.Count) break;
					// 名前が違う場合は次を見てもらうため次へ
					if (GetGoPath(component.gameObject).Replace(CLONE_NAME, string.Empty) != infos_tmp[count].mObjName) continue;
					var info = infos_tmp[count];

					if (!string.IsNullOrEmpty(info.mSprMatPath)) {
						Material mat = null;
						switch(info.mSprMatLinkTo) {
							case ABLinkInfo.LINK_TO.RESOURCES:
								mat = Resources.Load<Material>(pathCombine(info.mSprMatPath , info.mSprMatName));
								break;
							case ABLinkInfo.LINK_TO.ASSET_BUNDLE:
								mat = Load<Material>(info.mSprMatPath , info.mSprMatName, true);
								break;
						}
						if (mat != null) {
							if (mat.mainTexture == null) {
								Texture tex = null;
								switch (info.mSprMatLinkTo) {
									case ABLinkInfo.LINK_TO.RESOURCES:
										tex = Resources.Load<Texture>(pathCombine(info.mSprTexPath, info.mSprTexName));
										break;
									case ABLinkInfo.LINK_TO.ASSET_BUNDLE:
										tex = Load<Texture>(info.mSprTexPath, info.mSprTexName, true);
										break;
								}
								mat.mainTexture = tex;	
							}
							if (mat != null) {
								renderer.sharedMaterial = mat;
							}
						} else {
							Debug.LogWarning(string.Format("RESTORE INFO: Material is null"));
						}
					}
					count++;
				}
			}
		}
		if (infos.mIsCutFont) {
			// NGUI用フォント(ダイナミックフォント)
			{
				UILabel[] components = prefab.transform.GetComponentsInChildren<UILabel>(true);
				var infos_tmp = ABLinkInfo.GetInfo(ab_info, ABLinkInfo.TYPE.FONT);
				int count = 0;
				foreach (var component in components) {
					if (component.trueTypeFont != null) continue;
					// 置き換えるものをもう持たない また Count が 0だったら終了
					if (count >= infos_tmp.Count) break;
					// 名前が違う場合は次を見てもらうため次へ
					if (GetGoPath(component.gameObject).Replace(CLONE_NAME, string.Empty) != infos_tmp[count].mObjName) continue;
					var info = infos_tmp[count];
					Font font = null;
					switch (info.mLinkTo) {
						case ABLinkInfo.LINK_TO.RESOURCES:
							font = Resources.Load<Font>(pathCombine(info.mFontPath, info.mFontName));
							break;
						case ABLinkInfo.LINK_TO.ASSET_BUNDLE:
							font = Load<Font>(info.mFontPath, info.mFontName, true);
							break;
					}
					if (font != null) {
						component.trueTypeFont = font;
						is_restored = true;
					}
					if (!string.IsNullOrEmpty(info.mSprMatPath)) {
						Material mat = null;
						switch(info.mSprMatLinkTo) {
							case ABLinkInfo.LINK_TO.RESOURCES:
								mat = Resources.Load<Material>(pathCombine(info.mSprMatPath , info.mSprMatName));
								break;
							case ABLinkInfo.LINK_TO.ASSET_BUNDLE:
								mat = Load<Material>(info.mSprMatPath , info.mSprMatName, true);
								break;
						}
						if (mat != null) {
							component.material = mat;
							is_restored = true;
						} else {
							Debug.LogWarning(string.Format("RESTORE INFO: font restore Material is null"));
						}
					}
					count++;
				}
			}
			// NGUI用フォント(ビットマップフォント)
			{
				UILabel[] components = prefab.transform.GetComponentsInChildren<UILabel>(true);
				var infos_tmp = ABLinkInfo.GetInfo(ab_info, ABLinkInfo.TYPE.UI_FONT);
				int count = 0;
				foreach (var component in components) {
					if (component.bitmapFont != null) continue;
					// 置き換えるものをもう持たない また Count が 0だったら終了
					if (count >= infos_tmp.Count) break;
					// 名前が違う場合は次を見てもらうため次へ
					if (GetGoPath(component.gameObject).Replace(CLONE_NAME, string.Empty) != infos_tmp[count].mObjName) continue;
					var info = infos_tmp[count];
					UIFont font = null;
					switch (info.mLinkTo) {
						case ABLinkInfo.LINK_TO.RESOURCES:
							font = Resources.Load<UIFont>(pathCombine(info.mUIFontPath, info.mUIFontName));
							break;
						case ABLinkInfo.LINK_TO.ASSET_BUNDLE:
							font = Load<UIFont>(info.mUIFontPath, info.mUIFontName, true);
							break;
					}
					if (font != null) {
						component.bitmapFont = font;
						is_restored = true;
					}
					if (!string.IsNullOrEmpty(info.mSprMatPath)) {
						Material mat = null;
						switch(info.mSprMatLinkTo) {
							case ABLinkInfo.LINK_TO.RESOURCES:
								mat = Resources.Load<Material>(pathCombine(info.mSprMatPath, info.mSprMatName));
								break;
							case ABLinkInfo.LINK_TO.ASSET_BUNDLE:
								mat = Load<Material>(info.mSprMatPath, info.mSprMatName, true);
								break;
						}
						if (mat != null) {
							component.material = mat;
							is_restored = true;
						} else {
							Debug.LogWarning(string.Format("RESTORE INFO: uifont restore Material is null"));
						}
					}
					count++;
				}
			}
		}
		if (infos.mIsCutButton) {
			UIButton[] components = prefab.transform.GetComponentsInChildren<UIButton>(true);
			var infos_tmp = ABLinkInfo.GetInfo(ab_info, ABLinkInfo.TYPE.UI_BUTTON);
			int count = 0;
			foreach (var component in components) {
				if (component.onClick.Count != 0) continue;
				// 置き換えるものをもう持たない また Count が 0だったら終了
				if (count >= infos_tmp.Count) break;
				// 名前が違う場合は次を見てもらうため次へ
				if (GetGoPath(component.gameObject).Replace(CLONE_NAME, string.Empty) != infos_tmp[count].mObjName) continue;
				var info = infos_tmp[count];
				var on_click = new List<EventDelegate>();
				foreach (var ui_button_data in info.mUIButtonDatas) {
					GameObject go = null;
					switch (ui_button_data.mLinkTo) {
					case ABLinkInfo.LINK_TO.RESOURCES:
						go = Resources.Load<GameObject>(pathCombine(ui_button_data.mPath, ui_button_data.mName));
						break;
					case ABLinkInfo.LINK_TO.ASSET_BUNDLE:
						go = Load<GameObject>(ui_button_data.mPath, ui_button_data.mName, true);
						break;
					}
					if (go == null) continue;
					var script = go.GetComponent<MonoBehaviour>();
					EventDelegate.Add(on_click, new EventDelegate(script, ui_button_data.mMethod));
				}
				if (on_click.Count != 0) {
					component.onClick = on_click;
					is_restored = true;
				}
				count++;
			}
		}
		return is_restored;
	}

	/// <summary>
	/// 本パッケージに含まれているアセットバンドルを開き、
	/// Load関数で各アセットを読み込むことができるようになる
	/// </summary>
	/// <param name="ab_name">対象のアセットバンドル名</param>
	/// <returns>成功したならtrue</returns>
	public static bool Open(string ab_name)
	{
		if (string.IsNullOrEmpty(ab_name)) return false;
		// 既にOpenしていたら抜ける
		if (IsOpen(ab_name)) return true;
		var ab_info = getFileInfo();
		var ab_file = ab_info.GetAbFile(ab_name);
		if (ab_file != null) {
			if (mOpenedABs.ContainsKey(ab_name)) return true;
			try {
				string file = makeAssetBundlePath(ab_name);
				byte[] bytes = File.ReadAllBytes(file);
				// AssetBundleの復号処理
				if(ab_file.mIsEncrypt) bytes = ABEncrypt.Decrypt(bytes, "");
				var open_list = new OpenedAB(ab_name);
				open_list.mAssetBundle = AssetBundle.LoadFromMemory(bytes);
				if (open_list.mAssetBundle != null) {
					mOpenedABs.Add(ab_name, open_list);
					var text_asset = Load<TextAsset>(ab_name, "ABLinkInfoConf", true);
					if (text_asset != null) {
						open_list.mInfos = ABLinkInfo.Get(text_asset.text);
					}
				}
				return true;
			} catch (Exception) {
			}
		}

		return false;
	}

	/// <summary>
	/// 非同期で開く
	/// </summary>
	/// <returns>リクエストを受け付けたらtrue</returns>
	/// <param name="ab_name">アセットバンドル名</param>
	public static bool OpenAsync(string ab_name, OnCompleteOpen on_complete_open = null)
	{
		if (string.IsNullOrEmpty(ab_name)) return false;
		var ab_info = getFileInfo();
		var ab_file = ab_info.GetAbFile(ab_name);
		if (ab_file != null) {
			if (mOpenedABs.ContainsKey(ab_name)) return true;
			try {
				string file = makeAssetBundlePath(ab_name);
				byte[] bytes = File.ReadAllBytes(file);
				// AssetBundleの復号処理
				if(ab_file.mIsEncrypt) bytes = ABEncrypt.Decrypt(bytes, "");		
				var open_list = new OpenedAB(ab_name);
				open_list.mABCR = AssetBundle.LoadFromMemoryAsync(bytes);
				if (open_list.mABCR != null) {
					mOpenedABs.Add(ab_name, open_list);
					mAsyncOpeners.Add(new AsyncOpener(ab_name, open_list, on_complete_open));
					return true;
				}
			} catch (Exception e) {
				Debug.LogWarning("ABLoader/Open/Exception=[" + e.ToString() + "]");
			}
		}
		return false;
	}

	/// <summary>
	/// ab_nameを開いているかどうか
	/// </summary>
	/// <returns>本クラスで開いているならtrue</returns>
	/// <param name="ab_name">Ab name.</param>
	public static bool IsOpen(string ab_name)
	{
		// なーーーんもないなら
		if (string.IsNullOrEmpty(ab_name)) return false;
		// リストにないなら
		if (!mOpenedABs.ContainsKey(ab_name)) return false;
		// 登録はされてるけど中身がダメならfalse
		return mOpenedABs[ab_name].mAssetBundle != null;
	}

	/// <summary>
	/// 開いていないアセットバンドル内のデータを取得
	/// </summary>
	/// <returns>ロードした対象のオブジェクト</returns>
	/// <param name="ab_name">アセットバンドル名</param>
	/// <param name="obj_name">オブジェクト名</param>
	/// <param name="check_path">true -> データファイル情報からパスを解決する | false -> 解決しない</param>
	/// <typeparam name="T">読み込みたい型</typeparam>
	public static T Load<T>(string ab_name, string obj_name, bool check_path = true)
	{
		System.Object loadObject = null;
		if (check_path) {
			PathAndFile path = GetABPathAndFile(ab_name, obj_name);
			if (string.IsNullOrEmpty(path.path) || string.IsNullOrEmpty(path.file)) return (T)loadObject;
			ab_name = path.path;
			obj_name = path.file;
		}

        eLoadType load_type = GetLoadType(ab_name);
        if(load_type == eLoadType.RESOURCES_ONLY || load_type == eLoadType.RESOURCES_AND_AB){
        	loadObject = Resources.Load(pathCombine(ab_name, obj_name), typeof(T)); //<! resource を読み込み
		}

		if (loadObject == null) {

            if(load_type == eLoadType.AB_ONLY || load_type == eLoadType.RESOURCES_AND_AB){
                if (!IsOpen(ab_name)) {
                    Open(ab_name);
                }

                if (!mOpenedABs.ContainsKey(ab_name)) {
                    return (T)loadObject;
                }

                var open_list = mOpenedABs[ab_name]; //!< 開いたAB

                if (open_list.mAssetBundle == null) {
                    return (T)loadObject;
                }

                string ab_test_name = obj_name;
                string wk_ab_dat_key = ab_test_name;

                if (obj_name != "ABLinkInfoConf") {
					ab_test_name = "Assets/AssetBundles/Resources/" + ab_name + "/" + obj_name;
					ab_test_name = ab_test_name.ToLower();
                    wk_ab_dat_key = ab_test_name;
                    if (ExtensionTable.ContainsKey(typeof(T))) {
						wk_ab_dat_key += ExtensionTable[typeof(T)];
                    }
					else {
						wk_ab_dat_key += ".asset";
					}
                }

				loadObject = open_list.FindABData(wk_ab_dat_key);
				if (loadObject == null) 
				{
					//!< NGUIのAtlas定義の場合かチェック しかし、ファイル名がアトラス本体と同じにしておく必要はあるので名前に含めなければいいというものではない
					if (typeof(T) == typeof(UIAtlas)) {
	                    var go = open_list.mAssetBundle.LoadAsset<GameObject>(wk_ab_dat_key);
	                    if (go) {
	                        loadObject = go.GetComponent<UIAtlas>();
	                    }
					} else {
	                    loadObject = open_list.mAssetBundle.LoadAsset(wk_ab_dat_key, typeof(T));

						//!< マテリアルならシェーダの状態から正しい情報に修正を試みる
						if (loadObject != null && typeof(T) == typeof(Material)) {
							Material fm = loadObject as Material;
							if( fm != null) {
								Shader shader = Shader.Find(fm.shader.name); //!< 将来AB化したシェーダを持たせたときはこちらのほうが良いはず
								if (shader != null && fm.shader.GetInstanceID() != shader.GetInstanceID()) {
									fm.shader = shader;
								}
							}
						}
					}
				        	
					//!< AudioClipならwav拡張子も探す
					if (loadObject == null) {
						if (typeof(T) == typeof(AudioClip)) {
							wk_ab_dat_key = ab_test_name;

	                        wk_ab_dat_key += ".wav";
	                        loadObject = open_list.FindABData(wk_ab_dat_key);
	                        if (loadObject == null) {
	                            loadObject = open_list.mAssetBundle.LoadAsset(wk_ab_dat_key, typeof(T));
	                        }
						}
					}

					//!< TextAssetならtxt拡張子も探す
					if (loadObject == null) {
						if (typeof(T) == typeof(TextAsset)) {
							wk_ab_dat_key = ab_test_name;

							wk_ab_dat_key += ".txt";
	                        loadObject = open_list.FindABData(wk_ab_dat_key);
	                        if (loadObject == null) {
	                            loadObject = open_list.mAssetBundle.LoadAsset(wk_ab_dat_key, typeof(T));
	                        }
						}
					}
				}
				else if (typeof(T) == typeof(UIAtlas)) {
					var go = loadObject as GameObject;
					if (go != null) {
						loadObject = go.GetComponent<UIAtlas>();
					}
				}

				// オブジェクトもキャッシュする
				if (loadObject != null) {
					open_list.AddABData(wk_ab_dat_key, loadObject);

					if (loadObject is GameObject) {
						GameObject prefab = Instantiate((GameObject)loadObject) as GameObject;
						restoreInfo(open_list.mInfos, prefab, ab_name, obj_name);
					    return (T)(System.Object)prefab;
					}
				}
            }

			// 対象がなければnullを返す
			return (T)loadObject;
		}

		if (loadObject is GameObject) {
			GameObject prefab = Instantiate((GameObject)loadObject) as GameObject;
			loadObject = (T)(System.Object)prefab;
		}

		return (T)loadObject;
	}

	/// <summary>
	/// アセットバンドルから読み込みした後、アセットバンドルリンク情報から、ゲームオブジェクトの前回保存から復元する
	/// </summary>
	/// <param name="ab_name">アセットバンドル名</param>
	/// <param name="obj_name">対象ゲームオブジェクト名</param>
	public static void RestoreInfo(GameObject go, string ab_name, string obj_name) {
		PathAndFile path = GetABPathAndFile(ab_name, obj_name);
		if (mOpenedABs.ContainsKey(path.path) && mOpenedABs[path.path].mAssetBundle != null) {
			restoreInfo(mOpenedABs[path.path].mInfos, go, path.path, path.file);
		}
	}

	/// <summary>
	/// アセットバンドル内のデータなどを取得(複数可)
	/// </summary>
	/// <returns>ロードした対象のオブジェクト</returns>
	/// <param name="ab_name">アセットバンドル名</param>
	/// <param name="obj_name">オブジェクト名</param>
	/// <param name="check_path">true -> データファイル情報からパスを解決する | false -> 解決しない</param>
	/// <typeparam name="T">読み込みたい型</typeparam>
	public static T[] LoadWithSubAssets<T>(string ab_name, string obj_name, bool check_path = true)
	{
		System.Object[] objs = null;

		if (string.IsNullOrEmpty(ab_name) || string.IsNullOrEmpty(obj_name)) { return null; }
		if (check_path) {
			PathAndFile path = GetABPathAndFile(ab_name, obj_name);
			if (string.IsNullOrEmpty(path.path) || string.IsNullOrEmpty(path.file)) return null;
			ab_name = path.path;
			obj_name = path.file;
		}

        eLoadType load_type = GetLoadType(ab_name);
        if(load_type == eLoadType.RESOURCES_ONLY || load_type == eLoadType.RESOURCES_AND_AB){
			objs = Resources.LoadAll(pathCombine(ab_name, obj_name), typeof(T));
		}
		if (objs == null || objs.Length == 0) {
			if (!IsOpen(ab_name)) {
				Open(ab_name);
			}
			// 開いていなくとも処理を継続するようにした
			if (mOpenedABs.ContainsKey(ab_name) && mOpenedABs[ab_name].mAssetBundle != null) {
				objs = mOpenedABs[ab_name].mAssetBundle.LoadAssetWithSubAssets(obj_name, typeof(T));
			}
		}
		if (objs != null) {
			List<T> ret = new List<T>();
			for (int n=0; n<objs.Length; ++n) {
				ret.Add((T)objs[n]);
			}
			return ret.ToArray();
		}
		return null;
	}

	/// <summary>
	/// アセットバンドル内のデータを非同期で取得
	/// </summary>
	/// <returns>リクエストを受け付けたならtrue</returns>
	/// <param name="ab_name">アセットバンドル名</param>
	/// <param name="obj_name">オブジェクト名</param>
	/// <param name="on_complete_load">ロード完了時に呼び出されるコールバック関数</param>
	/// <typeparam name="T">読み込みたい型</typeparam>
	public static bool LoadAsync<T>(string ab_name, string obj_name, OnCompleteLoad on_complete_load = null, AutoAttach auto_attach = null)
	{
		System.Object obj = null;
		if (string.IsNullOrEmpty(ab_name) || string.IsNullOrEmpty(obj_name)) { return false; }

		obj = Resources.Load(pathCombine(ab_name, obj_name), typeof(T));
		if (obj == null) {
			if (!IsOpen(ab_name)) {
				Open(ab_name);
			}
			// 開いていなくとも処理を継続するようにした
			if (mOpenedABs.ContainsKey(ab_name)) {
				var open_list = mOpenedABs[ab_name];
				if (open_list.mAssetBundle == null) return false;
				// プロライセンスなら非同期で読み込み
				if (Application.HasProLicense()) {
					var abr = open_list.mAssetBundle.LoadAssetAsync(obj_name, typeof(T));
					if (abr != null) {
						mAsyncLoaders.Add(new AsyncLoader(ab_name, obj_name, open_list, abr, on_complete_load, auto_attach));
					}
				// 無料ライセンスなら同期で読まないと動かない
				} else {
					obj = open_list.mAssetBundle.LoadAsset(obj_name, typeof(T));
					if (obj != null && obj is GameObject) {
						GameObject ret_go = GameObject.Instantiate((GameObject)obj) as GameObject;
						restoreInfo(open_list.mInfos, ret_go, ab_name, obj_name);
						if (on_complete_load != null) on_complete_load(ab_name, obj_name, ret_go);
					} else if (on_complete_load != null) {
						on_complete_load(ab_name, obj_name, obj);
					}
				}
				return true;
			}
		} else {
			// Resourcesから読み込めたのでコールバックする
			if (on_complete_load != null) on_complete_load(ab_name, obj_name, obj);
			return true;
		}

		return false;
	}

	/// <summary>
	/// 開いていたAssetBundleを閉じる
	/// </summary>
	/// <param name="opened_ab">閉じる対象</param>
	private static void closeList(OpenedAB opened_ab)
	{
		if (opened_ab == null) return;
		// 非同期でopenしている処理があったら中断
		if (opened_ab.mABCR != null) {
			if (opened_ab.mABCR.assetBundle != null) {
				opened_ab.mABCR.assetBundle.Unload(true);
				opened_ab.mAssetBundle = null;
			}
			opened_ab.mABCR = null;
		}

		if (opened_ab.mAssetBundle != null) {
			opened_ab.mAssetBundle.Unload(true);
			opened_ab.mAssetBundle = null;
		}
	}
	/// <summary>
	/// ab_nameで読まれていたAssetBundleを閉じる
	/// </summary>
	/// <param name="ab_name">null or Empty のときはすべてを閉じる</param>
	public static void Close(string ab_name = null)
	{
		if (string.IsNullOrEmpty(ab_name)) {
			foreach (var open_list in mOpenedABs) {
				closeList(open_list.Value);
			}
			mOpenedABs.Clear();
		} else if (mOpenedABs.ContainsKey(ab_name)) {
			closeList(mOpenedABs[ab_name]);
			mOpenedABs.Remove(ab_name);
		}
	}

	/// <summary>
	/// 開放式 List中の値だけを残すまたはList中の値だけを解放する
	/// </summary>
	public static void Close(List<string> ab_names, bool is_exclude = false) {
		if (ab_names == null || ab_names.Count == 0) return;
		var keys = mOpenedABs.Keys;
		var close_list = new List<string>();
		foreach (string key in keys) {
			if (is_exclude != ab_names.Contains(key)) {
				close_list.Add(key);
			}
		}
		foreach (string key in close_list) {
			closeList(mOpenedABs[key]);
			mOpenedABs.Remove(key);
		}
	}

	/// <summary>
	/// 引数のパス（フォルダパス/ファイル名の形式で扱う）からモバイルの形式のAB名とファイル名を返す
	/// </summary>
	/// <param name="_path_name">PC側のパス</param>
	/// <param name="_obj_name">オブジェクト名</param>
	/// <returns>AB名とAsset名</returns>
	public static ABLoader.PathAndFile GetABPathAndFile(string _path_name, string _obj_name = "")
	{
		string path = _path_name;
		string file = _obj_name;

		if (!string.IsNullOrEmpty(path)) {
			// データファイル情報を参照
			var ab_info = getFileInfo();
			// 引数データからの情報を参照
			var file_path = _path_name + "/" + _obj_name;
			ABLoader.AbFile download_af = ab_info.GetAbFile(file_path);
			// モバイル側のフを参照に変換
			if (download_af != null) {
				// モバイル側のフルパスから指定したオブジェクト名を考慮しない部分の分割
				path = download_af.mAbName;
				// 指定したオブジェクト名の再計算
				if (_obj_name != string.Empty && _path_name != path) {
					file = file_path.Substring(path.Length + 1);
				}
			}
		}
		return new ABLoader.PathAndFile(path, file);
	}
	#endregion


	/// <summary>
	/// Resources相当の動作をさせるデータ
	/// </summary>
	private static void InitLoadSetting()
	{
        // フラグをたてる
		is_initialized_load_type = true;
	}

    /// <summary>
    /// Resources か AssetBundle どちらで取得させるかを取得
    /// </summary>
    /// <param name="_ab_name"></param>
    /// <returns></returns>
    private static eLoadType GetLoadType(string _ab_name)
    {
        // 初期化チェック
        if (!is_initialized_load_type)
        {
            InitLoadSetting();
        }

		foreach (string key in load_type_list.Keys)
		{
            // Resources を指定されていたら Resources から取得
			if (_ab_name.StartsWith(key))
			{
				return load_type_list[key];
			}
		}

		// それ以外の場合、今まで通り Resources と AssetBundle の両方から取得する
		return eLoadType.RESOURCES_AND_AB;
    }
	
}
