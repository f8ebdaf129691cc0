/// <summary>
/// ユーザーが持っているユニットのメダル
/// One medal a unit has won in the town, as the server sends it in user_unit_medal_datas.
/// </summary>
public class UserUnitMedal
{
	public int unit_id;			// ユニットID
	public int medal_type;		// メダルの種類
}
