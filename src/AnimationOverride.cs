/*
 * Replaces an Animator's clips at run time with clips chosen for the owning unit. Init finds the
 * unit, opens the motion asset bundle and, when enabled, the unit's weapon bundle, then builds an
 * AnimatorOverrideController on top of the innermost base controller. Each name in clipList is
 * filtered by town mode, rewritten for the unit's attack and special motion numbers, and looked up
 * first in a loaded AnimationContainer and then directly in a bundle. SetTown must be called
 * before Init to select town clips, and Start runs Init only if it has not already run.
 */
using UnityEngine;

public class AnimationOverride : MonoBehaviour
{
    public string motionPath;
    public bool useArtsBundles;
    public int artsEffectId;

    public string[] clipList;

    bool isTown = false;
    bool isInitialized;

    public void Start()
    {
        if (!isInitialized)
        {
            Init();
        }
    }

    public void SetTown()
    {
        isTown = true;
    }

    public void Init(TelvaTixBase unit = null)
    {
        // Set first so that a later Start does not rebuild the overrides.
        isInitialized = true;
        
        Animator anim = GetComponent<Animator>();

        if(unit == null)
        {
            unit = GetComponentInParent<TelvaTixBase>();
            if(unit == null)
            {
                Debug.Log("Can't find unit in parents, ignoring dynamic clips");
            }
        }

        // 武器が違う場合はanimationも専用のものを読み込む
        string weaponName = string.Empty;
        // Only weapon names without an underscore get a dedicated arts bundle. The name needs at
        // least nine characters, because five are taken from index 4; for example, "abcdWEAPNx"
        // gives "Unit/Arts/WEAPN".
        if (unit != null && !unit.m_player_data.weaponPrefabABName.Contains("_"))
        {
            weaponName = "Unit/Arts/" + unit.m_player_data.weaponPrefabABName.Substring(4, 5);
        }

        AnimatorOverrideController animator = new AnimatorOverrideController();
        // Building on the base controller rather than the current one keeps repeated Init calls
        // from nesting override controllers.
        animator.runtimeAnimatorController = GetEffectiveController(anim);

        // 念のためモーションABを起動
        if (!ResourceManager.IsOpenAB(motionPath))
        {
            ResourceManager.OpenAB(motionPath);
        }
        // 専用武器も起動
        if (!string.IsNullOrEmpty(weaponName) && useArtsBundles)
        {
            if (!ResourceManager.IsOpenAB(weaponName))
            {
                ResourceManager.OpenAB(weaponName);
            }
        }

        // ここで発生するエラーは結構致命的なことが多いので消さずに残してください
        GameObject g = ResourceManager.LoadToAB<GameObject>(motionPath, isTown ? "AnimationList_Twn" : "AnimationList", true);
        AnimationContainer list = null;
        if(g != null)
        {
            list = g.GetComponent<AnimationContainer>();
            if(list != null)
            {
                list.Init();
            }
        }
        string clipName = string.Empty;
        foreach (string src in clipList)
        {
            // twnがあってtownじゃないTur12とかは飛ばす
            bool hasTwn = src.Contains("_Twn");
            bool useDynamicAB = false;
            // Clips whose names contain "_Twn" are used only in town mode, and all others only
            // outside it.
            if (hasTwn && !isTown || !hasTwn && isTown)
                    continue;
            clipName = src;
            // 武器が違う場合はanimationも専用のものを読み込む
            if (unit != null)
            {
                if (clipName.Contains("Atk01"))
                {
                    // Attack clips are renamed for the unit's motion number; for example, number 3
                    // turns "Atk01" into "Atk03".
                    clipName = clipName.Replace("Atk01", "Atk" + unit.m_player_data.atk_motion_number.ToString("D2"));
                }
                if (clipName.Contains("Sp01"))
                {
                    if (unit.m_player_data.special_motion_info != null)
                    {
                        // With arts bundles the name is left unchanged, and the clip is later
                        // loaded from the weapon bundle instead of the motion bundle.
                        if (useArtsBundles)
                        {
                            useDynamicAB = true;
                        }
                        else
                        {
                            clipName = clipName.Replace("Sp01", "Sp" + unit.m_player_data.special_motion_info.atk_motion_number.ToString("D2"));
                        }
                    }
                    else
                    {
                        // スペシャルアームが読み込めなかったら、飛ばす
                        continue;
                    }
                }

            }

            AnimationClip clip = null;

            if(list != null)
            {
                clip = list.GetClip(clipName);
            }
            if(clip == null)
            {
                clip = ResourceManager.LoadToAB<AnimationClip>(useDynamicAB ? weaponName : motionPath, clipName, true);
            }
            if (clip != null)
                animator[src.Substring(src.LastIndexOf("/") + 1)] = clip;
            else
                Debug.Log("Cannot find clip to override");
        }
        if(list != null)
        {
            Destroy(list.gameObject);
        }

        anim.runtimeAnimatorController = animator;
    }

    /// <summary>
    /// Follows runtimeAnimatorController through any chain of override controllers and returns the
    /// first controller that is not an override.
    /// </summary>
    public RuntimeAnimatorController GetEffectiveController(Animator animator)
    {
        RuntimeAnimatorController current = animator.runtimeAnimatorController;
        AnimatorOverrideController overrideController = current as AnimatorOverrideController;

        //Dig down to controler of lowest rank
        while (overrideController != null)
        {
            current = overrideController.runtimeAnimatorController;
            overrideController = current as AnimatorOverrideController;
        }

        return current;
    }

    /// <summary>
    /// The Animator must already hold an AnimatorOverrideController, as Init sets up; otherwise the
    /// cast yields null and the indexer throws NullReferenceException.
    /// </summary>
    public void OverrideClip(string clipName, AnimationClip clipData)
    {
        var anim = GetComponent<Animator>();
        var overController = new AnimatorOverrideController();
        overController = anim.runtimeAnimatorController as AnimatorOverrideController;
        overController[clipName] = clipData;
        anim.runtimeAnimatorController = overController;
    }
}
