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

	/// <summary>One argument of a named method: a fixed value, an object, or a field/property read from an object at call time.</summary>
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
				Type t = obj.GetType();
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				FieldInfo fi = t.GetField(name, flags);
				if (fi != null) return fi.GetValue(obj);
				PropertyInfo pi = t.GetProperty(name, flags);
				if (pi != null) return pi.GetValue(obj, null);
				return null;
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

	public bool oneShot;

	public EventDelegate() { }
	public EventDelegate(Callback call) { Set(call); }
	public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

	public MonoBehaviour target
	{
		get { return m_target; }
		set { Set(value, m_method_name); }
	}

	public string methodName
	{
		get { return m_method_name; }
		set { Set(m_target, value); }
	}

	/// <summary>One entry for each argument of the named method.</summary>
	public Parameter[] parameters
	{
		get { return m_parameters; }
	}

	public bool isValid
	{
		get
		{
			if (m_callback != null) return true;
			return m_target != null && method != null;
		}
	}

	public bool isEnabled
	{
		get
		{
			if (m_callback != null) return true;
			return m_target != null && method != null && m_target.enabled;
		}
	}

	void Set(Callback call)
	{
		m_callback = call;
		m_target = null;
		m_method_name = null;
		m_method = null;
		m_parameters = null;
		if (call != null)
		{
			m_target = call.Target as MonoBehaviour;
			m_method_name = call.Method.Name;
		}
	}

	void Set(MonoBehaviour target, string methodName)
	{
		m_callback = null;
		m_target = target;
		m_method_name = methodName;
		m_method = null;
		m_parameters = null;
		m_method = FindMethod(target, methodName);
		if (m_method == null) return;

		m_parameters = new Parameter[m_method.GetParameters().Length];
		for (int i = 0; i < m_parameters.Length; ++i) m_parameters[i] = new Parameter();
	}

	MethodInfo method
	{
		get
		{
			if (m_method == null) m_method = FindMethod(m_target, m_method_name);
			return m_method;
		}
	}

	/// <summary>The instance method of that name on the target's class or a base class, public or not.</summary>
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

	public void Clear()
	{
		Set((Callback)null);
	}

	public override string ToString()
	{
		if (m_target != null) return m_target.GetType().Name + "." + m_method_name;
		return m_callback != null ? m_method_name : "[delegate]";
	}

	/// <summary>Runs each delegate of the list once; one-shot ones are taken out after they run.</summary>
	static public void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del == null) { ++i; continue; }
			del.Execute();
			if (i >= list.Count) break;
			if (list[i] != del) continue;
			if (del.oneShot) list.RemoveAt(i);
			else ++i;
		}
	}

	static public bool IsValid(List<EventDelegate> list)
	{
		if (list == null) return false;
		foreach (EventDelegate del in list)
		{
			if (del != null && del.isValid) return true;
		}
		return false;
	}

	static public EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	static public void Set(List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		list.Add(del);
	}

	static public EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		return Add(list, callback, false);
	}

	static public EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null) return null;
		foreach (EventDelegate d in list)
		{
			if (d != null && d.m_callback != null && d.m_callback.Equals(callback)) return d;
		}
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	static public void Add(List<EventDelegate> list, EventDelegate ev)
	{
		Add(list, ev, ev != null && ev.oneShot);
	}

	/// <summary>Adds the delegate unless an equal one (same callback, or same target and method) is in the list.</summary>
	static public void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null || ev == null) return;
		foreach (EventDelegate d in list)
		{
			if (d != null && d.Equals(ev)) return;
		}
		ev.oneShot = oneShot;
		list.Add(ev);
	}

	static public bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate d = list[i];
			if (d != null && d.m_callback != null && d.m_callback.Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	static public bool Remove(List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].Equals(ev))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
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
		return 0;
	}
}
