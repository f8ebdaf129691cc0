/*
 * Keeps a scene-wide list of open popup controllers and opens new ones from prefabs loaded by type
 * name. Awake publishes the instance as a static singleton, Open<T> instantiates and registers a
 * controller, and Add and Remove let controllers enter or leave the list directly. Each query
 * first prunes entries that Unity reports as destroyed, so closed popups drop out without an
 * explicit Remove, and the last entry counts as the active popup.
 */
using UnityEngine;
using System.Collections.Generic;
//ScemeManager と同じ(別名を使っているだけ)、ポップアップ版
//ポップアップ同士の関係を把握しやすくしたもの。
//そして、popupの存在をPopupControllerから呼ぶ時は気をつけてね。
//APPSceme.ActionBase などの親階層から呼ぶと大体getできない。

public class PopupListManager : MonoBehaviour {
	private static PopupListManager m_instance;
	public static PopupListManager instance{ get{ return PopupListManager.m_instance; } }

	private EventDelegate m_reserve_event;

	private List<PopupController> m_list = new List<PopupController>();
	public PopupController activePopup{
		get{
			// Destroyed controllers compare equal to null in Unity, so this removes closed popups
			// before the newest remaining one is picked as active.
			this.m_list.RemoveAll((PopupController item) => { return item == null; });
			return 0 < this.m_list.Count ? this.m_list[this.m_list.Count -1] : null;
		}
	}
	public bool isOpen{
		get{
			this.m_list.RemoveAll((PopupController item) => { return item == null; });
			return 0 < this.m_list.Count;
		}
	}

	void Awake(){
		PopupListManager.m_instance = this;
	}

	public bool hasOpenedPopup<T>() where T : PopupController{
		this.m_list.RemoveAll((PopupController item) => { return item == null; });
		foreach(var popup in this.m_list){
			// Matches the exact runtime type, so a subclass of T does not count.
			if(popup.GetType() == typeof(T)){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true when every open popup has one of the given exact types, and also when none is
	/// open; with popups of types A and B open, passing only A returns false.
	/// </summary>
	public bool canAllowPopup(params System.Type[] _types){
		this.m_list.RemoveAll((PopupController item) => { return item == null; });
		foreach(var popup in this.m_list){
			bool find = false;
			foreach(var type in _types){
				if(popup.GetType() == type){
					find = true;
				}
			}
			if(!find){ return false; }
		}
		return true;
	}

	public T[] FindPopup<T>() where T : PopupController{
		List<T> popups = new List<T>();
		this.m_list.RemoveAll((PopupController item) => { return item == null; });
		foreach(var popup in this.m_list){
			if(popup.GetType() == typeof(T)){
				popups.Add(popup as T);
			}
		}
		return popups.ToArray();
	}

	public T Open<T>(object _arg = null, EventDelegate _event = null) where T : PopupController {
		// The prefab must be found at Popup/ followed by T's class name.
		T popup = ResourceManager.LoadToLocal<T>("Popup/" + typeof(T).Name);//リソースを取得してロード
		GameObject obj = popup.OpenByChildAndGetInstance();
		T controller = obj.GetComponent<T>();

		//指定のポップアップにデータを送る
		if(_arg != null){
			controller.SetData(_arg);
		}
		
		//指定のポップアップにイベントを追加
		if(_event != null){
			controller.SetEvent(_event);
		}
		// The new controller becomes the last entry and therefore the activePopup.
		this.m_list.Add(controller);
		return controller;
	}

	public T Open<T>(EventDelegate _event) where T : PopupController {
		return this.Open<T>(null, _event);
	}
	
	public PopupController Add(PopupController _popup){
		this.m_list.Add(_popup);
		return _popup;
	}
	
	public PopupController Remove(PopupController _popup){
		this.m_list.Remove(_popup);
		return _popup;
	}


	//自分を子供に持っている一番近いポップアップを返す
	public static PopupController FindParentPopup(Transform _self_transform){

		if(_self_transform == null) return null;

		// Passing true includes inactive objects; the search starts at the object itself, so a
		// PopupController on _self_transform is returned before any ancestor's.
		var _ins_list = _self_transform.GetComponentsInParent<PopupController>(true);
		if(_ins_list != null && 0 < _ins_list.Length){
			return _ins_list[0];
		}
		
		return null;
	}
		



	/// <summary>
	/// [真偽] 引数のポップアップがアクティブならば
	/// </summary>
	/// <returns><c>true</c>, The popup is active, <c>false</c> otherwise.</returns>
	/// <param name="_popup">Popup.</param>
	public bool IsActivePopup(PopupController _popup){

		//アクティブなポップアップがないなら
		if( this.IsNoActivePopup() ){
			return false;
		}

		//引数のポップアップがnullでなく、アクティブならば
		if(_popup != null && this.activePopup == _popup){
			return true;
		}

		return false;
	}

	/// <summary>
	/// [真偽] アクティブなポップアップがない
	/// </summary>
	/// <returns><c>true</c>, if active popup was not, <c>false</c> otherwise.</returns>
	public bool IsNoActivePopup(){
		return this.activePopup == null;
	}

	/// <summary>
	/// [真偽] 引数のポップアップがアクティブであるか、アクティブなポップアップが存在しないなら
	/// </summary>
	/// <returns><c>true</c>, if popup is active or either not, <c>false</c> otherwise.</returns>
	/// <param name="_popup">Popup.</param>
	public bool IsActivePopupORNothingActivePopup(PopupController _popup){
		
		//アクティブなポップアップがないなら
		if( this.IsNoActivePopup() ){
			return true;
		}

		return this.IsActivePopup(_popup);
	}

}
