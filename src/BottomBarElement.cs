/// <summary>
/// Bar toggle that, at Start, registers itself with the scrollable main menu under its
/// ScrollableMenuInstance and, when switched on, asks that menu to show that entry.
/// </summary>
public class BottomBarElement : BarElementBase
{
    public GameConstants.ScrollableMenu ScrollableMenuInstance;


    protected override void SetDefaultState()
    {
        base.SetDefaultState();
        FSGSingleton<UIManager>.Instance.ScrollableMainMenuInstance.BottomBarElements.Add(this.ScrollableMenuInstance, this);
    }

    protected override void HandleOnState()
    {
        base.HandleOnState();

        FSGSingleton<UIManager>.Instance.ScrollableMainMenuInstance.SetScrollableMenu(this.ScrollableMenuInstance, true);
    }
}
