/*
 * Fades the alpha of a list of SpriteRenderers over a timer, with all of them sharing one colour.
 */
using System.Collections.Generic;

using UnityEngine;

public class EffectDamagePart : MonoBehaviour
{
    public void Init(List<SpriteRenderer> s)
    {
        sprites = s;
        timer = timerMax;
        SetColor(1f);
        startAlpha = 0.0f;
        color = Color.white;
    }

    public void Init()
    {
        timer = timerMax;
        SetColor(1f);
        startAlpha = 0.0f;
        color = Color.white;
    }

    /// <summary>
    /// With rev true, the alpha runs from 1 − col.a up to 1, so col.a 0.25 starts at 0.75. With rev
    /// false, it starts at 1 and ends at 1 − col.a.
    /// </summary>
    public void Init(float duration, Color col, bool rev = true)
    {
        color = col;
        reverse = rev;
        startAlpha = 1f - col.a;
        timer = timerMax = duration;
        SetColor(1f);
    }

    private float timer;
    private Color color;
    private float timerMax = 0.3f;
    private float startAlpha = 1f;
    private bool reverse = true;

    public List<SpriteRenderer> sprites;

    private void Update()
    {
        if (timer > 0)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                timer = 0;
            }
            SetColor(timer / timerMax);
        }
    }

    /// <summary>
    /// The ratio is timer/timerMax, 1 at the start and 0 at the end, and reverse flips it.
    /// </summary>
    private void SetColor(float ratio)
    {
        if (reverse)
        {
            ratio = 1f - ratio;
        }
        color.a = Mathf.Lerp(startAlpha, 1f, ratio);
        int length = sprites.Count;
        // Walks backwards so that RemoveAt on a destroyed sprite does not skip the next entry.
        for (int i = length - 1; 0 <= i; i--)
        {
            if (sprites[i] == null)
            {
                sprites.RemoveAt(i);
            }
            else
            {
                sprites[i].color = color;
            }
        }
    }
}
