/*
 * Extends BinaryWriter and BinaryReader with Unity vectors, quaternions, colors, enums and
 * length-prefixed arrays. Composite values are written as consecutive floats, so the reader must
 * call the matching Read methods in the same order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

public class PFBinaryWriter : BinaryWriter
{
    public PFBinaryWriter(Stream stream) : base(stream)
    {
    }

    public void Write(Vector3 vector)
    {
        // Reuses the Vector2 writer, so the layout is x, y, z; ReadVector3 reads a Vector2 and
        // then z.
        Write((Vector2)vector);
        Write(vector.z);
    }

    public void Write(Vector2 vector)
    {
        Write(vector.x);
        Write(vector.y);
    }

    public void Write(Vector4 vector)
    {
        Write((Vector3)vector);
        Write(vector.w);
    }

    public void Write(Quaternion quaternion)
    {
        Vector4 vector = new Vector4(quaternion.x, quaternion.y, quaternion.z, quaternion.w);
        Write(vector);
    }

    /// <summary>
    /// Written as a 4-byte int; Convert throws for values outside the int range.
    /// </summary>
    public void Write(Enum enm)
    {
        Write(Convert.ToInt32(enm));
    }

    /// <summary>
    /// Writes the length prefix even for an empty array and returns whether element data follows; a
    /// null array throws before anything is written.
    /// </summary>
    private bool is_need_write_elems(Array array)
    {
        if (array == null)
        {
            throw new ArgumentNullException("Input array is null!");
        }

        Write(array.Length); // Save array size.

        if (array.Length == 0)
        {
            return false;
        }

        return true;
    }

    public void Write(int[] array)
    {
        WriteNumericArray(array);
    }

    public void Write(float[] array)
    {
        WriteNumericArray(array);
    }

    public void Write(Color color)
    {
        Write(new Vector4(color.r, color.g, color.b, color.a));
    }

    public void Write(string[] array)
    {
        if (is_need_write_elems(array))
        {
            for (int i = 0; i < array.Length; ++i)
            {
                Write(array[i]);
            }
        }
    }

    /// <summary>
    /// Element size comes from element 0 through Marshal.SizeOf, which is 4 for int and float.
    /// BlockCopy turns the array into raw bytes, e.g. 3 floats become 12 bytes, written without a
    /// second length prefix.
    /// </summary>
    private void WriteNumericArray(Array array)
    {
        if (is_need_write_elems(array))
        {
            int elemSize = Marshal.SizeOf(array.GetValue(0).GetType());
            byte[] buffer = new byte[elemSize * array.Length];

            Buffer.BlockCopy(array, 0, buffer, 0, buffer.Length);
            Write(buffer);
        }
    }
}

public class PFBinaryReader : BinaryReader
{
    public PFBinaryReader(Stream stream) : base(stream)
    {
    }

    public Vector2 ReadVector2()
    {
        Vector2 outvalue = new Vector2()
        {
            x = ReadSingle(),
            y = ReadSingle()
        };
        return outvalue;
    }


    public Vector3 ReadVector3()
    {
        Vector3 outvalue = ReadVector2();
        outvalue.z = ReadSingle();
        return outvalue;
    }

    public Vector4 ReadVector4()
    {
        Vector4 outvalue = ReadVector3();
        outvalue.w = ReadSingle();
        return outvalue;
    }


    /// <summary>
    /// Will be returned array can be either size==0 or Length > 0.
    /// </summary>

    public int[] ReadIntArray()
    {
        return ReadNumericArray<int>();
    }

    public string[] ReadStringArray()
    {
        // An int32 count followed by that many length-prefixed strings, mirroring Write(string[]).
        string[] rv_val = new string[ReadInt32()];
        for (int i = 0; i < rv_val.Length; ++i)
        {
            rv_val[i] = ReadString();
        }

        return rv_val;
    }

    public float[] ReadFloatArray()
    {
        return ReadNumericArray<float>();
    }

    public Quaternion ReadQuaternion()
    {
        // Component order is x, y, z, w, the same order Write(Quaternion) uses.
        Vector4 vector = ReadVector4();
        return new Quaternion(vector.x, vector.y, vector.z, vector.w);
    }

    public Color ReadColor()
    {
        Vector4 vector = ReadVector4();
        return new Color(vector.x, vector.y, vector.z, vector.w);
    }

    /// <summary>
    /// Reads the int32 count, then count × element size bytes, and copies them straight into the
    /// array. If the stream is truncated, ReadBytes returns fewer bytes and BlockCopy throws.
    /// </summary>
    private T[] ReadNumericArray<T>()
    {
        int arrayLen = ReadInt32();
        T[] rv_val = new T[arrayLen];

        if (rv_val.Length == 0)
        {
            return rv_val;
        }

        int elemSize = Marshal.SizeOf(typeof(T));
        int bufferSize = elemSize * arrayLen;

        byte[] buffer = ReadBytes(bufferSize);


        Buffer.BlockCopy(buffer, 0, rv_val, 0, bufferSize);
        return rv_val;
    }
}
