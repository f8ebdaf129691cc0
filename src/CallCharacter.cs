/*
 * Shows a character cut-in when a skill fires. PlayCallCharacter activates the object, destroys
 * the copies from any earlier playback, loads the character prefab from an asset bundle and
 * parents it under m_main. It also clones the prefab under m_shadow and tints the clone black as a
 * silhouette. The playback routine is stepped by hand in Update rather than started as a
 * coroutine, and Update hides the object once the routine ends. IsFinished reports that end.
 * SetCharaSerif writes the dialogue text to a fixed child label.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// スキル発動時のキャラクター表示クラス
/// </summary>
public class CallCharacter : GMonoBehaviour
{
    [SerializeField] private Animator m_animatior = null;
    [SerializeField] private Transform m_main = null;
    [SerializeField] private Transform m_shadow = null;
    private IEnumerator m_routine = null;
    private GameObject m_spawned_unit = null;
    private GameObject m_spawned_shadow = null;

	/// <summary>
	/// 再生が終了したか
	/// </summary>
    public bool IsFinished
    {
        // This is true before any playback, after a failed load, and once the routine has
        // finished.
        get { return m_routine == null; }
    }

    private void Update()
    {
        // The enumerator advances only while the object is active, because Unity does not call
        // Update on inactive objects.
        if (m_routine != null && !m_routine.MoveNext())
        {
            m_routine = null;
            gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// スキル発動時の演出を再生
	/// </summary>
	/// <param name="unit_image">ユニットの画像名</param>
	public void PlayCallCharacter(string unit_image)
	{
		// アタッチし保持しているアニメーションを再生
		gameObject.SetActive(true);
        if (m_spawned_unit != null)
        {
            Destroy(m_spawned_unit);
            m_spawned_unit = null;
        }
        if (m_spawned_shadow != null)
        {
            Destroy(m_spawned_shadow);
            m_spawned_shadow = null;
        }
        // SpawnCutinUnit can return null; the cut-in is then hidden again.
        GameObject unit = SpawnCutinUnit(unit_image);
        if (unit == null)
        {
            m_routine = null;
            gameObject.SetActive(false);
            return;
        }
        m_spawned_unit = unit;
        unit.transform.SetParent(m_main);
        unit.transform.localPosition = Vector3.zero;
        unit.transform.localScale = Vector3.one;

        var images = unit.GetComponentsInChildren<SpriteRenderer>(true);
        foreach (var image in images)
        {
            // Passing true includes renderers on inactive children as well.
            image.sortingLayerName = "Default";
        }

        // The clone is made after the sorting layer change, so it keeps Default; only its colour
        // is then set to black.
        GameObject shadow = Instantiate(unit) as GameObject;
        m_spawned_shadow = shadow;
        shadow.transform.SetParent(m_shadow);
        shadow.transform.localPosition = Vector3.zero;
        shadow.transform.localScale = Vector3.one;
        images = shadow.GetComponentsInChildren<SpriteRenderer>(true);
        foreach (var image in images)
        {
            image.sortingLayerName = "Default";
            image.color = Color.black;
        }

        // Calling this again before the animation ends replaces the running routine; earlier
        // spawned units are removed first.
        m_routine = RoutineDisplayCharacter();
	}

    /// <summary>
    /// ユニットの画像をスポーン
    /// </summary>
    /// <param name="_data_name">ユニットのデータ名</param>
    /// <returns>生成したオブジェクト</returns>
    private GameObject SpawnCutinUnit(string _data_name)
    {
        GameObject obj = null;

        // The data name fills both placeholders of the path template.
        string unit_image = string.Format(OKUtility.PATH_SKILL_CUTIN_PERA, _data_name, _data_name);
        var path_file = OKUtility.GetPathAndFile(unit_image);

        // キャラクターの画像を取得
        if (path_file == null)
        {
            return null;
        }

        // キャラクターのリソースが無ければ読み込む
        if (ResourceManager.IsOpenAB(path_file.path) == false)
        {
            ResourceManager.OpenAB(path_file.path);
        }
        obj = ResourceManager.LoadToAB<GameObject>(path_file.path, path_file.file, true);
        if (obj == null)
        {
            return null;
        }
        return obj;
    }

    // コルーチンを再生してアニメーションが終了したらオブジェクトを非表示にする
     private IEnumerator RoutineDisplayCharacter()
    {
        // This waits until the current state on animator layer 0 has played through once
        // (normalized time 1), then yields one more frame; Update then hides the object.
        while (m_animatior.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
        {
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// キャラクターセリフ文言更新
    /// </summary>
    /// <param name="text">セリフ文言</param>
    public void SetCharaSerif(string text)
    {
        // If the label path or the UILabel is missing, the text is silently skipped.
        var obj = transformex.transform.Find("CharaSerif/Pivot/Lbl1_Text");
        if( obj != null )
        {
            var label = obj.GetComponent<UILabel>();
            if ( (bool)label )
            {
                // Trailing whitespace is trimmed first, then each literal backslash-n pair becomes
                // a real newline; for example, "Hi\nthere  " shows as "Hi" and "there" on two
                // lines.
                label.text = text.TrimEnd(null).Replace(@"\n","\n");
            }
        }
    }
}
