// Stand-in for the mesh part of UnityEngine.Rendering (Unity engine not available here): index formats, vertex layouts, submeshes.
using System;
using UnityEngine;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    [Flags]
    public enum MeshUpdateFlags { DontValidateIndices = 1, DontResetBoneBounds = 2, DontRecalculateBounds = 8 }

    public enum VertexAttribute { Position = 0, Normal = 1 }

    public enum VertexAttributeFormat { Float32 = 0 }

    public struct VertexAttributeDescriptor
    {
        public VertexAttribute attribute;
        public VertexAttributeFormat format;
        public int dimension, stream;
        public VertexAttributeDescriptor(VertexAttribute attribute = VertexAttribute.Position, VertexAttributeFormat format = VertexAttributeFormat.Float32, int dimension = 3, int stream = 0)
        {
            this.attribute = attribute; this.format = format; this.dimension = dimension; this.stream = stream;
        }
    }

    /// <summary>
    /// Has no baseVertex, unlike Unity's SubMeshDescriptor, so indices always count from the mesh's
    /// first vertex.
    /// </summary>
    public struct SubMeshDescriptor
    {
        public int indexStart { get; set; }
        public int indexCount { get; set; }
        public MeshTopology topology { get; set; }
        public int firstVertex { get; set; }
        public int vertexCount { get; set; }
        public Bounds bounds { get; set; }
        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology = MeshTopology.Triangles)
        {
            this.indexStart = indexStart; this.indexCount = indexCount; this.topology = topology;
            firstVertex = 0; vertexCount = 0; bounds = default;
        }
    }
}
