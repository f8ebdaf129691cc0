/*
 * Holds a list of animation clips and looks them up by a path-style key: "Animation/" plus the
 * clip name, or "Animation_Twn/" plus the name when isTown is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationContainer : MonoBehaviour
{
    public bool isTown;
    public AnimationClip[] clipList;

    Dictionary<string, int> clipTable;

    public void Init()
    {
        string path = isTown ? "Animation_Twn/" : "Animation/";
        clipTable = new Dictionary<string, int>();
        for (int i = 0; i < clipList.Length; i++)
        {
            clipTable.Add(path + clipList[i].name, i);
        }
    }

    /// <summary>
    /// Init must run first; a name that is not in the table returns null.
    /// </summary>
    public AnimationClip GetClip(string clip_name)
    {
        if(clipTable.ContainsKey(clip_name))
        {
            return clipList[clipTable[clip_name]];
        }
        return null;
    }
}
