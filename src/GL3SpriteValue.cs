/*
 * Shows a clamped integer as a row of digit sprites on child objects. Awake creates one child
 * SpriteRenderer per digit of maxValue. Each Update clamps curValue to 0..maxValue and hides every
 * child. It then shows one child per digit of the value, takes that child's sprite from sprites by
 * digit value, and places it along local x by pitch and alignment.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GL3SpriteValue : GMonoBehaviour {
	/*===============================================
	 * インスペクタのパラメータ
	 ===============================================*/
	[SerializeField, Tooltip("使うSprite")]
	private Sprite[] sprites;

	[SerializeField, Tooltip("表示値")]
	private int curValue = 123;

	[SerializeField, Tooltip("最大値")]
	private int maxValue = 9999;

	[SerializeField ,Tooltip("詰め方")]
	private GL3Enum.TextAlign spriteAlign = GL3Enum.TextAlign.Right;

	[SerializeField, Tooltip("ピッチ")]
	private float spritPitch = 0.55f;

	/*===============================================
	 * プライベート
	 ===============================================*/
	// 表示可能文字
	private string validCharacters = "0123456789";

	// 表示用のSpriteRenderer
	private List<SpriteRenderer> objs = new List<SpriteRenderer>();
	
	
	
	void Awake() {

		// The child count comes from the digit count of maxValue, so 9999 creates four children
		// and a value with more digits cannot be shown.
		for(int loop = 0, j = maxValue.ToString().Length; loop < j; loop++ ) {
			GameObject obj = new GameObject(string.Format("_column{0}", loop));
			obj.transform.parent = this.transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localRotation = Quaternion.identity;
			obj.transform.localScale = Vector3.one;
			obj.layer = this.gameObject.layer;

			var renderer = obj.AddComponent<SpriteRenderer>();
			// Needs at least one sprite, and digit lookup later needs entries 0 to 9.
			renderer.sprite = this.sprites[0];
			renderer.sortingLayerName = "Effect";
			
			objs.Add(renderer);
		}
	}
	
	// Update is called once per frame
	void Update () {
		curValue = Mathf.Clamp(curValue, 0, maxValue);
		
		var str = curValue.ToString();
		
		// Start point index.
		int index = 0;
		// Range.
		int range = str.Length;	// 0 <= index < str.Length.

		float pitch = Mathf.Abs(spritPitch);
		// The right-aligned default puts the last digit at x = 0: for "123" with pitch 0.55, the
		// offset is -1.1 and the digits sit at -1.1, -0.55 and 0.
		float offset_x = ((range - 1 > 0) ? range - 1: 0)*(-pitch);

		// 左詰
		switch(spriteAlign) {
			case GL3Enum.TextAlign.Left:{
				offset_x = 0f;
			} break;
			// 中央寄せ
			case GL3Enum.TextAlign.Center: {
				// Center alignment halves that offset, so "123" lands at -0.55, 0 and 0.55.
				offset_x = offset_x/2f;
			} break;
		}


		foreach(var obj in this.objs) {
			obj.gameObject.SetActive(false);
			if(index < str.Length) {
				var ch = str[index];
				if(this.validCharacters.Contains(ch.ToString())) {

					// The digit's numeric value is the index into sprites.
					obj.sprite = this.sprites[int.Parse(ch.ToString())];
					obj.gameObject.SetActive(true);

					var t = new GL3TransformEx(obj.gameObject);
					t.localPositionX = offset_x + index * pitch;
				}
			}
			index ++;
		}
	}
}
