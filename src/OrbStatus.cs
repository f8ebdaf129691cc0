/// <summary>
/// Shows the user's jewel count in a child label. Start sets the label to "0". Each frame after
/// GlobalObject reports standby, the label is rewritten whenever its parsed value differs from the
/// cached jewel count.
/// </summary>
public class OrbStatus : GMonoBehaviour
{
	private const string LABEL_ORB_NUM = "Lbl1_Orb";
	
	void Start()
	{
		UnityEngine.GameObject OrbNumObject = transform.FindChild( LABEL_ORB_NUM ).gameObject;
		UILabel OrbNum = OrbNumObject.GetComponent<UILabel>();
		
		OrbNum.text = "0";
		return;
	}
	
	void Update()
	{
		SetOrbParam();
	}
	
	void SetOrbParam()
	{
		if (!GlobalObject.Instance.isStandby)
		{
			return;
		}
		UnityEngine.GameObject OrbNumObject = transform.FindChild( LABEL_ORB_NUM ).gameObject;
		UILabel OrbNum = OrbNumObject.GetComponent<UILabel>();
		
		int num = int.Parse( OrbNum.text );
		int save = ServerCache.cacheUserData.jewel;
		
		if (num == save)
		{
			return;
		}
		else
		{
			OrbNum.text = save.ToString();
		}
	}
};
