/*
 * Drives a blob-shadow or occlusion material from up to three occluding transforms. AddOccluder
 * registers each with its radius converted into this object's local space. In adaptive mode Update
 * averages the occluders' positions and drops this object onto the nearest obstacle below.
 * LateUpdate pushes each occluder's local position and radius into the material, and re-samples
 * ambient color from light probes after the object moves more than a set distance.
 */
using UnityEngine;

public class OcclusionController : MonoBehaviour 
{
	/// <summary>
	/// Matches the three shader property names in _occluderName; occluders beyond this are ignored.
	/// </summary>
	public const int MaxOccluders = 3;
	/// <summary>
	/// Height kept above the hit surface in adaptive mode.
	/// </summary>
	public const float ShadowAltitude = 0.001f;
	
	// tweak params
	public const float ColorSamplingDistanceTreshold = 1.0f;
	
	private string[] _occluderName = {"_Occluder1", "_Occluder2", "_Occluder3"};
	private string _ambientColorName = "_Ambient";
	
	private struct Occluder
	{
		public Transform transform;
		public float worldRadius;
		public float localRadius;
		public Occluder(Transform t, float wR, float lR) 
		{
			transform = t;
			worldRadius = wR;
			localRadius = lR;
		}
	}
	
	private Occluder[] _occluders;
	private int _numOccluders;
	
	private Material _material;
	private bool _adaptiveMode;
	
	private Transform _thisTransform;
	private MeshRenderer _thisMeshRenderer;
	
	// temp data
	private Vector3 _lastColorSamplingPos = Vector3.zero;

	void Awake()
	{
		_thisTransform = transform;
		_thisMeshRenderer = GetComponent<MeshRenderer>();
		// Reading .material gives this renderer its own material instance, so the vectors set
		// later affect this object only.
		_material = _thisMeshRenderer.material;	
	}
	
	void Update()
	{
       	if(_adaptiveMode && _numOccluders > 0)
		{
			Vector3 adaptivePos = Vector3.zero;
			
			for (int currOccluder = 0; currOccluder < _numOccluders; currOccluder++)
            {
                // A destroyed occluder ends adaptive placement by removing this component.
                if (_occluders[currOccluder].transform == null)
				{
					Destroy(this);
					return;
				}
					
                adaptivePos += _occluders[currOccluder].transform.position;
            }
			adaptivePos *= 1.0f / _numOccluders;
			
			// Casts 10 units straight down from the average occluder position against obstacle
			// layers.
			RaycastHit[] hits = Physics.RaycastAll(adaptivePos, Vector3.down, 10.0f, Const.MaskObstacles);
			
			// With no hits the distance stays 10, placing the object 10 units below the average.
			float minDist = 10.0f;
			foreach (RaycastHit hit in hits) 
			{
		        if (hit.distance < minDist)
				{
					minDist = hit.distance;
				}
		    }
			
			// Sits ShadowAltitude above the nearest hit: a hit 2.0 below puts it 1.999 below the
			// average.
			_thisTransform.position = adaptivePos + (Vector3.down * (minDist - ShadowAltitude));
		}
	}
	
	void LateUpdate()
	{
		if( _occluders != null && _material != null )
		{
			for(int occluderIdx=0; occluderIdx<_numOccluders; ++occluderIdx)
			{
				if(_occluders[occluderIdx].transform != null)
				{
					// Converts the occluder's world position into this object's local space for
					// the shader.
					Vector4 pos = (Vector4)_thisTransform.worldToLocalMatrix.MultiplyPoint(_occluders[occluderIdx].transform.position);	
						
					pos.w = _occluders[occluderIdx].localRadius;
					// Depth is raised to at least the radius, so an occluder closer than its
					// radius is treated as resting on the surface.
					pos.z = (pos.z < _occluders[occluderIdx].localRadius ? _occluders[occluderIdx].localRadius : pos.z); //be optimistic!
								
					_material.SetVector(_occluderName[occluderIdx], pos);
				}
			}

			if(LightmapSettings.lightProbes)
			{
				// With the last position starting at the origin, sampling first happens once the
				// object is more than 1 unit from it.
				if((_lastColorSamplingPos - _thisTransform.position).magnitude > ColorSamplingDistanceTreshold)
			    {
					_lastColorSamplingPos = _thisTransform.position;
					LightProbeSampler.InterpolateSH(_thisTransform.position, _thisMeshRenderer);
					// Ambient color is the probe lighting evaluated for a downward normal.
					_material.SetColor(_ambientColorName, LightProbeSampler.ShadeSH(Vector3.down));
			    }
			}
		}
	}

	public void SetAdaptiveMode(bool flag)
	{
		_adaptiveMode = flag;
	}
	
	public void Cleanup()
	{
		_occluders = null;
		_numOccluders = 0;
	}
	
	public void AddOccluder(Transform transform, float radius)
	{
		// Storage for all three slots is allocated on first use, and again after Cleanup.
		if( _occluders == null )
		{
			_occluders = new Occluder[MaxOccluders];	
		}
		if(_numOccluders < MaxOccluders)
		{
			// A world radius of 1 on an object scaled 2 along local x gives a local radius of 0.5.
			float localRadius = _thisTransform.worldToLocalMatrix.MultiplyVector(new Vector3(radius, 0.0f, 0.0f)).magnitude;	
			_occluders[_numOccluders] = new Occluder(transform, radius, localRadius);
			_numOccluders++;
		}
	}
}
