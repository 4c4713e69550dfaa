// Stand-in for the UI widget library's (NGUI 2.x) base widget: keeps colour, alpha, depth, pivot,
// material and texture as set; nothing is drawn. A widget's size is its transform's local scale.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight
	}

	[SerializeField]
	protected Color mColor = Color.white;

	[SerializeField]
	protected Pivot mPivot = Pivot.Center;

	[SerializeField]
	protected int mDepth;

	[SerializeField]
	protected Material mMat;

	[SerializeField]
	protected Texture mTex;

	protected UIPanel mPanel;

	private Transform mTrans;

	public Color color
	{
		get
		{
			return this.mColor;
		}
		set
		{
			this.mColor = value;
		}
	}

	public float alpha
	{
		get
		{
			return this.mColor.a;
		}
		set
		{
			Color c = this.mColor;
			c.a = value;
			this.mColor = c;
		}
	}

	public int depth
	{
		get
		{
			return this.mDepth;
		}
		set
		{
			this.mDepth = value;
		}
	}

	public Pivot pivot
	{
		get
		{
			return this.mPivot;
		}
		set
		{
			this.mPivot = value;
		}
	}

	public Transform cachedTransform
	{
		get
		{
			if (this.mTrans == null)
			{
				this.mTrans = base.transform;
			}
			return this.mTrans;
		}
	}

	public virtual Material material
	{
		get
		{
			return this.mMat;
		}
		set
		{
			this.mMat = value;
		}
	}

	public virtual Texture mainTexture
	{
		get
		{
			if (this.mTex != null)
			{
				return this.mTex;
			}
			Material mat = this.material;
			return (mat == null) ? null : mat.mainTexture;
		}
		set
		{
			this.mTex = value;
		}
	}

	public UIPanel panel
	{
		get
		{
			if (this.mPanel == null)
			{
				this.CreatePanel();
			}
			return this.mPanel;
		}
	}

	/// <summary>
	/// The widget's rectangle in its own local units, before the transform's scale: one unit square
	/// placed around the pivot. Labels measure their printed text instead.
	/// </summary>
	internal virtual Vector2 relativeSize
	{
		get
		{
			return Vector2.one;
		}
	}

	/// <summary>
	/// Where the rectangle's top left corner sits from the transform's origin, in units of the
	/// widget's size: (0, 0) for a top left pivot, (-0.5, 0.5) for a centred one.
	/// </summary>
	public Vector2 pivotOffset
	{
		get
		{
			int p = (int)this.mPivot;
			return new Vector2(-(float)(p % 3) * 0.5f, (float)(p / 3) * 0.5f);
		}
	}

	/// <summary>
	/// The four corners in world space: bottom left, top left, top right, bottom right.
	/// </summary>
	internal Vector3[] worldCorners
	{
		get
		{
			Vector2 size = this.relativeSize;
			Vector2 offset = this.pivotOffset;
			float x0 = offset.x * size.x;
			float y1 = offset.y * size.y;
			float x1 = x0 + size.x;
			float y0 = y1 - size.y;
			Transform t = this.cachedTransform;
			return new Vector3[]
			{
				t.TransformPoint(new Vector3(x0, y0, 0f)),
				t.TransformPoint(new Vector3(x0, y1, 0f)),
				t.TransformPoint(new Vector3(x1, y1, 0f)),
				t.TransformPoint(new Vector3(x1, y0, 0f))
			};
		}
	}

	/// <summary>
	/// Joins the nearest panel up the hierarchy.
	/// </summary>
	public void CreatePanel()
	{
		if (this.mPanel != null)
		{
			return;
		}
		for (Transform t = this.cachedTransform; t != null; t = t.parent)
		{
			UIPanel p = t.GetComponent<UIPanel>();
			if (p != null)
			{
				this.mPanel = p;
				p.AddWidget(this);
				return;
			}
		}
	}

	public virtual void MakePixelPerfect()
	{
		Transform t = this.cachedTransform;
		Vector3 pos = t.localPosition;
		t.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), pos.z);
	}

	protected virtual void Start()
	{
		this.CreatePanel();
	}

	protected virtual void OnDestroy()
	{
		if (this.mPanel != null)
		{
			this.mPanel.RemoveWidget(this);
			this.mPanel = null;
		}
	}
}
