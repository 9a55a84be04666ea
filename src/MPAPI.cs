/*
 * Prepares a car for a multiplayer race, or strips its networking parts otherwise. In multiplayer
 * it moves the colliders to a dedicated layer, keeps the car alive across scene loads and starts a
 * coroutine. For other players' cars the coroutine waits for the car placer, turns the car into a
 * kinematic, AI-navigated copy positioned by CarSmoothing, and registers it with the race systems.
 * In both cases the coroutine finally returns the car to the active scene, enables dirt and
 * removes this component.
 */
using FSG;
using FSG.Util;
using MovementEffects;
using Photon;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(IRDSCarControllerAI))]
[RequireComponent(typeof(IRDSNavigateTWaypoints))]
[RequireComponent(typeof(IRDSCarControllInput))]
[RequireComponent(typeof(EVP.VehicleController))]
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(DirtScript))]
public class MPAPI : PunBehaviour
{
    // Serialized Public
    public Collider[] WheelColliders;

    public Collider BodyCollider;

    // Private
    private DirtScript _dirtScript;

    private IRDSCarControllerAI _carControllerAiInstance;
    private PhotonView _photonView;
    private CarSmoothing _carSmoothing;
    private const string MP_COLLISION_LAYER = "MultiplayerCarCollision";

    // Unity
    public void Awake()
    {
        this.CheckReferenceSet<Collider>(BodyCollider);
        this.CheckComponentExists<DirtScript>(ref _dirtScript);
        this.CheckComponentExists<PhotonView>(ref _photonView);
        this.CheckComponentExists<CarSmoothing>(ref _carSmoothing);
        this.CheckArrayReferenceSet<Collider>(WheelColliders);
        this.CheckComponentExists<IRDSCarControllerAI>(ref _carControllerAiInstance);

        if (FSGSingleton<PlayerPreferencesManager>.Instance.Prefs.Settings.LastRaceMode ==
            GameConstants.RaceType.MultiPlayer)
        {
            foreach (Collider col in WheelColliders)
            {
                col.gameObject.layer = LayerMask.NameToLayer(MP_COLLISION_LAYER);
            }

            BodyCollider.gameObject.layer = LayerMask.NameToLayer(MP_COLLISION_LAYER);

            // Keeps the car through the scene load until the coroutine moves it back into the
            // active scene.
            DontDestroyOnLoad(gameObject);

            Timing.RunCoroutine(HandleUpdateCheck());
        }
        else
        {
            _dirtScript.enabled = true;

            // Outside multiplayer the networking components are removed; Destroy takes effect at
            // the end of the frame, so the rest of Awake still runs.
            Destroy(_carSmoothing);
            Destroy(_photonView);
            Destroy(this);
        }
    }

    // Private
    private IEnumerator<float> HandleUpdateCheck()
    {
        // The local player's car only needs a short wait before it is finalized.
        if (photonView.isMine)
        {
            yield return Timing.WaitForSeconds(0.25f);
        }
        else
        {
            bool ready = false;

            while (!ready)
            {
                // Polls every 0.25 seconds until the car placer exists, because registration below
                // needs it.
                if (IRDSPlaceCars.instance == null)
                {
                    yield return Timing.WaitForSeconds(0.25f);
                }
                else
                {
                    yield return Timing.WaitForSeconds(0.2f);

                    if (_carControllerAiInstance != null)
                    {
                        _carControllerAiInstance.enabled = true;
                    }

                    // A kinematic body and a disabled vehicle controller leave positioning to
                    // CarSmoothing, with waypoint navigation enabled and player input turned off.
                    GetComponent<Rigidbody>().isKinematic = true;
                    GetComponent<IRDSNavigateTWaypoints>().enabled = true;
                    GetComponent<IRDSCarControllInput>().enabled = false;
                    GetComponent<EVP.VehicleController>().enabled = false;

                    IRDSPlaceCars.instance.RegisterNewCar(_carControllerAiInstance, true);

                    // Get Player Preferences
                    GameConstants.Driver selectedDriver = (GameConstants.Driver)photonView.owner.AllProperties["D"];
                    _carControllerAiInstance.driverName = selectedDriver.ToString();
                    int gridPosition = (int)photonView.owner.AllProperties["GP"];
                    _carControllerAiInstance.myGridPosition = gridPosition;

                    FSGSingleton<IRDSManagerFSGAssistant>.Instance.OnCarCreated(gameObject, false);

                    gameObject.name = photonView.owner.NickName;
                    _carControllerAiInstance.driverName = photonView.owner.NickName;
                    _carSmoothing.ShouldHandlePosition = true;

                    AudioSource[] audioSources = GetComponentsInChildren<AudioSource>();
                    foreach (var audioSource in audioSources)
                    {
                        FSGSingleton<IRDSManagerFSGAssistant>.Instance.OnAudioSourceCreated(audioSource);
                    }

                    ready = true;
                }
            }
        }

        // Undoes DontDestroyOnLoad by placing the car back in the active scene.
        SceneManager.MoveGameObjectToScene(gameObject, SceneManager.GetActiveScene());

        _dirtScript.enabled = true;

        Destroy(this);
    }
}
