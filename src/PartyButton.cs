/*
 * Highlights the button for the current screen in a shared navigation bar and gates the cannon
 * dock button on feature release. Start wraps the six serialized buttons in a ButtonItem registry
 * keyed by type. It then passes this GameObject's name, which must match a SCENE_NAMES key
 * exactly, to mark the matching button, and finally sets the cannon dock collider from
 * FunctionReleaseManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class PartyButton : MonoBehaviour {
	#region inner class
	private class ButtonItem{
		public enum eType{
			DECK_EDIT,
			CLASS_POWER_UP,
			CLASS_SPECIAL_POWER_UP,
			HERO_POWER_UP,
			CANNON_DOCK,
			ITEM_SALE,
		}

		/// <summary>
		/// Keys are compared with the GameObject name given in Start, so an object named
		/// "CannonDocButton" selects CANNON_DOCK; a name absent from this table leaves every button
		/// unmarked.
		/// </summary>
		private static readonly Dictionary<string, eType> SCENE_NAMES = new Dictionary<string, eType> (){
			{"DeckEdit", eType.DECK_EDIT},		//責務、画面に生成されるときの名前がそれぞれ違う、【注意】
			{"ClassPowerUp", eType.CLASS_POWER_UP},
			{"ClassSpecialPowerUp", eType.CLASS_SPECIAL_POWER_UP},
			{"HeroPowerUp", eType.HERO_POWER_UP},
			{"CannonDocButton", eType.CANNON_DOCK},
			{"ItemSale", eType.ITEM_SALE},
		};

		private Dictionary<eType, UIButton> m_button_item_list = new Dictionary<eType, UIButton>();

		public void AddButton(eType _type, UIButton _button){
			// Unassigned serialized fields are skipped, so later lookups for that type find
			// nothing; Dictionary.Add would throw if the same type were registered twice.
			if(_button){
				this.m_button_item_list.Add(_type, _button);
			}
		}

		public void SetCurrentScene(string _current_scene_name){
			if(
				ButtonItem.SCENE_NAMES.ContainsKey(_current_scene_name) && 
				this.m_button_item_list.ContainsKey( ButtonItem.SCENE_NAMES[_current_scene_name] )
				)//そのシーンタイプのボタンが追加されていた
			{
				UIButton ui_button = this.m_button_item_list[ ButtonItem.SCENE_NAMES[_current_scene_name] ];
				if(ui_button){
					// The highlight is a child object named Select that is switched on; nothing
					// here switches it off again.
					Transform trans = ui_button.transform.FindChild("Select");
					if(trans){
						trans.gameObject.SetActive(true);
					}
				}
			}
		}

		public void SetEnable(eType _type, bool _flag){
			if(this.m_button_item_list.ContainsKey(_type) && this.m_button_item_list[_type]){
				BoxCollider collider = this.m_button_item_list[_type].GetComponent<BoxCollider>();
				if(collider){
					collider.enabled = _flag;
					collider.gameObject.SetActive(false);
					collider.gameObject.SetActive(true);
				}
			}
		}
	}
	#endregion

	[SerializeField]
	private UIButton m_deck_edit = null;
	[SerializeField]
	private UIButton m_class_power_up = null;
	[SerializeField]
	private UIButton m_class_special_power_up = null;
	[SerializeField]
	private UIButton m_hero_power_up = null;
	[SerializeField]
	private UIButton m_cannon_dock = null;
	[SerializeField]
	private UIButton m_item_sale = null;

	void Start () {
		ButtonItem _button_item = new ButtonItem();
		//ボタンを登録
		_button_item.AddButton(ButtonItem.eType.DECK_EDIT, this.m_deck_edit);
		_button_item.AddButton(ButtonItem.eType.CLASS_POWER_UP, this.m_class_power_up);
		_button_item.AddButton(ButtonItem.eType.CLASS_SPECIAL_POWER_UP, this.m_class_special_power_up);
		_button_item.AddButton(ButtonItem.eType.HERO_POWER_UP, this.m_hero_power_up);
		_button_item.AddButton(ButtonItem.eType.CANNON_DOCK, this.m_cannon_dock);
		_button_item.AddButton(ButtonItem.eType.ITEM_SALE, this.m_item_sale);

		//シーン名に合わせてVisible切り替え
		//本クラスを子供に持つシーン内で以下のコードを実行すれば OK
		_button_item.SetCurrentScene(name);

		//機能開放関連を処理
		bool cannon_enable = FunctionReleaseManager.Instance.IsEnable( FunctionReleaseManager.eFunction.CANNON );
		// When the feature is not released the button stays shown but its BoxCollider is disabled;
		// the other five buttons are not touched by this step.
		_button_item.SetEnable(ButtonItem.eType.CANNON_DOCK, cannon_enable);
	}
}
