/*
 * Tags a GameObject with a GameConstants.Tracks value set in the Inspector.
 */
using UnityEngine;

public class TrackTag : MonoBehaviour
{
	
	public GameConstants.Tracks Track;
	
}
