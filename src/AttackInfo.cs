/*
 * Carries one attack's collision list and current index, a species killer, a no-effect flag, an
 * accumulated damage coefficient, a down-damage value and the buffs the attack applies.
 * CloneByShallow copies it member by member, so clones share the same lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttackInfo
{
	public int collision_index;
	public List<GameClass.UnitAttackCollision> collisions;
	public	GameClass.SpeciesKiller	species_killer;
    bool m_is_none_effect;
    float damage_coef;
    float down_damage;

	public List<AlterationBuff> AlterationBuffs = new List<AlterationBuff> ();

	public AttackInfo(List<GameClass.UnitAttackCollision> _collision, int _index, bool _is_none_effect
            , GameClass.SpeciesKiller _killer = null)
	{
		collisions		=	_collision;
		collision_index	=	_index;
        m_is_none_effect = _is_none_effect;
		species_killer	=	_killer;
	}
    public GameClass.UnitAttackCollision collision
    {
        get
        {
            // An index past the end falls back to the last entry; for example, index 5 with 3
            // collisions returns collisions[2].
            return collisions[Mathf.Min( collision_index, collisions.Count - 1 )];
        }
    }
    public bool isNoneEffect
    {
        get
        {
            return m_is_none_effect;
        }
        set
        {
            m_is_none_effect = value;
        }
    }

    public float damageCoef
    {
        get
        {
            return damage_coef;
        }
    }
    public void AddDamageCoef(float _coef)
    {
        // Coefficients accumulate: starting at 0, adding 0.2 and then 0.3 gives 0.5.
        damage_coef = (damage_coef + _coef);
    }
    public float downDamage
    {
        get
        {
            return down_damage;
        }
        set
        {
            down_damage = value;          
        }

    }

	public void AddBuff(int _id, int _value, int _rate, int _duration)
	{
		this.AlterationBuffs.Add (new AlterationBuff (_id, _value, _rate, _duration));
	}

	public AttackInfo CloneByShallow()
	{
		// The copy shares AlterationBuffs and collisions with the original, so a buff added
		// through either one is seen by both.
		return (AttackInfo)MemberwiseClone ();
	}

	public struct AlterationBuff
	{
		public int id;
		public int value;
		public int rate;
		public int duration;

		public AlterationBuff(int i, int v, int r, int d)
		{
			id = i;
			value = v;
			rate = r;
			duration = d;
		}
	}
}
