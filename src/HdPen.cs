/*
 * Marks out a rectangular area in the scene and splits it into slots that characters can occupy.
 * Init turns the corner points from HdPenManager.GenerateCornerPoints into a checkerboard of
 * ground slots, or a single slot for a fly pen. The add, remove and query methods then read and
 * write the occupant of each CharacterPoint. Geometry helpers test whether a point lies inside the
 * rectangle by summing corner angles, and measure how far a direction runs before leaving it.
 * Corners are cached lazily, and setting Position refreshes both the cache and the slots.
 */
using System.Collections.Generic;
using UnityEngine;

public class HdPen : Locator
{
    public bool m_canDoMelee = true;
    /// <summary>
    /// Side length, in local-scale units, of one grid cell; Init and HdPenManager.ShowCharPoints
    /// both divide the pen scale by it.
    /// </summary>
    private const float kCharacterSquareSide = 1.5f;

    public eType mType;
    public bool m_isPatrol;
    float mDistanceFromPlayer = 0;
    Vector3[] mCornerPoints = null;
    int mMaxCharacterCount;
    /// <summary>
    /// Slot array whose index order follows the grid scan in Init; the Position setter relies on
    /// that order when it copies occupants back.
    /// </summary>
    CharacterPoint[] mCharactersPoints;

    protected override void Awake()
    {
        base.Awake();

        HdPenManager.GenerateCornerPoints(gameObject);
        Init();
    }

    /// <summary>
    /// A fly pen gets one slot at its transform. A ground pen divides each side by 1.5, truncating,
    /// and keeps every other cell in a checkerboard. A pen scaled 6 by 4.5 gives divX 4 and divZ 3,
    /// so twelve cells and ceil(12 / 2) = 6 slots. A side under 1.5 gives zero divisions and no
    /// slots.
    /// </summary>
    private void Init()
    {
        if (mType == eType.Fly)
        {
            mMaxCharacterCount = 1;
            mCharactersPoints = new CharacterPoint[mMaxCharacterCount];
            mCharactersPoints[0] = new CharacterPoint(transform.position, this);
            return;
        }

        float scaleZ = gameObject.transform.localScale.z;
        float scaleX = gameObject.transform.localScale.x;

        int divZ = (int)(scaleZ / kCharacterSquareSide);
        int divX = (int)(scaleX / kCharacterSquareSide);

        mMaxCharacterCount = Mathf.CeilToInt((divZ * divX) / 2.0f);
        mCharactersPoints = new CharacterPoint[mMaxCharacterCount];

        int index = 0;

        // Corner 0 to 1 runs along the local z side and corner 0 to 3 along the local x side, so
        // each step is one cell width along that side.
        Vector3 zDir = CornerPoints[1] - CornerPoints[0];
        Vector3 zStep = zDir.normalized * scaleZ / divZ;
        Vector3 xStep = (CornerPoints[3] - CornerPoints[0]).normalized * scaleX / divX;

        // Centre of the first cell, half a step in from corner 0 on both axes.
        Vector3 half = CornerPoints[0] + (zStep / 2) + (xStep / 2);
        for (int i = 0; i < divZ; i++)
        {
            for (int j = 0; j < divX; j++)
            {
                // True when i + j is even; for an odd cell total this keeps the extra cell, which
                // is why the count uses CeilToInt (3 by 3 gives 5 slots).
                if ((i % 2 == 0 && j % 2 == 0) || (i % 2 == 1 && j % 2 == 1))
                {
                    Vector3 point = half + i * (zStep) + j * xStep;
                    mCharactersPoints[index] = new CharacterPoint(Util.SamplePosition(point), this);
                    index++;
                }
            }
        }
        HdDebug.Assert(index == mMaxCharacterCount, " count doesnt match ");
    }

    ~HdPen()
    {
    }

    /// <summary>
    /// Returns null when there are no connectors or none has room. Among free connectors it prefers
    /// pens whose patrol flag is the opposite of Scene.WarStateEnabled: patrol pens outside war
    /// state, non-patrol pens during it. Only when no such pen is free does it pick from all free
    /// connectors.
    /// </summary>
    override public Locator GetRandomConnector()
    {
        if (connectors.Length == 0)
            return null;

        List<Locator> l_freeConnectors = new List<Locator>();
        foreach (var connector in connectors)
        {
            if (connector.IsFreeToOccupy())
                l_freeConnectors.Add(connector);
        }
        if (l_freeConnectors.Count == 0)
        {
            return null;
        }

        // filter if npc or not
        List<Locator> l_filterConnector = l_freeConnectors.FindAll((a) =>
        {
            return (a is HdPen && ((HdPen)a).m_isPatrol == !Scene.WarStateEnabled);
        });
        if (l_filterConnector.Count > 0)
            return Util.RandomFrom(l_filterConnector);


        return Util.RandomFrom(l_freeConnectors);
    }


    /// <summary>
    /// True while any slot is empty; a pen with no slots always reports full.
    /// </summary>
    public override bool IsFreeToOccupy()
    {
        foreach (var c in mCharactersPoints)
        {
            if (c.Character == null)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Clears only the first slot holding this character; an unknown character leaves the pen
    /// unchanged.
    /// </summary>
    public void RemoveCharacter(Character character)
    {
        foreach (var c in mCharactersPoints)
        {
            if (c.Character == character)
            {
                c.Character = null;
                return;
            }
        }
        return;
    }

    public void Destroy()
    {
        if (this.gameObject != null)
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Inside the rectangle the angles from GetTotalDiagonalAngle add up to 360 degrees, outside
    /// they add up to less, so 359 leaves room for floating-point error.
    /// </summary>
    public bool ContainsPoint(Vector3 point)
    {
        if (GetTotalDiagonalAngle(point) > 359.0f)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The result is a whole number of 0.2 steps, so it can pass the edge by up to one step, and an
    /// origin already outside still returns one step. With a unit direction and the edge 0.5 away,
    /// probes at 0.2 and 0.4 are inside and 0.6 is not, giving 0.6.
    /// </summary>
    public float GetDisanceInDirection(Vector3 direction, Vector3 origin)
    {
        Vector3 move = origin + direction * 0.2f;
        while (ContainsPoint(move))
        {
            move = move + direction * 0.2f;
        }

        float distance = (move - origin).magnitude;
        return distance;
    }

    /// <summary>
    /// Returns the distance to the nearest plane the ray hits, or 100 when no hit is closer. For
    /// each corner i the plane passes through that corner with its normal along the flattened edge
    /// to the next corner. On a rectangle that plane holds the other side meeting at corner i.
    /// </summary>
    public float GetDisanceInDirectionWithRayCast(Vector3 direction, Vector3 origin)
    {
        Vector3[] points = this.CornerPoints;
        Ray ray = new Ray();
        ray.direction = direction;
        ray.origin = origin;

        float rayCastDistance = 100;
        for (int i = 0; i < points.Length; i++)
        {
            // Wraps the last corner back to corner 0 so all four edges are visited.
            int next = i + 1 <= points.Length - 1 ? i + 1 : 0;

            Vector3 dir = points[i] - points[next];
            // Zeroing y keeps each plane vertical, so only horizontal distance counts.
            dir.y = 0;
            dir.Normalize();

            Plane plane = new Plane(dir, points[i]);

            float planeDistance;
            if (plane.Raycast(ray, out planeDistance))
            {
                if (planeDistance < rayCastDistance)
                    rayCastDistance = planeDistance;
            }
        }
        return rayCastDistance;
    }

    public Vector3 SnapPointToGround(Vector3 point)
    {
        Vector3 result = point;
        return result;
    }

    public static float CharacterSquareSide { get { return kCharacterSquareSide; } }
    public bool CanDoMelee { get { return m_canDoMelee; } }

    public Vector3 Position
    {
        get { return this.gameObject.transform.position; }
        set
        {
            this.gameObject.transform.position = value;
            // update corner points 
            mCornerPoints = null;
            HdPenManager.GenerateCornerPoints(gameObject);
            // rebuild slots at the new location, keeping the characters already placed
            CharacterPoint[] oldPoints = mCharactersPoints;
            Init();
            // Occupants are copied by index; for an unchanged scale Init scans in the same order,
            // so each character keeps its cell, and old slots past the new length are dropped.
            for (int i = 0; oldPoints != null && i < oldPoints.Length && i < mCharactersPoints.Length; i++)
                mCharactersPoints[i].Character = oldPoints[i].Character;
        }
    }

    public Quaternion Rotation
    {
        get { return this.gameObject.transform.rotation; }
    }

    public float DistanceFromPlayer
    {
        get
        {
            return mDistanceFromPlayer;
        }
        set { mDistanceFromPlayer = value; }
    }

    public eType Type
    {
        get { return mType; }
    }

    public bool IsPatrol
    {
        get { return m_isPatrol; }
    }

    public string Name
    {
        get { return gameObject.name; }
    }

    public Vector3[] CornerPoints
    {
        // Built on first read and then reused; transform changes made other than through Position
        // do not refresh it.
        get
        {
            if (mCornerPoints == null)
            {
                mCornerPoints = HdPenManager.GenerateCornerPoints(gameObject);
            }

            return mCornerPoints;
        }
    }

    /// <summary>
    /// Flattens the point to the pen height, then adds the unsigned angle between the directions to
    /// each pair of neighbouring corners, starting with the wrap-around pair from the last corner
    /// to corner 0.
    /// </summary>
    float GetTotalDiagonalAngle(Vector3 point)
    {
        Vector3 penTrans = gameObject.transform.position;
        point.y = penTrans.y;

        Vector3[] cornerPoints = this.CornerPoints;

        Vector3 dir = cornerPoints[cornerPoints.Length - 1] - point;
        dir.y = 0;
        dir.Normalize();
        Vector3 next = cornerPoints[0] - point;
        next.y = 0;
        next.Normalize();
        float angle = Vector3.Angle(dir, next);

        for (int i = 0; i < cornerPoints.Length - 1; i++)
        {
            dir = cornerPoints[i] - point;
            dir.y = 0;
            dir.Normalize();
            next = cornerPoints[i + 1] - point;
            next.y = 0;
            next.Normalize();

            angle += Vector3.Angle(dir, next);
        }
        return angle;
    }

    public enum eType
    {
        Ground,
        Fly
    }

    /// <summary>
    /// With isStrafe it takes the free slot whose direction from the character is closest to a
    /// right angle from its forward. Slots at 80 and 120 degrees are 10 and 30 degrees off, so the
    /// 80-degree slot wins, and ties keep the earlier one. Otherwise the slot is random.
    /// </summary>
    public Vector3 AddCharacterToRandomPosition(Character character, bool isStrafe)
    {
        List<CharacterPoint> free = new List<CharacterPoint>();
        foreach (CharacterPoint point in mCharactersPoints)
        {
            if (point.Character == null)
                free.Add(point);
        }
        if (free.Count == 0)
        {
            // Nothing is assigned here; corner 0 is returned.
            HdDebug.Assert(false, " no free point in pen");
            return CornerPoints[0];
        }

        CharacterPoint target = free[0];
        if (isStrafe)
        {
            Vector3 dirToTarget = Util.ZeroY(target.Position - character.transform.position).normalized;
            float minAngleFromStrafe = Mathf.Abs(Mathf.Abs(Vector3.Angle(dirToTarget, character.transform.forward)) - 90);

            for (int i = 1; i < free.Count; i++)
            {
                CharacterPoint newTarget = free[i];
                Vector3 newTargetDir = Util.ZeroY(newTarget.Position - character.transform.position).normalized;
                float angleFromStrafe = Mathf.Abs(Mathf.Abs(Vector3.Angle(newTargetDir, character.transform.forward)) - 90);
                if (angleFromStrafe < minAngleFromStrafe)
                {
                    minAngleFromStrafe = angleFromStrafe;
                    target = newTarget;
                }
            }
        }
        else
        {
            target = Util.RandomFrom(free);
        }
        target.Character = character;
        return target.Position;
    }

    /// <summary>
    /// Expects a fly pen with an empty slot, overwrites slot 0 and returns a random interior point
    /// rather than the slot position.
    /// </summary>
    public Vector3 AddCharacterToFlyPen(Character character)
    {
        HdDebug.Assert(mType == eType.Fly, " Its not a fly pen " + this.name);
        HdDebug.Assert(mCharactersPoints[0].Character == null, " Its not empty " + this.name);
        mCharactersPoints[0].Character = character;
        return this.GetRandomXYPositionInPen();
    }

    /// <summary>
    /// Moves from corner 0 by a random 30 to 70 percent of each side, so for a side of length 10
    /// the offset along it is between 3 and 7.
    /// </summary>
    public Vector3 GetRandomXYPositionInPen()
    {
        var pointsToUse = this.CornerPoints;
        Vector3 xDir = pointsToUse[3] - pointsToUse[0];
        float scaleX = xDir.magnitude;
        xDir.Normalize();

        Vector3 zDir = pointsToUse[1] - pointsToUse[0];
        float scaleZ = zDir.magnitude;
        zDir.Normalize();

        Vector3 result = pointsToUse[0] + xDir * scaleX * UnityEngine.Random.Range(0.3f, 0.7f);
        result = result + zDir * scaleZ * UnityEngine.Random.Range(0.3f, 0.7f);
        return result;
    }

    /// <summary>
    /// Falls back to the pen transform position when the character holds no slot here.
    /// </summary>
    public Vector3 GetCharacterPositionInPen(Character c)
    {
        foreach (var point in mCharactersPoints)
        {
            if (point.Character == c)
            {
                return point.Position;
            }
        }
        HdDebug.Assert(false, " point for charater not found in pen " + this.name);
        return this.transform.position;
    }

    /// <summary>
    /// Dead occupants still hold their slots but are left out of the list.
    /// </summary>
    public List<Character> GetCharactersInPen()
    {
        List<Character> chars = new List<Character>();
        foreach (var point in mCharactersPoints)
        {
            if (point.Character != null && point.Character.IsAlive())
            {
                chars.Add(point.Character);
            }
        }
        return chars;
    }

    /// <summary>
    /// One slot: a position fixed at construction and a replaceable occupant that is null when
    /// free.
    /// </summary>
    internal class CharacterPoint
    {
        Vector3 position;
        Character character;
        HdPen owner;

        public CharacterPoint(Vector3 pos, HdPen owner)
        {
            position = pos;
            this.owner = owner;
            character = null;
        }

        public Vector3 Position
        {
            get { return this.position; }
        }

        public Character Character
        {
            get { return character; }
            set { character = value; }
        }

        public HdPen Owner
        {
            get { return owner; }
        }
    }
}
