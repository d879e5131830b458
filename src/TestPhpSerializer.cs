/*
 * Exercises PHPSerializer on an ArrayList holding an instance of the nested Serializable class A
 * and two strings. It logs the bytes as ASCII text, then the deserialized list and its first two
 * entries. A shows one way to implement Serialize and UnSerialize: it packs its fields into an
 * ArrayList in a fixed order and reads them back by the same positions.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System;

public class TestPhpSerializer : MonoBehaviour
{
    public class A : Serializable
    {
        public int a = 1;
        public float b = 2;
        public bool c = true;
        public string d = "d";
        public char e = 'e';

        public byte[] Serialize()
        {
            // This field order is the contract with UnSerialize, which reads by position 0 to 4,
            // so adding or reordering a field means changing both methods.
            ArrayList values = new ArrayList();
            values.Add(a);
            values.Add(b);
            values.Add(c);
            values.Add(d);
            values.Add(e);
            return PHPSerializer.Serialize(values);
        }
        public void UnSerialize(byte[] data)
        {
            ArrayList values = (ArrayList)PHPSerializer.UnSerialize( data, typeof(ArrayList));
            // PHP data gives back a double for b and a one-letter string for e, so those two are
            // converted; the others come back as these runtime types.
            a = (int)values[0];
            b = Convert.ToSingle(values[1]);
            c = (bool)values[2];
            d = (string)values[3];
            e = Convert.ToChar(values[4]);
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

        ArrayList list = new ArrayList();
        list.Add(a);
        list.Add("b");
        list.Add("c");
        Debug.Log(list is ArrayList);
        byte[] serialized = PHPSerializer.Serialize(list );

        Debug.Log(Encoding.ASCII.GetString(serialized));
        ArrayList deserialized = (ArrayList)PHPSerializer.UnSerialize(serialized,typeof(ArrayList));
        Debug.Log(deserialized);
        Debug.Log(deserialized[0]);
        Debug.Log(deserialized[1]);
    }

    void Update()
    {
    }
}
