/*
 * Helpers that create a copy of a prefab under a parent while keeping its local position, scale
 * and rotation, plus a destroy wrapper.
 */
using UnityEngine;

class GL3UIUtility
{
	public static GameObject LoadPrefab(string path, Transform parent = null, string name = null) {
		GameObject prefab = null;
		var obj = ResourceManager.LoadToLocal<GameObject>(path);
		try
		{
			// An exception from Instantiate is logged and swallowed, so the method then returns
			// null.
			prefab = Object.Instantiate(obj) as GameObject;
		}
		catch (System.Exception ex)
		{
			Debug.LogWarning("path" + path + "\n" + ex);
		}

		// Callers get null back both when loading fails and when instantiation fails.
		if(prefab == null) {
			Debug.LogWarning("path" + path);
		}
		else
		{
			if(name != null)
			{
				prefab.name = name;
			}

			// parentを設定すると座標等がおかしくなるので、一旦座標、スケール、回転率を保存しておきます。
			var localPosition = prefab.transform.localPosition;
			// Setting transform.parent keeps the world pose and changes the local values, so they
			// are saved here and written back after reparenting.
			var localScale = prefab.transform.localScale;
			var localEulerAngles = prefab.transform.localEulerAngles;
			// 親子関係を設定する！ｲｪｧ
			prefab.transform.parent = parent;
			
			// preserve parametor.			
			prefab.transform.localPosition = localPosition;
			prefab.transform.localScale = localScale;
			prefab.transform.localEulerAngles = localEulerAngles;
		}
		return prefab;
	}


	/// <summary>
	/// UnityEngine.Objectからのインスタンス化処理。
	/// 指定した親のtransformに対して挿入する。
	/// </summary>
	public static GameObject CreateInstance(Object prefab, Transform parent, string name=null) 
	{
		
		// There is no guard here: a prefab that is not a GameObject yields null, and the next line
		// throws.
		GameObject instance = Object.Instantiate(prefab) as GameObject;

		// parentを設定すると座標等がおかしくなるので、一旦座標、スケール、回転率を保存しておきます。
		var localPosition = instance.transform.localPosition;
		var localScale = instance.transform.localScale;
		var localEulerAngles = instance.transform.localEulerAngles;
		// 親子関係を設定する！ｲｪｧ
		instance.transform.parent = parent;
		// 控えた値を再度設定する
		instance.transform.localScale = localScale;
		instance.transform.localEulerAngles = localEulerAngles;
		instance.transform.localPosition = localPosition;

		if(name != null){
			instance.name = name;
		}

		return instance;
	}
	
	
	public static void Destroy(GameObject delObject)
	{
		// Unity defers the actual destruction until the end of the current frame.
		Object.Destroy(delObject);
	}
}
