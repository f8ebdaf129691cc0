/*
 * Turns a "Y-M-D h:m:s" string into "Y年M月D日" by regex and drops the time; "1-2-3 4:5:6" gives
 * "1年2月3日", and a string that does not match comes back unchanged.
 */
using System;
using System.Text.RegularExpressions;

public class InformationTools
{
	public const string	DATE_TEMPLATE = "{0}～{1}";
	public const string DATE_REPLACE = "$1年$2月$3日";

	public static string DateRegex(string _date_s)
	{
		return Regex.Replace(_date_s, "(.*)-(.*)-(.*) (.*):(.*):(.*)", DATE_REPLACE);
	}
}
