/*
 * Shows one multiplayer player's loading progress as a name plus a row of three status images.
 * Setup binds the row to a PhotonPlayer and makes it visible. Refresh, called repeatedly, finds
 * that player in PhotonNetwork.playerList, reads the state stored in its "LR" custom property and
 * redraws the images. The blinking states rely on _refreshCount, so the blink rate follows how
 * often Refresh is called.
 */
using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreenElementHandler : MonoBehaviour
{
    /// <summary>
    /// Counts Refresh calls made in the Loading or Disconnected state; its parity picks the
    /// blinking sprite.
    /// </summary>
    private int _refreshCount;
    private PhotonPlayer _photonPlayer;

    public Text NameText;
    public Image StatusImage1;
    public Image StatusImage2;
    public Image StatusImage3;
    
    public Image PlayerBgImage;
    public Color PlayerNameTextColor;
    public CanvasGroup CanvasGroupInstance;
    public Sprite LoadingSpriteRed;
    public Sprite LoadingSpriteBlack;
    public Sprite LoadingSpriteGreen;
    public Sprite LoadingSpriteOrange;
    
    public Sprite OwnPlayerNameBgSprite;
    public Sprite DefaultPlayerNameBgSprite;
    
    public LoadingScreenUI.MultiplayerLoadingState State;

    void Awake()
    {
        NameText.CheckReferenceSet(this);
        StatusImage1.CheckReferenceSet(this);
        StatusImage2.CheckReferenceSet(this);
        StatusImage3.CheckReferenceSet(this);
        CanvasGroupInstance.CheckReferenceSet(this);
        LoadingSpriteRed.CheckReferenceSet(this);
        LoadingSpriteBlack.CheckReferenceSet(this);
        LoadingSpriteGreen.CheckReferenceSet(this);
        LoadingSpriteOrange.CheckReferenceSet(this);
        
        // The row stays invisible until Setup assigns a player.
        CanvasGroupInstance.alpha = 0;
    }

    public void Setup(PhotonPlayer photonPlayer)
    {
        _photonPlayer = photonPlayer;
        // The local player's row swaps the colours: a highlight-coloured name with a white
        // outline, while other players get white text with a highlight-coloured outline.
        var isOwnPlayer = PhotonNetwork.player == photonPlayer;
        NameText.color = isOwnPlayer ? PlayerNameTextColor : Color.white;
        PlayerBgImage.sprite = isOwnPlayer ? OwnPlayerNameBgSprite : DefaultPlayerNameBgSprite;
        NameText.GetComponent<Outline>().effectColor = isOwnPlayer ? Color.white : PlayerNameTextColor;
        CanvasGroupInstance.alpha = 1f;
    }

    public void Refresh()
    {
        var playerRefreshed = false;
        foreach (var playerInfo in PhotonNetwork.playerList)
        {
            if (playerInfo == _photonPlayer)
            {
                NameText.text = playerInfo.NickName;
                
                // Without the property, State keeps its previous value, which starts as whatever
                // the inspector set.
                if (playerInfo.AllProperties.ContainsKey("LR"))
                {
                    State = (LoadingScreenUI.MultiplayerLoadingState) playerInfo.AllProperties["LR"];
                }

                switch (State)
                {
                    case LoadingScreenUI.MultiplayerLoadingState.Loading:
                        // Only the first image blinks: the first call makes the count 1 and shows
                        // red, the second makes it 2 and shows black, and so on.
                        _refreshCount++;
                        StatusImage1.sprite = _refreshCount % 2 == 0 ? LoadingSpriteBlack : LoadingSpriteRed;
                        StatusImage2.sprite = LoadingSpriteBlack;
                        StatusImage3.sprite = LoadingSpriteBlack;
                        break;
                    case LoadingScreenUI.MultiplayerLoadingState.Loaded:
                        StatusImage1.sprite = LoadingSpriteRed;
                        StatusImage2.sprite = LoadingSpriteBlack;
                        StatusImage3.sprite = LoadingSpriteBlack;
                        break;
                    case LoadingScreenUI.MultiplayerLoadingState.Activated:
                        StatusImage1.sprite = LoadingSpriteRed;
                        StatusImage2.sprite = LoadingSpriteOrange;
                        StatusImage3.sprite = LoadingSpriteBlack;
                        break;
                    case LoadingScreenUI.MultiplayerLoadingState.Spawned:
                        StatusImage1.sprite = LoadingSpriteBlack;
                        StatusImage2.sprite = LoadingSpriteBlack;
                        StatusImage3.sprite = LoadingSpriteGreen;
                        break;
                    case LoadingScreenUI.MultiplayerLoadingState.Disconnected:
                        // All three images blink together and the name gets a DC suffix.
                        _refreshCount++;
                        NameText.text = _photonPlayer.NickName + " - DC";
                        var sprite = _refreshCount % 2 == 0 ? LoadingSpriteBlack : LoadingSpriteRed;
                        StatusImage1.sprite = sprite;
                        StatusImage2.sprite = sprite;
                        StatusImage3.sprite = sprite;
                        break;
                    // Any other state sets only the first image and leaves the other two as they
                    // were.
                    default:
                        StatusImage1.sprite = LoadingSpriteRed;
                        break;
                }
                
                playerRefreshed = true;
                break;
            }
        }

        // A player no longer in the list is marked Disconnected here, but the images and name are
        // not redrawn in this call.
        if (!playerRefreshed)
        {
            State = LoadingScreenUI.MultiplayerLoadingState.Disconnected;
        }
    }
}
