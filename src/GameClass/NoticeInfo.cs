/*
 * A notice that adds body text to the shared notice fields.
 */
using System;

namespace GameClass
{
	/// <summary>
	/// 本文つきのお知らせ
	/// </summary>
	[Serializable]
	public class NoticeInfo : AbstractNoticeInfo.AbstractNotice
	{
		public string description = string.Empty;
	}
}
