// Stand-in for Unity.Mathematics (Unity engine not available here): the vector and matrix types the mesh jobs use.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static implicit operator float3(float v) => new float3(v, v, v);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        /// <summary>
        /// Only float3 times float is defined here, while Unity.Mathematics also has float times
        /// float3 and a component-wise float3 product.
        /// </summary>
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
    }

    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float4(float3 xyz, float w) : this(xyz.x, xyz.y, xyz.z, w) { }
        /// <summary>
        /// Read-only here, whereas Unity.Mathematics also lets xyz be assigned.
        /// </summary>
        public float3 xyz => new float3(x, y, z);
    }

    /// <summary>Two float3 columns; the mesh jobs keep a box's minimum in c0 and maximum in c1.</summary>
    public struct float3x2
    {
        public float3 c0, c1;
        public float3x2(float3 c0, float3 c1) { this.c0 = c0; this.c1 = c1; }
    }

    /// <summary>A 4x4 matrix stored as four columns.</summary>
    public struct float4x4
    {
        public float4 c0, c1, c2, c3;
        public static implicit operator float4x4(Matrix4x4 m) => new float4x4
        {
            c0 = new float4(m.m00, m.m10, m.m20, m.m30), c1 = new float4(m.m01, m.m11, m.m21, m.m31),
            c2 = new float4(m.m02, m.m12, m.m22, m.m32), c3 = new float4(m.m03, m.m13, m.m23, m.m33)
        };
    }

    public static class math
    {
        public static float3 min(float3 a, float3 b) => new float3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static float3 max(float3 a, float3 b) => new float3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        public static float3 normalize(float3 v) { float l = (float)Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z); return v * (1 / l); }
        public static float4 mul(float4x4 m, float4 v) => new float4(
            m.c0.x * v.x + m.c1.x * v.y + m.c2.x * v.z + m.c3.x * v.w,
            m.c0.y * v.x + m.c1.y * v.y + m.c2.y * v.z + m.c3.y * v.w,
            m.c0.z * v.x + m.c1.z * v.y + m.c2.z * v.z + m.c3.z * v.w,
            m.c0.w * v.x + m.c1.w * v.y + m.c2.w * v.z + m.c3.w * v.w);
    }
}
