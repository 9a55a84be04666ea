/*
 * Tracks one AI car's race position, lap times and body shaders, driven by controller events
 * subscribed in Awake. Position changes are buffered by the handler and applied in LateUpdate,
 * which then flags the in-game UI to refresh. Lap completions store an elapsed time per lap, and
 * GetTimeUntilLap sums those. The shader methods switch every child renderer between dirt and
 * outline shaders.
 */
using UnityEngine;
using System.Collections.Generic;
using FSG.Util;

public class AIAPI : MonoBehaviour
{
	private Shader _fsgDirtShader;
	private Shader _outlineShader;
	private Renderer[] _meshRenderers;
    public IRDSCarControllerAI CarControllerAiInstance;

	private int _currentRacePosition;
	private int _futureRacePosition;
	private bool _shouldChangePlayerPosition = false;
	/// <summary>
	/// Starts true, so SetDirtShader does nothing until SetOutlineShader has switched away.
	/// </summary>
	private bool _isOnDirtShader = true;

	private Dictionary<int, float> _lapTimesDictionary = new Dictionary<int, float>();

	public int RacePosition
	{
		get
		{
			return _currentRacePosition;
		}
	}

	public List<Material> MaterialsOnCar
	{
		get;
		private set;
	}

	void Awake()
	{
		_meshRenderers = MonobehaviourHelpers.CheckChildComponentsExist<Renderer>(this);
        CarControllerAiInstance = MonobehaviourHelpers.CheckComponentExists<IRDSCarControllerAI>(this);
        CarControllerAiInstance.onLapCompletedValue += OnLapComplete;
        CarControllerAiInstance.onPositionChanged += OnPositionChange;

		_fsgDirtShader = Shader.Find("FSG/Dirt");
		_outlineShader = Shader.Find("Outlined/Silhouette Only");
	}

	void LateUpdate()
	{
		// The position from OnPositionChange is committed here, at most once per frame.
		if (_shouldChangePlayerPosition)
		{
			_shouldChangePlayerPosition = false;
			_currentRacePosition = _futureRacePosition;
			FSGSingleton<UIManager>.Instance.InGameScreenUIInstance.PositionVisualsRequireRefresh = true;
		}
	}

	public void SetDirtShader()
	{
		if (_isOnDirtShader)
		{
			return;
		}

		_isOnDirtShader = true;
		foreach (Renderer meshRenderer in _meshRenderers)
		{
			meshRenderer.material.shader = _fsgDirtShader;
		}

	}

	public void SetOutlineShader()
	{
		if (!_isOnDirtShader)
		{
			return;
		}

		// Outline is applied only for cameras other than ExteriorFar and ExteriorNear; otherwise
		// the flag stays true.
		if(FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.CameraLocation != GameConstants.CarCameraTypes.ExteriorFar)
		{
			if (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Cars.CameraLocation != GameConstants.CarCameraTypes.ExteriorNear)
			{
				_isOnDirtShader = false;
				foreach (Renderer meshRenderer in _meshRenderers)
				{
					meshRenderer.material.shader = _outlineShader;
				}
			}
		}
	}

	public float GetTimeUntilLap(int lap)
	{
		float timeToReturn = 0;


		// Keys start at 1, so a lap of 0 or less returns 0; a lap with no stored time throws.
		for (int i = 1; i <= lap; i++)
		{
			timeToReturn += _lapTimesDictionary[i];
		}
		return timeToReturn;	
	}

	public void SetTexturesTo(Texture texture)
	{
		MaterialsOnCar = new List<Material>();
		// One copy of the first renderer's material is shared by all renderers.
		Material updatedMaterial = new Material(_meshRenderers[0].material)
		{
			mainTexture = texture,
			name = "CarMaterial"
		};

		foreach (Renderer meshRenderer in _meshRenderers)
		{
			meshRenderer.material = updatedMaterial;
			MaterialsOnCar.Add(meshRenderer.material);
		}
	}

	void OnPositionChange()
	{
		_shouldChangePlayerPosition = true;
		_futureRacePosition = CarControllerAiInstance.racePosition;
	}

	void OnLapComplete(int currentLap)
	{
		EnsureUniqueLapIndex(ref currentLap);

		// A reported lap of 1 with no key 0 stored maps to 0 and is not recorded.
		if (currentLap == 0)
		{
			return;
		}

		_lapTimesDictionary.Add(currentLap, CarControllerAiInstance.GetEllapsedTime());

		if (currentLap == IRDSStatistics.totalLaps)
		{
			return;
		}
		if (FSGSingleton<PlayerAPI>.Instance.RacePosition == 1)
		{
			if (this._currentRacePosition == 2)
			{
				FSGSingleton<UIManager>.Instance.InGameScreenUIInstance.ShouldUpdateLapDeltaTime = false;
			}
		}
	}

	void EnsureUniqueLapIndex(ref int currentLap)
	{
		// Example: a reported lap of 3 becomes key 2, or stays 3 if key 2 already exists.
		currentLap = currentLap - 1;

		if (_lapTimesDictionary.ContainsKey(currentLap))
		{
			currentLap = currentLap + 1;
		}
	}

}
