/*
 * Keeps one registered panel per eType in a static dictionary, so static calls can drive its
 * Animator without a reference. Awake registers only the first panel of each type, and OnDestroy
 * removes the entry for its type. Each Play call sets the Connecting or Loading bool, and does
 * nothing when no panel of that type is registered.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConnectingPanel : MonoBehaviour
{
	public enum eType
	{
		CENTER = 0,
		OUT_SIDE,
	}

	[SerializeField] private eType type;

	private static Dictionary<eType, ConnectingPanel> m_connection_panels = new Dictionary<eType, ConnectingPanel>();

	private Animator animator;

	void Awake()
	{
		animator = GetComponent<Animator>();
		if(!m_connection_panels.ContainsKey(type))
		{
			m_connection_panels.Add(type, this);
		}

	}
	void OnDestroy()
	{
		if(m_connection_panels.ContainsKey(type))
		{
			m_connection_panels.Remove(type);
		}
	}

	// 再生処理
	public static void PlayConnecting(eType _type)
	{
		if(m_connection_panels.ContainsKey(_type))
		{
			m_connection_panels[_type].animator.SetBool("Connecting", true);
		}
	}

	public static void PlayConnectEnd(eType _type)
	{
		if(m_connection_panels.ContainsKey(_type))
		{
			m_connection_panels[_type].animator.SetBool("Connecting", false);
		}
	}

	public static void PlayLoading(eType _type)
	{
		if(m_connection_panels.ContainsKey(_type))
		{
			m_connection_panels[_type].animator.SetBool("Loading", true);
		}
	}

	public static void PlayLoadEnd(eType _type)
	{
		if(m_connection_panels.ContainsKey(_type))
		{
			m_connection_panels[_type].animator.SetBool("Loading", false);
		}
	}

	// 本当はダメな方法だとは思いますが再生してるアニメ戻れないアニメな時に初期状態に戻したい時に使う
	public static void PlayStop(eType _type)
	{
		if(m_connection_panels.ContainsKey(_type))
		{
			m_connection_panels[_type].animator.SetBool("Connecting", false);
			m_connection_panels[_type].animator.SetBool("Loading", false);
			// Clears both bools and jumps straight to Standby instead of waiting for the Animator
			// to transition back.
			m_connection_panels[_type].animator.Play("Standby");
		}
	}
}
