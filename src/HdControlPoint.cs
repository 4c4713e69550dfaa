using UnityEngine;

/// <summary>
/// Control point that sits under an HdPathPoint, which sits under an HdPath.
/// </summary>
public class HdControlPoint : MonoBehaviour 
{
	void OnDrawGizmos()
	{
        if ( !Globals.sDrawGizmos )
            return;

		//Check to see if this control point has a parent object( ie. if it's a regular control point that we want to create control points for )…
		if( transform.parent != null && transform.parent.parent != null )
		{
			HdPath pathScript = transform.parent.parent.GetComponent<HdPath>();
			HdPathPoint pathPointScript = transform.parent.GetComponent<HdPathPoint>();
			
			//We have 2 types of paths that we search for, HdPath and PlayerPath. The Player path creates all control points when the player is spawned, so in the editor, where there's no
			//Player, we simply default to being at playerPoints position.
			
			if( pathScript != null )
			{
                if (pathScript is PlayerPath)
				{
                    // Pins the point onto its path point in the editor.
                    transform.localPosition = Vector3.zero ;
				}
				else 
				//If we're not on a PlayerPath, then everthing else is normal, just define the relationships and then position both points.
				{	
					if( pathScript.mDrawControlPoints && pathScript.mDrawGizmos )
                        if(pathPointScript.DrawPoint){
                        // A point named "Prev" gets the P icon; any other name gets the N icon.
                        if( name == "Prev" )
						    Gizmos.DrawIcon( transform.position, "/PathImages/ControlPointP.png" );
					    else 
						    Gizmos.DrawIcon( transform.position, "/PathImages/ControlPointN.png" );
                        }
				}
			}
		}
	}
	/// <summary>
	/// While selected, tells the parent path point so it can move the paired control point using
	/// the direction from this point to it.
	/// </summary>
	void OnDrawGizmosSelected()
	{
        if ( !Globals.sDrawGizmos )
            return;

		//Check to see if this control point has a parent object( ie. if it's a regular control point that we want to create control points for )…
		if( transform.parent != null )
		{
            HdPathPoint pathPointScript = transform.parent.GetComponent<HdPathPoint>();

			if( pathPointScript != null )
			{
				Vector3 otherDir = pathPointScript.transform.position - transform.position;
				pathPointScript.SetPositionOfOther( this, otherDir );	

			}
		}		
	}
}
