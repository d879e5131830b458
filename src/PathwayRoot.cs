using UnityEngine;

/// <summary>
/// The scene's walking network: the PathwayPoints under this object.
/// </summary>
[AddComponentMenu("battle field/PathwayRoot")]
public class PathwayRoot : MonoBehaviour
{
	public static PathwayRoot sceneInstance;

	/// <summary>
	/// A unit that moved less than this keeps its cached answer.
	/// </summary>
	const float REUSE_DISTANCE = 0.5f;

	PathwayPoint[] points;

	void Awake()
	{
		sceneInstance = this;
		points = GetComponentsInChildren<PathwayPoint>();
	}

	void OnDestroy()
	{
		if (sceneInstance == this)
		{
			sceneInstance = null;
		}
	}

	/// <summary>
	/// The point nearest to pos (horizontally); lastFind, when given, caches the answer.
	/// </summary>
	public PathwayPoint findNearestPathwayPoint(Vector3 pos, NearestPathwayPoint lastFind)
	{
		if (lastFind != null && lastFind.valid && lastFind.point != null)
		{
			Vector3 moved = pos - lastFind.position;
			moved.y = 0;
			if (moved.sqrMagnitude <= REUSE_DISTANCE * REUSE_DISTANCE)
			{
				return lastFind.point;
			}
		}
		if (points == null)
		{
			points = GetComponentsInChildren<PathwayPoint>();
		}
		PathwayPoint nearest = null;
		float nearestSqrDist = float.MaxValue;
		foreach (PathwayPoint point in points)
		{
			if (point == null)
			{
				continue;
			}
			Vector3 delta = point.transform.position - pos;
			delta.y = 0;
			if (delta.sqrMagnitude < nearestSqrDist)
			{
				nearest = point;
				nearestSqrDist = delta.sqrMagnitude;
			}
		}
		if (lastFind != null)
		{
			lastFind.point = nearest;
			lastFind.position = pos;
			lastFind.valid = nearest != null;
		}
		return nearest;
	}
}
