// Stand-in for the Unity engine's built-in components and value types that the loader uses.
using System;

namespace UnityEngine
{
    /// <summary>
    /// These components and value types only store what is set: a Renderer's lightmap values change
    /// nothing drawn here, unlike Unity's Renderer.
    /// </summary>
    public class Renderer : Component
    {
        public int lightmapIndex { get; set; }

        public Vector4 lightmapScaleOffset { get; set; }
    }

    public class Camera : Behaviour
    {
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }

        public int sortingOrder { get; set; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct LayerMask
    {
        static readonly string[] builtinLayers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>The index of a built-in layer, -1 for any other name.</summary>
        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(builtinLayers, layerName);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
