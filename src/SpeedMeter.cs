/*
 * Estimates this object's local linear and angular speed from a rolling history of up to four
 * timed samples of local position and rotation. Update takes a sample only when game time has
 * passed the newest one, so consecutive samples never share a timestamp. CalcSpeed then derives
 * the "1" values from the two newest samples and the "2" values from the oldest sample to the
 * newest.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpeedMeter : MonoBehaviour
{
    private const int SAMPLE_MAX_COUNT = 4;

    public Vector3 velocity1;
    public Vector3 velocity2;
    public float speed1;
    public float speed2;
    public float angularSpeed1;
    public float angularSpeed2;

    public class PosHist
    {
        public float t;
        public Vector3 pos;
        public Quaternion rot;
    }
    private List<PosHist> posHists = new List<PosHist>();
	void Update ()
    {
        if (posHists.Count <= 0 || Time.time > posHists[posHists.Count - 1].t)
        {
            TakeSample();
            CalcSpeed();
        }
	}

    void TakeSample()
    {
        PosHist ph = null;
        // Once the list is full, the oldest entry is reused rather than allocated, so the list
        // stays at four entries.
        if (posHists.Count >= SAMPLE_MAX_COUNT)
        {
            // take the first and remove it
            ph = posHists[0];
            posHists.RemoveAt(0);
        }
        else
        {
            ph = new PosHist();
        }
        ph.t = Time.time;
        ph.pos = transform.localPosition;
        ph.rot = transform.localRotation;
        posHists.Add(ph);
    }

    void CalcSpeed()
    {
        if (posHists.Count >= 2)
        {
            PosHist ph1 = posHists[posHists.Count - 2];
            PosHist ph2 = posHists[posHists.Count - 1];
            float dt = ph2.t - ph1.t;
            velocity1 = (ph2.pos - ph1.pos) / dt;
            speed1 = velocity1.magnitude;

            // Quaternion.Angle returns degrees, so the angular speeds are in degrees per second;
            // for example, 6 degrees between samples 0.1 s apart gives 60.
            angularSpeed1 = Quaternion.Angle(ph2.rot, ph1.rot) / dt;

            ph1 = posHists[0];
            dt = ph2.t - ph1.t;
            velocity2 = (ph2.pos - ph1.pos) / dt;
            speed2 = velocity2.magnitude;

            angularSpeed2 = Quaternion.Angle(ph2.rot, ph1.rot) / dt;
        }
    }
}
