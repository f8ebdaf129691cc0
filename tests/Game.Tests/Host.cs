using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>
	/// The host's part that the screen tests share: what a prefab would hold for the game's components,
	/// made by hand (its children, its serialised fields, a popup's prefab, the tutorials' prefabs).
	/// </summary>
	public static class Host
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>The private field of the name on the target's type or the nearest base type that has it.</summary>
		static FieldInfo FieldOf(object _target, string _name)
		{
			System.Type type = _target.GetType();
			while (type.GetField(_name, Private) == null)
			{
				type = type.BaseType;
			}
			return type.GetField(_name, Private);
		}

		/// <summary>Sets a private serialised field, as the prefab holds it; gives back the value.</summary>
		public static T Set<T>(object _target, string _name, T _value)
		{
			FieldOf(_target, _name).SetValue(_target, _value);
			return _value;
		}

		/// <summary>Reads a private serialised field.</summary>
		public static T Get<T>(object _target, string _name)
		{
			return (T)FieldOf(_target, _name).GetValue(_target);
		}

		/// <summary>The object at a path below the parent, each part of it made where it is missing.</summary>
		public static GameObject Child(GameObject _parent, string _path)
		{
			Transform node = _parent.transform;
			foreach (string name in _path.Split('/'))
			{
				Transform next = node.Find(name);
				if (next == null)
				{
					next = new GameObject(name).transform;
					next.SetParent(node);
				}
				node = next;
			}
			return node.gameObject;
		}

		/// <summary>The object at a path below the parent (made as needed), with a component of the type.</summary>
		public static T Child<T>(GameObject _parent, string _path) where T : Component
		{
			GameObject node = Child(_parent, _path);
			return node.GetComponent<T>() ?? node.AddComponent<T>();
		}

		/// <summary>The screen's SceneRoot on the object, with the empty popup stack that its scene holds.</summary>
		public static SceneRoot SceneRootOn(GameObject _screen)
		{
			SceneRoot scene_root = _screen.AddComponent<SceneRoot>();
			scene_root.popupStack = new List<GameObject>();
			return scene_root;
		}

		/// <summary>The object as the scenes' tutorial camera, with the tutorial manager below its header.</summary>
		public static GameObject TutorialCamera(GameObject _camera)
		{
			_camera.tag = "TutorialCamera";
			_camera.AddComponent<Camera>();
			Set(_camera.AddComponent<UITutorialManager>(), "m_parent_header", _camera.transform);
			return _camera;
		}

		/// <summary>The tutorials' text box and attention prefabs with the widgets their fields hold.</summary>
		public static void TutorialPrefabs()
		{
			GameObject serif_prefab = Resources.Load<GameObject>("Ui/Tutorial/Prefab/TutorialSerif");
			TutorialSerif serif = serif_prefab.AddComponent<TutorialSerif>();
			Child<UISprite>(Child(serif_prefab, "Transform"), "Character");
			Set(serif, "m_scenario_label", Child<UILabel>(serif_prefab, "Text"));
			Set(serif, "m_scenario_label_dummy", Child<UILabel>(serif_prefab, "Dummy"));
			Set(serif, "m_chara_name_label", Child<UILabel>(serif_prefab, "Name"));
			Set(serif, "m_next_obj", Child(serif_prefab, "Next"));
			Set(serif, "m_collider", Child<BoxCollider>(serif_prefab, "Collider"));
			Set(serif, "m_mask", Child(serif_prefab, "Mask"));

			GameObject attention_prefab = Resources.Load<GameObject>("Ui/Tutorial/Prefab/TutorialAttention02");
			TutorialAttention attention = attention_prefab.AddComponent<TutorialAttention>();
			Set(attention, "m_frame", Child<UISprite>(attention_prefab, "Frame"));
			Set(attention, "m_zwrite", Child<UITexture>(attention_prefab, "ZWrite"));
			Set(attention, "m_attention_tap", Child(attention_prefab, "Tap"));
			Set(attention, "m_attention_tap_icon", Child<UILabel>(attention_prefab, "TapIcon").gameObject);
			Set(attention, "m_attention_simple_icon", Child(attention_prefab, "Icon"));
			GameObject under = Child(attention_prefab, "IconUnder");
			Child<UISprite>(under, "Sprite01");
			Set(attention, "m_attention_simple_icon_under", under);
			Set(attention, "m_mask", Child(attention_prefab, "Mask"));
		}

		/// <summary>A popup's prefab at Popup/&lt;class&gt; as PopupListManager opens it: a panel, an animator and its controller.</summary>
		public static T PopupPrefab<T>() where T : Component
		{
			GameObject prefab = Resources.Load<GameObject>("Popup/" + typeof(T).Name);
			prefab.AddComponent<UIPanel>();
			prefab.AddComponent<Animator>();
			return prefab.AddComponent<T>();
		}
	}
}
