using UnityEngine;
using System.Collections;
using System.Text;
using System;

public class TestPhpSerializer : MonoBehaviour
{
    /// <summary>
    /// Round-trips its fields as a positional list. UnSerialize must read the indices in the same
    /// order Serialize adds them.
    /// </summary>
    public class A : Serializable
    {
        public int a = 1;
        public float b = 2;
        public bool c = true;
        public string d = "d";
        public char e = 'e';

        public byte[] Serialize()
        {
            ArrayList al = new ArrayList();
            al.Add(a);
            al.Add(b);
            al.Add(c);
            al.Add(d);
            al.Add(e);
            return PHPSerializer.Serialize(al);
        }
        public void UnSerialize(byte[] ss)
        {
            ArrayList al = (ArrayList)PHPSerializer.UnSerialize( ss, typeof(ArrayList));
            // PHP data gives back a double for b and a one-letter string for e, so those two are
            // converted; the others come back as these runtime types.
            a = (int)al[0];
            b = Convert.ToSingle(al[1]);
            c = (bool)al[2];
            d = (string)al[3];
            e = Convert.ToChar(al[4]);
        }
    }
    void Start()
    {
        A a = new A();
        a.a = 1;
        a.b = 2f;
        a.c = true;
        a.d = "d";
        a.e = 'e';

        ArrayList aa = new ArrayList();
        // Nests a Serializable object inside the list to exercise nested serialization.
        aa.Add(a);
        aa.Add("b");
        aa.Add("c");
        Debug.Log(aa is ArrayList);
        byte[] bb = PHPSerializer.Serialize(aa );

        Debug.Log(Encoding.ASCII.GetString(bb));
        ArrayList cc = (ArrayList)PHPSerializer.UnSerialize(bb,typeof(ArrayList));
        Debug.Log(cc);
        Debug.Log(cc[0]);
        Debug.Log(cc[1]);
    }

    void Update()
    {
    }
}
