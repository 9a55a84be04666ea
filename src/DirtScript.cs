/*
 * Dirties a car over time and on particle hits, storing three clamped channel values and writing
 * them to every material in the car's material list. Start takes the materials from an AIAPI on
 * the same object, or otherwise from the PlayerAPI singleton. Only in the PlayerAPI case does it
 * fill a pool of 100 on-screen splats and show them. Each particle hit is mapped into the
 * collider's bounds to pick a car channel and a screen anchor. TryCleanScreen spends a visor use
 * and sweeps splats back into the pool from alternating sides.
 */
using System.Collections.Generic;
using UnityEngine;
using MovementEffects;

public class DirtScript : MonoBehaviour
{
	public Transform DirtPrefab;
	public Collider ColliderComponent;

	/// <summary>
	/// Set from lap count in Awake and decremented with no lower bound by TryCleanScreen, so
	/// callers check CanVisorClean first.
	/// </summary>
	public int RemainingVisorUses { get; private set; }

	List<ParticleCollisionEvent> _collisionEvents;
	List<Material> _materialsOnCar;

	Queue<RectTransform> _dirtPooler = new Queue<RectTransform>();
	List<RectTransform> _dirtOnScreen = new List<RectTransform>();

	/// <summary>
	/// Running red, green and blue amounts for the car materials, each kept within 0..1.
	/// </summary>
	private Vector3 _dirtOnScreenValues = Vector3.zero;

	float _elapsedDirtyingTime;
	float _dirtyStepTime;
	bool _shouldHandleUISplats = true;

	const float DURATION_TO_CLEAN_DIRT = 0.2f;
	const float TIME_PER_DIRT_CLEAN_STEP = 0.01f;
	
	const int AMOUNT_TO_POOL = 100;

	/// <summary>
	/// 60 / 25 gives a 2.4-second step; about 25 blue steps of 0.04 reach 1.0, and the clamp caps
	/// any extra step.
	/// </summary>
	const float TIME_TO_DIRT_COMPLETELY = 60f;
	const int STEPS_TO_DIRTY_OVERALL = 25;

	public bool CanVisorClean => RemainingVisorUses > 0;
	float DIRT_PER_STEP => 0.04f;

	void Awake()
	{
		FSG.Util.MonobehaviourHelpers.CheckReferenceSet( this, DirtPrefab );
		FSG.Util.MonobehaviourHelpers.CheckReferenceSet( this, ColliderComponent );

		_collisionEvents = new List<ParticleCollisionEvent>();

		// Integer division, so 7 laps with a divisor of 3 gives 2 uses before the minimum is
		// applied.
		int calculatedRemainingUses = FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastLapsCount / GameConstants.NUMBER_LAPS_TO_ADD_TEAR_OFF;
		RemainingVisorUses = Mathf.Max( GameConstants.MIN_NUMBER_OF_TEAR_OFFS, calculatedRemainingUses );
	}

	void Start()
	{
		AIAPI aiComponent = GetComponent<AIAPI>();
		
		if ( aiComponent == null )
		{
			_materialsOnCar = FSGSingleton<PlayerAPI>.Instance.MaterialsOnCar;
			InitPooler();
			_shouldHandleUISplats = true;
		}
		else
		{
			_materialsOnCar = aiComponent.MaterialsOnCar;
			_shouldHandleUISplats = false;
		}
		
		_dirtyStepTime = TIME_TO_DIRT_COMPLETELY / STEPS_TO_DIRTY_OVERALL;
		Timing.RunCoroutine( DirtyCarOverTime() );
	}

	IEnumerator<float> DirtyCarOverTime()
	{
		while ( _elapsedDirtyingTime < TIME_TO_DIRT_COMPLETELY )
		{
			SetDirtTextureValues( 0f, 0f, DIRT_PER_STEP );
		
			yield return Timing.WaitForSeconds( _dirtyStepTime );
			_elapsedDirtyingTime += _dirtyStepTime;
		}
	}

	/// <summary>
	/// Assumes the colliding object carries a ParticleSystem; the event list is reused across
	/// calls.
	/// </summary>
	public void OnParticleCollision( GameObject other )
	{
		ParticleSystem particleSystemToCheck = other.GetComponent<ParticleSystem>();
		particleSystemToCheck.GetCollisionEvents( gameObject, _collisionEvents );

		foreach ( ParticleCollisionEvent e in _collisionEvents )
		{
			DrawDecal( e.intersection, e.normal );
		}
	}

	public int TryCleanScreen()
	{
		// The new count's parity picks the side: 3 uses becomes 2 and sweeps from the left (start
		// 0); the next use leaves 1 and sweeps from the right.
		RemainingVisorUses--;
		Timing.RunCoroutine( ClearScreenFromSide( RemainingVisorUses % 2 == 0 ? 0 : 1 ) );

		return RemainingVisorUses;
	}

	private void DrawDecal( Vector3 location, Vector3 normal )
	{
		// Works out to the world-space hit point itself.
		Vector3 collisionPoint = transform.position + new Vector3( location.x - transform.position.x, location.y - transform.position.y, location.z - transform.position.z );

		Bounds bounds = ColliderComponent.bounds;
		Vector3 lerpedNormal = Vector3.zero;
		// InverseLerp clamps to 0..1; y is inverted, so with bounds 0..2 a hit at 1.5 gives 0.25,
		// placing higher hits lower on screen.
		lerpedNormal.x = Mathf.InverseLerp( bounds.min.x, bounds.max.x, collisionPoint.x );
		lerpedNormal.y = Mathf.InverseLerp( bounds.max.y, bounds.min.y, collisionPoint.y );


		// Hits at or past a side clamp to exactly 0 or 1 and are nudged inward by up to 0.15.
		if ( lerpedNormal.x == 0f )
		{
			lerpedNormal.x += Random.Range( 0f, 0.15f );
		}

		if ( lerpedNormal.x == 1f )
		{
			lerpedNormal.x -= Random.Range( 0f, 0.15f );
		}
		
		HandleOnMaterialDirt( lerpedNormal );
		
		if ( !_shouldHandleUISplats )
		{
			return;
		}
		
		// With the pool empty, new splats are skipped until a clean returns some, but the car
		// channel above still changes.
		if ( _dirtPooler.Count <= 0 )
		{
			return;
		}
		
		HandleOnScreenDirt( lerpedNormal );
	}

	void HandleOnMaterialDirt( Vector3 lerpedNorm )
	{
		// Left half of the bounds feeds red, right half feeds green.
		if ( lerpedNorm.x <= 0.5 )
		{
			SetDirtTextureValues( DIRT_PER_STEP );
		}
		else if ( lerpedNorm.x > 0.5 )
		{
			SetDirtTextureValues( 0f, DIRT_PER_STEP );
		}
	}

	void HandleOnScreenDirt( Vector3 screenPosition )
	{
		// Anchors at normalized canvas coordinates with zero offset, so the splat sits exactly on
		// the hit position.
		RectTransform rectTrans = _dirtPooler.Dequeue();
		rectTrans.anchorMin = screenPosition;
		rectTrans.anchorMax = screenPosition;
		rectTrans.anchoredPosition = Vector2.zero;
		rectTrans.gameObject.SetActive( true );
		_dirtOnScreen.Add( rectTrans );

		FSGSingleton<UIManager>.Instance.DirtOnScreenCanvas.sortingOrder = -101;
		FSGSingleton<UIManager>.Instance.DirtOnScreenCanvas.overrideSorting = true;
	}
	
	/// <summary>
	/// A zero argument leaves its channel and materials untouched; each nonzero one is added,
	/// clamped and pushed to every material.
	/// </summary>
	void SetDirtTextureValues( float red = 0f, float green = 0f, float blue = 0f )
	{
		if ( red != 0f )
		{
			_dirtOnScreenValues.x += red;
			_dirtOnScreenValues.x = Mathf.Clamp01( _dirtOnScreenValues.x );

			foreach ( Material mat in _materialsOnCar )
			{
				mat.SetFloat( "_redValue", _dirtOnScreenValues.x );
			}
		}

		if ( green != 0f )
		{
			_dirtOnScreenValues.y += green;
			_dirtOnScreenValues.y = Mathf.Clamp01( _dirtOnScreenValues.y );

			foreach ( Material mat in _materialsOnCar )
			{
				mat.SetFloat( "_greenValue", _dirtOnScreenValues.y );
			}
		}

		if ( blue != 0f )
		{
			_dirtOnScreenValues.z += blue;
			_dirtOnScreenValues.z = Mathf.Clamp01( _dirtOnScreenValues.z );

			foreach ( Material mat in _materialsOnCar )
			{
				mat.SetFloat( "_blueValue", _dirtOnScreenValues.z );
			}
		}
	}
	
	/// <summary>
	/// Moves a threshold 0.05 per step for 20 steps, about 0.2 seconds. The clamp makes it land
	/// exactly on endValue so the loop ends. Each step pools every splat the threshold has passed.
	/// </summary>
	IEnumerator<float> ClearScreenFromSide( float startValue )
	{
		float endValue = 1f - startValue; // if 1, clear from right
		float currValue = startValue; // 0 ==> 1 so left to right, 1 ==> 0 = right to left
		bool clearFromRight = startValue > endValue;

		List<RectTransform> itemsToClear = new List<RectTransform>();
		float step = ( endValue - startValue ) / 20f;
		while ( currValue != endValue )
		{
			currValue += step;
			currValue = Mathf.Clamp( currValue, 0f, 1f );

			itemsToClear.Clear();
			foreach ( RectTransform rectTrans in _dirtOnScreen )
			{
				// The && pairs bind before ||: from the right it clears anchors at or right of the
				// threshold, otherwise at or left of it.
				if ( clearFromRight && rectTrans.anchorMin.x >= currValue || !clearFromRight && rectTrans.anchorMin.x <= currValue )
				{
					_dirtPooler.Enqueue( rectTrans );
					rectTrans.gameObject.SetActive( false );
					itemsToClear.Add( rectTrans );
				}
			}

			// Removed after the foreach, since changing the list while enumerating it throws.
			for ( int i = 0; i < itemsToClear.Count; i++ )
			{
				_dirtOnScreen.Remove( itemsToClear[i] );
			}

			yield return Timing.WaitForSeconds( TIME_PER_DIRT_CLEAN_STEP );
		}
	}

	/// <summary>
	/// Creates every splat up front under the dirt canvas, hidden and queued for reuse.
	/// </summary>
	void InitPooler()
	{
		for ( int i = 0; i < AMOUNT_TO_POOL; i++ )
		{
			RectTransform rectTrans = Instantiate( DirtPrefab, Vector3.zero, Quaternion.identity, FSGSingleton<UIManager>.Instance.DirtOnScreenCanvas.transform ) as RectTransform;
			
			rectTrans.anchorMin = Vector2.zero;
			rectTrans.anchorMax = Vector2.zero;
			rectTrans.anchoredPosition = Vector2.zero;
			rectTrans.gameObject.SetActive( false );
			_dirtPooler.Enqueue( rectTrans );
		}
	}
}
