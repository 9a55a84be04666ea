/*
 * Applies a day, sunset or night look to the loaded track once, at startup, and then destroys its
 * own GameObject. Start pins every reflection probe to its current baked texture, reads the last
 * played mode from player preferences and calls SwapDayNightMode. That method first enables the
 * matching objects and skybox, puts per-mode material copies on scene renderers, and sets the skid
 * mark material and dirt colour. For modes other than day it then loads replacement lightmaps and
 * probe textures from Resources.
 */
using System.Collections.Generic;
using UnityEngine;
using EVP;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class TrackPostProcessor : MonoBehaviour 
{
	public DayNightData[] Data;
	public MaterialChangeData[] MaterialData;

	[Header("Tire skid mark data")]
	public Material DaySkidMaterial;
	public Material SunsetSkidMaterial;
	public Material NightSkidMaterial; 
	public TireMarksRenderer TireMarksRenderer;

	[Header("Dirt VFX data")]
	public Color DayVFXColor = new Color(0.65098041296005249f, 0.48627451062202454f, 0.36078432202339172f, 0.5f);
	public Color SunsetVFXColor = new Color(0.65098041296005249f, 0.48627451062202454f, 0.36078432202339172f, 0.5f);
	public Color NightVFXColor = new Color(0.65098041296005249f, 0.48627451062202454f, 0.36078432202339172f, 0.5f);
	public TireParticleEmitter TireParticleEmitter;

	/// <summary>
	/// Filled in Start. The load and assign loops in SwapDayNightMode use the same indices into
	/// this array.
	/// </summary>
	private ReflectionProbe[] _allReflectionProbes;
	
	void Start()
	{
		_allReflectionProbes = FindObjectsOfType<ReflectionProbe>();

		foreach (var reflectionProbe in _allReflectionProbes)
		{
			// Custom mode makes the probe use customBakedTexture. Seeding it with the current
			// baked texture keeps day unchanged and lets other modes swap the texture by
			// assignment alone.
			reflectionProbe.mode = ReflectionProbeMode.Custom;
			reflectionProbe.customBakedTexture = reflectionProbe.bakedTexture; 
		}

		SwapDayNightMode(FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Tracks.LastPlayedTrackDayNight);

		Resources.UnloadUnusedAssets();
		// The component's work is a one-shot per scene load, so its object is removed once
		// finished.
		Destroy(gameObject);
	}

	private void SwapDayNightMode(GameConstants.DayNight dayMode)
	{
		SetDayNightObjects(dayMode);

		if (dayMode == GameConstants.DayNight.Day)
		{
			//Day lightmap are already there
			return;
		}

		LightmapData[] lightmapDataArray = LightmapSettings.lightmaps;
		// With an active scene named TrackA and Night mode this gives "TrackA" + "Night" =
		// "TrackANight". A lightmap texture named L is then loaded from "Lightmaps/TrackANight/L".
		string trackName = string.Format("{0}{1}", SceneManager.GetActiveScene().name, dayMode);
		LightmapData[] newLightmapDataArray = new LightmapData[lightmapDataArray.Length];
		for (int i = 0; i < lightmapDataArray.Length; i++)
		{
			// The new array has the same length and order as the current lightmaps, so the
			// lightmap indices stored on renderers stay valid. A resource that is not found loads
			// as null.
			newLightmapDataArray[i] = new LightmapData();

			if (lightmapDataArray[i].lightmapColor != null)
			{
				newLightmapDataArray[i].lightmapColor = Resources.Load(string.Format("Lightmaps/{0}/{1}", trackName, lightmapDataArray[i].lightmapColor.name)) as Texture2D;
			}

			if (lightmapDataArray[i].lightmapDir != null)
			{
				newLightmapDataArray[i].lightmapDir = Resources.Load(string.Format("Lightmaps/{0}/{1}", trackName, lightmapDataArray[i].lightmapDir.name)) as Texture2D; 
			}
		}

		Texture[] newReflectionProbTextures = new Texture[_allReflectionProbes.Length];
		for(int i = 0; i < _allReflectionProbes.Length; i++)
		{
			// Probe textures are loaded from the same folder as the lightmaps; all loads finish
			// before the lightmaps or probes are assigned. A probe without a baked texture (realtime
			// or unbaked) keeps none.
			if (_allReflectionProbes[i].bakedTexture == null)
			{
				continue;
			}
			newReflectionProbTextures[i] = Resources.Load(string.Format("Lightmaps/{0}/{1}", trackName, _allReflectionProbes[i].bakedTexture.name)) as Texture; 
		}

		// The whole array is replaced in one assignment, after all loads are done.
		LightmapSettings.lightmaps = newLightmapDataArray;

		for(int i = 0; i < _allReflectionProbes.Length; i++)
		{
			_allReflectionProbes[i].customBakedTexture = newReflectionProbTextures[i];
		}
	}

	private void SetDayNightObjects(GameConstants.DayNight dayMode)
	{
		SetSkyboxAndTrackData(dayMode);

		// Each entry's three textures all map to that entry's copy. A renderer is matched
		// whichever mode's texture its material currently shows, and for a texture shared by
		// several entries the first entry wins.
		Dictionary<Texture, Material> materialCopyDict = new Dictionary<Texture, Material>();
		foreach (MaterialChangeData matChangeData in MaterialData)
		{
			// The copy is edited, so the original material asset keeps its texture.
			Material sceneMaterialCopy = new Material(matChangeData.Material);
			sceneMaterialCopy.name = string.Format("{0} {1}", matChangeData.Material.name, dayMode);

			SwapTexture(dayMode, matChangeData, sceneMaterialCopy);
			AddToMatsDictionary(materialCopyDict, matChangeData, sceneMaterialCopy);
		}

		ApplyToRenderersInScene(materialCopyDict);

		ReplaceTireMarksRendererMaterial(dayMode);
		ReplaceVFXDirtColor(dayMode);
	}

	private void SetSkyboxAndTrackData(GameConstants.DayNight dayMode)
	{
		DayNightData dayNightData = null;
		// Every entry's objects are switched off before the chosen entry's objects are switched
		// on, so an object listed under several modes ends active if the chosen mode lists it. One
		// entry must exist for each mode that can be selected, and if several match, the last one
		// is used.
		foreach (DayNightData data in Data)
		{
			foreach (GameObject obj in data.ObjectsToEnable)
			{
				obj.SetActive(false);
			}

			if (data.DayNight == dayMode)
			{
				dayNightData = data;
			}
		}

		RenderSettings.skybox = dayNightData.Skybox;

		foreach (GameObject obj in dayNightData.ObjectsToEnable)
		{
			obj.SetActive(true);
		}
	}

	private void SwapTexture(GameConstants.DayNight dayMode, MaterialChangeData materialData, Material sceneMaterialCopy)
	{
		if (dayMode == GameConstants.DayNight.Day)
		{
			sceneMaterialCopy.mainTexture = materialData.Textures.DayTexture;
		}
		else if (dayMode == GameConstants.DayNight.SunSet)
		{
			sceneMaterialCopy.mainTexture = materialData.Textures.SunsetTexture;
		}
		else if (dayMode == GameConstants.DayNight.Night)
		{
			sceneMaterialCopy.mainTexture = materialData.Textures.NightTexture;
		}
	}

	private void AddToMatsDictionary(Dictionary<Texture, Material> materialCopyDict, MaterialChangeData materialData, Material sceneMaterialCopy)
	{
		if (!materialCopyDict.ContainsKey(materialData.Textures.DayTexture))
		{
			materialCopyDict.Add(materialData.Textures.DayTexture, sceneMaterialCopy);
		}

		if (!materialCopyDict.ContainsKey(materialData.Textures.SunsetTexture))
		{
			materialCopyDict.Add(materialData.Textures.SunsetTexture, sceneMaterialCopy);
		}

		if (!materialCopyDict.ContainsKey(materialData.Textures.NightTexture))
		{
			materialCopyDict.Add(materialData.Textures.NightTexture, sceneMaterialCopy);
		}
	}
	
	private static void ApplyToRenderersInScene(Dictionary<Texture, Material> materialCopyDict)
	{
		Renderer[] renderers = FindObjectsOfType<Renderer>();

		List<Material> meshMaterialsList = new List<Material>();
		bool materialChanged = false;

		foreach (var renderer in renderers)
		{
			materialChanged = false;
			meshMaterialsList.Clear();

			// Slot i in the list mirrors material slot i on the renderer; unmatched slots keep
			// their current material.
			for (int i = 0; i < renderer.materials.Length; i++)
			{
				meshMaterialsList.Add(renderer.materials[i]);

				Texture originalTexture = renderer.materials[i].mainTexture;
				// Materials are matched by their main texture only, and materials without one are
				// left alone.
				if (originalTexture != null && materialCopyDict.ContainsKey(originalTexture))
				{
					meshMaterialsList[i] = materialCopyDict[originalTexture];
					materialChanged = true;
				}
			}

			if (materialChanged)
			{
				// The property hands back an array, so the renderer only changes when a full array
				// is assigned back. Renderers with no match are not reassigned.
				renderer.materials = meshMaterialsList.ToArray();
			}
		}
	}

	private void ReplaceTireMarksRendererMaterial(GameConstants.DayNight dayMode)
	{
		if (TireMarksRenderer != null)
		{
			// A mode outside the three cases leaves the current material, and a missing renderer
			// skips the step entirely.
			switch (dayMode)
			{
				case GameConstants.DayNight.Day:
					TireMarksRenderer.material = DaySkidMaterial;
					break;
				case GameConstants.DayNight.SunSet:
					TireMarksRenderer.material = SunsetSkidMaterial;
					break;
				case GameConstants.DayNight.Night:
					TireMarksRenderer.material = NightSkidMaterial;
					break;
				default:
					break;
			}
		}
	}

	private void ReplaceVFXDirtColor(GameConstants.DayNight dayMode)
	{
		if (TireParticleEmitter != null)
		{
			// Only Color1 is changed; a mode outside the three cases keeps the emitter's current
			// colour.
			switch (dayMode)
			{
				case GameConstants.DayNight.Day:
					TireParticleEmitter.Color1 = DayVFXColor;
					break;
				case GameConstants.DayNight.SunSet:
					TireParticleEmitter.Color1 = SunsetVFXColor;
					break;
				case GameConstants.DayNight.Night:
					TireParticleEmitter.Color1 = NightVFXColor;
					break;
				default:
					break;
			}
		}
	}

	[System.Serializable]
	public class DayNightData
	{
		public GameConstants.DayNight DayNight;
		public GameObject[] ObjectsToEnable;
		public Material Skybox;
	}

	[System.Serializable]
	public class MaterialChangeData
	{
		public Material Material;
		public DayChangeTexture Textures;
		
		[System.Serializable]
		public class DayChangeTexture
		{
			public Texture DayTexture;
			public Texture SunsetTexture;
			public Texture NightTexture;
		}
	}
}
