/*
 * Plays a vertical wobble around a rest position that fades out once Init or Reinit starts the
 * timer, then removes this component.
 */
using UnityEngine;

public class Bounce : GMonoBehaviour
{
    public void Init(float s, float t)
    {
        strength = s;
        offset = Vector3.zero;
        timer = timerMax = t;
        startPos = transformex.localPosition;
    }

    /// <summary>
    /// Keeps the startPos from Init, so a repeated bounce stays centred on the first rest position.
    /// </summary>
    public void Reinit(float s, float t)
    {
        strength = s;
        offset = Vector3.zero;
        timer = timerMax = t;
    }

    private float timer;
    private Vector3 startPos;

    private float strength;

    private float timerMax = 0.3f;
    private float frequency = 100;

    private Vector3 offset = Vector3.zero;

    private void Update()
    {
        if (timer > 0f)
        {
            timer -= Time.deltaTime;
            var shouldDestroy = false;
            if (timer <= 0f)
            {
                timer = 0f;
                shouldDestroy = true;
            }
            // The amplitude shrinks with the timer. At half time it is SmoothStep(0, strength,
            // 0.5), which is half of strength, and it reaches 0 on the last frame.
            var ratio = Mathf.SmoothStep(0, strength, timer / timerMax);
            offset.y = Mathf.Sin(timer * frequency) * ratio;
            transformex.localPosition = startPos + offset;
            if (shouldDestroy)
            {
                // Destroy(this) removes only this component. The object stays at startPos because
                // the final offset is zero.
                Destroy(this);
            }
        }
    }
}
