using UnityEngine;

/// <summary>
/// A unit's cache of its last nearest-pathway-point answer, so PathwayRoot need not search again
/// while the unit has not moved.
/// </summary>
public class NearestPathwayPoint
{
	public PathwayPoint point;
	public Vector3 position;
	public bool valid = false;
}
