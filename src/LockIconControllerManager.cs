/*
 * Keeps a singleton GameObject, created on demand, that holds the list of live LockIconController
 * instances. Add creates the holder on first registration, Remove destroys it once the list is
 * empty, and Check drops destroyed controllers before the list is used. StartDisappearAnimation
 * hides each registered lock icon that matches a hero type and sibling index, and turns on its
 * parent's BoxCollider.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LockIconControllerManager : MonoBehaviour
{
	private static LockIconControllerManager m_instance;

	private readonly List<LockIconController> m_lock_icon_coltroller_list = new List<LockIconController>();

	public static void Add(LockIconController _lock_icon_coltroller)
	{
		if (m_instance == null)
		{
			var go = new GameObject("LockIconControllerManager");
			m_instance = go.AddComponent<LockIconControllerManager>();
		}
		// Pruning first keeps destroyed controllers out of the count.
		m_instance.Check();
		m_instance.m_lock_icon_coltroller_list.Add(_lock_icon_coltroller);
	}

	public static void Remove(LockIconController _lock_icon_coltroller)
	{
		if (m_instance == null)
		{
			return;
		}
		m_instance.m_lock_icon_coltroller_list.Remove(_lock_icon_coltroller);
		m_instance.Check();
		// When the last controller goes, the holder is destroyed and the next Add creates a new
		// one.
		if (m_instance.m_lock_icon_coltroller_list.Count <=0)
		{
			GameObject.Destroy(m_instance.gameObject);
			m_instance = null;
		}
	}

	private static void Clear()
	{
		if (m_instance == null)
		{
			return;
		}
		m_instance.m_lock_icon_coltroller_list.Clear();
	}

	private static void AllDestroyAndClear()
	{
		if (m_instance == null)
		{
			return;
		}
		// Iterates over a copy because Remove changes the list.
		foreach (var element in m_instance.m_lock_icon_coltroller_list.ToArray())
		{
			GameObject.Destroy(element);
			Remove(element);
		}
	}

	public static void StartDisappearAnimation(LockIconController.EHeroType _hero_type, int _sibling_index)
	{
		if (m_instance == null)
		{
			return;
		}

		m_instance.Check();
		// Both the hero type and the parent's sibling index must match. The matches are copied
		// with ToArray before any objects are changed.
		var list = m_instance.m_lock_icon_coltroller_list.Where(_controller => _controller.HeroType == _hero_type && _controller.SiblingIndex == _sibling_index).ToArray();

		foreach (var element in list)
		{
			// The icon is hidden straight away; no animation is started here.
			element.gameObject.SetActive(false);
			var box_collider = element.transform.parent.GetComponent<BoxCollider>();
			if (box_collider != null)
			{
				box_collider.enabled = true;
			}
		}
	}

	private void Check()
	{
		// Unity objects that have been destroyed compare equal to null.
		m_lock_icon_coltroller_list.RemoveAll((LockIconController _x) => {
			return _x == null;
		});
	}

	void OnDestory()
	{
		Clear();
	}
}
