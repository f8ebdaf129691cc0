/*
 * Present box held as one array. Lookups and counts read it, Receive marks a present in place, and
 * ReceivedPresentDelete drops every received entry by building a new array.
 */
using System;
using System.Linq;

namespace GameClass
{
	/// <summary>
	/// プレゼントボックス
	/// </summary>
	[Serializable]
	public class PresentInfo
	{
		public PresentData[] presentData;

		/// <summary>
		/// 件数 ( 受取済みも含む )
		/// </summary>
		public int allCount
		{
			get { return ( presentData != null ) ? presentData.Length : 0; }
		}

		/// <summary>
		/// 未受取のプレゼントがあるか
		/// </summary>
		public bool hasPresent
		{
			get { return presentData != null && presentData.Any( _present => !_present.received ); }
		}

		public PresentData Find( int _present_id )
		{
			return ( presentData != null ) ? Array.Find( presentData, _present => _present.id == _present_id ) : null;
		}

		/// <summary>
		/// 受取済みにする
		/// </summary>
		public void Receive( int _present_id )
		{
			PresentData present = Find( _present_id );
			if( present != null )
			{
				// An unknown id is ignored.
				present.received = true;
			}
		}

		/// <summary>
		/// 受取済みのプレゼントを消す
		/// </summary>
		public void ReceivedPresentDelete()
		{
			if( presentData != null )
			{
				// A new array is built, so arrays taken earlier still hold the received entries.
				// allCount shrinks only after this runs.
				presentData = presentData.Where( _present => !_present.received ).ToArray();
			}
		}
	}
}
