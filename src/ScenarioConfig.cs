/// <summary>
/// Holds constant tuning values for scenario playback: text speeds, skip wait, default next scene,
/// default player name and color tag, scale ranges with their times, and a BGM fade-out time.
/// </summary>
public class ScenarioConfig
{
    public const float TEXT_SPEED_DEFAULT = 0.1f;
    public const float TEXT_SPEED_DEFAULT_PERIOD = 0.01f;
    public const float SKIP_WAIT = 1.0f;

    public const string DEFAULT_NEXT_SCENE = "WorldMap";
    public const string DEFAULT_PLAYER_NAME = "プレイヤーガード";
    public const string DEFAULT_PLAYER_COLOR = "[4169F1]";
    /// <summary>
    /// Each MIN/MAX pair spans 1.0 to 1.01, one percent, paired with a TIME of 0.5.
    /// </summary>
    public const float ACTIVE_SCALE_MIN = 1.0f;
    public const float ACTIVE_SCALE_MAX = 1.01f;
    public const float ACTIVE_SCALE_TIME = 0.5f;
    public const float ACTIVE_WINDOW_SCALE_MIN = 1.0f;
    public const float ACTIVE_WINDOW_SCALE_MAX = 1.01f;
    public const float ACTIVE_WINDOW_SCALE_TIME = 0.5f;

    public const float PRE_BGM_FADEOUT_TIME = 0.5f;
}
