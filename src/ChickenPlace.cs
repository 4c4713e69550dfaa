/*
 * Scene point that snaps itself onto the nav mesh on Awake and draws editor gizmos: a cyan sphere,
 * plus lines to each listed neighbour, or to every ChickenPlace in the scene when it has none and
 * is selected.
 */
using UnityEngine;


public class ChickenPlace : MonoBehaviourExt
{
  public ChickenPlace[] AdjacentPoints;

  //-Messages----------------------

  private void Awake()
  {
    LogTo("Mission.Cover");

    Util.PlaceOnNavMesh(gameObject);
  }


  private void OnDrawGizmos()
  {

      Gizmos.color = Color.cyan;
      Gizmos.DrawSphere(transform.position,0.15f);
      // An empty array falls through to the selection-only branch, so unselected unlinked points
      // show just their sphere.
      if (AdjacentPoints.Length > 0)
      {
          foreach (var ap in AdjacentPoints)
          {
              Gizmos.color = Color.cyan;
              Gizmos.DrawLine(transform.position, ap.transform.position);
          }
      }
      else if(Util.IsSelectedInEditor(gameObject))
      {
          // The search also returns this point itself, which draws one zero-length line.
          var playerSpawns = Util.FindObjectsOfType<ChickenPlace>();

          foreach (var s in playerSpawns)
          {
              Gizmos.color = Color.cyan;
              Gizmos.DrawLine(transform.position, s.transform.position);
          }
      }
  }
}
