/*
 * Runs one level. The constructor publishes the instance and builds the effects and projectile
 * managers, Init wires up the camera, score, hive and projectiles, and StartGame hands over the
 * player. Update then waits for bundle loading and a mission start delay before StartLevel shows
 * the objective and fades sound in. Each frame, Update and LateUpdate drive the registered
 * characters, the hive, the typed objective text, the auto-hiding info popup and a deferred shadow
 * recache, and Destroy tears all of it down and clears the instance. Characters and destructibles
 * live in static registries that gameplay code fills through AddChar and AddDestructible; these
 * split them into enemy, friend, non-aggressive and explosive subsets and raise add and remove
 * callbacks. Static accessors expose the current instance's parts, and the Nearby helpers answer
 * spatial queries with physics overlap spheres.
 */
using System.Collections.Generic;
using System.Linq;
using Zenmetor.SoundManager;
using UnityEngine;

/// <summary>
/// Instance fields hold one level's objects, while the static character and destructible
/// collections further down are shared by every Scene instance and outlive any single one until
/// they are cleared.
/// </summary>
public class Scene
{
/// <summary>
/// Seconds between internet reachability checks once the game has started. It is compared against
/// Time.realtimeSinceStartup, so Time.timeScale does not stretch it.
/// </summary>
private const float _internetCheckDelay = 2;
public static bool isArnoldTrial = false;
/// <summary>
/// Set by the constructor and cleared at the end of Destroy. Every static accessor below
/// dereferences it.
/// </summary>
private static Scene sInstance = null;
private Hive _hive;
private EffectsManagerRBC _effectsManager;
private ProjectileManager _projectileManager;
private Mission _mission = null;
private MissionScore _score = null;
private Player _player = null;
private GameCamera _camera = null;
private Camera _mainCamera = null;
private Transform _mainCameraTransform = null;
private GamePostEffects _postEffects = null;
private SceneGroups _groups = null;
/// <summary>
/// Stacks per enemy type, filled by PrecacheWeapon and PrecacheColor and drained last-in-first-out
/// by the TryGet methods.
/// </summary>
private Dictionary<EnemyData, Stack<WeaponData>> _precachedWeapons = new Dictionary<EnemyData, Stack<WeaponData>>();
private Dictionary<EnemyData, Stack<ColorData>> _precachedColors = new Dictionary<EnemyData, Stack<ColorData>>();
/// <summary>
/// Keyed by the source resource's name, not the instance's. Holds live instances parented under
/// "_PrecachedObjects" until HidePrecachedObjects or Destroy removes them.
/// </summary>
private Dictionary<string, GameObject> mPrecachedObjects = new Dictionary<string, GameObject>();
/// <summary>
/// Keyed by instance name with the clone suffix stripped. Each value is a separate copy of the
/// renderer's material, made with Object.Instantiate.
/// </summary>
private Dictionary<string, Material> mCharacterMaterials = new Dictionary<string, Material>();
/// <summary>
/// Countdown in seconds before StartLevel runs; it is loaded once from GetStartDelay on the first
/// frame bundle loading is idle.
/// </summary>
private float mDelayTimer = 0;
private bool mIsTyping = false;
/// <summary>
/// Text being revealed by UpdateTypingText; mStringIdx is the length of the prefix shown at the
/// next step, and mTypingTimer is the wait before that step.
/// </summary>
private string mObjectiveText;
private int mStringIdx = 0;
private float mTypingTimer = 0;
//for objective info popup.
private GameObject mObjectiveInfoObj;
private bool mIsInfoPopupShown = false;
/// <summary>
/// Seconds left before an auto-hiding info popup is destroyed and the stage objective starts
/// typing.
/// </summary>
private float mInfoPopupTimer = 0;
private ISoundEffectInstance _iAmbient;
/// <summary>
/// Root object for the scene. The effects and projectile managers are parented to it, so destroying
/// it in Destroy removes them as well.
/// </summary>
private GameObject gameObject;
private bool mIsGameStarted;
public bool mUseDebugActionTexts;
/// <summary>
/// Becomes true once the start delay has been read, so GetStartDelay runs only once per scene.
/// </summary>
public bool mIsDelaySet;
/// <summary>
/// Real time of the last internet check. Starting at zero lets the first check run on the first
/// eligible frame once more than two seconds have passed since startup.
/// </summary>
private float _internetCheckDelay_startTime;
/// <summary>
/// Registers this object as the static instance first, so the static accessors work as soon as
/// construction ends; camera and hive setup wait for Init.
/// </summary>
public Scene()
{
sInstance = this;
gameObject = new GameObject("Scene");

_effectsManager = Util.CreateGameObject(!Main.Instance.QualitySetter.HitEffectsOnScene
                                            ? "EffectsManagerRBC"
                                            : "EffectsManagerRBC").GetComponent<EffectsManagerRBC>();
_effectsManager.transform.parent = gameObject.transform;

_projectileManager = Util.CreateGameObject("ProjectileManager").GetComponent<ProjectileManager>();
_projectileManager.transform.parent = gameObject.transform;

_groups = new SceneGroups();

_hive = new Hive();
mIsGameStarted = false;

}

public bool IsGameStarted { get { return mIsGameStarted; } }

/// <summary>
/// Does nothing once the game has started. For each resource from the character pool that is not
/// yet cached by name, it instantiates the resource, applies shaders, parents it under
/// "_PrecachedObjects", activates it and places it half a unit in front of the camera; LateUpdate
/// keeps it there. Character prefabs also get a material copy stored for TryGetCharacterMaterial.
/// </summary>
public void PreCacheAllObjectsAndMaterials()
{
    if (mIsGameStarted == true)
    {
        return;
    }

    var resources = Singleton<CharacterPool>.Instance.GetResourceListForPrecaching();
    var parent = Util.FindOrCreate("_PrecachedObjects");
    foreach (var item in resources)
    {
        // Duplicate names in the resource list, or a repeated call, keep the first instance;
        // without this check the Dictionary.Add at the end of the loop would throw.
        if (mPrecachedObjects.ContainsKey(item.name))
        {
            continue;
        }

        var instance = UnityEngine.Object.Instantiate(item) as GameObject;
        Singleton<HdShaderManager>.Instance.ApplyShaders_r(instance);
        instance.SetParent(parent);
        instance.SetActive(true);
        // Camera is the static GameCamera accessor and is null before Init; in that case the
        // instance stays where Instantiate placed it.
        if (Camera != null)
        {
            // Example: a camera at (0,1,0) facing +Z puts the object at (0,1,0.5).
            instance.transform.position = Camera.transform.position + Camera.transform.forward.normalized * 0.5f;
        }

        // Only objects with a CharacterData somewhere below them get a material entry, taken from
        // the first Renderer found in the hierarchy.
        if (instance.GetComponentInChildren<CharacterData>() != null)
        {
            var material = instance.GetComponentInChildren<Renderer>();
            if (material != null && material.material != null)
            {
                mCharacterMaterials.Add(Util.WithoutClonePostfix(instance.name), UnityEngine.Object.Instantiate(material.material) as Material);
            }
        }

        mPrecachedObjects.Add(item.name, instance);
    }
}

/// <summary>
/// Strips the clone suffix from the argument as well, so a resource name and its instance's name
/// resolve to the same entry. Returns null when nothing is cached under that name.
/// </summary>
public Material TryGetCharacterMaterial(string name)
{
    Material mat = null;
    if (mCharacterMaterials.TryGetValue(Util.WithoutClonePostfix(name), out mat))
    {
        return mat;
    }

    return null;
}

private void WeaponPreloader(GameObject weaponGO)
{
    weaponGO.AddComponent<WeaponHelper>();
}

/// <summary>
/// Creates the stack the first time a given enemy type is seen. Pushing the same weapon twice
/// stores it twice, and each copy is popped separately.
/// </summary>
private void PrecacheWeapon(EnemyData data, WeaponData weapon)
{
    Stack<WeaponData> stack = null;
    if (!_precachedWeapons.TryGetValue(data, out stack))
    {
        stack = new Stack<WeaponData>();
        _precachedWeapons[data] = stack;
    }

    stack.Push(weapon);
}

private void PrecacheColor(EnemyData data, ColorData color)
{
    Stack<ColorData> stack = null;
    if (!_precachedColors.TryGetValue(data, out stack))
    {
        stack = new Stack<ColorData>();
        _precachedColors[data] = stack;
    }

    stack.Push(color);
}

/// <summary>
/// Pops, so each cached weapon is handed out once. Returns null when the type was never cached or
/// its stack is already empty.
/// </summary>
public WeaponData TryGetPrecachedWeapon(EnemyData data)
{
    Stack<WeaponData> stack = null;
    if (_precachedWeapons.TryGetValue(data, out stack) && stack.Count > 0)
    {
        return stack.Pop();
    }

    return null;
}

public ColorData TryGetPrecachedColor(EnemyData data)
{
    Stack<ColorData> stack = null;
    if (_precachedColors.TryGetValue(data, out stack) && stack.Count > 0)
    {
        return stack.Pop();
    }

    return null;
}

/// <summary>
/// Must run after construction and before StartGame and Update. It reads GameCamera.instance, so
/// the camera must already exist, and it turns on the static WarStateEnabled flag.
/// </summary>
public void Init()
{
_camera = GameCamera.instance;
_mainCamera = _camera.camera;
_mainCameraTransform = _mainCamera.transform;
_postEffects = _camera.GetComponent<GamePostEffects>();
_camera.Init();
_score = Util.FindObjectOfType<MissionScore>();
_hive.Init();
_projectileManager.Init();
WarStateEnabled = true;
}

/// <summary>
/// Update returns early until a player has been set here.
/// </summary>
public void StartGame(Player player)
{
HdDebug.Assert(Camera != null, " No camera in the scene ");
this._player = player;
Camera.enabled = true;

Camera.RegisterPlayer(player);
}

/// <summary>
/// Adds the cover-point HP perk bonus to each DestructibleObject that player weapons cannot damage,
/// then calls Reset on it. Each call adds the bonus again. Example: maxHitPoints 100 with an
/// increment of 25.7 becomes 125, because the cast to int truncates.
/// </summary>
public void OnAllAssetsLoaded()
{
_effectsManager.PreloadAudio();

//set cover health increment.

var perk = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.COVER_POINT_HP, false);

if (perk != null && perk is PerkCoverPointHealth)
{
    var perkDestructible = perk as PerkCoverPointHealth;
    var healthIncrement = perkDestructible.GetHealthIncrement();

    HdDebug.Log(" PERK: Cover health increased by :" + healthIncrement);
    foreach (var item in Destructibles.Where(x => x is DestructibleObject && !x.isVulnerableToPlayerWeapon))
    {
        item.maxHitPoints += (int)healthIncrement;
        item.Reset();
    }
}


}

/// <summary>
/// On low-generation platforms the cached instances are destroyed and the dictionary is emptied.
/// Elsewhere they are moved to y = -2000 and deactivated, which also stops LateUpdate from moving
/// them, since LateUpdate only repositions active ones.
/// </summary>
public void HidePrecachedObjects()
{
if (Singleton<HdPlatform>.Instance.IsLowGeneration())
{
    foreach (var item in mPrecachedObjects.Values)
    {
        UnityEngine.Object.Destroy(item);
    }

    mPrecachedObjects.Clear();
}
else
{
    foreach (var item in mPrecachedObjects.Values)
    {
        item.transform.position = new Vector3(0, -2000, 0);
        item.SetActive(false);
    }
}
}

/// <summary>
/// Forwards the event to every Bot in the unfiltered enemies list, including dead or inactive ones.
/// </summary>
public void OnPlayerCoverChanged()
{
foreach (var item in enemies)
{
    if (item is Bot)
    {
        (item as Bot).OnPlayerCoverChange();
    }
}
}
public void OnPlayerScopeVisibilityChanged(bool visible)
{
foreach (var item in enemies)
{
    if (item is Bot)
    {
        (item as Bot).OnPlayerScopeVisibilityChanged(visible);
    }
}
}
/// <summary>
/// Teardown order: empty the cached enemy list, stop ambient sound, destroy and unregister all
/// characters, restore global visual and time state, destroy the root object and the cached
/// objects, then clear the instance. After this call Exists() returns false, and the static
/// accessors throw if used.
/// </summary>
public void Destroy()
{
if (EnemiesThisFrame != null)
    EnemiesThisFrame.Clear();

// The ambient instance is stopped and disposed only while the sound manager still exists.
if (SoundManager.Instance != null && _iAmbient != null)
{
    _iAmbient.Stop();
    _iAmbient.Dispose();

}

// destroy all characters
ClearAllChar();

// turn off visual effects
if (Main.Exists)
{
    // Resets global effects a level may have left on, namely color correction and bullet time.
    Main.Instance.Visual.DisableColorCorrection(false);
    Main.Instance.TimeControl.StopBulletTime();
    // re-enable UI listener
    if (Main.Instance.Nui.uiCamera != null)
    {
        var audioListener = Main.Instance.Nui.uiCamera.GetComponent<AudioListener>();
        if (audioListener != null)
        {
            // Turns the UI camera's AudioListener back on for use outside the level.
            audioListener.enabled = true;
        }
    }
}

// destroy scene go
if (gameObject != null)
{
    UnityEngine.Object.Destroy(gameObject);
}

// Covers the objects still held here; on low-generation platforms HidePrecachedObjects has already
// emptied the dictionary.
foreach (var item in mPrecachedObjects.Values)
{
    UnityEngine.Object.Destroy(item);
}

// Both dictionaries are nulled, so any later call that touches them on this instance throws.
mCharacterMaterials = null;
mPrecachedObjects = null;
Main.GC();
sInstance = null;
}

/// <summary>
/// Per-frame driver. It returns early while the player is resetting or before StartGame has
/// supplied a player.
/// </summary>
public void Update(float deltaTime)
{
if (Main.Instance.PlayerInfo.resetting == true)
{
    return;
}

if (_player == null)
{
    return;
}

// Before the start, nothing counts down while BundleManager is busy. The first idle frame only
// loads the delay, and later idle frames subtract deltaTime. Example: a delay of 0.5 at 0.2 s
// frames goes 0.3, 0.1, -0.1, so StartLevel runs on the third counting frame.
if (!mIsGameStarted)
{
    if (!BundleManager.Instance.IsBusy())
    {
        if (!mIsDelaySet)
        {
            // GetStartDelay returns -1 when the mission has no StartDelay action, and that becomes
            // one second. A delay of exactly 0 is kept and starts the level on the next frame with
            // a positive deltaTime.
            mDelayTimer = GetStartDelay();
            if (mDelayTimer < 0)
                mDelayTimer = 1.0f; //defaults to 1.0 to wait for all weapons and heroes to load.

            mIsDelaySet = true;
        }
        else if (!mIsGameStarted)
        {
            mDelayTimer -= deltaTime;
            if (mDelayTimer < 0)
            {
                StartLevel();
                mDelayTimer = 0;
                mIsGameStarted = true;
                Main.Instance.Events.OnGameStarted.Invoke();
            }
        }
    }
}
else if (Main.Instance.Nui.GetActivePopupsCount() == 0)
{
    // The check runs only when no popups are open. Example: a last check at 10.0 s means the next
    // one happens on the first such frame after 12.0 s of real time.
    if ((Time.realtimeSinceStartup - _internetCheckDelay_startTime) > _internetCheckDelay)
    {
        _internetCheckDelay_startTime = Time.realtimeSinceStartup;
        {
            // Only PVE event missions are checked. When the forced update reports no connection
            // and a mission is running, the mission fails with Failure_NoInternetPVE.
            if (Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass() ==
                MissionData.MissionClass.PVEEvent)
            {
                Singleton<InternetReachability>.Instance.ForceUpdate();
                if ((!Singleton<InternetReachability>.Instance.Reachable) &&
                    (Singleton<MissionManager>.Instance.CurrentMission != null))
                {
                    Singleton<MissionManager>.Instance.CurrentMission.SetMissionFailure(
                        Mission1.ExitReason.Failure_NoInternetPVE
                        ); //abandon mission.
                }
            }
        }
    }
}

UpdateOnEditor();

// destroy dead characters
for (var i = characters.Count - 1; i >= 0; i--)
{
    // Iterates backwards because RemoveChar deletes from characters; going forwards would skip the
    // entry after each removal. Turrets are unregistered but not handed back to the character
    // pool.
    var character = characters[i];
    if (character.IsDead || character.gameObject == null || character.gameObject.activeSelf == false)
    {
        RemoveChar(character);
        if ((character is Turret) == false)
        {
            Singleton<CharacterPool>.Instance.DestroyInstance(character.gameObject, character.data.id);
        }
    }
}

// A second pass updates only the survivors; entries that are dead or inactive but still listed are
// skipped.
for (int i = 0; i < characters.Count; i++)
{
    if (characters[i].IsDead || characters[i].gameObject.activeSelf == false)
        continue;
    characters[i].Update();
}

if (_hive != null)
    _hive.Update(deltaTime);

if (mIsTyping)
{
    UpdateTypingText(deltaTime);
}

// The timer is armed only by ShowInfoPopup with autohide. When it runs out, the popup is destroyed
// and the stage-one objective begins typing.
if (mIsInfoPopupShown)
{
    mInfoPopupTimer -= deltaTime;
    if (mInfoPopupTimer < 0)
    {
        UnityEngine.Object.Destroy(mObjectiveInfoObj);
        mIsInfoPopupShown = false;
        SetTypingObjText(Singleton<HdLocalizationManager>.Instance.Localize(Singleton<MissionManager>.Instance.CurrentMissionData.stage1));
    }
}

// The flag collects every AddChar and RemoveChar in a frame into one recache. It is cleared before
// the tracker lookup, so if no tracker exists the request is dropped.
if (recacheShadowRenderers == true)
{
    recacheShadowRenderers = false;
    var e = GetShadowTrackerRendererBounds();
    if (e != null)
    {
        e.RecacheRenderers();
    }
}
}
/// <summary>
/// Scans only the root event's direct children, in sibling order, and returns the StartDelay of the
/// first StartDelay action found. Nested ones are ignored, and -1 means none was found.
/// </summary>
private float GetStartDelay()
{
HdEvent ChildEvent = null;
HdEvent RootEvent = Singleton<MissionManager>.Instance.CurrentMission.EventManager.RootEvent;

ChildEvent = RootEvent.FirstChild;
for (; ChildEvent != null; ChildEvent = ChildEvent.NextSibling)
{
    if (ChildEvent.GameAction.Data.Type == StartDelayData.TypeName)
    {
        StartDelayData data = ChildEvent.GameAction.Data as StartDelayData;
        return data.StartDelay;
    }

}

return -1.0f;
}
/// <summary>
/// True while any spawn action in the current mission's event tree could still spawn enemies.
/// </summary>
public static bool IsEnemySpawnRemaining()
{
HdEvent RootEvent = Singleton<MissionManager>.Instance.CurrentMission.EventManager.RootEvent;
bool rval = IsSpawnEnemyRecursive(RootEvent);

return rval;
}

/// <summary>
/// Depth-first search. A finished event returns false and its subtree is not searched. An
/// unexecuted spawn event, or an executed one whose data repeats, returns true. Anything else
/// recurses into the children and stops at the first true. Example: an executed non-spawn root with
/// an executed non-repeating spawn child followed by an unexecuted spawn child yields true from the
/// second child.
/// </summary>
private static bool IsSpawnEnemyRecursive(HdEvent rootEvent)
{
if (rootEvent.IsFinished())
    return false;
if (!rootEvent.IsEventExecuted())
{
    if (rootEvent.GameAction != null)
    {
        if (rootEvent.GameAction.Data.Type == SpawnEnemiesData.TypeName)
        {
            return true;
        }
    }
}
else
{
    if (rootEvent.GameAction != null)
    {
        if (rootEvent.GameAction.Data.Type == SpawnEnemiesData.TypeName)
        {
            if (rootEvent.GameEventData.Repeat == true)
                return true;
        }
    }
}

if (!rootEvent.HasChildren())
    return false;

bool rval = false;
rootEvent = rootEvent.FirstChild;
for (; rootEvent != null; rootEvent = rootEvent.NextSibling)
{
    rval = IsSpawnEnemyRecursive(rootEvent);
    if (rval)
    {
        return true;
    }
}

return false;

}

/// <summary>
/// Runs once, from Update. It hides the cached objects, hides the loading screen, shows the HUD and
/// then picks how the objective is presented. Tutorials and Arnold-trial missions show nothing.
/// Grind missions type stage one directly. Story missions always get the first-time popup. Other
/// missions get it unless their objective type was completed before or the mission is LTMM.
/// </summary>
public void StartLevel()
{
HidePrecachedObjects();
Main.Instance.ShowLoadingScreen(false);
Main.Instance.Nui.hud.hidden = false;
var isGrind = false;
var isLtmm = IsLTMMIssion(Singleton<MissionManager>.Instance.CurrentMissionData.id);
// The grind check is skipped for LTMM missions, so an LTMM mission is never treated as grind here.
if (!isLtmm)
{
    isGrind = IsGrindMission(Singleton<MissionManager>.Instance.CurrentMissionData.id);
}

if (Tutorial.IsRunning())
{
    GameAnalytics.SetLoadingTime();
}

if (!Tutorial.IsRunning() && !Singleton<MissionManager>.Instance.CurrentMissionData.IsArnoldTrial())
{
    if (!isGrind)
    {
        string objectiveType = Singleton<MissionManager>.Instance.CurrentMissionData.objectiveType;

        if (!Singleton<MissionManager>.Instance.CurrentMissionData.IsStory())
        {
            if (IsObjectivePlayed(objectiveType) || isLtmm)
            {
                //Not First time played
                ShowObjectivePopup(false);
            }
            else
            {
                //First Time Played
                ShowObjectivePopup(true);
            }
        }
        else
        {
            ShowObjectivePopup(true);
        }
    }
    else
    {
        string localized = Singleton<HdLocalizationManager>.Instance.Localize(
           Singleton<MissionManager>.Instance.CurrentMissionData.stage1
           );
        SetTypingObjText(localized);
    }
}

// The typing effect writes the HUD text on later calls to UpdateTypingText (the first one later in
// this same Update), so clearing it here does not cancel typing.
Main.Instance.Nui.hud.SetOBjectiveText(string.Empty);
Singleton<InternetReachability>.Instance.Pause();
Main.Instance.StartCoroutine(FadeInSound());
}

/// <summary>
/// Waits for the end of the frame plus half a second of scaled time. It then raises the sound
/// volume by Time.deltaTime each frame, one unit per second, until the target is reached, and snaps
/// exactly to the target to remove any overshoot. A starting volume already at or above the target
/// is simply set to the target. Example: going from 0 to 0.8 at 0.02 s frames takes 40 frames. The
/// intro voice-over plays last.
/// </summary>
System.Collections.IEnumerator FadeInSound()
{
    yield return new WaitForEndOfFrame();
    yield return new WaitForSeconds(0.5f);
    
    float currentVol = Zenmetor.SoundManager.SoundManager.Instance.VolumeSounds;
    HdDebug.Log(string.Concat("BEFORE FADE IN - SOUND VOL : ", Zenmetor.SoundManager.SoundManager.Instance.VolumeSounds));

    while (currentVol < Main.Instance.RobocopSettings.SoundVolume)
    {
        currentVol += Time.deltaTime;
        Zenmetor.SoundManager.SoundManager.Instance.VolumeSounds = currentVol;
        yield return null;
    }

    Zenmetor.SoundManager.SoundManager.Instance.VolumeSounds = Main.Instance.RobocopSettings.SoundVolume;
    HdDebug.Log(string.Concat("AFTER FADE IN - SOUND VOL : ", Zenmetor.SoundManager.SoundManager.Instance.VolumeSounds));
    
    PlayArnoldVoiceOverForMissionIntro();
    yield break;
}

/// <summary>
/// Does nothing without a player. Any objective type containing "Destroy_Assets" plays its
/// voice-over, and robot players may additionally get one enemy alert chosen by priority, so both
/// can play.
/// </summary>
private void PlayArnoldVoiceOverForMissionIntro()
{
    if (_player != null)
    {
        //destroy assets
        var missionType = Singleton<MissionManager>.Instance.CurrentMissionData.objectiveType;
        if (!string.IsNullOrEmpty(missionType) && missionType.Contains("Destroy_Assets"))
        {
            App.Instance.PlayArnoldVoiceOver("DestroyAssets", _player.transform.position, App.VOPlayMethod.Normal);
        }

        if (_player.isRobot)
        {
            // Pool keys that also exist in the enemy data table become this level's enemy list;
            // each matching key adds one to its type's count.
            List<string> availableEnemies = Singleton<CharacterPool>.Instance.GetAllObjectKeys();
            List<string> huntForHireAvailableEnemies = Main.Instance.Data.enemies.Keys.ToList();

            List<EnemyData> availableEnemiesInThisLevel = new List<EnemyData>();
            if (availableEnemies != null && availableEnemies.Count > 0)
            {
                foreach (string enemyKey in availableEnemies)
                {
                    if (huntForHireAvailableEnemies.Contains(enemyKey))
                    {
                        availableEnemiesInThisLevel.Add(Main.Instance.Data.enemies[enemyKey]);
                    }
                }
            }

            if (availableEnemiesInThisLevel.Count > 0)
            {
                int totalHKACount = 0, totalSpiderTankCount = 0, totalSpiderBombCount = 0, totalKnightCount = 0, totalT720Count = 0;

                foreach (var enemyData in availableEnemiesInThisLevel)
                {
                    if (enemyData.CharacterType == CharacterData.eCharacterType.HunterKillerAerial)
                    {
                        totalHKACount++;
                    }
                    else if (enemyData.CharacterType == CharacterData.eCharacterType.SpiderTank)
                    {
                        totalSpiderTankCount++;
                    }
                    else if (enemyData.CharacterType == CharacterData.eCharacterType.SpiderBomb)
                    {
                        totalSpiderBombCount++;
                    }
                    else if (enemyData.CharacterType == CharacterData.eCharacterType.Bot)
                    {
                        // Bots with the "Heavy" mod count toward the T720 alert, and all other
                        // bots count toward the T800 alert.
                        if (enemyData.HasMod("Heavy"))
                        {
                            totalT720Count++;
                        }
                        else
                        {
                            totalKnightCount++;
                        }
                    }
                }

                //play intro VO
                if (Singleton<MissionManager>.Instance.CurrentMissionData.isBossMission == 1)
                {
                    if (totalHKACount > 0)
                    {
                        App.Instance.PlayArnoldVoiceOver("HKAAlert", _player.transform.position,
                            App.VOPlayMethod.Normal);
                    }
                    else if (totalSpiderTankCount > 0)
                    {
                        App.Instance.PlayArnoldVoiceOver("SpiderTankAlert", _player.transform.position,
                            App.VOPlayMethod.Normal);
                    }
                    else
                    {
                        App.Instance.PlayArnoldVoiceOver("BossAlert", _player.transform.position,
                            App.VOPlayMethod.Normal);
                    }
                }
                else if (totalHKACount > 0)
                {
                    App.Instance.PlayArnoldVoiceOver("HKAAlert", _player.transform.position, App.VOPlayMethod.Normal);
                }
                else if (totalSpiderTankCount > 0)
                {
                    App.Instance.PlayArnoldVoiceOver("SpiderTankAlert", _player.transform.position,
                        App.VOPlayMethod.Normal);
                }
                else if (totalSpiderBombCount > 0)
                {
                    App.Instance.PlayArnoldVoiceOver("SpiderBotAlert", _player.transform.position,
                        App.VOPlayMethod.Normal);
                }
                else if (totalT720Count > 0)
                {
                    App.Instance.PlayArnoldVoiceOver("T720Alert", _player.transform.position, App.VOPlayMethod.Normal);
                }
                else if (totalKnightCount > 0)
                {
                    App.Instance.PlayArnoldVoiceOver("T800Alert", _player.transform.position, App.VOPlayMethod.Normal);
                }
            }
        }
    }
}

/// <summary>
/// For PVE event missions without internet nothing is shown, so typing never starts. First-time
/// launches open the tutorial popup, and its callback starts typing Stage1. Later launches show the
/// SecondLaunch text in an auto-hiding info popup, and Update starts the typing when that popup
/// closes.
/// </summary>
private void ShowObjectivePopup(bool isFirstTime)
{
if (Singleton<MissionManager>.Instance.CurrentMissionData != null &&
    Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass() ==
    MissionData.MissionClass.PVEEvent)
{
    Singleton<InternetReachability>.Instance.ForceUpdate();
    if (!Singleton<InternetReachability>.Instance.Reachable)
    {
        return;
    }
}

if (isFirstTime)
{
    TutorialInfoPopup pop = TutorialInfoPopup.Open();
    
    string localized = Singleton<MissionManager>.Instance.CurrentMissionData.FirstLaunch;
    // Captured by the closure, so the callback types the Stage1 value read when the popup opened.
    string typingText = Singleton<MissionManager>.Instance.CurrentMissionData.Stage1;

    pop.Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_message"),
             Singleton<HdLocalizationManager>.Instance.Localize(localized),
             Singleton<HdLocalizationManager>.Instance.Localize("generic_next"),
             Tutorial.Speakers.Kim,
             () =>
             {
                 SetTypingObjText(Singleton<HdLocalizationManager>.Instance.Localize(typingText));
             }
        );
}
else
{
    string localized = Singleton<MissionManager>.Instance.CurrentMissionData.SecondLaunch;
    ShowInfoPopup(localized, true);
}
}

/// <summary>
/// True when the id matches an entry in the grind list for the player's current story tier.
/// </summary>
public bool IsGrindMission(string missionID)
{
string missionId = missionID;
List<MissionsSave.Completion> grindMissions = Main.Instance.PlayerInfo.missions.GetCurrentGrindMissions(Main.Instance.PlayerInfo.missions.storyTier);
if (grindMissions.Exists(x => x.id == missionId))
{
    return true;
}
return false;
}

/// <summary>
/// Same lookup as IsGrindMission, against the LTM mission list for the current story tier.
/// </summary>
public bool IsLTMMIssion(string missionID)
{
string missionId = missionID;
List<MissionsSave.Completion> ltmmMissions = Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(Main.Instance.PlayerInfo.missions.storyTier);
if (ltmmMissions.Exists(x => x.id == missionId))
{
    return true;
}
return false;
}

/// <summary>
/// Linear scan of every completed mission; true if any of them shares the objective type.
/// </summary>
bool IsObjectivePlayed(string objective)
{
var allCompleted = Main.Instance.PlayerInfo.missions.CompletedAll();
foreach (var mission in allCompleted)
{
    if (mission.objectiveType == objective)
    {
        return true;
    }
}
return false;
}

/// <summary>
/// Kill-all objectives get no typed text: the text is emptied and typing is not switched on. If
/// typing was already active, UpdateTypingText then returns at once on the empty text. Otherwise
/// typing restarts with a one-character prefix on the next update.
/// </summary>
public void SetTypingObjText(string text)
{
string objectiveType = Singleton<MissionManager>.Instance.CurrentMissionData.objectiveType;
if (objectiveType == "obj_Kill_All")
{
    mObjectiveText = string.Empty;
    return;
}
mIsTyping = true;
mObjectiveText = text;
mStringIdx = 1;
mTypingTimer = 0;
}

/// <summary>
/// Example for "Go": the first step shows "G" and sets the timer to 0.03; once the timer reaches
/// zero or below, the next update shows "Go", the index becomes 3 (length + 1) and typing stops.
/// The update that brings the timer to zero reveals nothing, so each character appears at least
/// 0.03 s plus one frame after the previous one.
/// </summary>
private void UpdateTypingText(float deltaTime)
{
if (string.IsNullOrEmpty(mObjectiveText))
{
    return;
}

if (mTypingTimer <= 0)
{
    string temp = mObjectiveText.Substring(0, mStringIdx);
    Main.Instance.Nui.hud.SetOBjectiveText(temp);
    mStringIdx++;
    if (mStringIdx == (mObjectiveText.Length + 1))
    {
        mIsTyping = false;
    }
    else
    {
        mTypingTimer = 0.03f;
    }
}
else
{
    mTypingTimer -= deltaTime;
}
}

/// <summary>
/// Skipped while a tutorial runs. It instantiates the popup prefab, localizes and sets the body
/// text and the title, attaches it to the centre UI anchor, resets its transform and places it 320
/// units down and -550 on z. With autohide it starts the three-second timer; otherwise it stays
/// until CloseInfoPopup is called.
/// </summary>
public void ShowInfoPopup(string text, bool autohide = false)
{
if (Tutorial.IsRunning())
{
    return;
}

string localized = text;
mObjectiveInfoObj = UnityEngine.Object.Instantiate(HdResources.Load("ObjectiveInfoPopup") as GameObject) as GameObject;
GameObject popup = Util.FindChild(mObjectiveInfoObj, "ObjectiveInfoPopup");
if (popup != null)
{
    ObjectiveInfoPopup scriptInstance = popup.GetComponent<ObjectiveInfoPopup>();
    if (scriptInstance != null)
    {
        scriptInstance.SetText(Singleton<HdLocalizationManager>.Instance.Localize(localized));
    }
}

GameObject titleObj = Util.FindChild(popup, "Title");
if (titleObj != null)
{
    UILabel label = titleObj.GetComponent<UILabel>();
    label.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_message");
}

mObjectiveInfoObj.transform.parent = Main.Instance.GetUIAnchorBySide(UIAnchor.Side.Center).transform;
mObjectiveInfoObj.transform.Reset();
mObjectiveInfoObj.transform.localPosition = new Vector3(0, -320, -550);

if (autohide)
{
    mInfoPopupTimer = 3.0f;
    mIsInfoPopupShown = true;
}

Main.Instance.Nui.hud.SetOBjectiveText(string.Empty);
}

/// <summary>
/// Destroys the current popup if there is one; an armed auto-hide timer keeps running.
/// </summary>
public void CloseInfoPopup()
{
if (mObjectiveInfoObj != null)
{
    UnityEngine.Object.Destroy(mObjectiveInfoObj);
}
}

/// <summary>
/// Calls LateUpdate on each active character. Each still-active cached object is then moved back in
/// front of the camera, so until HidePrecachedObjects runs these objects follow the camera every
/// frame.
/// </summary>
public void LateUpdate()
{
foreach (var character in characters)
{
    if (character != null && character.gameObject != null && character.gameObject.activeSelf)
    {
        character.LateUpdate();
    }
}

if (Camera != null)
{
    foreach (var item in mPrecachedObjects.Values)
    {
        if (item.activeSelf)
        {
            item.transform.position = Camera.transform.position + Camera.transform.forward.normalized * 0.5f;
        }
    }
}
}

/// <summary>
/// Considers every GenericFighter in the unfiltered character list, dead or inactive included. On
/// equal health the first one found is kept, and null is returned when there are none.
/// </summary>
public GenericFighter GetMissionCriticalNPCWithLowestHealth()
{
GenericFighter target = null;
float lowestHealth = float.MaxValue;
foreach (var item in characters)
{
    if (item is GenericFighter)
    {
        GenericFighter fighter = item as GenericFighter;
        if (fighter.health < lowestHealth)
        {
            target = fighter;
            lowestHealth = fighter.health;
        }
    }
}

return target;
}

private void UpdateOnEditor()
{
}


/// <summary>
/// The accessors below dereference sInstance and throw when no scene exists, so check Exists()
/// first. Mission is read from MissionManager, not from a field here.
/// </summary>
public static bool Exists() { return sInstance != null; }
public static Scene inst { get { return sInstance; } }
public static Hive Hive { get { return sInstance._hive; } }
public static EffectsManagerRBC EffectsManager { get { return sInstance._effectsManager; } }
public static ProjectileManager ProjectileManager { get { return sInstance._projectileManager; } }
public static Mission1 Mission { get { return Singleton<MissionManager>.Instance.CurrentMission; } }
public static MissionScore Score { get { return sInstance._score; } }


public static Player Player { get { return sInstance._player; } private set { sInstance._player = null; } }
public static GameCamera Camera { get { return sInstance._camera; } }
public static Camera MainCamera { get { return sInstance._mainCamera; } }
public static Transform MainCameraTransform { get { return sInstance._mainCameraTransform; } }
public static bool WarStateEnabled { get; set; }

public static GamePostEffects PostEffects { get { return sInstance._postEffects; } }
public static SceneGroups Groups { get { return sInstance._groups; } }

/// <summary>
/// Searches all loaded objects on every access; nothing is cached.
/// </summary>
public static DepthShadowLight Shadow { get { return UnityEngine.Object.FindObjectOfType(typeof(DepthShadowLight)) as DepthShadowLight; } }

/// <summary>
/// Static, so a pending request carries over to the next Scene instance if none is updating.
/// </summary>
private static bool recacheShadowRenderers = false;
public static void RecacheShadowRenderers()
{
    recacheShadowRenderers = true;
}

/// <summary>
/// Found and cached on first use. While none exists, each call searches again.
/// </summary>
public ShadowTrackerRendererBounds GetShadowTrackerRendererBounds()
{
    if (shadowTracker == null)
    {
        shadowTracker = GameObject.FindObjectOfType<ShadowTrackerRendererBounds>();
    }
    return shadowTracker;
}

public ShadowTrackerRendererBounds shadowTracker;

// -------------------------------------------------------------------------
// Character
// -------------------------------------------------------------------------
public static System.Action<Character> OnCharacterAdded = (a)=>{};
/// <summary>
/// Default no-op delegates let the registry invoke the callbacks without null checks. ClearAllChar
/// resets both to no-ops, which drops every subscriber.
/// </summary>
public static System.Action<Character> OnCharacterRemoved = (a)=>{};

/// <summary>
/// characters holds every registered character. The other three are subsets chosen by IsEnemy,
/// IsFriend and IsNonAggressive, and one character can be in several of them.
/// </summary>
protected static List<Character> characters = new List<Character>();
protected static List<Character> enemies = new List<Character>();
protected static List<Character> friends = new List<Character>();
protected static List<Character> nonAggressiveChars = new List<Character>();

/// <summary>
/// There is no duplicate check: adding twice stores the character twice and fires OnCharacterAdded
/// twice, while each RemoveChar takes out one copy.
/// </summary>
public static void AddChar(Character character)
{
    AddRemoveChar(character, true);
}

public static void RemoveChar(Character character)
{
    AddRemoveChar(character, false);
}

/// <summary>
/// Stops the player's melee sounds and clears bot states and locators while the characters are
/// still listed. It then destroys each character, returning the player through
/// DestroyPlayerInstance and the others through DestroyInstance, and empties the lists without
/// firing OnCharacterRemoved.
/// </summary>
public static void ClearAllChar()
{
    // stop playing attack sounds that are managed by player
    if (Player != null)
    {
        Player.StopMeleeAttack();
    }

    ClearAllBotStates();

    for (int i = 0; i < characters.Count; ++i)
    {
        var c = characters[i];
        if (c != null)
        {
            c.DestroyMyself();

            // remove player in CharacterPool.
            if (c is Player)
            {
                Singleton<CharacterPool>.Instance.DestroyPlayerInstance();
            }
            else
            {
                Singleton<CharacterPool>.Instance.DestroyInstance(c.gameObject, c.data.id);
            }
        }
    }

    nonAggressiveChars.Clear();
    friends.Clear();
    enemies.Clear();
    characters.Clear();
    OnCharacterAdded = (a)=>{};
    OnCharacterRemoved = (a)=>{};
    Player = null;
}

/// <summary>
/// Walks backwards because RemoveChar shrinks the list. Players are skipped, and IsNotAlive decides
/// the rest. DestroyMyself runs before unregistering, and turrets are not returned to the pool.
/// </summary>
public static void ClearDeadChars()
{
    for (var i = characters.Count - 1; i >= 0; i--)
    {
        var character = characters[i];
        if (character is Player == false)
        {
            if (character.IsNotAlive())
            {
                character.DestroyMyself();
                RemoveChar(character);
                if (character is Turret == false)
                {
                    Singleton<CharacterPool>.Instance.DestroyInstance(character.gameObject, character.data.id);
                }
            }
        }
    }
}

/// <summary>
/// Friends returns the live list, so RemoveChar shrinks it during the loop; iterating backwards
/// keeps the indexes valid. Player entries are left in place.
/// </summary>
public static void ClearFriends()
{
    if ((Friends != null) && (Friends.Count > 0))
    {
        var fl = Friends;
        for (int i = fl.Count - 1; i >= 0; i--)
        {
            if (fl[i] is Player)
            {
                continue;
            }
            var friend = fl[i];
            friend.DestroyMyself();
            RemoveChar(friend);
            Singleton<CharacterPool>.Instance.DestroyInstance(friend.gameObject, friend.data.id);
        }
    }
}

/// <summary>
/// Humans release their locator and bots clear their state machine; a character that is both gets
/// both.
/// </summary>
public static void ClearAllBotStates()
{
    for (int i = 0; i < Scene.characters.Count; i++)
    {
        if (Scene.characters[i] is Human)
        {
            var human = Scene.characters[i] as Human;
            human.FreeCurrentLocator();
        }

        if (Scene.characters[i] is Bot)
        {
            var bot = Scene.characters[i] as Bot;
            bot.ClearStateMachine();
        }
    }
}

/// <summary>
/// On add, the character is listed before OnCharacterAdded fires. On remove, OnCharacterRemoved
/// fires while it is still listed. Subset membership follows the character's answers at the time of
/// each call. Enemy changes rebuild EnemiesThisFrame at once, and every call requests a shadow
/// recache for the next Update.
/// </summary>
private static void AddRemoveChar(Character character, bool add)
{
    if (add)
    {
        characters.Add(character);
        OnCharacterAdded(character);
    }
    else
    {
        OnCharacterRemoved(character);
        characters.Remove(character);
    }

    if (character.IsEnemy())
    {
        if (add)
            enemies.Add(character);
        else
            enemies.Remove(character);

        UpdateEnemiesThisFrame();
    }

    if (character.IsFriend())
    {
        if (add)
            friends.Add(character);
        else
            friends.Remove(character);
    }

    if (character.IsNonAggressive())
    {
        if (add)
            nonAggressiveChars.Add(character);
        else
        {
            nonAggressiveChars.Remove(character);
        }
    }

    RecacheShadowRenderers();
}

/// <summary>
/// nameList is comma-separated with no trimming, so "A,B" yields "A" and "B", but "A, B" yields "
/// B". For each name it resets the pool's instances and unregisters matching GenericFighter
/// friends.
/// </summary>
public static void HidePrevInstance(string nameList)
{
    string[] charNames = nameList.Split(',');
    for (int i = 0; i < charNames.Length; i++)
    {
        Singleton<CharacterPool>.Instance.ResetAllInstancesOfPoolObject(charNames[i]);
        if ((Friends != null) && (Friends.Count > 0))
        {
            for (int j = Friends.Count - 1; j >= 0; j--)
            {
                var fighter = Friends[j] as GenericFighter;
                if (fighter != null && fighter.data.name == charNames[i])
                {
                    RemoveChar(Friends[j]);
                }
            }
        }
    }
}

/// <summary>
/// Requires an existing object that is active both itself and in the hierarchy, and also alive
/// unless excludeDead is false.
/// </summary>
public static bool FilterChar(Character c, bool excludeDead = true)
{
    return c.gameObject != null && c.gameObject.activeSelf &&
           c.gameObject.activeInHierarchy &&
           ((!excludeDead) || c.IsAlive());
}

private static List<T> FilterChars<T>(List<T> from) where T : Character
{
    return from.Where(c => FilterChar(c, true)).ToList();
}

/// <summary>
/// Chars builds a new filtered list on each access. CharsAll is the live registry list itself, so
/// changing it changes the registry.
/// </summary>
public static List<Character> Chars { get { return FilterChars(characters); } }
public static List<Character> CharsAll { get { return characters; } }

/// <summary>
/// Rebuilt only when an enemy is added or removed. An enemy that dies or is deactivated without
/// RemoveChar stays in this list until the next rebuild.
/// </summary>
public static List<Character> EnemiesThisFrame = new List<Character>();
public static void UpdateEnemiesThisFrame()
{
    EnemiesThisFrame.Clear();
    int numEnemies = enemies.Count;
    if ( numEnemies > 0 ) {
        var c = numEnemies > 0 ? enemies[0] : null;
        for ( int i = 0; i < numEnemies; ++i ) {
           c = enemies[i];
            if ( c.gameObject != null &&
                  c.gameObject.activeSelf &&
                  c.gameObject.activeInHierarchy &&
                  c.IsAlive() ) {
                EnemiesThisFrame.Add(c);
             }
        }
    }
}
/// <summary>
/// Returns the cached list above, not a fresh filter.
/// </summary>
public static List<Character> Enemies { get { return EnemiesThisFrame; } }
/// <summary>
/// Checks the live enemies list with FilterChar and stops at the first match.
/// </summary>
public static bool HasAnyAliveEnemy
{
    get
    {
        for (int i = 0; i < enemies.Count; i++)
        {
            if (FilterChar(enemies[i], true))
            {
                return true;
            }
        }
        return false;
    }
}

/// <summary>
/// Same as HasAnyAliveEnemy but over friends, and it counts only Drone entries.
/// </summary>
public static bool HasAnyAliveFriendlyDrones
{
    get
    {
        for (int i = 0; i < friends.Count; i++)
        {
            if ((friends[i] is Drone) == false)
            {
                continue;
            }

            if (FilterChar(friends[i], true))
            {
                return true;
            }
        }
        return false;
    }
}

public static int AliveEnemyCount
{
    get
    {
        int numAlive = 0;
        for (int i = 0; i < enemies.Count; i++)
        {
            if (FilterChar(enemies[i], true))
            {
                numAlive++;
            }
        }
        return numAlive++;
    }
}

public static List<Character> Friends { get { return friends; } }
/// <summary>
/// Builds a new list each call, including dead or inactive turrets.
/// </summary>
public static List<Character> Turrets { get { return enemies.Where(e => e is Turret).ToList(); } }
public static List<Character> NonAggressiveChars { get { return nonAggressiveChars; } }

// -------------------------------------------------------------------------
// Destructible
// -------------------------------------------------------------------------
public static System.Action<Destructible> OnDestructibleAdded = (a)=>{};
public static System.Action<Destructible> OnDestructibleRemoved = (a)=>{};

/// <summary>
/// HashSets ignore duplicate adds, although OnDestructibleAdded still fires for them.
/// </summary>
protected static HashSet<Destructible> destructibles = new HashSet<Destructible>();
protected static HashSet<Destructible> explosives = new HashSet<Destructible>();

public static void AddDestructible(Destructible destructible)
{
    AddRemoveDestructible(destructible, true);
}

public static void RemoveDestructible(Destructible destructible)
{
    AddRemoveDestructible(destructible, false);
}

/// <summary>
/// Uses the same callback ordering as AddRemoveChar; the explosive subset follows IsExplosive at
/// the time of each call.
/// </summary>
private static void AddRemoveDestructible(Destructible destructible, bool add)
{
    if (add)
    {
        destructibles.Add(destructible);
        OnDestructibleAdded(destructible);
    }
    else
    {
        OnDestructibleRemoved(destructible);
        destructibles.Remove(destructible);
    }

    if (destructible.IsExplosive())
    {
        if (add)
            explosives.Add(destructible);
        else
            explosives.Remove(destructible);
    }
}

public static HashSet<Destructible> Destructibles { get { return destructibles; } }
public static HashSet<Destructible> Explosives { get { return explosives; } }

// -------------------------------------------------------------------------
// Search
// -------------------------------------------------------------------------
public static void FindNearby(Vector3 center, float distance, int layerMask, System.Func<GameObject, bool> action)
{
    // Physics.OverlapSphere returns every collider on the masked layers inside the sphere. The
    // callback returning false ends the loop early.
    var cols = Physics.OverlapSphere(center, distance, layerMask);
    foreach (var col in cols)
    {
        if (action(col.gameObject) == false)
        {
            break;
        }
    }
}

public static HashSet<T> Nearby<T>(Vector3 center, float distance, int layerMask) where T : Component
{
    return Nearby<T>(center, distance, layerMask, false);
}

/// <summary>
/// Several colliders on one object collapse into a single HashSet entry. With upwards, the
/// component is taken from Util.FindComponentUpwards instead of from the collider's own object.
/// </summary>
public static HashSet<T> Nearby<T>(Vector3 center, float distance, int layerMask, bool upwards) where T : Component
{
    HashSet<T> nearby = new HashSet<T>();

    if (!upwards)
    {
        FindNearby(center, distance, layerMask, g =>
        {
            var instance = g.GetComponent<T>();
            if (instance)
            {
                nearby.Add(instance);
            }
            return true;
        });
    }
    else
    {
        FindNearby(center, distance, layerMask, g =>
        {
            var instance = Util.FindComponentUpwards<T>(g);
            if (instance && !nearby.Contains(instance))
            {
                nearby.Add(instance);
            }
            return true;
        });
    }

    return nearby;
}

/// <summary>
/// Returns the first T found, in the order OverlapSphere produced, or null if there is none.
/// </summary>
public static T NearbyAny<T>(Vector3 center, float distance, int layerMask) where T : Component
{
    T result = null;

    FindNearby(center, distance, layerMask, g =>
    {
        var instance = g.GetComponent<T>();
        if (instance)
        {
            result = instance;
            return false;
        }
        return true;
    });

    return result;
}

/// <summary>
/// The shifts set one bit per layer and the OR merges them, so both hitable and ragdoll colliders
/// are queried. Each hit maps to its owning character through CharacterData.Owner and is kept only
/// if it is of type C and passes FilterChar.
/// </summary>
public static HashSet<C> Nearby<C>(Vector3 center, float distance) where C : Character
{
    HashSet<C> nearby = new HashSet<C>();

    FindNearby(center, distance,
               (1 << Const.LayerHitable) | (1 << Const.LayerRagdoll),
               g =>
               {
                   if (g.activeSelf)
                   {
                       if (g.GetComponent<CharacterData>() != null)
                       {
                           var c = g.GetComponent<CharacterData>().Owner as C;
                           if (c != null)
                               if (FilterChar(c, true))
                               {
                                   nearby.Add(c);
                               }
                           return true;
                       }
                   }

                   return false;
               });

    return nearby;
}

/// <summary>
/// Queries the hitable layer only and stops at the first living, active character of type C.
/// </summary>
public static C NearbyAny<C>(Vector3 center, float distance) where C : Character
{
    C result = null;

    FindNearby(center, distance, 1 << Const.LayerHitable,
               g =>
               {
                   var c = g.GetComponent<CharacterData>().Owner as C;
                   if (c != null)
                       if (FilterChar(c, true))
                       {
                           result = c;
                           return false;
                       }

                   return true;
               });
    return result;
}

/// <summary>
/// Does not use physics. It checks every registered character, dead or inactive included, by
/// transform distance strictly below the given distance.
/// </summary>
public static List<Character> FindCharactersNearby(Vector3 center, float distance)
{
    List<Character> nearbyCharacters = new List<Character>();

    foreach (var c in CharsAll)
    {
        float distToTarget = Vector3.Distance(c.transform.position, center);
        if (Mathf.Abs(distToTarget) < distance)
        {
            nearbyCharacters.Add(c);
        }
    }

    return nearbyCharacters;
}
#region NestedClasses

/// <summary>
/// Three named container transforms, created at the scene root rather than under the Scene object
/// when the Scene is constructed.
/// </summary>
public class SceneGroups
{
    public Transform Ragdolls;
    public Transform Statics;
    public Transform Projectiles;

    public SceneGroups()
    {
        Ragdolls = new GameObject("Ragdolls").transform;
        Statics = new GameObject("Statics").transform;
        Projectiles = new GameObject("Projectiles").transform;
    }
}


#endregion NestedClasses
}
