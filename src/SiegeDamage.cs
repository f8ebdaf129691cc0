using UnityEngine;

public class SiegeDamage : MonoBehaviour
{
    /*
     object.
    [0] : 26x26	blow2
    [1] : 24x24 blow3
    [2] : 15x15 damage1
    [3] : 18x18 damage2
    [4] : 11x11 Flame
    [5] : 18x19 Gear
     */
    public ParticleSystem [] particles;

    public float[] maxValues;

    /// <summary>
    /// [x] : dmgValueA
    /// [y] : dmgValueB
    /// x <= _dmg <= y
    /// </summary>
    public Vector2[] damageRatios;

    /// <summary>
    /// Emits particles per entry scaled by how far the damage exceeds the lower bound, e.g. x=10,
    /// y=30, damage 20 gives ratio 0.5 and Lerp(1, max 9) emits 5.
    /// </summary>
    public void SetDamageValue(float _dmg , float _lifeHpMax)
    {
        for (int i = 0; i < particles.Length; ++i )
        {
            // Damage at or below the lower bound emits nothing for that entry; arrays damageRatios
            // and maxValues must be at least as long as particles.
            if (_dmg <= damageRatios[i].x)
            {
                //何もしない
            }
            else
            {
                // Damage above y gives a ratio over 1, but Mathf.Lerp clamps it, so emission tops
                // out at maxValues; equal x and y divides by zero.
                float dmgRatio = (_dmg - damageRatios[i].x) /
                    (damageRatios[i].y - damageRatios[i].x);

                particles[i].Emit(Mathf.RoundToInt(Mathf.Lerp(1.0f , maxValues[i] , dmgRatio)));
            }
        }
    }
}
