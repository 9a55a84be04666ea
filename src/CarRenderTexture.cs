using System;
using UnityEngine;

/// <summary>
/// The 3-D menu car shown through a render texture: which car type wears which driver's livery,
/// whether it is shown, and the angle it turns to on each screen. Nothing is drawn here.
/// </summary>
public class CarRenderTexture : FSGSingleton<CarRenderTexture>
{
    [Serializable]
    public class ScreenAngle
    {
        public UIManager.UIScreen Screen;
        public float Angle;
    }

    /// <summary>Turntable angle per screen; screens not listed use DefaultAngle.</summary>
    public ScreenAngle[] ScreenAngles = new ScreenAngle[0];
    public float DefaultAngle;

    public GameConstants.Driver CurrentDriver { get; private set; }
    public GameConstants.CarTypes CurrentCarType { get; private set; }
    /// <summary>The livery, from Resources "DriverData/&lt;Car&gt;/&lt;First_Last&gt;".</summary>
    public Texture CurrentTexture { get; private set; }
    public bool IsShowing { get; private set; }
    public float CurrentAngle { get; private set; }

    public void SetCarTexture(GameConstants.Driver driver, GameConstants.CarTypes carType)
    {
        CurrentDriver = driver;
        CurrentCarType = carType;
        CurrentTexture = GameConstants.GetDriverResource(driver, carType);
    }

    public void Show(bool state)
    {
        IsShowing = state;
    }

    public void SetCarRotationForScreen(UIManager.UIScreen screen)
    {
        CurrentAngle = DefaultAngle;
        foreach (ScreenAngle screenAngle in ScreenAngles)
        {
            if (screenAngle.Screen == screen)
            {
                CurrentAngle = screenAngle.Angle;
            }
        }
    }
}
