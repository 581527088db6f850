/*
 * Lets a System.Type survive Unity serialization by storing it as bytes. Each type is written as a
 * count byte, with 255 for null, 0 for non-generic and n for n generic arguments. The count is
 * followed by the assembly-qualified name, then each argument, recursively. OnBeforeSerialize
 * fills data, and OnAfterDeserialize rebuilds type from it.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class SerializableType: ISerializationCallbackReceiver
{
    public Type type;

    public byte[] data;

    public SerializableType(Type aType)
    {
        type = aType;
    }

    public static Type Read(BinaryReader aReader)
    {
        byte cnt = aReader.ReadByte();
        if (cnt == 255)
            return null;
        string typeName = aReader.ReadString();
        Type type = Type.GetType(typeName);
        // A name that no longer resolves makes deserialization throw instead of returning null.
        if (type == null)
            throw new Exception("Can't find type; '" + typeName + "'");
        // For Dictionary<string,int>, the bytes hold 2, the open definition's name, then the
        // argument types string and int, each with count 0. Read builds the open type, reads both
        // arguments and closes it with MakeGenericType.
        if (type.IsGenericTypeDefinition && cnt > 0)
        {
            var types = new Type[cnt];
            for (int i = 0; i < cnt; i++)
                types[i] = Read(aReader);
            type = type.MakeGenericType(types);
        }
        return type;
    }

    public static void Write(BinaryWriter aWriter, Type aType)
    {
        if (aType == null)
        {
            aWriter.Write((byte)255);
            return;
        }

        // Arguments that are themselves generic are written the same way, one level deeper.
        if (aType.IsGenericType)
        {
            var genType = aType.GetGenericTypeDefinition();
            var types = aType.GetGenericArguments();
            aWriter.Write((byte)types.Length);
            aWriter.Write(genType.AssemblyQualifiedName);
            for (int i = 0; i < types.Length; i++)
                Write(aWriter, types[i]);
        }
        else
        {
            aWriter.Write((byte)0);
            aWriter.Write(aType.AssemblyQualifiedName);
        }
    }

    public void OnBeforeSerialize()
    {
        using (var stream = new MemoryStream())
        using (var writer = new BinaryWriter(stream))
        {
            Write(writer, type);
            data = stream.ToArray();
        }
    }

    public void OnAfterDeserialize()
    {
        using (var stream = new MemoryStream(data))
        using (var reader = new BinaryReader(stream))
        {
            type = Read(reader);
        }
    }
}
