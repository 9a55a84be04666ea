/*
 * Tags a GameObject with a GameConstants.DayNight value set in the Inspector.
 */
using UnityEngine;

public class TimeTag : MonoBehaviour
{
	
	public GameConstants.DayNight Time;
	
}
