/*
 * Holds one town area's id and grade from user data, and shows the child model for that grade
 * under a "Grade" node. Init copies the user data and then applies the cached grade.
 */
using UnityEngine;

public class TownAreaBase : MonoBehaviour
{
    private GameClass.UserTownArea  m_user_area;

    private Transform               m_cache_trans;

    private int                     m_cache_area_id;

    private int                     m_cache_grade;

    public int id
    {
        get
        {
            return m_cache_area_id;
        }
    }

    public int grade
    {
        get
        {
            return m_cache_grade;
        }
    }

    public Transform trans
    {
        get
        {
            return m_cache_trans;
        }
    }

    private void Awake()
    {
        m_cache_trans = base.transform;
    }

    public void Init(GameClass.TownArea _static_area, GameClass.UserTownArea _user_area)
    {
        // The static area argument is not used; a null user area keeps the previous id and grade,
        // which default to 0.
        this.SetUserTownAreaData(_user_area);
        this.ChangeGradeObject(m_cache_grade);
    }

    public void SetUserTownAreaData(GameClass.UserTownArea _user_area)
    {
        if (_user_area != null)
        {
            m_user_area = _user_area;

            m_cache_area_id = m_user_area.area_id;

            m_cache_grade = m_user_area.grade;
        }
    }

    public void ChangeGradeObject(int _grade)
    {
        if (_grade < 0)
        {
            return;
        }

        Transform  array = m_cache_trans.Find("Grade");

        if (array != null)
        {
            foreach (Transform obj in array)
            {
                // The sixth character of each child's name is read as the grade, so "Grade2" gives
                // 2. Only single-digit grades can match, and a shorter or non-numeric name makes
                // Substring or int.Parse throw.
                int index = int.Parse(obj.name.Substring(5,1));

                obj.gameObject.SetActive((index == _grade));
            }
        }
    }
}
