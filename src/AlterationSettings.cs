/*
 * Holds the alteration definitions as an asset split into five lists, one per channel. An id's
 * channel is the id divided by stride, so with stride 1000 id 2005 falls in BUFF, and a lookup
 * scans only that list. GetAlteration returns the match's Clone rather than the stored entry,
 * while the Is checks use the division alone and never look at the lists.
 */
using UnityEngine;
using GameClass;

public class AlterationSettings : ScriptableObject
{
	public enum ALTERATION_CHANNEL
	{
		ONESHOT,
		STATECHANGE,
		BUFF,
		CLEAR,
		IRREGULAR,
		MAX,
	};
	public int stride;
	public Alteration[] oneShotList;
	public Alteration[] badStatusList;
	public Alteration[] buffList;
	public Alteration[] clearList;
	public Alteration[] irregularList;

	// ########## Method ########## //

	public Alteration GetAlteration( int _id )
	{
		// Integer division picks the list; a channel past IRREGULAR returns null, as does an id
		// missing from its list.
		int alt_channel = _id / stride;
		Alteration[] target_list;
		switch( alt_channel )
		{
		case (int)ALTERATION_CHANNEL.ONESHOT:      target_list = oneShotList; break;
		case (int)ALTERATION_CHANNEL.STATECHANGE:  target_list = badStatusList; break;
		case (int)ALTERATION_CHANNEL.BUFF:         target_list = buffList; break;
		case (int)ALTERATION_CHANNEL.CLEAR:        target_list = clearList; break;
		case (int)ALTERATION_CHANNEL.IRREGULAR:    target_list = irregularList; break;
		default: return null;
		}

		for( int i=0; i<target_list.Length; i++ )
		{
			if( target_list[i].id == _id )
			{
				return target_list[i].Clone();
			}
		}

		return null;
	}

	public bool IsBuff( int _id )
	{
		return ( _id/stride == (int)ALTERATION_CHANNEL.BUFF );
	}

	/// <summary>
	/// 選んだALTERATIONがエレメントコンバートか属性ドロップの可能性があるかどうか
	/// </summary>
	/// <returns><c>true</c> エレメントコンバートか属性ドロップ</returns>
	/// <param name="_id">ALTERATION</param>
	public bool IsEnergyConvertOrEnergyDrop( int _id )
	{
		// Looks up through the shared StaticTextLoader settings rather than this instance.
		var alt = StaticTextLoader.AlterationSettings.GetAlteration( _id );
		if( alt == null || alt.actions == null )
		{
			return false;
		}
		for( int i=0, iMax = alt.actions.Length; i<iMax; ++i )
		{
			if( alt.actions[i].type == Alteration.ALTERATION_TYPE.ENERGY_CONVERT 
			 || alt.actions[i].type == Alteration.ALTERATION_TYPE.ENERGY_DROP ){
				return true;
			}
		}
		return false;
	}

	public bool IsStateChange( int _id )
	{
		return ( _id/stride == (int)ALTERATION_CHANNEL.STATECHANGE );
	}

	public bool IsOneShot( int _id )
	{
		return ( _id/stride == (int)ALTERATION_CHANNEL.ONESHOT );
	}
}
