using System;

namespace GameClass
{
	/// <summary>
	/// 一覧用のお知らせ ( 本文なし )
	/// </summary>
	[Serializable]
	public class NoticeInfoSimple : AbstractNoticeInfo.AbstractNotice
	{
	}
}
