/*
 * Holds the lap-index and lap-time texts of one hot-laps result row, which EndOfGameUI fills and
 * reveals.
 */
using FSG.Util;
using UnityEngine;
using UnityEngine.UI;

public class HotLapsResultElement : MonoBehaviour
{
    public Text LapIndexText;
    public Text LapTimeText;

    void Awake()
    {
        this.CheckReferenceSet(LapIndexText);
        this.CheckReferenceSet(LapTimeText);
    }
}
