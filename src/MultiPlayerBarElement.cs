/*
 * Multiplayer bar toggle that opens the lobby, create race or filter screen chosen by Action. It
 * registers with the multiplayer bottom bar under its Action through SetDefaultState during
 * base.Start. It then follows lobby and room join events so the create and filter entries are
 * enabled only while inside a lobby.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiPlayerBarElement : BarElementBase
{
    public enum MultiPlayerBarAction
    {
        ShowLobby,
        ShowCreate,
        ShowFilters
    }
    public MultiPlayerBarAction Action;
    public Image GlowImageBackground;


    protected override void Start()
    {
        base.Start();
        // These static events outlive this element, so OnDestroy unsubscribes it.
        PhotonManager.OnJoinedRoomEvent += OnPlayerJoinedRoom;
        PhotonManager.OnJoinedLobbyEvent += OnPlayerJoinedLobby;
        RefreshState();
    }

    private void OnDestroy()
    {
        PhotonManager.OnJoinedRoomEvent -= OnPlayerJoinedRoom;
        PhotonManager.OnJoinedLobbyEvent -= OnPlayerJoinedLobby;
    }

    protected override void SetDefaultState()
    {
        base.SetDefaultState();
        FSGSingleton<UIManager>.Instance.MultiPlayerBottomBarUIInstance.BarElements.Add(this.Action, this);
    }

    protected override void HandleOnState()
    {
        base.HandleOnState();
        switch (Action)
        {
            case MultiPlayerBarAction.ShowLobby:
                FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.MultiPlayerLobby);
                break;
            case MultiPlayerBarAction.ShowCreate:
                FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.MultiPlayerCreateRace);
                break;
            case MultiPlayerBarAction.ShowFilters:
                FSGSingleton<UIManager>.Instance.ShowUI(UIManager.UIScreen.MultiPlayerFilter);
                break;
        }
        // The glow background moves to this toggle after the screen is shown, marking it as the
        // current entry.
        GlowImageBackground.transform.position = ToggleButton.transform.position;
    }

    /// <summary>
    /// The lobby entry is always interactable, while create and filters follow
    /// PhotonNetwork.insideLobby; UpdateVisualsOnToggle runs afterwards so the text style matches
    /// the new interactable state.
    /// </summary>
    public void RefreshState()
    {
        switch (Action)
        {
            case MultiPlayerBarAction.ShowLobby:
                ToggleButton.interactable = true;
                break;
            case MultiPlayerBarAction.ShowCreate:
                ToggleButton.interactable = PhotonNetwork.insideLobby;
                break;
            case MultiPlayerBarAction.ShowFilters:
                ToggleButton.interactable = PhotonNetwork.insideLobby;
                break;
        }
        UpdateVisualsOnToggle();
    }

    /// <summary>
    /// Both events only re-check the lobby state; the room passed in is not used.
    /// </summary>
    private void OnPlayerJoinedRoom(FSGRaceRoom room)
    {
        this.RefreshState();
    }

    private void OnPlayerJoinedLobby()
    {
        this.RefreshState();
    }
}
