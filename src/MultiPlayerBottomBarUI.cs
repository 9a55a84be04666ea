/*
 * Holds the bottom-bar elements keyed by action and turns the bar's background button on or off.
 */
using System.Collections.Generic;

public class MultiPlayerBottomBarUI : UIScreen
{
    public Dictionary<MultiPlayerBarElement.MultiPlayerBarAction, MultiPlayerBarElement> BarElements = new Dictionary<MultiPlayerBarElement.MultiPlayerBarAction, MultiPlayerBarElement>();
    
	public MultiPlayerBarElement.MultiPlayerBarAction CurrentState
    {
        set
        {
            // Setting the state switches on the matching element's toggle; an action missing from
            // BarElements makes the indexer throw KeyNotFoundException.
            BarElements[value].ToggleButton.isOn = true;
        }
    }

    public void Show(bool state)
    {
        if (IsShowing == state)
        {
            return;
        }
        
        IsShowing = state;
        MainBackgroundButton.gameObject.SetActive(state);
    }
}
