/*
 * Every frame, two labels are refreshed with the total held and the building capacity for one
 * production item type, but only once the field manager reports standby.
 */
using UnityEngine;

public class TownMaterial : GMonoBehaviour {

	//資材の種類
	[SerializeField] private GameClass.eProductionItemType m_production_item_type;    
	//画面上の資材の総数テキスト
	[SerializeField] private UILabel m_production_now;
	//画面上の資材の最大容量テキスト
	[SerializeField] private UILabel m_production_max;

	void Update () 
	{
		//動的データのロード、再ロード(街復帰時)が終わるまでは動作させない
		if (!TownFieldManager.instance.IsStandBy) return;

		//資材の総数取得
		int HAVE_PRODUCTION_COUNT = TownUtility.GetTownItemTotalNum(m_production_item_type);

		//資材の最大値を算出
		int BUILDING_PRODUCTION_MAX = TownUtility.GetBuildingReceipt(m_production_item_type);

		//テキスト更新
		m_production_now.text = HAVE_PRODUCTION_COUNT.ToString();
		// Both values are recomputed every frame instead of being cached.
		m_production_max.text = BUILDING_PRODUCTION_MAX.ToString();
	}
}
