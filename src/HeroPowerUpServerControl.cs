/*
 * Coroutines for hero server requests, each following the same pattern: send a request, poll once
 * per frame until it finishes, then apply the result with Reflection and open a completion popup.
 * On failure the error goes to ServerErrorManager with a retry button that calls back into
 * HeroPowerUpManager.
 */
using System.Collections;

public class HeroPowerUpServerControl
{
	public static IEnumerator HeroLevelLimitBreak( )
	{
		// Without a selected unit, nothing is sent.
		GameClass.UserUnit unit = HeroPowerUpManager.instance.selectUnitData;

		if( unit != null )
		{
			ServerManagerSingleton<ServerManager.HeroLevelLimitBreak>.instance.Request( GlobalObject.Instance.user_guid, unit.id );
			while( ServerManagerSingleton<ServerManager.HeroLevelLimitBreak>.instance.IsFinished() == false )
			{
				yield return null;
			}

			if( ServerManagerSingleton<ServerManager.HeroLevelLimitBreak>.instance.isSuccess )
			{
				ServerManagerSingleton<ServerManager.HeroLevelLimitBreak>.instance.Reflection();
				// The select popup is redrawn after Reflection and before the completion popup
				// opens.
				PopupHeroPowerUpSelect.Redraw();
				PopupListManager.instance.Open<PopupHeroOverLevelComplete>( null, null );
			}
			else
			{
				ServerErrorManager.Setup(
					ServerManagerSingleton<ServerManager.HeroLevelLimitBreak>.instance.GetErrorData(),
					ServerErrorManager.eButtonType.RETRY,
					( ) => {
						HeroPowerUpManager.instance.RequestHeroLevelLimitBreak();
					}, null );
			}
		}
	}

	public static IEnumerator SetOption( )
	{
		// Unlike HeroLevelLimitBreak there is no guard, so both a selected unit and selectFrameId
		// must be set before this starts. The option id is sent cast to int.
		ServerManagerSingleton<ServerManager.SetUnitOption>.instance.Request( GlobalObject.Instance.user_guid, HeroPowerUpManager.instance.selectUnitData.id, (int)HeroPowerUpManager.instance.selectFrameId.GetOptionId( ) );
		while( ServerManagerSingleton<ServerManager.SetUnitOption>.instance.IsFinished() == false )
		{
			yield return null;
		}

		if( ServerManagerSingleton<ServerManager.SetUnitOption>.instance.isSuccess )
		{
			ServerManagerSingleton<ServerManager.SetUnitOption>.instance.Reflection();
			// Success here opens the completion popup without redrawing the select popup.
			PopupListManager.instance.Open<PopupHeroOptionComplete>( null, null );
		}
		else
		{
			ServerErrorManager.Setup(
				ServerManagerSingleton<ServerManager.SetUnitOption>.instance.GetErrorData(),
				ServerErrorManager.eButtonType.RETRY,
				( ) => {
					HeroPowerUpManager.instance.RequestSetOption();
				}, null );
		}
	}
}
