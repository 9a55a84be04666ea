/// <summary>
/// A gamepad's layout: how many axes and buttons GIC_Controller reads.
/// </summary>
[System.Serializable]
public struct ControllerInfo
{
    public int NumAxis;
    public int NumButtons;
}
