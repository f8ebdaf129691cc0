/*
 * Refreshes the top panel's follow and follower counts and limits every frame from the server
 * cache.
 */
using UnityEngine;


/// <summary>
/// 他人フレンドトップ画面の管理
/// </summary>
public class OtherFriendTop : MonoBehaviour
{
    [SerializeField]
    private UILabel m_follow_count = null;
    [SerializeField]
    private UILabel m_follow_max = null;

    [SerializeField]
    private UILabel m_follower_count = null;
    [SerializeField]
    private UILabel m_follower_max = null;

    private void Update()
    {
        // Until cached game data exists, the labels keep whatever text they had.
        if (ServerCache.cacheGameData == null) return;

        m_follow_count.text = ServerCache.cacheGameData.userFriends.followCount.ToString();
        m_follow_max.text = ServerCache.cacheGameData.userFriends.follow_max.ToString();

        m_follower_count.text = ServerCache.cacheGameData.userFriends.followerCount.ToString();
        m_follower_max.text = ServerCache.cacheGameData.userFriends.follower_max.ToString();
    }
}
