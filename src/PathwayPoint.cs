using UnityEngine;

/// <summary>
/// A node of the scene's walking network (children of the PathwayRoot).
/// </summary>
[AddComponentMenu("battle field/PathwayPoint")]
public class PathwayPoint : MonoBehaviour
{
	public PathwayPoint[] linkedPoints = new PathwayPoint[0];
}
