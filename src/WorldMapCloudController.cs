/*
 * Fades each child cloud sprite by its distance from the main camera, measured in this object's
 * local space. Alpha is 0 within 600 units and rises linearly to 1 at 1300; for example, a
 * distance of 950 gives (950-600)/700 = 0.5. At 1300 or more the colour is left untouched, so a
 * cloud keeps whatever alpha it last had.
 */
using UnityEngine;

public class WorldMapCloudController : MonoBehaviour {

    //雲UI変化再生スタートする距離
    const float START_CHANGE_ALPHA_LENGTH_MIN = 600f;
    const float START_CHANGE_ALPHA_LENGTH_MAX = 1300f;

    
	private Camera m_main_camera;

    private Camera mainCamera
    {
        get
        {
           if(m_main_camera == null)
           {
                // Looks up the camera tagged MainCamera on first use and caches it.
                m_main_camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
           }

           return m_main_camera;
        }
    }

    //子供から取得
    SpriteRenderer[] m_clouds;

    // Use this for initialization
    void Start () {
        // Collected once at Start, so renderers added later are not faded.
        m_clouds = GetComponentsInChildren<SpriteRenderer>();
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (m_clouds == null) return;

        foreach(var cloud in m_clouds)
        {
            // The camera is converted into this transform's space and compared with each cloud's
            // localPosition. The two match only for clouds that are direct children.
            Vector3 pos = transform.InverseTransformPoint(mainCamera.transform.position);
            
            //カメラとの距離を図る
            float dist = Vector3.Distance(pos,cloud.transform.localPosition);

            if(dist < START_CHANGE_ALPHA_LENGTH_MAX)
            {
                float a = 0;
                if(dist <= START_CHANGE_ALPHA_LENGTH_MIN)
                {
                    a = 0.0f;
                }
                else
                {
                    a = (dist - START_CHANGE_ALPHA_LENGTH_MIN) / (START_CHANGE_ALPHA_LENGTH_MAX - START_CHANGE_ALPHA_LENGTH_MIN);

                    if(a > 1.0f)
                    {
                        a = 1.0f;
                    }else if(a < 0f)
                    {
                        a = 0.0f;
                    }
                }
                

                cloud.color = new Color(cloud.color.r,cloud.color.g,cloud.color.b,a);
            }
        }
	}
}
