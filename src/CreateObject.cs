using UnityEngine;

/*
when activated via event it shows the object serialized in the inspector
*/


public class CreateObject : MonoBehaviour 
{
	public GameObject whatPrefab;
	public bool rotateRandomly = true;
	public float liveSpan = -1;
	
	GameObject _createdObject;

	void Awake()
	{
		// Made once in Awake and kept hidden until activated, so any later activation reuses the
		// same instance.
		_createdObject = Instantiate( whatPrefab, transform.position, Quaternion.identity ) as GameObject;
		_createdObject.transform.parent = transform;

		if( rotateRandomly )
		{
			_createdObject.transform.Rotate( Vector3.up, Random.Range( 0, 360 ) );
		}
		else
		{
			_createdObject.transform.forward = transform.forward;
		}

		_createdObject.SetActive( false );
	}

	void OnActivate()
	{
		// Activated before Init and the forwarded OnActivate, so the object's components run
		// active.
		_createdObject.SetActive( true );

		CharacterData characterData = _createdObject.GetComponent<CharacterData>();
		Character character = characterData != null ? characterData.Owner : null;
		if ( character != null )
		{
			character.Init( null );
		}
		
		_createdObject.SendMessage( "OnActivate", SendMessageOptions.DontRequireReceiver ); // this is for turrets that need to w8 till the beginning of mission to activate

		// A negative liveSpan keeps the object forever. Zero destroys it at the end of the frame.
		if( liveSpan >= 0 )
		{
			Destroy( _createdObject, liveSpan );
		}
	}
}
