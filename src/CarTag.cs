/*
 * Unity component holding a car type value, set per object in the inspector.
 */
using UnityEngine;

public class CarTag : MonoBehaviour
{
	public GameConstants.CarTypes Car;
}
