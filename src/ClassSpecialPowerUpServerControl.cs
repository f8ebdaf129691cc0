/*
 * Three coroutines, each of which sends one server request for the weapon selected in
 * ClassSpecialPowerUpManager and polls once per frame until the request finishes. On success the
 * response goes through Reflection and a completion step follows. On failure the error data goes
 * to ServerErrorManager with a retry button, whose callback calls the matching Request method on
 * ClassSpecialPowerUpManager. When a coroutine's preconditions are not met it ends at once, with
 * no request and no message.
 */
using System.Collections;

public class ClassSpecialPowerUpServerControl
{
	public static IEnumerator CostLiberation( )
	{
		GameClass.WeaponParams weapon = ClassSpecialPowerUpManager.instance.selectWeaponData;
		// A parameter type other than NONE and a selected weapon are both needed. If either is
		// missing, nothing is sent and the user sees nothing.
		if( ClassSpecialPowerUpManager.instance.selectParameterType != ClassSpecialPowerUpManager.eParameterType.NONE && weapon != null )
		{
			ServerManagerSingleton<ServerManager.LevelUpCostLiberation>.instance.Request(
				GlobalObject.Instance.user_guid,
				weapon.id,
				ClassSpecialPowerUpManager.instance.selectParameterType);
			// Each check yields null, so the wait costs one frame per poll until IsFinished
			// reports true.
			while( ServerManagerSingleton<ServerManager.LevelUpCostLiberation>.instance.IsFinished() == false )
			{
				yield return null;
			}

			if( ServerManagerSingleton<ServerManager.LevelUpCostLiberation>.instance.isSuccess )
			{
				// Reflection runs first, then the select popup is redrawn, then the completion
				// popup opens.
				ServerManagerSingleton<ServerManager.LevelUpCostLiberation>.instance.Reflection();
				PopupSpecialPowerUpSelect.Redraw();
				PopupListManager.instance.Open<PopupCostLiberationComplete>( null, null );
			}
			else
			{
				ServerErrorManager.Setup(
					ServerManagerSingleton<ServerManager.LevelUpCostLiberation>.instance.GetErrorData(),
					ServerErrorManager.eButtonType.RETRY,
					( ) => {
						ClassSpecialPowerUpManager.instance.RequestCostLiberation();
					}, null );
			}
		}
	}

	public static IEnumerator RedStar( )
	{
		GameClass.WeaponParams weapon = ClassSpecialPowerUpManager.instance.selectWeaponData;
		if( weapon != null )
		{
			ServerManagerSingleton<ServerManager.WeaponRequestRedStar>.instance.Request(
				GlobalObject.Instance.user_guid,
				weapon.id);
			while( ServerManagerSingleton<ServerManager.WeaponRequestRedStar>.instance.IsFinished() == false )
			{
				yield return null;
			}

			if( ServerManagerSingleton<ServerManager.WeaponRequestRedStar>.instance.isSuccess )
			{
				ServerManagerSingleton<ServerManager.WeaponRequestRedStar>.instance.Reflection();
				// The static redStarWeaponId takes weapon_id, not the id that was sent in the
				// request. It is read again from selectWeaponData rather than from the local
				// weapon captured at the start.
				ClassSpecialPowerUpManager.redStarWeaponId = ClassSpecialPowerUpManager.instance.selectWeaponData.weapon_id;
				// Instead of a popup, success switches scenes through the SceneManager component
				// on the object tagged "SceneManager", fading into LegendRareEffect.
				SceneManager sm = UnityEngine.GameObject.FindGameObjectWithTag( "SceneManager" ).GetComponent<SceneManager>();
				sm.ChangeSceneWithAnimation( "LegendRareEffect", BlinderPanel.eBlindType.FADE_IN, string.Empty );
			}
			else
			{
				ServerErrorManager.Setup(
					ServerManagerSingleton<ServerManager.WeaponRequestRedStar>.instance.GetErrorData(),
					ServerErrorManager.eButtonType.RETRY,
					( ) => {
						ClassSpecialPowerUpManager.instance.RequestRedStar();
					}, null );
			}
		}
	}

	public static IEnumerator KizunaLevelUp( )
	{
		GameClass.WeaponParams weapon = ClassSpecialPowerUpManager.instance.selectWeaponData;
		// The KIZUNA_GROWTH item record must be present in the cached item info. Without it, or
		// without a selected weapon, no request is made.
		GameClass.ItemInfo.ItemData item_data = ServerCache.cacheGameData.itemInfo.FindItemType( GameClass.ItemInfo.eItemType.KIZUNA_GROWTH );

		if( weapon != null && item_data != null )
		{
			// Unlike the other two requests, this one sends no user_guid. It sends the weapon's
			// current kizuna_skill_level and the held item count.
			ServerManagerSingleton<ServerManager.KizunaSkillLevelUp>.instance.Request(
				weapon.id,
				weapon.kizuna_skill_level,
				item_data.count );
			while( ServerManagerSingleton<ServerManager.KizunaSkillLevelUp>.instance.IsFinished() == false )
			{
				yield return null;
			}

			if( ServerManagerSingleton<ServerManager.KizunaSkillLevelUp>.instance.isSuccess )
			{
				ServerManagerSingleton<ServerManager.KizunaSkillLevelUp>.instance.Reflection();
				PopupSpecialPowerUpSelect.Redraw();
				PopupListManager.instance.Open<PopupKizunaPowerUpComplete>( null, null );
			}
			else
			{
				ServerErrorManager.Setup(
					ServerManagerSingleton<ServerManager.KizunaSkillLevelUp>.instance.GetErrorData(),
					ServerErrorManager.eButtonType.RETRY,
					( ) => {
						ClassSpecialPowerUpManager.instance.RequestKizunaLevelUp();
					}, null );
			}
		}
	}
}
