// Stand-in for Unity's Mesh, MeshData/MeshDataArray, MeshFilter and MeshRenderer (Unity engine not available here): meshes hold real vertex and index data.
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public enum PrimitiveType { Cube = 3 }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public sealed class Mesh : Object
    {
        private Vector3[] positions = new Vector3[0], normalArray = new Vector3[0];
        private Vector2[] uv0 = new Vector2[0], uv1 = new Vector2[0], uv2Array = new Vector2[0];
        private int[] indices = new int[0];
        private SubMeshDescriptor[] subMeshes = { new SubMeshDescriptor(0, 0) };
        private IndexFormat format = IndexFormat.UInt16;

        public Bounds bounds { get; set; }
        // Meshes made or loaded here always keep their data on the CPU side.
        public bool isReadable => true;
        public int vertexCount => positions.Length;

        // A new vertex count resizes the other channels, as Unity does.
        public Vector3[] vertices
        {
            get => (Vector3[])positions.Clone();
            set
            {
                positions = (Vector3[])value.Clone();
                if (normalArray.Length > 0) Array.Resize(ref normalArray, positions.Length);
                if (uv0.Length > 0) Array.Resize(ref uv0, positions.Length);
                if (uv1.Length > 0) Array.Resize(ref uv1, positions.Length);
                if (uv2Array.Length > 0) Array.Resize(ref uv2Array, positions.Length);
            }
        }
        /// <summary>
        /// Any length is kept here, unlike Unity, which logs an error and ignores a normals or uv
        /// array whose length differs from the vertex count.
        /// </summary>
        public Vector3[] normals { get => (Vector3[])normalArray.Clone(); set => normalArray = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uv0.Clone(); set => uv0 = (Vector2[])value.Clone(); }
        public Vector2[] uv2 { get => (Vector2[])uv1.Clone(); set => uv1 = (Vector2[])value.Clone(); }
        public Vector2[] uv3 { get => (Vector2[])uv2Array.Clone(); set => uv2Array = (Vector2[])value.Clone(); }

        // Setting the triangles makes one triangle submesh of them and recalculates the bounds.
        public int[] triangles
        {
            get => (int[])indices.Clone();
            set
            {
                // Out-of-range indices throw here, whereas Unity logs an error and leaves the
                // triangles unchanged. A count that is not a multiple of 3 also passes here,
                // although Unity rejects it.
                foreach (int i in value)
                    if (i < 0 || i >= positions.Length) throw new ArgumentException("Mesh.triangles: index " + i + " references a vertex out of bounds.");
                indices = (int[])value.Clone();
                subMeshes = new[] { new SubMeshDescriptor(0, indices.Length) };
                RecalculateBounds();
            }
        }

        public uint GetIndexCount(int submesh) => (uint)subMeshes[submesh].indexCount;
        public MeshTopology GetTopology(int submesh) => subMeshes[submesh].topology;

        private void RecalculateBounds()
        {
            if (positions.Length == 0) { bounds = default; return; }
            Vector3 lo = positions[0], hi = positions[0];
            foreach (var p in positions) { lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p); }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        // Reorders the vertices in the order the triangles first use them (unused ones last), for the vertex cache.
        public void Optimize()
        {
            var order = new List<int>();
            var newIndex = new int[positions.Length];
            for (int i = 0; i < newIndex.Length; i++) newIndex[i] = -1;
            foreach (int i in indices) if (newIndex[i] < 0) { newIndex[i] = order.Count; order.Add(i); }
            for (int i = 0; i < newIndex.Length; i++) if (newIndex[i] < 0) { newIndex[i] = order.Count; order.Add(i); }
            T[] Reorder<T>(T[] a) { if (a.Length != order.Count) return a; var r = new T[a.Length]; for (int i = 0; i < r.Length; i++) r[i] = a[order[i]]; return r; }
            positions = Reorder(positions); normalArray = Reorder(normalArray);
            uv0 = Reorder(uv0); uv1 = Reorder(uv1); uv2Array = Reorder(uv2Array);
            // Only the vertices move and the triangles keep their order, while Unity's Optimize
            // also reorders the index buffer.
            for (int i = 0; i < indices.Length; i++) indices[i] = newIndex[indices[i]];
        }

        // The unit cube of GameObject.CreatePrimitive: 6 faces of 4 vertices, clockwise seen from outside.
        internal static Mesh CreateCube()
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var uvs = new List<Vector2>(); var tris = new List<int>();
            foreach (var n in new[] { Vector3.forward, Vector3.back, Vector3.up, Vector3.down, Vector3.right, Vector3.left })
            {
                Vector3 v = (n.y != 0 ? Vector3.forward : Vector3.up) * 0.5f, u = Vector3.Cross(n, v), c = n * 0.5f;
                int first = verts.Count;
                verts.AddRange(new[] { c - u - v, c - u + v, c + u + v, c + u - v });
                norms.AddRange(new[] { n, n, n, n });
                uvs.AddRange(new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) });
                tris.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
            }
            var mesh = new Mesh { name = "Cube", vertices = verts.ToArray(), normals = norms.ToArray(), uv = uvs.ToArray() };
            mesh.triangles = tris.ToArray();
            return mesh;
        }

        public static MeshDataArray AcquireReadOnlyMeshData(List<Mesh> meshes)
        {
            var data = new MeshData[meshes.Count];
            for (int m = 0; m < data.Length; m++)
            {
                Mesh mesh = meshes[m];
                var d = data[m] = new MeshData();
                // Every mesh comes out as positions in stream 0 and normals in stream 1, with no
                // UVs, whatever its own layout, whereas Unity keeps the mesh's actual vertex
                // layout.
                d.SetVertexBufferParams(mesh.vertexCount, new VertexAttributeDescriptor(VertexAttribute.Position),
                    new VertexAttributeDescriptor(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3, 1));
                Copy(mesh.positions, d.GetVertexData<Vector3>(0));
                if (mesh.normalArray.Length == mesh.vertexCount) Copy(mesh.normalArray, d.GetVertexData<Vector3>(1));
                d.SetIndexBufferParams(mesh.indices.Length, mesh.format);
                if (mesh.format == IndexFormat.UInt16)
                {
                    var target = d.GetIndexData<ushort>();
                    for (int i = 0; i < mesh.indices.Length; i++) target[i] = (ushort)mesh.indices[i];
                }
                else Copy(mesh.indices, d.GetIndexData<int>());
                d.subMeshCount = mesh.subMeshes.Length;
                for (int s = 0; s < mesh.subMeshes.Length; s++) d.SetSubMesh(s, mesh.subMeshes[s]);
            }
            return new MeshDataArray(data);
        }

        public static MeshDataArray AllocateWritableMeshData(int meshCount)
        {
            var data = new MeshData[meshCount];
            for (int i = 0; i < meshCount; i++) data[i] = new MeshData();
            return new MeshDataArray(data);
        }

        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, Mesh[] meshes, MeshUpdateFlags flags = 0)
        {
            for (int m = 0; m < meshes.Length; m++)
            {
                MeshData d = data[m];
                Mesh mesh = meshes[m];
                var vertexBuffer = new NativeArray<Vector3>(d.vertexCount, Allocator.Temp);
                d.GetVertices(vertexBuffer);
                mesh.positions = ToArray(vertexBuffer);
                d.GetNormals(vertexBuffer);
                mesh.normalArray = d.Find(VertexAttribute.Normal) >= 0 ? ToArray(vertexBuffer) : new Vector3[0];
                mesh.uv0 = mesh.uv1 = mesh.uv2Array = new Vector2[0];
                mesh.format = d.indexFormat;
                mesh.indices = d.indexFormat == IndexFormat.UInt16 ? Array.ConvertAll(ToArray(d.GetIndexData<ushort>()), i => (int)i) : ToArray(d.GetIndexData<int>());
                mesh.subMeshes = d.subMeshes.ToArray();
                if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) mesh.RecalculateBounds();
            }
            data.Dispose();
        }

        private static void Copy<T>(T[] from, NativeArray<T> to) where T : struct { for (int i = 0; i < from.Length; i++) to[i] = from[i]; }
        private static T[] ToArray<T>(NativeArray<T> from) where T : struct { var r = new T[from.Length]; for (int i = 0; i < r.Length; i++) r[i] = from[i]; return r; }

        /// <summary>One mesh's vertex streams, index buffer and submeshes, as raw bytes laid out by the vertex attributes.</summary>
        public sealed class MeshData
        {
            private NativeBuffer[] streams = new NativeBuffer[0];
            private VertexAttributeDescriptor[] layout = new VertexAttributeDescriptor[0];
            private NativeBuffer indexBuffer = new NativeBuffer(0);
            internal List<SubMeshDescriptor> subMeshes = new List<SubMeshDescriptor>();

            public int vertexCount { get; private set; }
            public IndexFormat indexFormat { get; private set; }
            public int subMeshCount
            {
                get => subMeshes.Count;
                set { while (subMeshes.Count < value) subMeshes.Add(new SubMeshDescriptor(0, 0)); subMeshes.RemoveRange(value, subMeshes.Count - value); }
            }

            public void SetVertexBufferParams(int count, params VertexAttributeDescriptor[] attributes)
            {
                vertexCount = count;
                layout = attributes;
                int streamCount = 0;
                foreach (var a in attributes) streamCount = Math.Max(streamCount, a.stream + 1);
                streams = new NativeBuffer[streamCount];
                for (int s = 0; s < streamCount; s++) streams[s] = new NativeBuffer(count * Stride(s));
            }

            public void SetIndexBufferParams(int count, IndexFormat format)
            {
                indexFormat = format;
                indexBuffer = new NativeBuffer(count * (format == IndexFormat.UInt16 ? 2 : 4));
            }

            /// <summary>
            /// The flags are ignored here, so no index check is made and no submesh bounds or
            /// vertex range are computed. Unity does both unless the flags turn them off.
            /// </summary>
            public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = 0) => subMeshes[index] = desc;
            public SubMeshDescriptor GetSubMesh(int index) => subMeshes[index];
            public NativeArray<T> GetVertexData<T>(int stream = 0) where T : struct => new NativeArray<T>(streams[stream]);
            public NativeArray<T> GetIndexData<T>() where T : struct => new NativeArray<T>(indexBuffer);
            public void GetVertices(NativeArray<Vector3> outVertices) => Read(VertexAttribute.Position, outVertices);
            public void GetNormals(NativeArray<Vector3> outNormals) => Read(VertexAttribute.Normal, outNormals);

            internal int Find(VertexAttribute attribute) => Array.FindIndex(layout, a => a.attribute == attribute);
            private int Size(VertexAttributeDescriptor a) => a.dimension * 4;
            private int Stride(int stream) { int s = 0; foreach (var a in layout) if (a.stream == stream) s += Size(a); return s; }

            // Copies one 3-float attribute out of its (possibly interleaved) stream; zeros when the mesh has none.
            private void Read(VertexAttribute attribute, NativeArray<Vector3> target)
            {
                int at = Find(attribute);
                if (at < 0) { for (int i = 0; i < vertexCount; i++) target[i] = Vector3.zero; return; }
                int offset = 0;
                for (int i = 0; i < at; i++) if (layout[i].stream == layout[at].stream) offset += Size(layout[i]);
                int stride = Stride(layout[at].stream);
                var floats = new NativeArray<float>(streams[layout[at].stream]);
                for (int i = 0; i < vertexCount; i++)
                {
                    int f = (i * stride + offset) / 4;
                    target[i] = new Vector3(floats[f], floats[f + 1], floats[f + 2]);
                }
            }
        }

        public struct MeshDataArray
        {
            private readonly MeshData[] items;
            internal MeshDataArray(MeshData[] items) { this.items = items; }
            public MeshData this[int index] => items[index] ?? throw new ObjectDisposedException("MeshDataArray");
            public void Dispose() => Array.Clear(items, 0, items.Length);
        }
    }
}
