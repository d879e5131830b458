/*
 * Plain record of one trail sample: an outward point, an inward point and the time of the sample.
 */
using UnityEngine;

internal class TrailSample
{
    public Vector3 outwardPoint;
	public Vector3 inwardPoint;
	public float pointTime;
}
