using UnityEngine;
using System.Runtime.InteropServices;

namespace SmartBeat {
public class SmartBeatIOSBinding
{
	#if UNITY_IPHONE

	[DllImport ("__Internal")]
	public static extern void init_(string text);

	[DllImport ("__Internal")]
	public static extern void addEvent_(string eventName, string screenAPIName, string id, string start, string end);

#endif
}
}
