// Stands in for the Unity engine: the engine's core that Unity keeps in native code. It holds the scene's
// objects, calls the MonoBehaviour messages (found by reflection, private ones too), runs coroutines,
// Invoke calls and delayed Destroy, copies objects for Instantiate and switches scenes. EngineHost drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	/// <summary>
	/// Keeps static lists of scene objects, awakened behaviours, ticking components, coroutines,
	/// pending Invoke calls and timed destroys, which RunFixedUpdate, RunUpdate and RunLateUpdate
	/// advance. Activation changes go through SyncActivation and SyncBehaviour, which call Awake
	/// once and OnEnable or OnDisable as the state flips. Start runs at the head of a later
	/// RunUpdate, and only started behaviours get FixedUpdate, Update and LateUpdate. Lifecycle
	/// methods are looked up by name through reflection and cached per type and name. Destroy calls
	/// and scene loads are queued and applied at the end of RunLateUpdate; a scene load destroys
	/// every root not marked DontDestroyOnLoad before it runs the builder registered for the new
	/// name.
	/// </summary>
	internal static class Engine
	{
		internal const int DontDestroyOnLoadHandle = -1;
		const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Component> s_Tickers = new List<Component>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_MethodCache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
		static int s_NextSceneHandle = 1;
		static int s_ActiveSceneHandle = s_NextSceneHandle++;
		internal static string s_ActiveSceneName = "";
		static PendingScene s_PendingScene;
		static bool s_BuildingScene;

		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
			public bool done;
		}

		class PendingScene
		{
			public string name;
		}

		enum Phase { Fixed, Update, EndOfFrame }

		// ---- registry ----

		internal static void Register(GameObject go)
		{
			if (go.m_IsAsset) return;
			go.m_SceneHandle = s_ActiveSceneHandle;
			s_Objects.Add(go);
		}

		internal static List<GameObject> SceneObjects()
		{
			s_Objects.RemoveAll(g => g.m_Destroyed);
			return new List<GameObject>(s_Objects);
		}

		internal static List<GameObject> Roots(int sceneHandle)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in SceneObjects())
				if (go.m_Transform.m_Parent == null && go.m_SceneHandle == sceneHandle) list.Add(go);
			return list;
		}

		internal static int RootIndex(Transform t) { return Roots(t.m_GameObject.m_SceneHandle).IndexOf(t.m_GameObject); }

		internal static GameObject FindGameObject(string name)
		{
			if (name == null) return null;
			if (name.IndexOf('/') >= 0)
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in SceneObjects())
				{
					if (go.m_Transform.m_Parent != null || go.name != rootName) continue;
					Transform t = slash < 0 ? go.m_Transform : go.m_Transform.Find(path.Substring(slash + 1));
					if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
				}
				return null;
			}
			foreach (GameObject go in SceneObjects())
				if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		internal static List<Object> FindObjects(Type type, bool includeInactive)
		{
			List<Object> list = new List<Object>();
			foreach (GameObject go in SceneObjects())
			{
				if (!includeInactive && !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) list.Add(go);
				foreach (Component c in go.m_Components)
					if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
			}
			return list;
		}

		// ---- components and the lifecycle ----

		internal static Component AddComponent(GameObject go, Type type)
		{
			Component c = AttachRaw(go, type);
			if (c is MonoBehaviour && !go.m_IsAsset) SyncBehaviour((MonoBehaviour)c);
			return c;
		}

		static Component AttachRaw(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
				throw new ArgumentException("AddComponent asking for invalid type " + type);
			if (type == typeof(Transform)) return go.m_Transform;
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && go.GetComponent(t) == null && !t.IsAbstract) AttachRaw(go, t);
			Component c = (Component)Activator.CreateInstance(type, true);
			if (s_BuildingScene || go.m_Transform.root.m_GameObject.m_IsAsset) FillSerializedFields(c, 0);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			if (c.EngineTicks) s_Tickers.Add(c);
			return c;
		}

		internal static void SyncActivation(GameObject root)
		{
			if (root.m_IsAsset || root.m_Destroyed) return;
			bool active = root.activeInHierarchy;
			foreach (Component c in root.m_Components.ToArray())
				if (c is MonoBehaviour) SyncBehaviour((MonoBehaviour)c, active);
			foreach (Transform child in root.m_Transform.m_Children.ToArray())
				SyncActivation(child.m_GameObject);
		}

		internal static void SyncBehaviour(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb != null && !mb.m_GameObject.m_IsAsset) SyncBehaviour(mb, mb.m_GameObject.activeInHierarchy);
		}

		static void SyncBehaviour(MonoBehaviour mb, bool active)
		{
			if (mb.m_Destroyed) return;
			if (active)
			{
				if (!mb.m_Awoken)
				{
					mb.m_Awoken = true;
					s_Behaviours.Add(mb);
					Call(mb, "Awake");
					if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) return;
				}
				if (mb.m_Enabled && !mb.m_OnEnableCalled)
				{
					mb.m_OnEnableCalled = true;
					Call(mb, "OnEnable");
				}
				else if (!mb.m_Enabled && mb.m_OnEnableCalled)
				{
					mb.m_OnEnableCalled = false;
					Call(mb, "OnDisable");
				}
			}
			else
			{
				if (mb.m_OnEnableCalled)
				{
					mb.m_OnEnableCalled = false;
					Call(mb, "OnDisable");
				}
				StopAllCoroutines(mb);
			}
		}

		// Finds a parameterless instance method by name, private ones and those of base classes too.
		internal static MethodInfo FindMethod(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo found;
			if (s_MethodCache.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(AllInstance))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == 0) { found = m; break; }
				if (found != null) break;
			}
			s_MethodCache[key] = found;
			return found;
		}

		internal static void CallAwake(ScriptableObject so)
		{
			foreach (string name in new string[] { "Awake", "OnEnable" })
			{
				MethodInfo m = FindMethod(so.GetType(), name);
				if (m != null) Invoke(m, so, null);
			}
		}

		internal static object Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name);
			if (m == null) return null;
			return Invoke(m, mb, null);
		}

		static object Invoke(MethodInfo m, object target, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				HandleException(e.InnerException ?? e);
				return null;
			}
		}

		internal static void HandleException(Exception e)
		{
			// With EngineHost.ThrowExceptions set, the exception is rethrown with its original
			// stack trace, which Unity never does; otherwise it is only logged and the caller
			// carries on, as in Unity.
			if (EngineHost.ThrowExceptions) ExceptionDispatchInfo.Capture(e).Throw();
			Debug.LogException(e);
		}

		// ---- the frame ----

		internal static void RunFixedUpdate()
		{
			CallAll("FixedUpdate");
			Physics2D.Simulate();
		}

		internal static void RunUpdate()
		{
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (mb.m_Destroyed || mb.m_Started || !mb.m_Awoken || !mb.isActiveAndEnabled) continue;
				mb.m_Started = true;
				IEnumerator routine = Call(mb, "Start") as IEnumerator;
				if (routine != null && !mb.m_Destroyed) StartCoroutine(mb, routine, null);
			}
			CallAll("Update");
			RunInvokes();
			ResumeCoroutines(Phase.Update);
			float dt = Time.deltaTime;
			foreach (Component c in s_Tickers.ToArray())
			{
				if (c.m_Destroyed) { s_Tickers.Remove(c); continue; }
				Behaviour b = c as Behaviour;
				if (c.m_GameObject.m_IsAsset || !c.m_GameObject.activeInHierarchy || (b != null && !b.m_Enabled)) continue;
				try { c.EngineUpdate(dt); }
				catch (Exception e) { HandleException(e); }
			}
		}

		internal static void RunLateUpdate()
		{
			CallAll("LateUpdate");
			ResumeCoroutines(Phase.EndOfFrame);
			ProcessDestroyQueue();
			ProcessSceneLoad();
		}

		static List<MonoBehaviour> Behaviours()
		{
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			return new List<MonoBehaviour>(s_Behaviours);
		}

		static void CallAll(string name)
		{
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (mb.m_Destroyed || !mb.m_Started || !mb.isActiveAndEnabled) continue;
				MethodInfo m = FindMethod(mb.GetType(), name);
				if (m != null) Invoke(m, mb, null);
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy || mb.m_Destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.m_Owner = mb;
			c.m_Routine = routine;
			c.m_MethodName = methodName;
			c.m_Stack.Push(routine);
			s_Coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour mb, string methodName, object value, bool hasValue)
		{
			MethodInfo m = FindMessageMethod(mb.GetType(), methodName, value, hasValue);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = (IEnumerator)Invoke(m, mb, m.GetParameters().Length == 1 ? new object[] { value } : null);
			return routine == null ? null : StartCoroutine(mb, routine, methodName);
		}

		internal static void StopCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (c.m_Owner == (object)mb && c.m_Routine == routine) Finish(c);
		}

		internal static void StopCoroutine(MonoBehaviour mb, Coroutine routine)
		{
			if (routine != null && routine.m_Owner == (object)mb) Finish(routine);
		}

		internal static void StopCoroutine(MonoBehaviour mb, string methodName)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (c.m_Owner == (object)mb && c.m_MethodName == methodName) Finish(c);
		}

		internal static void StopAllCoroutines(MonoBehaviour mb)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (c.m_Owner == (object)mb) Finish(c);
		}

		static void Finish(Coroutine c)
		{
			c.m_Finished = true;
			c.m_Stack.Clear();
			s_Coroutines.Remove(c);
		}

		static void Advance(Coroutine c)
		{
			while (!c.m_Finished)
			{
				IEnumerator top = c.m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Finish(c);
					HandleException(e);
					return;
				}
				if (c.m_Finished) return;
				if (!moved)
				{
					c.m_Stack.Pop();
					if (c.m_Stack.Count == 0) { Finish(c); return; }
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator)
				{
					c.m_Stack.Push((IEnumerator)current);
					continue;
				}
				c.m_Waiting = current;
				c.m_YieldFrame = Time.frameCount;
				WaitForSeconds w = current as WaitForSeconds;
				if (w != null) c.m_ResumeTime = Time.time + w.m_Seconds;
				return;
			}
		}

		static bool Ready(Coroutine c, Phase phase)
		{
			object w = c.m_Waiting;
			if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
			if (phase != Phase.Update) return false;
			if (w is WaitForSeconds) return Time.time >= c.m_ResumeTime;
			if (w is Coroutine) return ((Coroutine)w).m_Finished;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
			return Time.frameCount > c.m_YieldFrame;
		}

		static void ResumeCoroutines(Phase phase)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Finished) continue;
				if (c.m_Owner.m_Destroyed) { Finish(c); continue; }
				if (Ready(c, phase)) Advance(c);
			}
		}

		// ---- Invoke ----

		internal static void Invoke(MonoBehaviour mb, string methodName, float time)
		{
			InvokeEntry e = new InvokeEntry();
			e.owner = mb;
			e.method = methodName;
			e.time = Time.time + time;
			s_Invokes.Add(e);
		}

		internal static void CancelInvoke(MonoBehaviour mb, string methodName)
		{
			foreach (InvokeEntry e in s_Invokes)
				if (e.owner == (object)mb && (methodName == null || e.method == methodName)) e.done = true;
			s_Invokes.RemoveAll(e => e.done);
		}

		static void RunInvokes()
		{
			List<InvokeEntry> due = s_Invokes.FindAll(e => !e.done && e.time <= Time.time);
			due.Sort((a, b) => a.time.CompareTo(b.time));
			foreach (InvokeEntry e in due)
			{
				if (e.done) continue;
				if (e.owner.m_Destroyed) { e.done = true; continue; }
				e.done = true;
				MethodInfo m = FindMethod(e.owner.GetType(), e.method);
				if (m == null) { Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called."); continue; }
				Invoke(m, e.owner, null);
			}
			s_Invokes.RemoveAll(e => e.done);
		}

		// ---- messages ----

		static MethodInfo FindMessageMethod(Type type, string name, object value, bool hasValue)
		{
			MethodInfo noArgs = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(AllInstance))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0) { if (!hasValue) return m; if (noArgs == null) noArgs = m; }
					else if (ps.Length == 1 && hasValue)
					{
						Type pt = ps[0].ParameterType;
						if (value == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(value)) return m;
					}
				}
			}
			return noArgs;
		}

		static bool SendMessageTo(GameObject go, string methodName, object value, bool hasValue)
		{
			bool found = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed) continue;
				MethodInfo m = FindMessageMethod(mb.GetType(), methodName, value, hasValue);
				if (m == null) continue;
				found = true;
				Invoke(m, mb, m.GetParameters().Length == 1 ? new object[] { value } : null);
			}
			return found;
		}

		internal static void SendMessage(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options)
		{
			bool found = SendMessageTo(go, methodName, value, hasValue);
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		internal static void BroadcastMessage(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options)
		{
			bool found = Broadcast(go, methodName, value, hasValue);
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		static bool Broadcast(GameObject go, string methodName, object value, bool hasValue)
		{
			if (!go.activeInHierarchy) return false;
			bool found = SendMessageTo(go, methodName, value, hasValue);
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				found |= Broadcast(child.m_GameObject, methodName, value, hasValue);
			return found;
		}

		// ---- Destroy ----

		internal static void Destroy(Object obj, float t)
		{
			if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
			s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		static void ProcessDestroyQueue()
		{
			List<KeyValuePair<Object, float>> due = s_DestroyQueue.FindAll(e => e.Value <= Time.time);
			s_DestroyQueue.RemoveAll(e => e.Value <= Time.time);
			foreach (KeyValuePair<Object, float> e in due) DestroyImmediate(e.Key);
		}

		internal static void DestroyImmediate(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
			if (obj is GameObject) DestroyGameObject((GameObject)obj);
			else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
			else if (obj is Component) DestroyComponent((Component)obj);
			else obj.m_Destroyed = true;
		}

		static void Collect(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.m_Transform.m_Children) Collect(child.m_GameObject, list);
		}

		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> tree = new List<GameObject>();
			Collect(go, tree);
			if (!go.m_IsAsset)
			{
				foreach (GameObject g in tree)
					foreach (Component c in g.m_Components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; Call(mb, "OnDisable"); }
					}
				foreach (GameObject g in tree)
					foreach (Component c in g.m_Components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && mb.m_Awoken && !mb.m_Destroyed) Call(mb, "OnDestroy");
					}
			}
			Transform parent = go.m_Transform.m_Parent;
			if (parent != null) parent.m_Children.Remove(go.m_Transform);
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components)
				{
					c.m_Destroyed = true;
					if (c is MonoBehaviour) Forget((MonoBehaviour)c);
				}
				g.m_Destroyed = true;
			}
			s_Objects.RemoveAll(g => g.m_Destroyed);
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !c.m_GameObject.m_IsAsset)
			{
				if (mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; Call(mb, "OnDisable"); }
				if (mb.m_Awoken) Call(mb, "OnDestroy");
				Forget(mb);
			}
			c.m_GameObject.m_Components.Remove(c);
			c.m_Destroyed = true;
		}

		static void Forget(MonoBehaviour mb)
		{
			StopAllCoroutines(mb);
			CancelInvoke(mb, null);
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).m_GameObject;
			if (go == null || go.m_IsAsset) return;
			// Marks the root of the given object's hierarchy even when the object is a child;
			// Unity accepts only a root object or a component on one, and otherwise warns and does
			// nothing.
			go.m_Transform.root.m_GameObject.m_SceneHandle = DontDestroyOnLoadHandle;
		}

		// ---- scenes ----

		internal static void LoadScene(string name)
		{
			s_PendingScene = new PendingScene { name = name };
		}

		internal static void ProcessSceneLoad()
		{
			PendingScene p = s_PendingScene;
			if (p == null) return;
			s_PendingScene = null;
			foreach (GameObject go in SceneObjects())
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_SceneHandle != DontDestroyOnLoadHandle) DestroyGameObject(go);
			s_ActiveSceneHandle = s_NextSceneHandle++;
			s_ActiveSceneName = p.name;
			Time.s_LevelLoadTime = Time.time;
			Action build;
			// Unlike Unity, which loads a scene from the build, the stub builds the scene by
			// running the Action registered under its name, with new components filled as for a
			// serialised scene. An unknown name leaves the old scene destroyed and only logs an
			// error.
			if (EngineHost.s_SceneBuilders.TryGetValue(p.name, out build))
			{
				s_BuildingScene = true;
				try { build(); }
				catch (Exception e) { HandleException(e); }
				finally { s_BuildingScene = false; }
			}
			else Debug.LogError("Scene '" + p.name + "' couldn't be loaded: no builder is registered with EngineHost.RegisterScene.");
		}

		// ---- Instantiate ----

		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject;
			if (source == null && original is Component) source = ((Component)original).m_GameObject;
			if (source == null)
			{
				Object copy;
				if (original is ScriptableObject)
				{
					copy = ScriptableObject.CreateInstance(original.GetType());
					CopyFields(original, copy, new Dictionary<Object, Object>());
				}
				else copy = original.CloneObject();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(source, map);
			foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
				if (pair.Key is Component && !(pair.Key is Transform)) { CopyFields(pair.Key, pair.Value, map); FillSerializedFields(pair.Value, 0); }
			root.name = source.name + "(Clone)";
			Transform rt = root.m_Transform, st = source.m_Transform;
			if (parent != null)
			{
				rt.m_Parent = parent;
				parent.m_Children.Add(rt);
				if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation.Value; }
				else if (worldPositionStays) { rt.position = st.position; rt.rotation = st.rotation; }
			}
			else
			{
				rt.localPosition = position ?? st.position;
				rt.localRotation = rotation ?? st.rotation;
			}
			SyncActivation(root);
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name, false);
			go.tag = source.tag;
			go.layer = source.layer;
			go.m_ActiveSelf = source.m_ActiveSelf;
			map[source] = go;
			map[source.m_Transform] = go.m_Transform;
			go.m_Transform.localPosition = source.m_Transform.localPosition;
			go.m_Transform.localRotation = source.m_Transform.localRotation;
			go.m_Transform.localScale = source.m_Transform.localScale;
			foreach (Component c in source.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_GameObject = go;
				go.m_Components.Add(copy);
				if (copy.EngineTicks) s_Tickers.Add(copy);
				if (c is Behaviour) ((Behaviour)copy).m_Enabled = ((Behaviour)c).m_Enabled;
				map[c] = copy;
			}
			foreach (Transform child in source.m_Transform.m_Children)
			{
				GameObject childCopy = CloneTree(child.m_GameObject, map);
				childCopy.m_Transform.m_Parent = go.m_Transform;
				go.m_Transform.m_Children.Add(childCopy.m_Transform);
			}
			return go;
		}

		// Copies the serialised fields (public ones and [SerializeField] ones) as Unity's Instantiate does;
		// the engine's own components copy all their state. References into the copied tree point at the copies.
		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			bool all = src.GetType().Assembly == typeof(Engine).Assembly && !(src is MonoBehaviour) && src is Object;
			CopyFields(src, dst, map, all, 0);
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, bool all, int depth)
		{
			for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(AllInstance))
				{
					if (f.IsInitOnly || f.IsLiteral) continue;
					if (!all && !IsSerialized(f)) continue;
					bool skip;
					object v = CopyValue(f.GetValue(src), map, all, depth, out skip);
					if (!skip) f.SetValue(dst, v);
				}
			}
		}

		// As the engine's serializer does, a serialised field of an array, List or [Serializable] class type
		// is never null on a component that a scene, a prefab or an asset holds or that Instantiate copies, nor
		// on a new ScriptableObject: it gets an empty value, also inside a [Serializable] value that is already
		// set. A component that AddComponent adds at run time to an object of the scene keeps its nulls.
		internal static void FillSerializedFields(object o, int depth)
		{
			if (depth > 3) return;
			for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					if (ft == typeof(string) || ft.IsValueType || typeof(Object).IsAssignableFrom(ft) || !IsSerialized(f)) continue;
					object v = f.GetValue(o);
					if (v == null)
					{
						v = ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft, true);
						f.SetValue(o, v);
					}
					if (!ft.IsArray && !(v is IList)) FillSerializedFields(v, depth + 1);
				}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (!f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), true).Length == 0) return false;
			return IsSerializableType(f.FieldType, 0);
		}

		static bool IsSerializableType(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (depth > 1) return false;
			// A one-dimensional array or List passes even when it is itself the element of another
			// array or List, as in int[][] or List<int[]>, which Unity does not serialize; a third
			// level of nesting fails.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
			return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine");
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, bool all, int depth, out bool skip)
		{
			skip = false;
			if (v == null) return null;
			Object uo = v as Object;
			if (uo != null)
			{
				Object mapped;
				return map.TryGetValue(uo, out mapped) ? mapped : uo;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || t.IsValueType || v is string || v is Delegate) return v;
			if (depth > 7) { skip = true; return null; }
			Array arr = v as Array;
			if (arr != null)
			{
				if (arr.Rank != 1) return arr.Clone();
				Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++)
				{
					bool s;
					copy.SetValue(CopyValue(arr.GetValue(i), map, all, depth + 1, out s), i);
				}
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v)
				{
					bool s;
					list.Add(CopyValue(item, map, all, depth + 1, out s));
				}
				return list;
			}
			if (all && v is IDictionary)
			{
				IDictionary dict = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in (IDictionary)v) dict[e.Key] = e.Value;
				return dict;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType)
			{
				object copy;
				try { copy = Activator.CreateInstance(t, true); }
				catch (MissingMethodException) { copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
				CopyFields(v, copy, map, all, depth + 1);
				return copy;
			}
			if (all) return v;
			skip = true;
			return null;
		}

		// ---- reset ----

		internal static void Reset()
		{
			foreach (GameObject go in s_Objects)
			{
				foreach (Component c in go.m_Components) c.m_Destroyed = true;
				go.m_Destroyed = true;
			}
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_Tickers.Clear();
			foreach (Coroutine c in s_Coroutines) c.m_Finished = true;
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_DestroyQueue.Clear();
			s_PendingScene = null;
			s_ActiveSceneHandle = s_NextSceneHandle++;
			s_ActiveSceneName = "";
		}
	}
}
