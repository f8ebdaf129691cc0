/// <summary>
/// Links a town unit to the facility it stands for. Init finds the building through the unit-id
/// mapping and registers this unit on it. It then adds a hidden attention icon whose type depends
/// on the unit id. A material shop gets no icon when its building is missing or its shop is closed.
/// On the first run, flower-bed and material units show the icon only if the town manager allows
/// icons and the building has created items. Greetings, taps and the end of a talk go to the
/// building when there is one; the exchange board and high-grade shops have their own greeting
/// paths before the base behavior.
/// </summary>
public class TownUnitBuilding : TownUnitBase
{
    private TownBuildingBase m_building_base;           // 施設本体

    private TownUnitAttention m_attention;              // 注意アイコン

    /********************************/
    // プロパティ(ラムダ式で切り替え)
    /********************************/
    protected bool isFlower
    {
        get { return unitId == 1001; }
    }

    /********************************/
    // プロパティ(ラムダ式で切り替え)
    /********************************/
    protected bool isMaterial
    {
        get { return unitId == 1002; }
    }

    /********************************/
    // プロパティ(ラムダ式で切り替え)
    /********************************/
    protected bool isExchangeBoard
    {
        get { return unitId == 1003; }
    }

    /********************************/
    // プロパティ(ラムダ式で切り替え)
    /********************************/
    protected bool isShopMaterial
    {
        get { return unitId == 1004; }
    }

    /********************************/
    // プロパティ(ラムダ式で切り替え)
    /********************************/
    protected bool isHighGradeShop
    {
        get { return unitId == 1007 || unitId == 1008 || unitId == 1009; }
    }

    /********************************/
    // 初期化
    /********************************/
    public override void Init(GameClass.UserTownUnitAction _unit_action, int _index)
    {
        base.Init(_unit_action, _index);

        // 参照を持たせておく
        m_building_base = TownFieldManager.instance.GetBuilding(TownUtility.GetBuildingIdFromTownUnitId(unitId));

        if (m_building_base != null)
        {
            m_building_base.SetTownUnit(this);
        }

        // For a material shop, a missing building or a closed import-item shop returns before the
        // icon is added, so m_attention stays null and SetAttentionIconActivate does nothing for
        // that unit.
        if (isShopMaterial)
        {
            if( m_building_base == null){
                return;
            }

            TownBuildingImportItem prefabBit = (m_building_base as TownBuildingImportItem);
            if( prefabBit != null )
            {
                if( prefabBit.isShopClose )
                {
                    return;
                }
            }
        }

        // Units that match none of the branches below still get the component, just without a
        // SetType call.
        m_attention = gameObject.AddComponent<TownUnitAttention>();

        // 花壇
        if (isFlower)
        {
            m_attention.SetType(TownUnitAttention.eType.EXCLAMATION, TownUnitAttention.eIconType.Flower);
        }
        else if (isMaterial)
        {
            m_attention.SetType(TownUnitAttention.eType.EXCLAMATION, TownUnitAttention.eIconType.Material);
        }
        else if (isShopMaterial)
        {
            m_attention.SetType(TownUnitAttention.eType.LIST_UPDATED);
        }
        else if (isExchangeBoard)
        {
            m_attention.SetType(TownUnitAttention.eType.EXCHANGING);
        }

        // The icon always starts hidden; UpdateIconActivate or an outside call to
        // SetAttentionIconActivate turns it on later.
        m_attention.Activate(false);
    }

    /********************************/
    // 注意アイコンのOn/Offを設定
    /********************************/
    public void SetAttentionIconActivate(bool activate)
    {
        if (m_attention != null)
        {
            m_attention.Activate(activate);
        }
    }

    /********************************/
    // 走る1回目だけ実行
    /********************************/
    protected override void OnPostRun()
    {
        UpdateIconActivate();
    }

    /********************************/
    // アイコン更新
    /********************************/
    private void UpdateIconActivate()
    {
        // 花壇と素材を作れる施設かどうか
        if (isFlower || isMaterial)
        {
            // When the town manager hides attention icons, flower-bed and material units switch
            // theirs off before the building is looked at.
            if (!TownManager.instance.isDispAttentionIcon)
            {
                SetAttentionIconActivate(false);

                return;
            }

            TownBuildingCreateMaterialBase building_base = (m_building_base as TownBuildingCreateMaterialBase);

            if (building_base != null)
            {
                // The icon is on only while createdNum is above zero, e.g. 3 shows it and 0 hides
                // it; if the building is not a TownBuildingCreateMaterialBase the icon keeps its
                // current state.
                SetAttentionIconActivate(building_base.createdNum > 0);
            }
        }
    }

    /********************************/
    // ユニットの挨拶の仕方
    /********************************/
    protected override void SetupTownSerif()
    {
        // 両替掲示板のみここで処理
        if (isExchangeBoard)
        {
            TownBuildingExchangeItem building = (m_building_base as TownBuildingExchangeItem);

            // A trading exchange board passes the touch to its building and skips the greeting; a
            // board that is not trading falls through to the base greeting.
            if (building != null && building.IsTrading())
            {
                building.OnTouch(null);

                return;
            }
        }
        else if (isHighGradeShop)
        {
            // When the shop has produced anything, the greeting uses the talk id one above the
            // action's own, e.g. talk_id 40 becomes 41, in place of the base greeting.
            int createdProductionNum = TownUtility.GetCreatedProductionNum(m_building_base.buildingId);

            if (createdProductionNum > 0)
            {
                PopupTownSerif script = _SetupTownSerif();

                script.SetupDirectTalkId(unitAction.talk_id + 1, unitAction, this);

                return;
            }
        }

        base.SetupTownSerif();
    }

    /********************************/
    // タッチ(子で呼ぶ場合があるので継承先で呼ぶようにする)
    /********************************/
    public override void OnTouch(TouchController child, bool _isPlayAnim)
    {
        base.OnTouch(child, _isPlayAnim);
    }

    /********************************/
    // タップしたら踊る(タッチとは別のもの)
    /********************************/
    protected override void TappedAnimation()
    {
        // リクエストを行おうとクラッシュする場合があるので特殊対応として上で呼ぶ
        RequestTapAction();

        // The tap request is sent before this step; the building then plays its own tap animation
        // when one was found.
        if (m_building_base != null)
        {
            m_building_base.TapAnimation();
        }
    }

    /********************************/
    // 会話モーションが終わったら呼ばれる
    /********************************/
    protected override void OnEndMobTalk()
    {
        if (m_building_base != null)
        {
            // After the talk motion ends, the building is touched with no child and _isPlayAnim
            // false, so the building's touch action follows the conversation.
            m_building_base.OnTouch(null, false);
        }
    }
}
