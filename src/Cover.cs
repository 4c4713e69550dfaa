/*
 * Builds a cover spot for characters. ReInit rebuilds an In child on the nav mesh and decides
 * whether the spot is sit, stand or uncovered, probing for obstacles at gun heights when set to
 * Auto. It then probes six out places to the side and creates an Out_ child for each usable one.
 * One usable out is picked at random as the current outside, and non-enemy covers with none are
 * destroyed in play mode. For covered spots it collects nearby destructibles, then prunes them or
 * fully re-inits when they break. Runs in edit mode too, where Update performs the first ReInit
 * lazily.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

//--------------------------------

[ExecuteInEditMode]
public class Cover : Locator
{
  public enum PlaceIn { Auto, Sit, Stand, SitUnc, StandUnc }
  public enum Presence { Auto, On, Off }
  public enum Change { Uncovered }
  public enum Place { OutStand, OutSit, OutRoll, OutRaise, OutUp, OutDown }
  public enum Side { Left, Right }

  private const float sittingGunHeight = 0.7f;
  private const float standingGunHeight = 1.5f;

  public const float GIZMO_SPHERE_RADIUS = 0.2f;
  private const float GIZMO_WIDTH = 0.8f;
  private const float GIZMO_HEIGHT = 1.8f;

  public Side side = Side.Right;
  /// <summary>
  /// Presence of each out place; after ReInit every Place has an entry that is On or Off.
  /// </summary>
  protected Dictionary<Place, Presence> places = new Dictionary<Place, Presence>();

  [SerializeField]
  protected bool _matchCoverInOut; //< workaround to Unity Inspector bug that doesn't display PlaceInEnum

  [SerializeField]
  protected Cover.PlaceIn _placeIn; // PlaceInEnum

  //---

  protected bool mMarkAsOccupied = false;

  //-Public Properties--------------

  public bool MarkAsOccupied { get { return mMarkAsOccupied; } set { mMarkAsOccupied = value; } }
  /// <summary>
  /// Runtime copy of _placeIn, with Auto resolved by ReInit, so the inspector value is never
  /// overwritten.
  /// </summary>
  protected PlaceIn placeIn;
  public Place place { get; protected set; }

  //-Public Methods--------------

  public void RemoveChildrenBeforeSavingScene()
  {
  }

  public HashSet<Destructible> GetDestructibles()
  {
    if (destructibles != null)
      return destructibles;
    else
      return new HashSet<Destructible>();
  }

  public bool IsFullyBroken()
  {
    return GetDestructibles().Count == 0;
  }

  public void SetNavMeshObstaclesStatus(bool enabled)
  {
    var l = GetDestructibles().ToList();
    if (l.Count > 0)
      foreach (var d in l)
        d.SetNavMeshObstaclesStatus(enabled);
  }

  //-Locals-----------------------

  /// <summary>
  /// Every out place starts Auto, so ReInit decides each by probing for obstacles.
  /// </summary>
  protected virtual void FillOutPlaces()
  {
    foreach (Place p in Enum.GetValues(typeof(Place)))
      places[p] = Presence.Auto;
  }

  protected virtual void PostPlaceIn()
  {
    // OutRaise is only decided here while still Auto: a sitting cover gets it On, any other cover
    // gets it Off.
    if (PresenceOfPlace(Place.OutRaise) == Presence.Auto)
      places[Place.OutRaise] = placeIn == PlaceIn.Sit ? Presence.On : Presence.Off;

    // uncovered enemies have no locator and are never covered, but I want to place enemies as if they were OutDown (or OutUp) 
      if (placeIn == PlaceIn.SitUnc)
        places[Place.OutDown] = Presence.On;
      if (placeIn == PlaceIn.StandUnc)
        places[Place.OutUp] = Presence.On;

    // Uncovered spots drop OutStand, OutSit, OutRoll and OutRaise, leaving only OutUp and OutDown;
    // the one not forced On above stays Auto and is probed in ReInit.
    if (!IsCovered())
        Enum.GetValues(typeof(Place)).Cast<Place>().ToList().ForEach(p =>
        {
            if (IsOutPlaceFromCovered(p))
                places[p] = Presence.Off;
        });
  }

  HashSet<Destructible> destructibles;

  protected bool initialized = false;

  protected override void Awake()
  {
    base.Awake();
    // Created here rather than at the declaration, so AddPath and GetPathToCover rely on Awake
    // having run.
    mPlayerPaths = new List<PlayerPath>();
    if (Application.isPlaying)
      ReInit();
  }

  protected virtual void ReInit()
  {
    LogTo("Mission.Cover");

    // A repeat run must drop the old entries, otherwise Out transforms and rays from a previous
    // layout would survive into the new one.
    if (initialized)
    {
      places.Clear();
      _outs.Clear();
      _placesRays.Clear();
    }

    // Removes every In, Out and Out_ child left by an earlier run before new ones are created; in
    // play mode Destroy only takes effect at the end of the frame.
    Util.FindCustomChildren(this, c => c.name == "In" || c.name == "Out" || c.name.StartsWith("Out_"))
        .ForEach(c => {
            Util.DoForHierarchyReverse(c, n =>
                {
                    // prevent Unity from failing during Edit scene save
                    if (Application.isPlaying)
                        Destroy(n);
                    else
                        DestroyImmediate(n);
                });
    });

    // Later re-runs start again from the inspector value, so Auto is re-probed each time.
    placeIn = _placeIn;
    _in = Util.CreateChild(gameObject, "In").transform;
    Util.PlaceOnNavMesh(_in.gameObject);
    _insideCharacterRotation = _in.rotation;

    // Must run before PostPlaceIn, which expects every place to start as Auto.
    FillOutPlaces();
    // Auto resolves to Stand if a 1 m forward ray at 1.5 m hits something, else Sit if one at 0.7
    // m hits, else StandUnc during a live mission, else a position hash: x 3.2 plus z 0.5 gives
    // 3.7 % 1 = 0.7, above 0.66, so SitUnc; a negative sum gives a non-positive remainder and
    // always StandUnc.
    if (placeIn == PlaceIn.Auto)
    {
      if (Util.AnyObstacles(inside.position + Vector3.up * standingGunHeight, inside.position + Vector3.up * standingGunHeight + inside.forward * 1.0f))
        placeIn = PlaceIn.Stand;
      else if (Util.AnyObstacles(inside.position + Vector3.up * sittingGunHeight, inside.position + Vector3.up * sittingGunHeight + inside.forward * 1.0f))
        placeIn = PlaceIn.Sit;
      else if (Application.isPlaying && Scene.Exists() && Scene.Mission != null)
        placeIn = PlaceIn.StandUnc;
      else
        placeIn = (transform.position.x + transform.position.z) % 1.0f > 0.66f ? PlaceIn.SitUnc : PlaceIn.StandUnc;
    }

    PostPlaceIn();

    foreach (Place p in Enum.GetValues(typeof(Place)))
    {
      var presence = PresenceOfPlace(p);
      // The out point lies OutPlaceToRange metres along the cover's right axis, snapped to the nav
      // mesh.
      var pos = Util.SamplePosition(transform.position + transform.right * OutPlaceToRange(p));
      var forward = transform.forward;

      if (presence == Presence.Auto)
      {
        // Sitting outs probe at 0.7 m, standing ones at 1.5 m, each with a 2 m forward ray.
        var gunHeight = Vector3.up * (IsSittingOut(p) ? sittingGunHeight : standingGunHeight);
        bool outObstacles = Util.AnyObstacles(pos + gunHeight, pos + gunHeight + forward * 2.0f);

        var ch = Util.SamplePosition(pos);
        // distance from inside.position.y
        var floorLevelWithInside = Mathf.Abs(ch.y - inside.position.y) < GIZMO_SPHERE_RADIUS;

          //zeroing y is dirty work here
        var floorInPosition = (Util.ZeroY(Util.SamplePosition(pos)) - Util.ZeroY(pos)).magnitude < 0.01f;

        // An Auto place is turned On only when the ray is clear, the sampled floor lies within
        // GIZMO_SPHERE_RADIUS (0.2) of the In height, and snapping moved the point less than 0.01
        // horizontally; a floor 0.3 lower turns it Off.
        presence =
          outObstacles || !floorLevelWithInside || !floorInPosition
          ? Presence.Off
          : Presence.On;

        // Rays are recorded only for probed places; places already forced On or Off get no entry.
        _placesRays[p] = new Ray(pos + gunHeight, forward * 0.5f);
      }

      places[p] = presence;

      if (presence == Presence.On)
      {
        // The Out_ prefix matches the cleanup filter above, so these children are removed on the
        // next ReInit.
        _outs[p] = Util.CreateChild(gameObject, "Out_" + p.ToString()).transform;
        _outs[p].position = pos;
        _outs[p].forward = forward;
      }
    }

    // Every On place now has an Out child, so the lookup in PickRandomPlaceOut finds one.
    PickRandomPlaceOut();
      
    // An EnemyCover with no usable out is kept, with outside left null.
    if (Application.isPlaying && _out == null && !(this is EnemyCover))
    {
      Destroy(gameObject);
      return;
    }

    if (IsCovered())
    {
      var isEditor = !Application.isPlaying;

      // Collects destructibles in a sphere of radius 0.8 centred 1 m up and 0.8 m in front of In;
      // the editor keeps already destroyed ones.
      destructibles = Scene.Nearby<Destructible>(inside.position + Vector3.up * 1.0f + inside.forward * GIZMO_WIDTH, GIZMO_WIDTH, Const.MaskCover, true)
        .Where(d => d != null && (isEditor || !d.IsDestroyed())).ToHashSet();
    }
    else
      destructibles = null;

    initialized = true;
  }

  protected virtual void Update()
  {
    // Awake only initializes in play mode, so in edit mode the first Update builds the children.
    if (!Application.isPlaying && !initialized)
      ReInit();

    // Checked at most about once per second; an EnemyCover rebuilds its whole layout when a
    // destructible breaks, other covers just drop the broken ones.
    if (Application.isPlaying && destructibles != null && Util.DoRarely(this, "destroyed_destructibles", 1.0f))
    {
      if (destructibles.Any(d => d == null || d.IsDestroyed()))
      {
        if (this is EnemyCover)
          ReInit();
        else
          destructibles = destructibles.Where(d => !(d == null || d.IsDestroyed())).ToHashSet();
      }
    }
  }

  protected virtual void OnDestroy()
  {
  }

  // if place doesn't exist - it is 'Off' by default
  protected Presence PresenceOfPlace(Place place)
  {
    // A place missing from the map counts as Off.
    return !places.ContainsKey(place) ? Presence.Off : places[place];
  }

  protected static void DontSave(GameObject obj)
  {
    HdDebug.Assert(false, "HideFlags.DontSave is dangerous, can cause Check Consistency errors in Unity; see http://answers.unity3d.com/questions/609621/hideflagsdontsave-causes-checkconsistency-transfor.html");
  }

  //-Describe placements ----------

  protected Dictionary<Place, Transform> _outs = new Dictionary<Place, Transform>();

  private Transform _in, _out;
  public Transform inside { get { return _in; } }
  public Transform outside { get { return _out; } }

  private List<PlayerPath> mPlayerPaths;

  protected Dictionary<Place, Ray> _placesRays = new Dictionary<Place, Ray>();

  /// <summary>
  /// OutUp and OutDown are the only places that do not need a covered spot.
  /// </summary>
  protected bool IsOutPlaceFromCovered(Place place)
  {
    return place != Place.OutUp && place != Place.OutDown;
  }

  protected Quaternion _insideCharacterRotation;
  public Quaternion insideCharacterRotation { get { return _insideCharacterRotation; } }
  public Vector3 insideCharacterPosition { get { return inside.transform.position; } }

  protected virtual Color GetColor()
  {
    return Color.white;
  }

  //-Public Methods---------------

  public bool IsCovered()
  {
    // Auto counts as covered; ReInit resolves Auto before any caller inside this class asks.
    return placeIn != Cover.PlaceIn.SitUnc && placeIn != Cover.PlaceIn.StandUnc;
  }

  /// <summary>
  /// Sideways offset of an out: Right side with OutRoll gives 2.0, Left side with OutSit gives
  /// -0.7, and OutRaise, OutUp and OutDown stay at 0; _matchCoverInOut puts every out at 0.
  /// </summary>
  protected float OutPlaceToRange(Place place)
  {
    if (_matchCoverInOut)
      return 0.0f;

    return (side == Side.Right ? 1 : -1) *
      (place == Place.OutRaise || place == Place.OutUp || place == Place.OutDown
      ? 0.0f
      : place == Place.OutRoll
      ? 2.0f
      : sittingGunHeight);
  }

  public float OutRange()
  {
    return OutPlaceToRange(place);
  }

  /// <summary>
  /// Integer bucket 0, 2 or 3 for the current place; unlike OutRange it ignores side and
  /// _matchCoverInOut.
  /// </summary>
  public int OutRangeAsInt()
  {
    return (int)(place == Place.OutRaise || place == Place.OutUp || place == Place.OutDown
      ? 0
      : place == Place.OutRoll
      ? 3
      : 2);
  }

  protected bool IsSittingOut(Place p)
  {
    return p == Place.OutSit || p == Place.OutRoll || p == Place.OutDown;
  }

  public bool IsSittingOut()
  {
    return IsSittingOut(place);
  }

  public virtual bool IsSittingIn()
  {
    return placeIn == PlaceIn.Sit || placeIn == PlaceIn.SitUnc;
  }

  // allows to have dynamic cover positions, with final decision of whether the position is available 
  // made when actually creating the player at it
  public override bool IsFreeToOccupy()
  {
    // Only the manual occupied flag is consulted here.
    return !mMarkAsOccupied;
  }

  public void AddPath(PlayerPath path)
  {
    mPlayerPaths.Add(path);
  }

  /// <summary>
  /// Linear search; returns the first stored path to that cover, or null when none was added.
  /// </summary>
  public PlayerPath GetPathToCover(global::Cover cover)
  {
    foreach (var p in mPlayerPaths)
    {
      if (p.DestinationCover == cover)
      {
        return p;
      }
    }

    return null;
  }

  public void PickRandomPlaceOut()
  {
    // Candidates are all On places; the random choice sets both place and the outside transform.
    var outs = places.Keys.Where(p => places[p] == Presence.On).ToList();
    if (outs.Count == 0)
    {
      if (Application.isPlaying)
      {
        var path = new List<string>();
        // The loop stops at the root without adding its name: a cover B under Root/A is logged as
        // A/B.
        for (var par = this.gameObject; par.transform.parent != null; par = par.transform.parent.gameObject)
          path.Add(par.name);
        path.Reverse();
        log.Error(this.gameObject, "no possible outs for cover {0} at {1}", String.Join("/", path.ToArray()), transform.position);
      }
      _out = null;
      return;
    }

    place = Util.RandomFrom(outs);
    _out = _outs[place];
  }

  /// <summary>
  /// Any change to a destructible rebuilds the whole cover, including its In and Out children.
  /// </summary>
  public void OnDestructibleChanged(Destructible destructible)
  {
      ReInit();
  }

  /// <summary>
  /// An instant destruction only drops that destructible from the set, without re-probing the
  /// places.
  /// </summary>
  public void OnInstantlyDestroyed(Destructible destructible)
  {
    if (destructibles != null)
      destructibles.Remove(destructible);
  }

  //---

}
