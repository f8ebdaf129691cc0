using UnityEngine;

/// <summary>
/// Opens the mail app with a new mail to the inquiry address (system text "InquiryMailAddress").
/// </summary>
public class Mailer
{
	public static void Open()
	{
		Application.OpenURL( "mailto:" + StaticTextLoader.GetSystemTextByKey( "InquiryMailAddress" ) );
	}
}
