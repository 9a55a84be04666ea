/*
 * Assigns the attached Image one randomly chosen sprite from Decals on wake.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof( Image ) )]
public class SetRandomTexture : MonoBehaviour
{
	public Sprite[] Decals;

	Image _imageComponent;
	
	void Awake()
	{
		_imageComponent = GetComponent<Image>();
		_imageComponent.sprite = Decals[Random.Range( 0, Decals.Length )];
	}
}
