using System;

namespace GameClass
{
	/// <summary>
	/// 報酬の受け取り結果: what was handed over, and the changes to write into the cache.
	/// </summary>
	[Serializable]
	public class ReceiveReward
	{
		public eAssetType origine_content_type;
		public PresentData[] present_data;
		public ReceiveCharacter[] overlap_weapons;
		/// <summary>
		/// 上限を超えて売却された分の金額
		/// </summary>
		public int overflow_value;
		public User user_data;
		public ServerCache.VariableItem[] items;
		public UserUnit[] unit;
		public WeaponParams[] weapon;

		public eAssetType getOrgAssetType
		{
			get { return origine_content_type; }
		}

		public int getOverFlowValue
		{
			get { return overflow_value; }
		}

		public int getRewardDataCount
		{
			get { return ( present_data != null ) ? present_data.Length : 0; }
		}
	}
}
