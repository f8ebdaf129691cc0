// Stands in for NGUI's EventDelegate: a call kept for later, either a C# callback or a method
// found by name on a MonoBehaviour, with parameters that are filled in before the call.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	/// <summary>One argument of a named method: a value, or an object (obj), or a field or property
	/// of that object read at call time (obj and field).</summary>
	[Serializable]
	public class Parameter
	{
		public UnityEngine.Object obj;
		public string field;

		[NonSerialized] object m_value;
		[NonSerialized] bool m_has_value;

		public Parameter() { }
		public Parameter(object val) { value = val; }

		public object value
		{
			get
			{
				if (m_has_value) return m_value;
				if (obj == null) return null;
				string name = this.field;
				if (string.IsNullOrEmpty(name)) return obj;
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				FieldInfo fi = obj.GetType().GetField(name, flags);
				if (fi != null) return fi.GetValue(obj);
				PropertyInfo pi = obj.GetType().GetProperty(name, flags);
				return pi != null ? pi.GetValue(obj, null) : null;
			}
			set
			{
				m_value = value;
				m_has_value = true;
			}
		}
	}

	// Target, method name and parameters are copied with the object (Instantiate); the callback and
	// the method found by name are not, and the copy finds its method again by name.
	[SerializeField] MonoBehaviour m_target;
	[SerializeField] string m_method_name;
	[SerializeField] Parameter[] m_parameters;
	[NonSerialized] Callback m_callback;
	[NonSerialized] MethodInfo m_method;

	public EventDelegate() { }

	public EventDelegate(Callback call)
	{
		m_callback = call;
		if (call != null)
		{
			m_target = call.Target as MonoBehaviour;
			m_method_name = call.Method.Name;
		}
	}

	/// <summary>Calls the target's method of that name, public or not.</summary>
	public EventDelegate(MonoBehaviour target, string methodName)
	{
		m_target = target;
		m_method_name = methodName;
	}

	/// <summary>One entry for each argument of the method called (none for a callback, or when no method is found).</summary>
	public Parameter[] parameters
	{
		get
		{
			if (m_parameters == null)
			{
				MethodInfo mi = method;
				m_parameters = new Parameter[mi != null ? mi.GetParameters().Length : 0];
				for (int i = 0; i < m_parameters.Length; ++i) m_parameters[i] = new Parameter();
			}
			return m_parameters;
		}
	}

	public bool isValid
	{
		get { return m_callback != null || (m_target != null && method != null); }
	}

	MethodInfo method
	{
		get
		{
			if (m_method == null) m_method = FindMethod(m_target, m_method_name);
			return m_method;
		}
	}

	static MethodInfo FindMethod(MonoBehaviour target, string methodName)
	{
		if (target == null || string.IsNullOrEmpty(methodName)) return null;
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (mi.Name == methodName) return mi;
			}
		}
		return null;
	}

	/// <summary>Calls the callback or the named method; false when there is nothing to call.</summary>
	public bool Execute()
	{
		if (m_callback != null)
		{
			m_callback();
			return true;
		}
		MethodInfo mi = method;
		if (m_target == null || mi == null) return false;

		ParameterInfo[] infos = mi.GetParameters();
		object[] args = infos.Length > 0 ? new object[infos.Length] : null;
		for (int i = 0; i < infos.Length; ++i)
		{
			Parameter p = m_parameters != null && i < m_parameters.Length ? m_parameters[i] : null;
			object v = p != null ? p.value : null;
			Type want = infos[i].ParameterType;
			if (v == null && want.IsValueType) v = Activator.CreateInstance(want);
			else if (v is GameObject && typeof(Component).IsAssignableFrom(want)) v = ((GameObject)v).GetComponent(want);
			else if (v is Component && want == typeof(GameObject)) v = ((Component)v).gameObject;
			args[i] = v;
		}
		try
		{
			mi.Invoke(m_target, args);
		}
		catch (TargetInvocationException e)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
		return true;
	}

	/// <summary>Runs each delegate of the list, in order.</summary>
	static public void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate del in list.ToArray())
		{
			if (del != null) del.Execute();
		}
	}

	/// <summary>Adds the delegate unless an equal one (the same callback, or the same target and method) is in the list already.</summary>
	static public void Add(List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null || ev == null) return;
		foreach (EventDelegate d in list)
		{
			if (d != null && d.Equals(ev)) return;
		}
		list.Add(ev);
	}

	public override bool Equals(object o)
	{
		if (ReferenceEquals(this, o)) return true;
		EventDelegate other = o as EventDelegate;
		if (other == null) return false;
		if (m_callback != null || other.m_callback != null) return m_callback != null && m_callback.Equals(other.m_callback);
		return m_target == other.m_target && m_method_name == other.m_method_name;
	}

	public override int GetHashCode()
	{
		return m_method_name != null ? m_method_name.GetHashCode() : 0;
	}
}
