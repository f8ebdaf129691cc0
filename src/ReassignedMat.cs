/*
 * Re-applies assets loaded through ABLoader to this object's renderer, chosen by type. Particle
 * loads a material, UISprite loads an atlas plus sprite name, and SpriteRenderer loads a material
 * plus a named sprite. Each load is retried with the extra true argument when the first attempt
 * returns null. Start runs this once and then disables the component, and Reassign repeats it only
 * while the component is disabled.
 */
using UnityEngine;

public class ReassignedMat : MonoBehaviour 
{
	//Enum
	public enum eType
	{
		Particle,
		UISprite,
		SpriteRenderer
	}
	
	//Serializable
	[SerializeField]
	private eType type;
	[SerializeField]
	private string obj_path;
	[SerializeField]
	private string obj_name;
	[SerializeField]
	private string sprite_name;
	[SerializeField]
	private string spr_tex_path;
	[SerializeField]
	private string spr_tex_name;
	
	//Method
	void Start()
	{
		_SetABObject();
	}
	
	private void _SetABObject()
	{
		switch(this.type)
		{
			case ReassignedMat.eType.Particle:
				ParticleSystemRenderer ps = GetComponent<ParticleSystemRenderer>();
				if (ps == null)
				{
					// Returning here skips the final `enabled = false`, so the component stays
					// enabled and Reassign will not run it.
					return;
				}
				
				Material mat = ABLoader.Load<Material>(this.obj_path, this.obj_name);
				if (mat == null)
				{
					mat = ABLoader.Load<Material>(this.obj_path, this.obj_name, true);
				}
				
				if (mat != null)
				{
					// The material's shader is replaced with whatever Shader.Find returns for the
					// same shader name.
					mat.shader = Shader.Find(mat.shader.name);
					ps.material = mat;
				}
			break;
			
			case ReassignedMat.eType.UISprite:
				UISprite sp = GetComponent<UISprite>();
				if (sp == null)
				{
					return;
				}
				
				UIAtlas atlas = ABLoader.Load<UIAtlas>(this.obj_path, this.obj_name);
				if (atlas == null)
				{
					atlas = ABLoader.Load<UIAtlas>(this.obj_path, this.obj_name, true);
				}
				
				if (atlas != null)
				{
					sp.atlas = atlas;
					// The sprite is always set to Sliced, whatever type it had before.
					sp.type = UIBasicSprite.Type.Sliced;
					sp.spriteName = this.sprite_name;
				}
			break;
			
			case ReassignedMat.eType.SpriteRenderer:
				SpriteRenderer sr = GetComponent<SpriteRenderer>();
				if (sr == null)
				{
					return;
				}
				
				Material spr_mat = ABLoader.Load<Material>(this.obj_path, this.obj_name);
				if (spr_mat == null)
				{
					spr_mat = ABLoader.Load<Material>(this.obj_path, this.obj_name, true);
				}
				
				if (spr_mat != null)
				{
					spr_mat.shader = Shader.Find(spr_mat.shader.name);
					sr.material = spr_mat;
				}
					
				
				Sprite[] sprites = ABLoader.LoadWithSubAssets<Sprite>(this.spr_tex_path, this.spr_tex_name);
				if (sprites == null)
				{
					sprites = ABLoader.LoadWithSubAssets<Sprite>(this.spr_tex_path, this.spr_tex_name, true);
				}

				if (sprites != null && sprites.Length > 0)
				{
						
					// Names are compared by hash code and the first match is assigned. If no
					// sprite matches, sr.sprite is left unchanged.
					int key = this.sprite_name.GetHashCode();
					for (int i = 0, max = sprites.Length; i < max; i++)
					{
						if (key == sprites[i].name.GetHashCode())
						{
							sr.sprite = sprites[i];
							break;
						}
					}
				}
			break;
		}//switch
		
		//一度のみ処理でいい
		enabled = false;
	}
	
	public void Reassign()
	{
		// Reassign works only after a completed _SetABObject has disabled the component, or if the
		// component was disabled elsewhere.
		if (!enabled)
		{
			_SetABObject();
		}
	}

}
