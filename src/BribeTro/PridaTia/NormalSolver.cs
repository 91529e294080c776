using System.Collections.Generic;
using UnityEngine;

namespace BribeTro.PridaTia
{
    public static class NormalSolver
    {
        /// <summary>
        /// Recomputes the normals of a mesh whose faces have their own, split vertices. Each vertex
        /// gets the average of the face normals of all triangles that meet at its position, across
        /// split vertices, whose normal is within angle degrees of the vertex's own face. Vertex
        /// count and indices are unchanged. Example: at 80 degrees the corners of a cube keep their
        /// flat face normals, while two faces that meet at 30 degrees share their averaged normal.
        /// </summary>
        public static void RecalculateNormalsDisconnected(Mesh mesh, float angle)
        {
            Vector3[] vertices = mesh.vertices;
            int[] triangles = mesh.triangles;
            Vector3[] ownFaceNormals = new Vector3[vertices.Length];
            Dictionary<(long, long, long), List<Vector3>> faceNormalsAtPosition = new Dictionary<(long, long, long), List<Vector3>>();

            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
                Vector3 faceNormal = Vector3.Cross(b - a, c - a).normalized;
                for (int corner = 0; corner < 3; corner++)
                {
                    int vertex = triangles[i + corner];
                    ownFaceNormals[vertex] += faceNormal;
                    if (!faceNormalsAtPosition.TryGetValue(PositionKey(vertices[vertex]), out List<Vector3> list))
                    {
                        list = new List<Vector3>();
                        faceNormalsAtPosition.Add(PositionKey(vertices[vertex]), list);
                    }
                    list.Add(faceNormal);
                }
            }

            float minimumDot = Mathf.Cos(angle * Mathf.Deg2Rad);
            Vector3[] normals = new Vector3[vertices.Length];
            for (int vertex = 0; vertex < vertices.Length; vertex++)
            {
                Vector3 own = ownFaceNormals[vertex].normalized;
                Vector3 sum = Vector3.zero;
                if (faceNormalsAtPosition.TryGetValue(PositionKey(vertices[vertex]), out List<Vector3> list))
                {
                    foreach (Vector3 faceNormal in list)
                    {
                        if (Vector3.Dot(own, faceNormal) >= minimumDot)
                        {
                            sum += faceNormal;
                        }
                    }
                }
                normals[vertex] = sum.normalized;
            }

            mesh.normals = normals;
        }

        /// <summary>
        /// Positions closer than a ten-thousandth of a unit count as the same corner.
        /// </summary>
        private static (long, long, long) PositionKey(Vector3 position)
        {
            return ((long)System.Math.Round(position.x * 10000), (long)System.Math.Round(position.y * 10000), (long)System.Math.Round(position.z * 10000));
        }
    } // class
} // namespace
