/*
 * Walks an object back and forth along waypoints, turning to face the next one as it moves. The
 * waypoints are taken at Awake from the legacy transform array or from pathV2's children. After
 * walking a random 3 to 14 seconds, it stands for 3 seconds with the moving animation off, then
 * continues. When selected in the editor, it draws arrows between consecutive waypoints.
 */
using System.Linq;
using Sirenix.OdinInspector;
using UniRx;
using Unity.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;
using TimeSpan = System.TimeSpan;
using RSG;
public class Rat : MonoBehaviour {
  [SerializeField]
	private bool useLegacyPathMode;
  
	[Sirenix.OdinInspector.ShowIf("useLegacyPathMode", true)]
	[System.Obsolete]
	[FormerlySerializedAs("paths")]
	[SerializeField]
	private Transform[] obsoletePaths;
	
	[Sirenix.OdinInspector.HideIf("useLegacyPathMode", true)]
	[SerializeField]
	private Transform pathV2;
  
	[SerializeField]
  private float speed = .5f;
  
	[Space]
  [SerializeField]
  private AnimBool isMovingAnim;

  private int pathIndex;
  private int currentPathIndex;
  private bool idle;
	private float timeToIdle = 5f;
	private float timeWalking = 0f;

  private Vector3[] waypoints;

  private void Awake() {
		if (useLegacyPathMode) {
      waypoints = obsoletePaths.Select(p => p.position).ToArray();
		} else {
			waypoints = new Vector3[pathV2.childCount];
			for (int i = 0; i < pathV2.childCount; i++) {
				waypoints[i] = pathV2.GetChild(i).position;
			} 
		}
	}

	private void Start() {
		timeToIdle = Random.Range(3, 15);
	}

  private void Update() {
  	// An empty path returns here, which also avoids the modulo by zero below.
  	if (idle || waypoints.Length == 0)
			return;

		timeWalking += Time.deltaTime;

		if (timeWalking > timeToIdle) {
  		// The timer clears idle after 3 seconds; AddTo(this) ends it if the object is destroyed
  		// first.
  		Observable.Timer(TimeSpan.FromSeconds(3)).Subscribe(_ => {
  			idle = false;
		  }).AddTo(this);
			
			isMovingAnim.Set(false);
	    idle = true;
			
			timeWalking = 0f;
			timeToIdle = Random.Range(3, 15);
		} else {
			isMovingAnim.Set(true);
		}

    Vector3 nextPosition = waypoints[pathIndex % waypoints.Length];

    transform.forward = (nextPosition - transform.position).normalized;

    Vector3 newPlace = Vector3.MoveTowards(transform.position, nextPosition, Time.deltaTime*speed);
    transform.position = newPlace;

    // MoveTowards lands exactly on the target once within one step, so the distance reaches zero
    // and the next waypoint is chosen.
    if (Mathf.Approximately(0f, Vector3.Distance(newPlace, nextPosition))) {
      // PingPong turns the rising counter into a back-and-forth index: with 4 waypoints, counts 1
      // to 6 give 1, 2, 3, 2, 1, 0.
      pathIndex = Mathf.RoundToInt(Mathf.PingPong(++currentPathIndex, waypoints.Length-1));
    }

  }

  private void OnDrawGizmosSelected() {
    DrawGizmos();
  }

  private void DrawGizmos() {
    Vector3[] waypointsToDraw;
    if (Application.isPlaying) {
	    waypointsToDraw = waypoints;
    } else {
			if (useLegacyPathMode)
				waypointsToDraw = obsoletePaths.Select(p => p.position).ToArray();
			else if (pathV2 != null) {
				waypointsToDraw = Enumerable.Range(0, pathV2.childCount).Select(i => pathV2.GetChild(i).position).ToArray();
			} else {
				waypointsToDraw = new Vector3[0];
			}
	  }

	  for (int i = 0; i < waypointsToDraw.Length-1; i++) {
		  var p1 = waypointsToDraw[i];
		  var p2 = waypointsToDraw[i + 1];
		  var direction = p2 - p1;
		  DebugExtension.DrawArrow(p1, direction.normalized * direction.magnitude);
	  }
	}
}
