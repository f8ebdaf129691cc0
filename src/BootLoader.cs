/*
 * Loads a scene prefab from the "Scenes/" resource path and starts it by calling Boot on the
 * prefab's SceneRoot component. Callers choose the scene in one of two ways: pass a Scenes value
 * to the static SceneBoot, or call one of the parameterless Boot methods, each of which hard-codes
 * one path and hands the prefab to the private SceneBoot. No state is kept between calls.
 */
using UnityEngine;

public class BootLoader : MonoBehaviour
{
	/// <summary>
	/// Member names double as resource names, because SceneBoot builds the path from the member's
	/// name, so renaming a member changes what it loads. EventTradeShop and CharacterReceive have
	/// no parameterless Boot method and are reached only through the static SceneBoot.
	/// </summary>
	public enum Scenes
	{
		Title,
		WorldMap,
		SelectContent,
		Town,
		Gacha,
		CapsuleShop,
		CannonDock,
		DeckEdit,
		ClassPowerUp,
		ClassSpecialPowerUp,
		HeroPowerUp,
		OtherFriend,
		OtherHelp,
		OtherInputCode,
		ItemSale,
		OtherOption,
		OtherProfile,
		OtherSelect,
		OtherWord,
		EventTradeShop,
		CharacterReceive
	}

	/// <summary>
	/// Concatenation formats the enum as its member name, so Scenes.Gacha loads "Scenes/Gacha". A
	/// null prefab, or one without SceneRoot, is skipped with no log, unlike in the private
	/// overload.
	/// </summary>
	public static void SceneBoot(Scenes scene)
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/" + scene);
		if (!(gameObject == null))
		{
			SceneRoot component = gameObject.GetComponent<SceneRoot>();
			if (!(component == null))
			{
				component.Boot();
			}
		}
	}

	/// <summary>
	/// Shared by every Boot method below. A null prefab is ignored silently, while a prefab lacking
	/// SceneRoot is logged by name and not booted.
	/// </summary>
	private void SceneBoot(GameObject _scene_prefab)
	{
		if (!(_scene_prefab == null))
		{
			SceneRoot component = _scene_prefab.GetComponent<SceneRoot>();
			if (component == null)
			{
				Debug.Log((object)("SceneRootが無いゲームオブジェクトです -> " + _scene_prefab.name));
			}
			else
			{
				component.Boot();
			}
		}
	}

	public void BootTitle()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/Title");
		SceneBoot(gameObject);
	}

	public void BootWorldMap()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/WorldMap");
		SceneBoot(gameObject);
	}

	/// <summary>
	/// Loads the SelectContent prefab, not one named Party.
	/// </summary>
	public void BootParty()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/SelectContent");
		SceneBoot(gameObject);
	}

	public void BootTown()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/Town");
		SceneBoot(gameObject);
	}

	public void BootGacha()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/Gacha");
		SceneBoot(gameObject);
	}

	public void BootCapsuleShop()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/CapsuleShop");
		SceneBoot(gameObject);
	}

	public void BootCannonDock()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/CannonDock");
		SceneBoot(gameObject);
	}

	public void BootDeckEdit()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/DeckEdit");
		SceneBoot(gameObject);
	}

	public void BootClassPowerUp()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/ClassPowerUp");
		SceneBoot(gameObject);
	}

	/// <summary>
	/// Loads ClassSpecialPowerUp; the doubled word appears only in the method name.
	/// </summary>
	public void BootClassClassSpecialPowerUp()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/ClassSpecialPowerUp");
		SceneBoot(gameObject);
	}

	public void BootHeroPowerUp()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/HeroPowerUp");
		SceneBoot(gameObject);
	}

	public void BootOtherFriend()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/OtherFriend");
		SceneBoot(gameObject);
	}

	public void BootOtherHelp()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/OtherHelp");
		SceneBoot(gameObject);
	}

	public void BootOtherInputCode()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/OtherInputCode");
		SceneBoot(gameObject);
	}

	public void BootItemSale()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/ItemSale");
		SceneBoot(gameObject);
	}

	public void BootOtherOption()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/OtherOption");
		SceneBoot(gameObject);
	}

	public void BootOtherProfile()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/OtherProfile");
		SceneBoot(gameObject);
	}

	public void BootOtherSelect()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/OtherSelect");
		SceneBoot(gameObject);
	}

	public void BootOtherWord()
	{
		GameObject gameObject = ResourceManager.LoadToLocal<GameObject>("Scenes/OtherWord");
		SceneBoot(gameObject);
	}
}
