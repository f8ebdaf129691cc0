/*
 * Unity component whose every method has an empty body, so calls do nothing.
 */
using UnityEngine;

public class BattleHeader : MonoBehaviour {

	private void Awake() {
	}

	public void Init() {
	}
	
	public void Reset() {
	}
	public void Run() {
	}

	public void EffectItemGetMana() {

	}
}
