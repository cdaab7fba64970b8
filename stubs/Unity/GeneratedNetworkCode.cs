// Stand-in for the Unity engine's networking layer (UNET): the weaver's generated serializers, done by reflection.
using System;
using System.Reflection;
using UnityEngine.Networking;

namespace Unity
{
    public class GeneratedNetworkCode
    {
        public static void _WriteArrayInt32_None(NetworkWriter writer, int[] value)
        {
            WriteValue(writer, typeof(int[]), value);
        }

        public static int[] _ReadArrayInt32_None(NetworkReader reader)
        {
            return (int[])ReadValue(reader, typeof(int[]));
        }

        internal static void WriteFields(NetworkWriter writer, object target)
        {
            // .NET does not promise any order from GetFields, while the weaver writes fields in
            // declaration order; this writer and ReadFields rely on both sides getting the same
            // order.
            foreach (var field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (!field.IsNotSerialized)
                    WriteValue(writer, field.FieldType, field.GetValue(target));
        }

        internal static void ReadFields(NetworkReader reader, object target)
        {
            foreach (var field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (!field.IsNotSerialized)
                    field.SetValue(target, ReadValue(reader, field.FieldType));
        }

        internal static void WriteValue(NetworkWriter writer, Type type, object value)
        {
            if (type.IsEnum)
            {
                var underlying = Enum.GetUnderlyingType(type);
                WriteValue(writer, underlying, Convert.ChangeType(value, underlying));
            }
            else if (type == typeof(bool)) writer.Write((bool)value);
            else if (type == typeof(byte)) writer.Write((byte)value);
            else if (type == typeof(sbyte)) writer.Write((sbyte)value);
            else if (type == typeof(short)) writer.Write((short)value);
            else if (type == typeof(ushort)) writer.Write((ushort)value);
            else if (type == typeof(int)) writer.WritePackedUInt32((uint)(int)value);
            else if (type == typeof(uint)) writer.WritePackedUInt32((uint)value);
            else if (type == typeof(long)) writer.WritePackedUInt64((ulong)(long)value);
            else if (type == typeof(ulong)) writer.WritePackedUInt64((ulong)value);
            else if (type == typeof(float)) writer.Write((float)value);
            else if (type == typeof(double)) writer.Write((double)value);
            else if (type == typeof(string)) writer.Write((string)value);
            else if (type.IsArray)
            {
                var array = (Array)value;
                writer.Write((ushort)(array == null ? 0 : array.Length));
                if (array != null)
                    foreach (var item in array)
                        WriteValue(writer, type.GetElementType(), item);
            }
            else
                WriteFields(writer, value ?? Activator.CreateInstance(type));
        }

        internal static object ReadValue(NetworkReader reader, Type type)
        {
            if (type.IsEnum) return Enum.ToObject(type, ReadValue(reader, Enum.GetUnderlyingType(type)));
            if (type == typeof(bool)) return reader.ReadBoolean();
            if (type == typeof(byte)) return reader.ReadByte();
            if (type == typeof(sbyte)) return reader.ReadSByte();
            if (type == typeof(short)) return reader.ReadInt16();
            if (type == typeof(ushort)) return reader.ReadUInt16();
            if (type == typeof(int)) return (int)reader.ReadPackedUInt32();
            if (type == typeof(uint)) return reader.ReadPackedUInt32();
            if (type == typeof(long)) return (long)reader.ReadPackedUInt64();
            if (type == typeof(ulong)) return reader.ReadPackedUInt64();
            if (type == typeof(float)) return reader.ReadSingle();
            if (type == typeof(double)) return reader.ReadDouble();
            if (type == typeof(string)) return reader.ReadString();
            if (type.IsArray)
            {
                var array = Array.CreateInstance(type.GetElementType(), reader.ReadUInt16());
                for (int i = 0; i < array.Length; ++i)
                    array.SetValue(ReadValue(reader, type.GetElementType()), i);
                return array;
            }
            var result = Activator.CreateInstance(type);
            ReadFields(reader, result);
            return result;
        }
    }
}
