/*
 * Reads a server JSON response to decide success and to extract the result code, error title and
 * error message. Each method parses the string with MiniJSON and falls back to a fixed value on
 * null input, a failed parse or a missing key. IsSuccess alone skips any text before the first
 * brace and logs it. The other methods parse the whole string.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// <para>通信結果判定用クラス</para>
/// <para>レスポンスから結果を返却</para>
/// </summary>
public class ServerResult : MonoBehaviour
{
    /// <summary>
    /// 通信結果
    /// </summary>
    public const string SUCCESS = "SUCCESS";  //成功
    public const string FAILED = "FAILED";    //失敗
    public const string LIMIT_OVER = "LIMIT_OVER";		//上限を超えているため実行失敗
    public const string EVENT_DURATION_OVER = "EVENT_DURATION_OVER"; // イベント終了したため実行失敗
    public const string MAINTENANCE = "MAINTENANCE";		//メンテナンス
    public const string IS_BANNED = "IS_BANNED";		// アカウントBAN
    public const string USER_EXPORT_COMPLETE = "USER_EXPORT_COMPLETE"; // 引き継ぎ実行済み

    // 友達
    public const string FRIEND_APPLY_SELF = "FRIEND_APPLY_SELF";    // 自分自身に申請
    public const string ERROR_FOLLOW_MAX = "ERROR_FOLLOW_MAX";      // フレンド許容数上限を超えるため実行失敗
    public const string TARGET_FRIEND_MAX = "TARGET_FRIEND_MAX";    // 対象ユーザーの、フレンド許容数上限を超えるため実行失敗

    public const string ERROR_REGISTERED = "ERROR_REGISTERED";	//既にレスポンスを登録済み
    public const string FAILED_UPDATE_USER = "FAILED_UPDATE_USER";	//user情報更新失敗
    public const string FAILED_APPLY_USER = "FAILED_APPLY_USER";	//user情報アプライ失敗
    public const string DB_ERROR_NOT_SERIAL_CODE = "DB_ERROR_NOT_SERIAL_CODE";//シリアルがマスターに登録されていません
    public const string DB_ERROR_REGISTERED_SERIAL_CODE = "DB_ERROR_REGISTERED_SERIAL_CODE";//すでに登録済みのシリアルコードです
    public const string ACHIEVEMENT_LIMIT_OVER = "ACHIEVEMENT_LIMIT_OVER";//お知らせ数が最大に達しています
    public const string JEWEL_SHORTAGE = "JEWEL_SHORTAGE";              //Jewelが足りない
    public const string STAMINA_SHORTAGE = "STAMINA_SHORTAGE";      //活力が足りない
    public const string MONEY_SHORTAGE = "MONEY_SHORTAGE";              //Moneyが足りない
    public const string COMPANION_PREVIOUSLY_APPLIED = "COMPANION_PREVIOUSLY_APPLIED"; //前回指定したユニットが装備できなくなった
    public const string LIMIT_OVER_JEWEL = "LIMIT_OVER_JEWEL";		//ジュエルがすでに上限に達しているため加算しない
    /// <summary>
    /// Rejected because fewer than five seconds have passed since the previous update.
    /// </summary>
    public const string NOT_ELAPSED_TIME = "NOT_ELAPSED_TIME"; 		// 前回更新してから5秒立っていないため更新拒否
    public const string TODAY_LIMIT_OVER = "TODAY_LIMIT_OVER";		//ログインボーナスの受け取り回数が今日の上限に達している
    public const string CAN_NOT_PLAY_QUEST = "CAN_NOT_PLAY_QUEST";		// クエストを遊べない
    public const string NEED_GAURD_RANK_SHORTAGE = "NEED_GAURD_RANK_SHORTAGE";		//ギルドランクが足りない
    public const string GACHA_EVENT_LIMIT_OVER = "GACHA_EVENT_LIMIT_OVER";	// イベントガチャの回数が上限を超えているため
    public const string PRESENT_FAILURE_RECEIVE = "PRESENT_FAILURE_RECEIVE";// 受取条件未達成
    public const string NOT_CLEAR_ACHIEVEMENT = "NOT_CLEAR_ACHIEVEMENT"; // 達成報酬未達成による交換実行失敗
    public const string NOT_FOUND_EXCHANGE_DATA = "NOT_FOUND_EXCHANGE_DATA"; // 交換対象のデータが存在しない
    public const string TUTORIAL_ERROR = "TUTORIAL_ERROR"; // チュートリアルエラー

    /// <summary>
    /// 通信結果名
    /// </summary>
    private const string NAME_RESULT = "result";
    /// <summary>
    /// JSON key for the error dialog title.
    /// </summary>
    private const string NAME_ERROR_TIEL = "error_title";
    private const string NAME_ERROR_MESSAGE = "error_message";

    /// <summary>
    /// 成功しているかどうか返却
    /// </summary>
    /// <param name="res_str">レスポンス</param>
    /// <returns>true to success</returns>
    public static bool IsSuccess(string res_str)
    {
        if (res_str == null)
            return false;

        //デバッグ情報
        System.Int32 s = res_str.IndexOf('{');
        // Text before the first brace is logged as an error and then discarded, so
        // "note{\"result\":\"SUCCESS\"}" logs "note" and still parses the object.
        if (s > 0)
        {
            Debug.LogError(string.Empty + res_str.Substring(0, s));
        }
        // A response with no brace is logged as a warning and treated as a failure.
        if (s < 0)
        {
            Debug.LogWarning(res_str);
            return false;
        }

        res_str = res_str.Substring(s);

        System.Collections.IDictionary dic =
                (System.Collections.IDictionary)MiniJSON.Json.Deserialize(res_str);

        if (dic == null)
            return false;

        if (dic[NAME_RESULT] == null)
            return false;

        // Success requires the exact string SUCCESS; any other result value, including another
        // code from this class, returns false.
        if (dic[NAME_RESULT].ToString() != SUCCESS)
            return false;

        return true;
    }

    /// <summary>
    /// 通信結果取得
    /// </summary>
    /// <param name="res_str">レスポンス</param>
    /// <returns>通信結果</returns>
    public static string GetResult(string res_str)
    {
        // A null response, a failed parse or a missing result key all map to FAILED.
        if (res_str == null)
            return FAILED;

        System.Collections.IDictionary dic =
                (System.Collections.IDictionary)MiniJSON.Json.Deserialize(res_str);

        if (dic == null)
            return FAILED;

        if (dic[NAME_RESULT] == null)
            return FAILED;

        return dic[NAME_RESULT].ToString();
    }
    /// <summary>
    /// エラーウインドウのタイトル
    /// </summary>
    /// <param name="res_str">レスポンス</param>
    /// <returns>エラータイトル</returns>
    public static string GetErrorTitle(string res_str)
    {
        // A null response, a failed parse or a missing title key all fall back to the localized
        // ConnectFailure_Title text.
        if (res_str == null)
            return StaticTextLoader.GetLocalTextByKey("ConnectFailure_Title");

        System.Collections.IDictionary dic =
                (System.Collections.IDictionary)MiniJSON.Json.Deserialize(res_str);

        if (dic == null)
            return StaticTextLoader.GetLocalTextByKey("ConnectFailure_Title");

        if (dic[NAME_ERROR_TIEL] == null)
            return StaticTextLoader.GetLocalTextByKey("ConnectFailure_Title");

        // URL escapes are decoded first, then literal backslash-n pairs become newlines, so
        // "Sold%20out\\nRetry" shows "Sold out" and "Retry" on two lines.
        return WWW.UnEscapeURL(dic[NAME_ERROR_TIEL].ToString()).Replace("\\n", "\n");
    }

    /// <summary>
    /// エラーウインドウのテキスト
    /// </summary>
    /// <param name="res_str">レスポンス</param>
    /// <returns>エラーテキスト</returns>
    public static string GetErrorMessage(string res_str)
    {
        // Falls back to the localized ConnectFailure_Desc text in the same three cases as the
        // title.
        if (res_str == null)
            return StaticTextLoader.GetLocalTextByKey("ConnectFailure_Desc");

        System.Collections.IDictionary dic =
                (System.Collections.IDictionary)MiniJSON.Json.Deserialize(res_str);

        if (dic == null)
            return StaticTextLoader.GetLocalTextByKey("ConnectFailure_Desc");

        if (dic[NAME_ERROR_MESSAGE] == null)
            return StaticTextLoader.GetLocalTextByKey("ConnectFailure_Desc");

        return WWW.UnEscapeURL(dic[NAME_ERROR_MESSAGE].ToString()).Replace("\\n", "\n");
    }
    /// <summary>
    /// エラーコードを取得
    /// </summary>
    /// <returns>通信結果</returns>
    public static string GetErrorCode(string res_str)
    {
        // Reads the same key as GetResult but returns null rather than FAILED when nothing can be
        // read.
        if (res_str == null)
            return null;

        System.Collections.IDictionary dic =
                (System.Collections.IDictionary)MiniJSON.Json.Deserialize(res_str);

        if (dic == null)
            return null;

        if (dic[NAME_RESULT] == null)
            return null;

        return dic[NAME_RESULT].ToString();
    }
}
