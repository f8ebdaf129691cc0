/*
 * When the attack event fires, spawns an element-specific explosion on the ground at the target
 * position. It is set up as a player bang with the motion's attack info and duplication allowed,
 * and limited to the skill's main targets.
 */
using UnityEngine;

public class UnitSpecialMotionMagicExplosion : UnitSpecialMotionBase
{
    /// <summary>
    /// Does nothing. The effect is created only in OnEventAttack.
    /// </summary>
    public override void AttackProc()
	{
	}

	public override void OnEventAttack()
    {
        if (m_player == null) return;

        string element_str = UnitBase.GetElementName(m_player.elementType);

        AnimationOverride animOverride = m_player.eventReceiver.GetComponent<AnimationOverride>();
        int counterIdx = (animOverride != null) ? animOverride.artsEffectId : 0; // counterOffset is now arts_effect_id
        // With no AnimationOverride or an id of zero or less, variant 1 is used. The number is
        // written as two digits, so 3 becomes 03.
        int counter = (counterIdx > 0) ? counterIdx : 1;

        string effect_file_name = "Eff_Magic/Magic_Btl_SP/Magic_SP_" + element_str + "/Magic_SP_" + element_str + counter.ToString("D2");
        string effect_ab_name = "Eff";
        
        // Opens the bundle on first use so that the load below can find the prefab.
        if (!ResourceManager.IsOpenAB(effect_ab_name))
        {
            ResourceManager.OpenAB(effect_ab_name);
        }
        GameObject prefab_effect = ResourceManager.LoadToAB<GameObject>(effect_ab_name, effect_file_name, true);
        if (prefab_effect == null)
        {
            Debug.Log("Cannot load " + effect_ab_name + "/" + effect_file_name);
            return;
        }

        Vector3 effect_local_scale = prefab_effect.transform.localScale;
        Vector3 effect_local_angle = prefab_effect.transform.localEulerAngles;
        // Reparents under the effect generator, then restores the angle and scale the prefab had
        // before reparenting.
        prefab_effect.transform.parent = effectGenerator.transformex.transform;
        prefab_effect.transform.localEulerAngles = effect_local_angle;
        var bang = prefab_effect.AddComponent<UnitBangPlayerBase>();
        // ターゲット位置の地面に発生させる
        prefab_effect.transform.localPosition = new Vector3(m_target_position.x / transform.lossyScale.x, OKUtility.BATTLE_FIELD_Y, transform.localPosition.z);
        prefab_effect.transform.localScale = effect_local_scale;
        // Passing true lets Init spawn a second explosion if the player's ability allows it.
        bang.Init(m_player, m_attack_info, null, true);
        bang.SetLimitTarget(battleUI.skillMainTargets);
    }
}
