using System.Collections.Generic;
using UnityEngine;

namespace BribeTro.PridaTia
{
    public static class PridaTia_ExtensionMethods
    {
        /// <summary>
        /// 1 for true and 0 for false, matching the values of TileRelation.NeighborState.
        /// </summary>
        public static int ToInt(this bool value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// True when every component of the index lies within that dimension of the array. Never
        /// throws, so callers can probe out-of-range and negative indices freely.
        /// </summary>
        public static bool IsIndexValid<T>(this T[,,] array, Vector3Int index)
        {
            return array != null
                   && index.x >= 0 && index.x < array.GetLength(0)
                   && index.y >= 0 && index.y < array.GetLength(1)
                   && index.z >= 0 && index.z < array.GetLength(2);
        }

        public static Vector3 ToVector3(this Vector3Int value)
        {
            return new Vector3(value.x, value.y, value.z);
        }

        /// <summary>
        /// Merges in place the vertices closer than threshold to one another. Vertices are sorted
        /// into cubic buckets of bucketStep, and each is compared only with the kept vertices in its
        /// own and the 26 surrounding buckets. The 32-bit triangles are remapped onto the kept
        /// vertices; the triangles are set first, so the mesh is valid at every step.
        /// </summary>
        public static void Weld(this Mesh mesh, float threshold, float bucketStep)
        {
            Vector3[] oldVertices = mesh.vertices;
            int[] triangles = mesh.triangles;
            List<Vector3> keptVertices = new List<Vector3>();
            int[] remap = new int[oldVertices.Length];
            Dictionary<(int, int, int), List<int>> buckets = new Dictionary<(int, int, int), List<int>>();
            float sqrThreshold = threshold * threshold;

            for (int i = 0; i < oldVertices.Length; i++)
            {
                Vector3 vertex = oldVertices[i];
                int bx = (int)Mathf.Floor(vertex.x / bucketStep);
                int by = (int)Mathf.Floor(vertex.y / bucketStep);
                int bz = (int)Mathf.Floor(vertex.z / bucketStep);
                int found = -1;
                for (int x = bx - 1; x <= bx + 1 && found < 0; x++)
                for (int y = by - 1; y <= by + 1 && found < 0; y++)
                for (int z = bz - 1; z <= bz + 1 && found < 0; z++)
                {
                    if (buckets.TryGetValue((x, y, z), out List<int> bucket))
                    {
                        foreach (int kept in bucket)
                        {
                            if ((keptVertices[kept] - vertex).sqrMagnitude < sqrThreshold)
                            {
                                found = kept;
                                break;
                            }
                        }
                    }
                }

                if (found < 0)
                {
                    found = keptVertices.Count;
                    keptVertices.Add(vertex);
                    if (!buckets.TryGetValue((bx, by, bz), out List<int> bucket))
                    {
                        bucket = new List<int>();
                        buckets.Add((bx, by, bz), bucket);
                    }
                    bucket.Add(found);
                }

                remap[i] = found;
            }

            for (int i = 0; i < triangles.Length; i++)
            {
                triangles[i] = remap[triangles[i]];
            }

            mesh.triangles = triangles;
            mesh.vertices = keptVertices.ToArray();
        }
    } // class
} // namespace
