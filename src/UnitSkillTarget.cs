/*
 * Shows up to two marker icons above a unit, loaded from asset bundles and parented to the unit's
 * image. Init must run first; calls made before it are ignored. Display and Hide toggle an icon
 * and re-place both icons, while UnDisplay only toggles.
 */
using UnityEngine;

public class UnitSkillTarget
{
	public enum eIconType
	{
		MAIN,
		SUB,

		MAX,
	}
	
	private UnitBase m_unit;
	private bool init = false;

	private Camera m_camera;
	private Vector3 m_veiw_pos;
	private readonly float ICON_DISTANCE_Y = 50.0f;

	/// <summary>
	/// Indexed by eIconType, so only MAIN and SUB are valid indices.
	/// </summary>
	private GameObject[] m_icons = new GameObject[2];

	public void Init(UnitBase _unit, BattleCamera _camera)
	{
		m_unit = _unit;
		m_icons[0] = CreateInstance(_unit, "Prefabs/Battle", "BattleSkillTarget");
		m_icons[1] = CreateInstance(_unit, "Prefabs/Battle", "BattleSkillTarget_Fix");
		m_icons[0].SetActive(false);
		m_icons[1].SetActive(false);

		m_camera = _camera.GetComponent<Camera>();

		init = true;
	}
	
	/// <summary>
	/// Activates the icon of the given type, then repositions.
	/// </summary>
	public void Display(eIconType _type)
	{
		if (!init) return;
		m_icons[(int)_type].SetActive(true);
		RefreshPosition();
	}

	public void Hide(eIconType _type)
	{
		if (!init) return;
		m_icons[(int)_type].SetActive(false);
		RefreshPosition();
	}

	public void UnDisplay(eIconType _type)
	{
		if (!init) return;
		m_icons[(int)_type].SetActive(false);
	}

	void RefreshPosition()
	{
		if (m_unit == null) return;
		// The base point sits at the center X of collider 4 and above the top of collider 3 by 50
		// times the unit's Y scale.
		Vector3 pos = new Vector3(m_unit.checkedColliders[4].bounds.center.x, m_unit.checkedColliders[3].bounds.max.y + ICON_DISTANCE_Y * m_unit.transformex.lossyScale.y, -100 * Mathf.Abs(m_unit.transformex.lossyScale.z));
		// When the main icon shows, its point is clamped into the viewport and the sub icon is
		// stacked 50 scaled units higher. Otherwise the sub icon takes the unclamped point.
		// Between calls, both icons follow the unit image as its children.
		if (m_icons[0].activeSelf)
		{
			// 上部にカメラ内に入るように補正。
			m_veiw_pos = m_camera.WorldToViewportPoint(pos);
			if (m_veiw_pos.y > 0.9f) m_veiw_pos.y = 0.9f;

			// 右端に寄りすぎないように補正。
			if (m_veiw_pos.x > 0.95f) m_veiw_pos.x = 0.95f;

			// 左端に寄りすぎないように補正。
			if (m_veiw_pos.x < 0.05f) m_veiw_pos.x = 0.05f;

			pos = m_camera.ViewportToWorldPoint(m_veiw_pos);
			pos.z = -1 * Mathf.Abs(m_unit.transformex.position.z);
			m_icons[0].transform.position = pos;
			pos += new Vector3(0, ICON_DISTANCE_Y * m_unit.transformex.lossyScale.y, 0);
		}
		if (m_icons[1].activeSelf) m_icons[1].transform.position = pos;
	}

	GameObject CreateInstance(UnitBase _unit, string _path, string _name)
	{
		OKUtility.PathAndFile target_path = new OKUtility.PathAndFile(_path, _name);
		// The bundle is opened only if it is not already open. The instance is then placed at the
		// image's origin at unit scale.
		if(!ResourceManager.IsOpenAB(target_path.path))
		{
			ResourceManager.OpenAB(target_path.path);
		}
		GameObject inst = ResourceManager.LoadToAB<GameObject>(target_path.path, target_path.file, true);
		inst.transform.parent = _unit.unitImage;
		inst.transform.localPosition = Vector3.zero;
		inst.transform.localScale = Vector3.one;
		return inst;
	}
}
