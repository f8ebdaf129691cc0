/*
 * Serial code entry screen. The input's value is copied into m_code on every change and exposed
 * through the static serialCode. OtherInputCodeServerControl reads that value when the send button
 * starts its request.
 */
using UnityEngine;

public class OtherInputCodeManager : AbstractOtherManager
{
    private static OtherInputCodeManager _instance;
    /// <summary>
    /// Reads the code held by the instance registered in Awake.
    /// </summary>
    public static string serialCode { get { return _instance.m_code; } }

    [SerializeField]
    private UIInput m_input;

    string m_code = null;

    void Awake()
    {
        _instance = this;
        // The code stays null until the input first reports a change, so sending before typing
        // passes null to the request.
        m_code = null;
        HeaderMenuController.instance.SetActive(true);
    }

    void OnDestroy()
    {
        _instance = null;
        GlobalObject.RequestGC();
    }

    override protected void Load()
    {
        if (!GlobalObject.Instance.isStandby)
        {
            return;
        }

        base.Load();
    }

    override protected void LoadWait()
    {
        base.LoadWait();
        // The screen becomes interactive as soon as the base load wait ends.
        m_state = eState.STANDBY;
    }

    override protected void Update()
    {
        base.Update();

        // 待機中以外は処理を行わない
        if(m_state != eState.STANDBY)
        {
            return;
        }
    }

    public void OnChange()
    {
        m_code = m_input.value;
    }

    public void OnPressBack()
    {
        SoundUtil.PlaySE_NegativeButton();
        BootLoader.SceneBoot(BootLoader.Scenes.OtherSelect);
    }

    public void OnPressTransmission()
    {
        SoundUtil.PlaySE_PositiveButton();
        OtherInputCodeServerControl.TransmissionSerialCode();
    }
}
