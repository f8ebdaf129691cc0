/*
 * Init loads the illustration for the received weapon and hides it, Draw shows it and plays
 * "Appearance" from the start, and Dispose unloads it; Init must come before both.
 */
using UnityEngine;

public class CharacterReceiveResultCharaIllust : UnityEngine.MonoBehaviour
{
    private Animator m_animator;
    private UIHeroIllust m_hero_illust;

    void Start()
    {
        m_animator = this.GetComponent<Animator>();
    }

    public void Init()
    {
        var weapon = CharacterReceiveManager.instance.receiveCharacter;
        m_hero_illust = new UIHeroIllust(this.transform, weapon.weaponData, false);
        m_hero_illust.Load();

        this.gameObject.SetActive(false);
    }

    public void Dispose()
    {
        m_hero_illust.Unload();
    }

    public void Draw()
    {
        this.gameObject.SetActive(true);
        // Uses the Animator cached in Start, fetching it here if Start has not run yet.
        if (m_animator == null) m_animator = this.GetComponent<Animator>();
        m_animator.Play("Appearance", 0, 0f);
    }
}
