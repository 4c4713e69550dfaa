/*
 * Describes a camera move for editor and runtime use: a path, a playhead time, a target to look
 * at, and start and end field-of-view values. Position queries are forwarded to the HdPath, and
 * Init must run before the path is treated as ready, since only Init sets the Initialized flag.
 */
using UnityEngine;

[ExecuteInEditMode]
public class HdCameraPath : MonoBehaviour {
	/// <summary>
	/// Playhead value stored here and exposed through Time; nothing in this component advances it.
	/// </summary>
	[SerializeField] private float	m_time;
	[SerializeField] private HdPath	m_path;
	[SerializeField] private Transform	m_lookAtObj;
	[SerializeField] private float m_startFoV = 40.0f;
	[SerializeField] private float m_endFoV = 40.0f;

    #region public_variables
    public bool Initialized { get; private set; }
    public float Time
    {
        get
        {
            return m_time;
        }

        set
        {
            m_time = value;
        }
    }

    public bool LookAt
    {
        get
        {
            // Always reports true, whether or not a look-at target is assigned.
            return true;
        }
    }

    public float StartFoV
    {
        get
        {
            return m_startFoV;
        }

        set
        {
            m_startFoV = value;
        }
    }

    public float EndFoV 
    {
        get
        {
            return m_endFoV;
        }

        set
        {
            m_endFoV=value;
        }
    }

    public int NumPathPoints
    {
        get
        {
            // Requires a path to be assigned, otherwise this dereferences null.
            return m_path.GetNumberOfPoints();
        }
    }
    #endregion

    #region public_methods
    public void Init()
    {
        // The path is initialised before Initialized is set, so the flag is only true after the
        // path's own setup has run.
        m_path.Init();
        this.Initialized = true;
    }

    public Vector3 GetPointAt(float t)
	{
		return m_path.GetPointAt(t);
	}

    public Transform GetLookAt()
    {
        return m_lookAtObj;
    }

    public void SetPath(HdPath path)
    {
        m_path = path;
    }

    public void SetLookAt(Transform lookAtObj)
    {
        m_lookAtObj = lookAtObj;
    }
    #endregion
}
