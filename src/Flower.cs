/*
 * Animates a sprite-based object that is hit or dying. Start records the base scale, hides
 * children whose names contain _Damage, shows the rest, and collects the sprites whose names end
 * in (dummy) into srs, which Update recolors. SetDamage and SetDie start a countdown that Update
 * consumes each frame. Dying shrinks and sinks the object until it is deactivated, while damage
 * pulses the scale and alternates between two coloring modes each time the countdown finishes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Flower : GMonoBehaviour
{
	Vector3 m_base_scale;
	float m_damage_time;
	/// <summary>
	/// Counts down from m_damage_time by deltaTime each frame; 0 means idle.
	/// </summary>
	float m_damage_time_cur;
	bool m_die;

    List<SpriteRenderer> srs = new List<SpriteRenderer>();

	void Start() {
        srs.Clear();
		m_base_scale = transformex.localScale;

        // 白を加算
        SpriteRenderer[] sri_array = transformex.transform.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer sr in sri_array)
        {
            if(sr.name.Contains("_Damage"))
			{
				sr.color = new Color (0f,0f,0f, 0f);
            }
			else
			{
				sr.color = new Color (1f,1f,1f, 1f);
            }
            if (sr.name.EndsWith("(dummy)"))
            {
                srs.Add(sr);
            }
        }
	}

	void Update() {
		m_damage_time_cur -= Time.deltaTime;
		if (m_die) {
			if (m_damage_time_cur < 0) {
				this.gameObject.SetActive (false);
			} else {
				// Scale falls linearly: with a 1 s death, 0.25 s left gives a quarter of the base
				// scale. z is forced to 1, and the object sinks one unit per second.
				float scale_ratio = m_damage_time_cur / m_damage_time;
				transformex.localScale = new Vector3 (scale_ratio * m_base_scale.x, scale_ratio * m_base_scale.y, 1.0f);
                transformex.localPosition += new Vector3 (0, -1.0f * Time.deltaTime, 0);
			}
		} else {
			// When the countdown was already 0, subtracting deltaTime gives exactly -deltaTime.
			// This idle case resets the countdown to 0 and leaves the colors alone.
			if (m_damage_time_cur == -Time.deltaTime) {
				m_damage_time_cur = 0.0f;
				return;
			}

			// A finished countdown restores the scale, applies the current mode's final colors and
			// then flips damage_mode between 0 and 1. In mode 0, this is skipped when the first
			// collected sprite is already white.
			if (m_damage_time_cur <= 0) {
				m_damage_time_cur = 0.0f;
				transformex.localScale = m_base_scale;
                switch (damage_mode)
                {
                    case 0:
                        if (srs[0].color == Color.white)
                        {
                            return;
                        }
                        foreach (SpriteRenderer sr in srs)
                        {
                            if (!sr.name.Contains("_Damage"))
                            {
                                sr.color = Color.white;
                            }
                        }
                        break;
                    case 1:
                        foreach (SpriteRenderer sr in srs)
                        {
                            if (sr.name.Contains("_Damage"))
            			    {
                                sr.color = new Color(0f, 0f, 0f, 0f);
            		        }
            			    else
            			    {
                                sr.color = new Color(1f, 1f, 1f, 1f);
            		        }
                        }
                        break;
                }
                damage_mode++;
                damage_mode %= 2;

                Debug.Log("dm = " + damage_mode);
			} else {
				// The scale dips and then recovers. With T = 1 it is 1.0 at the start, 0.9 with
				// 0.5 s left and 1.0 again at 0.
				float scale_ratio = (Mathf.Abs(m_damage_time_cur - m_damage_time / 2) + m_damage_time * 4.5f) / (m_damage_time * 5.0f);
				transformex.localScale = new Vector3 (scale_ratio * m_base_scale.x, scale_ratio * m_base_scale.y, 1.0f);
                switch (damage_mode)
                {
                    case 0:
                        {
                            // With T = 1, green and blue go from 0.5 to 0 at the midpoint and back
                            // to 0.5, so non-damage sprites are reddest mid-hit.
                            float val = Mathf.Abs(m_damage_time_cur / m_damage_time - m_damage_time * 0.5f);
                            Color back_col = new Color(1, val, val, 1);
                            foreach (SpriteRenderer sr in srs)
                            {
                                if (!sr.name.Contains("_Damage"))
                                {
                                    sr.color = back_col;
                                }
                            }
                            break;
                        }
                    case 1:
                        {
                            foreach (SpriteRenderer sr in srs)
                            {
                                // Mode 1 shows only the damage sprites during the hit, and the
                                // finish case reverses this.
                                if (sr.name.Contains("_Damage"))
			                    {
				                    sr.color = new Color (1f,1f,1f, 1f);
			                    }
			                    else
			                    {
				                    sr.color = new Color (0f,0f,0f, 0f);
			                    }
                            }
                            break;
                        }
                }
			}
		}
	}

    /// <summary>
    /// Alternates between 0 and 1 after each finished countdown, so successive hits switch between
    /// the red tint and the damage-sprite swap.
    /// </summary>
    int damage_mode = 0;
	public void SetDamage(float _time = 1.0f) {
		// Calling this mid-hit restarts the countdown at the full duration.
		m_damage_time_cur = m_damage_time = _time;
	}
	public void SetDie(float _time = 1.0f) {
		m_die = true;
		// From the next frame, Update takes the dying branch.
		m_damage_time_cur = m_damage_time = _time;
	}
}
