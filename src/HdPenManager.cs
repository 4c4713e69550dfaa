/*
 * Keeps lists of the pens found in the scene and draws debug views of them. ParseScene rebuilds
 * the lists, putting fly pens apart from ground pens, and GetRandomPen and the array properties
 * read them. Destroy tears down every listed pen and leaves null lists behind.
 * GenerateCornerPoints is the corner layout that HdPen uses for its geometry and slots.
 */
using System.Collections.Generic;
using UnityEngine;

public class HdPenManager
{
    private const bool sShow3dPens = true;
    private List<HdPen> mList;
    private List<HdPen> mFlyPenList;
    private List<HdPen> mNpcPenList;

    public HdPenManager()
    {
        mList = new List<HdPen>();
        mFlyPenList = new List<HdPen>();
        mNpcPenList = new List<HdPen>();
    }

    /// <summary>
    /// Clearing first makes repeated calls replace the lists rather than add duplicates; any type
    /// other than Fly counts as ground.
    /// </summary>
    public void ParseScene()
    {
        mList.Clear();
        mFlyPenList.Clear();
        mNpcPenList.Clear();

        HdPen[] penArray = GameObject.FindObjectsOfType<HdPen>();
        if (penArray == null || penArray.Length == 0)
        {
            return;
        }
        for (int i = 0; i < penArray.Length; i++)
        {
            HdPen p = penArray[i];

            switch (penArray[i].Type)
            {
                case HdPen.eType.Fly:
                    mFlyPenList.Add(p);
                    break;

                default:
                    mList.Add(penArray[i]);
                    break;
            }
        }
    }

    ~HdPenManager()
    {
    }

    /// <summary>
    /// Lists are set to null at the end, so no other member should be used after this.
    /// </summary>
    public void Destroy()
    {
        if (mList != null)
        {
            while (mList.Count > 0)
            {
                mList[0].Destroy();
                mList.RemoveAt(0);
            }
            mList.Clear();
        }

        if (mNpcPenList != null)
        {
            while (mNpcPenList.Count > 0)
            {
                mNpcPenList[0].Destroy();
                mNpcPenList.RemoveAt(0);
            }
            mNpcPenList.Clear();
        }

        if (mFlyPenList != null)
        {
            while (mFlyPenList.Count > 0)
            {
                mFlyPenList[0].Destroy();
                mFlyPenList.RemoveAt(0);
            }
            mFlyPenList.Clear();
        }

        mList = null;
        mFlyPenList = null;
        mNpcPenList = null;
    }

    /// <summary>
    /// Chooses among ground pens that still have a free slot, returning null when none do.
    /// </summary>
    public HdPen GetRandomPen()
    {
        List<HdPen> freeList = new List<HdPen>();
        foreach (HdPen pen in mList)
        {
            if (pen.IsFreeToOccupy() == false)
                continue;

            freeList.Add(pen);
        }
        if (freeList.Count == 0)
        {
            return null;
        }

        return Util.RandomFrom(freeList);
    }


    /// <summary>
    /// ToArray returns copies, so callers cannot change the manager's lists through these.
    /// </summary>
    public HdPen[] Pens { get { return mList.ToArray(); } }
    public HdPen[] FlyPens { get { return mFlyPenList.ToArray(); } }
    public HdPen[] NPCPens { get { return mNpcPenList.ToArray(); } }

    /// <summary>
    /// Looks the pens up again rather than using the lists. Outlines are blue, or yellow for fly
    /// pens, short red ticks mark the two sides leaving corner 0, and ground pens also get their
    /// slot grid.
    /// </summary>
    public static void Show3dPens()
    {
        HdPen[] penArray = GameObject.FindObjectsOfType<HdPen>();
        if (penArray != null)
        {
            for (int i = 0; i < penArray.Length; i++)
            {
                Color c = Color.blue;
                if (penArray[i].Type == HdPen.eType.Fly)
                {
                    c = Color.yellow;
                }

                Vector3[] points = GenerateCornerPoints(penArray[i].gameObject);
                int j = 0;
                for (; j < points.Length - 1; j++)
                {
                    Singleton<DebugRenderer>.Instance.Line3d(points[j], points[j + 1], c);
                }
                // After the loop j is the last index, so this closes the outline back to corner 0.
                Singleton<DebugRenderer>.Instance.Line3d(points[0], points[j], c);

                Singleton<DebugRenderer>.Instance.Line3d(points[0], points[0] + (points[j] - points[0]).normalized * .3f, Color.red);
                Singleton<DebugRenderer>.Instance.Line3d(points[0], points[0] + (points[1] - points[0]).normalized * .3f, Color.red);

                if (penArray[i].Type != HdPen.eType.Fly)
                {
                    ShowCharPoints(points, penArray[i].transform.localScale);
                }
            }
            Singleton<DebugRenderer>.Instance.Render3d();
        }
    }

    /// <summary>
    /// Repeats the cell layout of HdPen.Init, warning and drawing nothing when either side is
    /// shorter than one cell.
    /// </summary>
    private static void ShowCharPoints(Vector3[] points, Vector3 localScale)
    {
        float charSize = HdPen.CharacterSquareSide;
        float scaleZ = localScale.z;
        float scaleX = localScale.x;
        if (scaleZ < charSize || scaleX < charSize)
        {
            Debug.LogWarning(" scale should me more than character side ");
            return;
        }

        int divZ = (int)(scaleZ / charSize);
        int divX = (int)(scaleX / charSize);

        Vector3 zDir = points[1] - points[0];
        Vector3 zStep = zDir.normalized * scaleZ / divZ;
        Vector3 xStep = (points[3] - points[0]).normalized * scaleX / divX;

        Vector3 half = points[0] + (zStep / 2) + (xStep / 2);
        half = Util.SamplePosition(half);
        for (int i = 0; i < divZ; i++)
        {
            for (int j = 0; j < divX; j++)
            {
                if ((i % 2 == 0 && j % 2 == 0) || (i % 2 == 1 && j % 2 == 1))
                {
                    Vector3 point = half + i * (zStep) + j * xStep;
                    Gizmos.color = Color.red;
                    Gizmos.DrawSphere(point, 0.08f);
                }
            }
        }
    }

    /// <summary>
    /// With no rotation, position at the origin and x, z scale 4 and 2, vx is (2,0,0) and vz is
    /// (0,0,1), giving (2,0,1), (2,0,-1), (-2,0,-1) and (-2,0,1) in order around the rectangle.
    /// Corner 0 to 1 spans the z side and 0 to 3 the x side.
    /// </summary>
    public static Vector3[] GenerateCornerPoints(GameObject gameObject)
    {
        Vector3 pos = gameObject.transform.position;
        Vector3 scale = gameObject.transform.localScale;

        Vector3 vz = new Vector3(0, 0, .5f);
        Vector3 vx = new Vector3(.5f, 0, 0);

        vz = gameObject.transform.localRotation * vz * scale.z;
        vx = gameObject.transform.localRotation * vx * scale.x;

        Vector3[] points = new Vector3[4];

        points[0] = pos + vx + vz;
        points[1] = pos + vx - vz;
        points[2] = pos - vx - vz;
        points[3] = pos - vx + vz;

        return points;
    }
}
