/*
 * Runs the in-game mode: the constructor opens the HUD and starts async loads of audio bundles,
 * the mission root object, the mission XML and the player's weapon, costume, controller and helmet
 * assets. Each load is tracked by a BundleHandle keyed in one of two dictionaries. Loading
 * proceeds through callbacks: a map root that is not already in the scene is instantiated before
 * the mission XML is requested, and the parsed mission then initialises the scene. When
 * OnAllAssetsLoaded is called, the scene is finalised and non-audio handles are released. Update
 * and LateUpdate forward each frame to the current mission and scene, and Destroy stops ambient
 * sound and releases the remaining handles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.SoundManager;
using Zenmetor.SoundManager.Internals;
using UnityEngine;

public class MainGame : GameMode
{
    /// <summary>
    /// Incremented when a mission XML finishes loading and when a bot spawn succeeds.
    /// </summary>
    public int count;
    public GameObject rabbitParent;
    public UILabel mLabel;

    public GameObject RootSceneObject
    {
        get { return mRootSceneObject; }
    }

    private Scene mScene;

    /// <summary>
    /// Handles for non-audio loads (map root, weapons, player, controller, helmet).
    /// OnPlayerAssetsLoaded looks up the handle by the load id, so each key must equal the id
    /// passed to the loader.
    /// </summary>
    private Dictionary<string, BundleHandle> mBundleHandleDict;
    /// <summary>
    /// Handles for audio bundles, keyed by bundle name; filled by LoadAudioBundles and
    /// LoadAndPlayAmbientSound.
    /// </summary>
    private Dictionary<string, BundleHandle> mAudioBundleHandleDict;
    private GameObject mRootMapObject; // This is for the root of the mission, created in the mission tool. 
    private GameObject mRootSceneObject; //This is for the root of the actual scene, to be loaded in the scene chunk.

    private string mCurrentAmbientSound;
    /// <summary>
    /// Set only when an ambient sound bundle finishes loading; Destroy stops and disposes it.
    /// </summary>
    private ISoundEffectInstance mAmbientSoundInstance;

    /// <summary>
    /// Order matters: both handle dictionaries must exist before any load call adds to them, and
    /// current mission data must be set before its root name is read. The scene root must be named
    /// after the scene plus '_Root', e.g. scene 'X' gives 'X_Root'.
    /// </summary>
    public MainGame()
    {
        mMode = eMode.MainGame;
        mBundleHandleDict = new Dictionary<string, BundleHandle>();
        mAudioBundleHandleDict = new Dictionary<string, BundleHandle>();

        Main.Instance.Nui.OpenHudScreen();
        mScene = new Scene();

        SceneData sceneData = Main.Instance.CurrentSceneData;
        HdDebug.Assert(Singleton<MissionManager>.Instance.CurrentMissionData != null, "Please provide mission for current scene.");

        LoadAudioBundles();

        FindRootObjectForMission(Singleton<MissionManager>.Instance.CurrentMissionData.root_gameobject);
        mRootSceneObject = GameObject.Find(sceneData.Scene + "_Root");
        HdDebug.Assert(mRootSceneObject != null, " NO root object found for scene " + sceneData.Scene);
        Singleton<HdShaderManager>.Instance.ApplyShaders_r(mRootSceneObject);
      
        LoadPlayerResource();
    }

    /// <summary>
    /// Keeps only the tagged object whose name matches the current mission's root_gameobject: other
    /// tagged objects are destroyed and the match is activated. A match is stored as the map root
    /// only if it has no parent. If none is stored, the root prefab is loaded from the scene's
    /// events folder and the mission file follows in its callback; otherwise the mission file is
    /// loaded at once.
    /// </summary>
    private void FindRootObjectForMission(string rootObjectName)
    {
        GameObject[] potentialMissionRoots = GameObject.FindGameObjectsWithTag("MissionRoot");

        HdDebug.Assert(potentialMissionRoots != null || potentialMissionRoots.Length != 0,
            "Please tag the mission root object as 'MissionRoot'");

        for (int i = 0; i < potentialMissionRoots.Length; ++i)
        {
            if (potentialMissionRoots[i].name != Singleton<MissionManager>.Instance.CurrentMissionData.root_gameobject)
            {
                GameObject.Destroy(potentialMissionRoots[i]);
            }
            else
            {
                potentialMissionRoots[i].SetActive(true);
                if (potentialMissionRoots[i].transform.parent == null)
                {
                    mRootMapObject = potentialMissionRoots[i];
                }
            }
        }

        if (mRootMapObject == null)
        {
            SceneData sceneData = Main.Instance.CurrentSceneData;
            // The root name is used for both folder and file, e.g. events path 'E' and root 'R'
            // give 'E/R/R.prefab'.
            string objectPath = string.Format("{0}/{1}/{1}.prefab", sceneData.EventsFolderPath, rootObjectName);
            BundleHandle handle = new BundleHandle(rootObjectName + "_mapBundle");
            BundleManager.Instance.LoadAssetAsync(objectPath, OnMapRootGameObjectLoaded, handle,
                BundleJob.AssetType.Misc);

            // Keyed by the handle's DebugName and released with the other non-audio handles in
            // OnAllAssetsLoaded or Destroy.
            mBundleHandleDict.Add(handle.DebugName, handle);
        }
        else
        {
            LoadMissionFile();
        }
    }

    /// <summary>
    /// Instantiates the loaded root prefab, applies shaders to the whole clone hierarchy, then
    /// continues the chain by loading the mission file.
    /// </summary>
    private void OnMapRootGameObjectLoaded(object asset, string filePath)
    {
        HdDebug.Assert(asset != null, " Cannot find or Load root object " + filePath);
        GameObject clone = GameObject.Instantiate(asset as GameObject) as GameObject;
        Singleton<HdShaderManager>.Instance.ApplyShaders_r(clone);
        LoadMissionFile();
    }

    /// <summary>
    /// On low-generation platforms the lower-gen mission path is used only if some bundle owns its
    /// config file; otherwise, and on every other platform, the normal path is used.
    /// </summary>
    private void LoadMissionFile()
    {
        string missionPath = string.Empty;

        if (Singleton<HdPlatform>.Instance.IsLowGeneration())
        {
            missionPath = Singleton<MissionManager>.Instance.CurrentMissionData.LowerGenPath;
            if (string.IsNullOrEmpty(BundleManager.Instance.GetOwningBundle(HdUtils.GetConfigMissionsPath(missionPath))))
            {
                missionPath = Singleton<MissionManager>.Instance.CurrentMissionData.path;
            }
        }
        else
        {
            missionPath = Singleton<MissionManager>.Instance.CurrentMissionData.path;
        }

        BundleManager.Instance.LoadTextAsync(HdUtils.GetConfigMissionsPath(missionPath), OnMissionLoaded,
            BundleJob.AssetType.Config);
    }

    /// <summary>
    /// Parses the mission XML and requires a root mission element. It builds the mission from that
    /// element, then initialises the scene singleton once the mission exists.
    /// </summary>
    private void OnMissionLoaded(object assetData, string filePath)
    {
        TextAsset t = assetData as TextAsset;
        HdXmlReader reader = new HdXmlReader(t, filePath);
        System.Xml.XmlDocument doc = reader.GetDoc();

        var missionNode = doc["mission"];
        HdDebug.Assert(missionNode != null, string.Format("Missing mission tag in file {0}.", filePath));
        DebugLog.Print(string.Format("Loading mission XML '{0}'.", filePath));
        Singleton<MissionManager>.Instance.CreateMission(missionNode);
        DebugLog.Print(string.Format("Created mission from XML '{0}'.", filePath));
        Scene.inst.Init();

        count++;
    }

    /// <summary>
    /// Queues loads for every updated inventory weapon, the equipped costume model, an animation
    /// controller and the equipped helmet. Item keys are the item id plus '_Item', and the
    /// ContainsKey checks make a repeated weapon or helmet id load only once.
    /// </summary>
    private void LoadPlayerResource()
    {
        var data = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();

        var weaponIds = Main.Instance.GetUpdatedWeaponsInInventory();
        foreach (string weaponId in weaponIds)
        {
            WeaponData w;
            var success = Main.Instance.Data.weapons.TryGetValue(weaponId, out w);

            var key = w.id + "_Item";
            if (!mBundleHandleDict.ContainsKey(key))
            {
                mBundleHandleDict.Add(key, new BundleHandle(key));

                CharacterPool.AssetLoader.LoadAsset(w.modelPath + ".fbx", key, mBundleHandleDict[key],
                    CharacterPool.AssetLoader.AssetType.Item, 0, OnPlayerAssetsLoaded);
            }
        }

        // The 'player' key is added without a check, and Dictionary.Add throws on a duplicate, so
        // this method can run only once per instance.
        mBundleHandleDict.Add("player", new BundleHandle("player"));

        CharacterPool.AssetLoader.LoadAsset(data.modelPath + ".prefab", "player",
            mBundleHandleDict["player"], CharacterPool.AssetLoader.AssetType.Player, 0, OnPlayerAssetsLoaded);

        var controllerKey = data.costumeType.ToString() + "Controller";

        // Either branch overwrites the costume-based key, so the controller chosen depends only on
        // IsPlayer.
        if (data.IsPlayer)
        {
            controllerKey = "PlayerController";
        }
        else
        {
            controllerKey = "PlayerArnoldController";
        }

        // Folder and file share the key, e.g. 'PlayerController' gives
        // 'BundleData/Animations/Controllers/PlayerController/PlayerController.prefab'.
        var controllerPath = string.Format("BundleData/Animations/Controllers/{0}/{0}.prefab", controllerKey);

        mBundleHandleDict.Add(controllerKey, new BundleHandle(controllerKey));

        CharacterPool.AssetLoader.LoadAsset(controllerPath, controllerKey,
            mBundleHandleDict[controllerKey], CharacterPool.AssetLoader.AssetType.AnimController, 0,
            OnPlayerAssetsLoaded);

        {
            //attach the helmet
            HelmetData h = Main.Instance.PlayerInfo.helmets.GetEquippedHelmetData(data.CostumeType);

            // A helmet with no model path is skipped.
            if (h != null && string.IsNullOrEmpty(h.modelPath) == false)
            {
                var key = h.id + "_Item";

                if (!mBundleHandleDict.ContainsKey(key))
                {
                    mBundleHandleDict.Add(key, new BundleHandle(key));

                    CharacterPool.AssetLoader.LoadAsset(h.modelPath + ".fbx", key, mBundleHandleDict[key],
                        CharacterPool.AssetLoader.AssetType.Item, 0, OnPlayerAssetsLoaded);
                }
            }
        }
    }

    /// <summary>
    /// Routes each loaded asset to the character pool by its type, passing the handle stored under
    /// the load id. Types other than Player, Item and AnimController are ignored, and the indexer
    /// throws if no handle was stored under that id.
    /// </summary>
    private void OnPlayerAssetsLoaded(UnityEngine.Object asset, string charId,
        CharacterPool.AssetLoader.AssetType type, int index)
    {
        if (type == CharacterPool.AssetLoader.AssetType.Player)
        {
            Singleton<CharacterPool>.Instance.AddPlayerToPool(charId, asset as GameObject, mBundleHandleDict[charId]);
        }
        else if (type == CharacterPool.AssetLoader.AssetType.Item)
        {
            Singleton<CharacterPool>.Instance.AddItemToPool(charId, asset as GameObject, mBundleHandleDict[charId]);
        }
        else if (type == CharacterPool.AssetLoader.AssetType.AnimController)
        {
            Singleton<CharacterPool>.Instance.AddControllerToPool(charId, asset as GameObject,
                mBundleHandleDict[charId]);
        }
    }

    /// <summary>
    /// The coroutine runs on the Main instance, so it can wait across frames until the loading
    /// screen closes before the sound is requested.
    /// </summary>
    public void WaitForLoadingAndPlayAmbientSound(string name)
    {
        Main.Instance.StartCoroutine(PlayAmbientSoundAfterLoad(name));
    }

    private IEnumerator PlayAmbientSoundAfterLoad(string name)
    {
        while (Main.Instance.IsShowingLoadingScreen)
        {
            yield return null;
        }

        LoadAndPlayAmbientSound(name);
    }

    /// <summary>
    /// Resolves the sound's asset path and lower-cases it. It strips 'assets/resources/' to get the
    /// path the bundle manager knows, e.g. 'Assets/Resources/Audio/X.wav' becomes 'audio/x.wav',
    /// then loads the bundle that owns it. The bundle name keys the audio dictionary, and
    /// Dictionary.Add throws if that bundle was already added.
    /// </summary>
    private void LoadAndPlayAmbientSound(string name)
    {
        mCurrentAmbientSound = name;

        var soundManager = SoundManager.Instance as SoundManagerImplementation;

        var path = soundManager.GetAudioPath(mCurrentAmbientSound);
        path = path.ToLower().Replace("assets/resources/", string.Empty);
        var bundleName = BundleManager.Instance.GetOwningBundle(path);

        BundleHandle handle = new BundleHandle(mCurrentAmbientSound);
        BundleManager.Instance.LoadBundleAsync(bundleName, OnAmbientSoundBundleLoaded, handle,
            BundleJob.AssetType.Audio);
        mAudioBundleHandleDict.Add(bundleName, handle);
    }

    /// <summary>
    /// Looks up the effect by the name the loader passes and plays a spawned instance, which is
    /// kept for Destroy. Nothing plays if the effect is null, and the effect object is disposed
    /// when the using block ends.
    /// </summary>
    private void OnAmbientSoundBundleLoaded(string name)
    {
        using (var effect = SoundManager.Instance.GetEffect(name))
        {
            if (effect != null)
            {
                mAmbientSoundInstance = effect.SpawnInstance();
                mAmbientSoundInstance.Play();
            }
        }
    }

    /// <summary>
    /// Starts an async load for each fixed in-game audio bundle, keyed by bundle name in the audio
    /// dictionary.
    /// </summary>
    private void LoadAudioBundles()
    {
        string[] bundles0 =
        {
            "audio_ingame_animations",
            "audio_ingame_enemies_animations",
            "audio_ingame_enemies_weapons",
            "audio_ingame_player_animation",
            "audio_ingame_player_weapons",
            "audio_ingame_vfx",
            "audio_ingame_voiceover",
            "audio_ingame_arnoldcover",
            "audio_ingame_arnoldenemyspawninfo",
            "audio_ingame_arnoldmissionfailinfo",
            "audio_ingame_arnoldmissioninfo",
            "audio_ingame_arnoldmissionsuccessinfo",
            "audio_ingame_arnoldweaponsandsupplies",
        };

        for (int i = 0; i < bundles0.Length; ++i)
        {
            BundleHandle handle = new BundleHandle(bundles0[i]);

            BundleManager.Instance.LoadBundleAsync(bundles0[i], OnAudioBundlesLoaded, handle,
                BundleJob.AssetType.Audio);

            mAudioBundleHandleDict.Add(bundles0[i], handle);
        }
    }

    private void OnAudioBundlesLoaded(string bundleName)
    {
    }

    /// <summary>
    /// Runs after loading: updates shader LOD and requires a directional light carrying
    /// SetGlobalLightColor. It then finalises the scene, shows the loading screen, and releases and
    /// clears the non-audio handle dictionary.
    /// </summary>
    public override void OnAllAssetsLoaded()
    {
        Main.Instance.QualitySetter.UpdateShaderLOD();

        Debug.Log(" Start Mission Actually herem, when bundles are in");

        HdDebug.Log("Trying to get the Directional Light...");

        // First throws if no directional light exists, so every scene used here needs one.
        var directionalLight =
            (from x in GameObject.FindObjectsOfType<Light>() where x.type == LightType.Directional select x).First();

        HdDebug.Log("Got the Directional Light.");

        HdDebug.Assert(directionalLight.GetComponent<SetGlobalLightColor>() != null,
            "The Directional Light in the scene doesn't have a SetGlobalLightColor component. Please attach one.");

        mScene.OnAllAssetsLoaded();

        Main.Instance.ShowLoadingScreen(true);

        if (mBundleHandleDict != null)
        {
            foreach (var pair in mBundleHandleDict)
            {
                // Entries whose key contains 'audio' are not released here, but Clear below still
                // drops them from the dictionary.
                if (!pair.Key.Contains("audio"))
                {
                    if (pair.Value != null)
                    {
                        pair.Value.Release();
                    }
                }
            }

            mBundleHandleDict.Clear();
        }
    }

    /// <summary>
    /// Enemies are updated first, then the current mission only when it is a Mission1, then the
    /// scene.
    /// </summary>
    public override void Update(float deltaTime)
    {
        Scene.UpdateEnemiesThisFrame();

        Mission1 instance = Singleton<MissionManager>.Instance.CurrentMission as Mission1;
        if (instance != null)
        {
            instance.Update(deltaTime);
        }

        mScene.Update(deltaTime);
    }

    public override void LateUpdate()
    {
        mScene.LateUpdate();
    }

    /// <summary>
    /// Tears down in order: the scene, the ambient instance (only while SoundManager still exists),
    /// all remaining non-audio handles, the audio handles, and the stored map root.
    /// </summary>
    public override void Destroy()
    {
        mScene.Destroy();

        if (SoundManager.Instance != null && mAmbientSoundInstance != null)
        {
            mAmbientSoundInstance.Stop();
            mAmbientSoundInstance.Dispose();
        }

        if (mBundleHandleDict != null)
        {
            foreach (var pair in mBundleHandleDict)
            {
                if (pair.Value != null)
                {
                    pair.Value.Release();
                }
            }
        }

        mBundleHandleDict.Clear();

        if (mAudioBundleHandleDict != null)
        {
            foreach (var pair in mAudioBundleHandleDict)
            {
                // Only keys without 'audio' are released; every fixed name from LoadAudioBundles
                // contains it, so those entries are just cleared.
                if (!pair.Key.Contains("audio"))
                {
                    if (pair.Value != null)
                    {
                        pair.Value.Release();
                    }
                }
            }

            mAudioBundleHandleDict.Clear();
        }

        if (mRootMapObject != null)
        {
            GameObject.Destroy(mRootMapObject);
            mRootMapObject = null;
        }
    }

    /// <summary>
    /// Spawns one 'EndoPlasma0' bot when a scene exists; on success it increments count and shows
    /// the bot name on the label.
    /// </summary>
    private void OnPressBotButton(UIButton button, string buttonID, string sceneName)
    {
        if (Scene.Exists())
        {
            var bot = Scene.Hive.Spawn("EndoPlasma0", null, null, null);

            if (bot != null)
            {
                count++;
                mLabel.text = "EndoPlasma0";
            }
        }
    }
}
