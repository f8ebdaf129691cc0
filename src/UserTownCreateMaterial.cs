/// <summary>
/// 街で生産中の素材
/// One material a town building is making, as the server sends it in user_town_create_materials.
/// </summary>
public class UserTownCreateMaterial
{
	public int building_id;			// 生産している建物のID
	public string finish_date;		// 完成日時
	public int finish_date_sec;		// 完成日時(Unix時間秒) UpdateSubInfoで求める

	/// <summary>
	/// サーバーの値から付加情報を更新する
	/// </summary>
	public void UpdateSubInfo()
	{
		finish_date_sec = (int)OKUtility.GetUnixTimeSec( finish_date );
	}
}
