/*
 * Drives a full-screen panel's Animator through named blind, scene-transition and fade clips,
 * chosen by eBlindType. PlayAnimation records the name of the clip it starts so that IsFade can
 * poll whether that clip is still running. The close, open and standby calls play without
 * recording a name. The fade and white helpers are thin wrappers over PlayAnimation.
 */
using UnityEngine;
using System.Collections.Generic;

public class TownBlinderPanel : MonoBehaviour
{
    private SceneManager                        smInstance;

    public Animator                             iAnimator;

    public enum eBlindType
    {
        BLIND   = 0, 
        TO_SCENE,
        STANDBY,
        FADE_IN, 
        FADE_OUT,
        WHITE_IN, 
        WHITE_OUT
    }

    private readonly Dictionary<eBlindType, string>    m_anima_name;

    private string  m_current_anm_name;

    public SceneManager sceneManager
    {
        get
        {
            if(smInstance == null)
            {
                // Looked up once and cached on first access.
                smInstance = SceneManager.Search();
            }

            return smInstance;
        }
    }

    public Animator animator
    {
        get
        {
            if(iAnimator == null)
            {
                iAnimator = base.GetComponent<Animator>();
            }

            return iAnimator;
        }
    }

    public TownBlinderPanel()
    {
        // Every eBlindType value is mapped here, so the indexer lookups below cannot miss a key.
        Dictionary<eBlindType, string>   dictionary = new Dictionary<eBlindType, string>();

        dictionary.Add(eBlindType.BLIND, "Blind");
        dictionary.Add(eBlindType.TO_SCENE, "ToScene");
        dictionary.Add(eBlindType.STANDBY, "Standby");
        dictionary.Add(eBlindType.FADE_IN, "FadeIn");
        dictionary.Add(eBlindType.FADE_OUT, "FadeOut");
        dictionary.Add(eBlindType.WHITE_IN, "WhiteIn");
        dictionary.Add(eBlindType.WHITE_OUT, "WhiteOut");

        m_anima_name        = dictionary;
        m_current_anm_name  = string.Empty;
    }

    public void PlayAnimation(eBlindType _type)
    {
        m_current_anm_name = m_anima_name[_type];
        // Restarts the clip from the start of layer 0 even if it is already playing.
        this.animator.Play(m_current_anm_name, 0, 0.0f);
    }

    public void PlayClose()
    {
        // Close and open clear m_current_anm_name, so IsFade does not report them.
        m_current_anm_name = string.Empty;
        this.animator.Play(m_anima_name[eBlindType.BLIND]);
    }

    public void OnCloseEnd()
    {
    }

    public void PlayOpen()
    {
        m_current_anm_name = string.Empty;
        this.animator.Play(m_anima_name[eBlindType.TO_SCENE]);
    }

    public void OnOpenEnd()
    {   // Blindはぜったいここで消える
        // Returns the animator to the Standby clip once the open transition has ended.
        this.animator.Play(m_anima_name[eBlindType.STANDBY]);
    }

    public void FadeIn()
    {
        this.PlayAnimation(eBlindType.FADE_IN);
    }

    public void FadeOut()
    {
        this.PlayAnimation(eBlindType.FADE_OUT);
    }

    public void WhiteIn()
    {
        this.PlayAnimation(eBlindType.WHITE_IN);
    }

    public void WhiteOut()
    {
        this.PlayAnimation(eBlindType.WHITE_OUT);
    }

    public bool IsFade()
    {
        if (string.IsNullOrEmpty(m_current_anm_name))
        {
            return false;
        }

        AnimatorStateInfo info = this.animator.GetCurrentAnimatorStateInfo(0);

        // While the animator has not yet entered the recorded state, this falls through and still
        // reports true.
        if (info.IsName(m_current_anm_name))
        {
            if (info.normalizedTime >= 1.0f)
            {
                // On the first poll past one full pass the name is cleared, so later calls return
                // false without reading the animator.
                m_current_anm_name = string.Empty;

                return false;
            }
            return true;
        }

        return true;
    }
}
