/*
 * Copies the cached follower count and follower limit into two labels every frame, skipping frames
 * while cached game data is null.
 */
using UnityEngine;

public class OtherFriendFollowerList : MonoBehaviour
{
	[SerializeField] private UILabel m_follower_count;
	[SerializeField] private UILabel m_follower_max;
	
	void Update()
	{
		if( ServerCache.cacheGameData == null ) return;	// 例外処理を書く場所では無いので何もしない
		
		m_follower_count.text = ServerCache.cacheGameData.userFriends.followerCount.ToString();
		m_follower_max.text = ServerCache.cacheGameData.userFriends.follower_max.ToString();
	}
}
