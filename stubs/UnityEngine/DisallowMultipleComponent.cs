// Stands in for the Unity engine: UnityEngine.DisallowMultipleComponent (an editor rule).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class DisallowMultipleComponent : Attribute
	{
	}
}
