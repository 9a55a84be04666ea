/// <summary>
/// Wrapper of the Control Freak 2 touch controls: whether the driving controls are shown and
/// which steering scheme (arrows, wheel, tilt) they use.
/// </summary>
public class CF2FSGManager : FSGSingleton<CF2FSGManager>
{
    /// <summary>Off until a race car takes the controls.</summary>
    public bool ControlsDisabled { get; private set; } = true;

    public GameConstants.ControlMode ControlMode { get; set; }

    public void DisableAllControls(bool state)
    {
        ControlsDisabled = state;
    }
}
