/*
 * Holds a camera mount above its hierarchy root: Start caches the starting local offset and both
 * transforms, and Update repositions the mount each frame.
 */
using UnityEngine;

public class IRDSCameraPosition : MonoBehaviour
{

	public float height;
	public float heightDamping;
	public float rotationDamping;
	public float distance;
	public float sidesDamping;
	public Vector3 distanceSides = Vector3.zero;
	public bool getRotationFromWaypoints;
	
	public float Height
	{
		get {return height;}
		set {height = value;}
	}
	
	
	public float HeightDamping
	{
		get {return heightDamping;}
		set {heightDamping = value;}
	}
	
	public float RotationDamping
	{
		get {return rotationDamping;}
		set {rotationDamping = value;}
	}

	public float Distance
	{
		get {return distance;}
		set {distance = value;}
	}
	
	public int fieldOfView = 50;
public int minFieldOfView = 55;
public int maxFieldOfView = 72;
	
public float fieldOfViewChangeSpeedMultiplier = 1;

Vector3 originalPos;
Transform rootTransform;
Transform myTransform;

void Start ()
{
	
	// Only the y of this offset is used later, so any starting x or z offset is dropped once
	// Update runs.
	originalPos = transform.localPosition;
	
	rootTransform = transform.root;
	myTransform = transform;
}
void Update () 
{
	
	// With distance at zero, the object keeps whatever position its parent gives it.
	if(distance != 0)
	{	
		myTransform.position = new Vector3(rootTransform.position.x, rootTransform.position.y + originalPos.y, rootTransform.position.z);
	}
}

}
