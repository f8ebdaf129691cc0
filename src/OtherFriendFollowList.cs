/*
 * Copies the cached follow count and follow limit into two labels every frame, skipping frames
 * while cached game data is null.
 */
using UnityEngine;
using GameClass;

public class OtherFriendFollowList : MonoBehaviour
{
	[SerializeField] private UILabel m_follow_count;
	[SerializeField] private UILabel m_follow_max;

	void Update()
	{
		if( ServerCache.cacheGameData == null ) return;	// 例外処理を書く場所では無いので何もしない
		
		m_follow_count.text = ServerCache.cacheGameData.userFriends.followCount.ToString();
		m_follow_max.text = ServerCache.cacheGameData.userFriends.follow_max.ToString();
	}
}
