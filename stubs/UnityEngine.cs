// Stand-in for UnityEngine: objects with Unity's Instantiate copy, vectors, Mathf, a real
// unscaled clock and JsonUtility handing on to System.Text.Json. Only what the plug-in, the game
// stand-in and the example's host part use.
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;
using Il2CppInterop.Runtime;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        DontUnloadUnusedAsset = 32,
    }

    public class Object : Il2CppObjectBase
    {
        private static readonly MethodInfo CloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public string name = "";
        public HideFlags hideFlags;

        /// <summary>
        /// A new object with the original's values, as Unity copies one: its lists and plain
        /// serializable classes are copies, while fields holding other Objects still point at the
        /// same objects.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            T copy = (T)CopyFields(CloneMethod.Invoke(original, null));
            copy.Pointer = NewPointer();
            return copy;
        }

        private static object CopyFields(object clone)
        {
            for (Type type = clone.GetType(); type != null; type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(clone, Copy(field.GetValue(clone)));
            return clone;
        }

        private static object Copy(object value)
        {
            switch (value)
            {
                case null or string or ValueType or Object or Delegate:
                    return value;
                case IList list:
                    IList copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(Copy(item));
                    return copy;
                default:
                    return CopyFields(CloneMethod.Invoke(value, null));
            }
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Transform : Object
    {
        public Vector3 position;
    }

    public class Component : Object
    {
        public Transform transform = new();
    }

    public class MonoBehaviour : Component
    {
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float Distance(Vector3 a, Vector3 b) =>
            MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static float Abs(float f) => MathF.Abs(f);
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>Real seconds since the game started, whatever the game's time scale.</summary>
        public static float unscaledTime => (float)Clock.Elapsed.TotalSeconds;
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Fields = new() { IncludeFields = true };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Fields);
    }
}
