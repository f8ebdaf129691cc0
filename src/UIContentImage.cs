/*
 * Shows an image downloaded from a path inside a frame whose width comes from a dummy sprite. Init
 * shrinks the requested size to the frame width while keeping the aspect ratio, then sizes the
 * texture and resets the dummy sprite's vertical anchors. It then positions the texture by
 * alignment and applies the mirror flag. Finally it starts a coroutine that downloads the image
 * and assigns it through a new material, and if loading fails the whole object is deactivated.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 読み込んだまんまのサイズには表示せず、表示最大横幅指定の倍率を固定した状態で表示するクラス
/// </summary>
public class UIContentImage : MonoBehaviour {
	public enum Alignment
	{
		Left,
		Center,
		Right
	}

    [SerializeField] UITexture m_texture;
    [SerializeField] UISprite m_dummy_sprite;

	public bool Inverted { get; private set; }

	public void Init(string _texture_path, Vector2 _size, Alignment _alignment = Alignment.Left, bool _invert = false)
	{
		// Only the width is capped: a size wider than the dummy is scaled down, and narrower sizes
		// pass through unchanged.
		Vector2 fixed_size = GetFixedSize(_size, m_dummy_sprite.localSize);
		// 1.Textureのサイズを合わせる
		InitTextureSize(fixed_size, m_texture);
		// 2.ダミーのリサイズ
		InitDummyAnchor(m_dummy_sprite);
		// 3.Alignment適応
		InitAlignment(_alignment, m_texture, m_dummy_sprite);
		// 4.反転判定
		UpdateInvert(m_texture.transform, _invert);
		// 5.Load
		StartCoroutine(LoadImageCoroutine(_texture_path));

	}

	IEnumerator LoadImageCoroutine(string _texture_path)
	{
		Texture2D loaded_texture = null;

        WWW www = new WWW(_texture_path);
        yield return www;
		if (string.IsNullOrEmpty(www.error) == false)
        {
            Debug.LogError(www.error);
		}
		else
		{
			// The texture from textureNonReadable can be drawn, but its pixels cannot be read back
			// from script.
			loaded_texture = www.textureNonReadable;

	        if( m_texture != null )
	        {
	            // A new material built from the UITexture's shader holds the downloaded image.
	            Material material = new Material(m_texture.shader);
	            m_texture.material = material;
				m_texture.material.mainTexture = loaded_texture;
			}
	        else
	        {
	            Debug.LogError("ImageにUITextureがありません。");
	        }
		}

		// This is reached after a download error, where the texture stays null, and it hides the
		// whole object.
		if (loaded_texture == null)
		{
			Debug.LogError("画像の読み込みに失敗しました。path:" + _texture_path);
			gameObject.SetActive(false);
		}
		
	}

	void UpdateInvert(Transform _invert_target, bool _invert)
	{
		// Rotating 180° about Y mirrors the image horizontally. The rotation is added to the
		// current one rather than set.
		_invert_target.Rotate(0, _invert ? 180f : 0, 0);
		Inverted = _invert;
	}

	// 指定サイズでTextureをResize
	static void InitTextureSize(Vector2 _fixed_size, UITexture _texture)
	{
		if (_texture != null)
		{
			_texture.height = (int)_fixed_size.y;
			_texture.width = (int)_fixed_size.x;
		}
	}

	// 指定したダミーの高さを、内容物に合わせてResize
	static void InitDummyHeight(Vector2 _fixed_size, UISprite _dummy_sprite)
	{
		if (_dummy_sprite != null)
		{
			_dummy_sprite.height = (int)_fixed_size.y;
		}
		else
		{
			Debug.LogError("渡されたダミースプライトがNULLでした。");
		}
		
	}

	// ダミーのアンカーを無視
	static void InitDummyAnchor(UISprite _dummy_sprite)
	{
		if (_dummy_sprite != null)
		{
			// Relative 0 for the bottom and 1 for the top tie the dummy's edges to the bottom and
			// top of their anchor targets, and UpdateAnchors applies this at once.
			_dummy_sprite.bottomAnchor.relative = 0;
			_dummy_sprite.topAnchor.relative = 1;
			_dummy_sprite.UpdateAnchors();
		}
	}

	// 1つ目のサイズの横幅が2つ目より大きい場合、2つ目の横幅に合わせて縮小したサイズを返す
	static Vector2 GetFixedSize(Vector2 _size, Vector2 _base_size)
	{
		if (_size.x > _base_size.x)
		{
			// For example, a size of (800, 400) with a base width of 400 gives a factor of 0.5 and
			// returns (400, 200).
			float diff = _base_size.x / _size.x;
			float y = _size.y * diff;
			Vector2 fixed_size = new Vector2(_base_size.x, y);
			return fixed_size;
		}
		else
		{
			return _size;
		}
	}

	static void InitAlignment(Alignment _alignment, UITexture _resized_target_texture, UISprite _resized_dummy_sprite)
	{
		if (_resized_target_texture == null || _resized_dummy_sprite == null)
		{
			return;
		}
		// A texture as wide as the dummy or wider keeps its current position, whatever the
		// alignment.
		int diff_width = _resized_dummy_sprite.width - _resized_target_texture.width;
		if (diff_width <= 0)
		{
			return;
		}

		if (_alignment == Alignment.Left)
		{
			// The texture shifts by half the leftover width: a dummy of 400 and a texture of 300
			// give x = -50 for Left and +50 for Right.
			Vector3 new_position = new Vector3(-1 * (diff_width / 2f), 0);
			_resized_target_texture.transform.localPosition = new_position;
		}
		else if (_alignment == Alignment.Center)
		{
			_resized_target_texture.transform.localPosition = Vector3.zero;
		}
		else if (_alignment == Alignment.Right)
		{
			Vector3 new_position = new Vector3((diff_width / 2f), 0);
			_resized_target_texture.transform.localPosition = new_position;
		}
	}
}
