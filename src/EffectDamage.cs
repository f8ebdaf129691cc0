/*
 * Destroys its game object once the Animator on the same object completes one full pass of its
 * current state on layer 0, when normalized time reaches 1.
 */
using UnityEngine;

public class EffectDamage : MonoBehaviour
{
    private Animator mAnimator;

    private Animator animator
    {
        get
        {
            if (mAnimator == null)
            {
                mAnimator = GetComponent<Animator>();
            }
            return mAnimator;
        }
    }

    void Update()
    {
        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
        {
            Destroy(this.gameObject);
        }
    }
}
