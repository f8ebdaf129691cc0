// Stands in for the Unity engine: UnityEngine.HideInInspector (an editor hint; nothing to do here).
using System;

namespace UnityEngine
{
	public sealed class HideInInspector : Attribute
	{
	}
}
