/*
 * Fills one single-player result row with a background sprite, finishing position, driver name and
 * best lap time, then makes the row visible.
 */
using FSG.Util;
using UnityEngine;
using UnityEngine.UI;
public class SinglePlayerResultElement : MonoBehaviour
{
    public Image BgImage;
    public Text DriverNameText;
    public Text BestLapTimeText;
    public Text FinishPositionText;

    void Awake()
    {
        this.CheckReferenceSet(BgImage);
        this.CheckReferenceSet(DriverNameText);
        this.CheckReferenceSet(BestLapTimeText);
        this.CheckReferenceSet(FinishPositionText);
    }

    public void SetValues(Sprite sprite, int finishPosition, string driverName, float bestLapTime)
    {
        BgImage.sprite = sprite;
        DriverNameText.text = driverName;
        FinishPositionText.text = finishPosition.ToString();
        // A best lap time of zero or less is shown as "DNF" in place of a time.
        BestLapTimeText.text = bestLapTime <= 0 ? "DNF" : RaceHelpers.FormatTime(bestLapTime);

        gameObject.SetActive(true);
    }
}
