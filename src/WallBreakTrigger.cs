/*
 * On any trigger entry, gathers colliders within _wallBreakSphereRad of this object. Each one
 * tagged DestroyWall gets a Rigidbody if it has none, so physics can move it, and its object is
 * scheduled for destruction.
 */
using UnityEngine;

public class WallBreakTrigger : MonoBehaviour 
{
	public float _wallBreakSphereRad;
	public float _wallBreakMass;
	public float _wallBreakDrag;
	public float _wallBreakPiecesDestoryTime =2.0f;

	void OnTriggerEnter(Collider other)
	{
		Collider[] _wallBreakParts = Physics.OverlapSphere(gameObject.transform.position, _wallBreakSphereRad);
        
		for (int i = 0; i < _wallBreakParts.Length; i++)
		{
		    if ((_wallBreakParts[i].CompareTag("DestroyWall")))
		    {
				Rigidbody rigidBodyComponent;
				
				rigidBodyComponent = _wallBreakParts[i].gameObject.GetComponent<Rigidbody>();
				
				// Mass and drag are applied only to a Rigidbody added here; a Rigidbody that
				// already exists keeps its own settings.
				if (!rigidBodyComponent)
				{
					rigidBodyComponent = _wallBreakParts[i].gameObject.AddComponent<Rigidbody>();
					rigidBodyComponent.mass = _wallBreakMass;
					rigidBodyComponent.drag = _wallBreakDrag;
				}
				
				// Destruction follows after _wallBreakPiecesDestoryTime seconds (2 by default),
				// and it is scheduled again on every trigger entry, even for pieces already
				// scheduled.
				GameObject.DestroyObject(_wallBreakParts[i].gameObject, _wallBreakPiecesDestoryTime);
		    }
		}
		
	}
}
