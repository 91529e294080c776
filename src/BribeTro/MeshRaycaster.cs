using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace BribeTro
{
    /// <summary>
    /// Casts one ray against every triangle of a single mesh on worker threads and keeps only the
    /// nearest hit.
    /// </summary>
    public static class MeshRaycaster
    {
        /// <summary>
        /// Information about where the ray hit the mesh.
        /// </summary>
        public struct MeshRaycastHit
        {
            /// <summary>
            /// The world-space location where the ray intersected the mesh.
            /// </summary>
            public Vector3 point;

            /// <summary>
            /// The distance from the ray origin to the hit point.
            /// </summary>
            public float distance;

            /// <summary>
            /// The normal vector at the point of intersection.
            /// </summary>
            public Vector3 normal;

            public MeshRaycastHit(Vector3 newPoint, float newDistance, Vector3 newNormal)
            {
                point = newPoint;
                distance = newDistance;
                normal = newNormal;
            }
        }
        /// <summary>
        /// Blocks until the job finishes. Returns false with a default hitResult when the filter or
        /// mesh is null, or when no triangle is hit closer than maxDistance.
        /// </summary>
        public static bool RayCastMesh(
            Vector3 position,
            Vector3 direction,
            MeshFilter meshFilter,
            out MeshRaycastHit hitResult,
            float maxDistance = 1000)
        {
            hitResult = new();
            if (meshFilter == null)
            {
                return false;
            }
            Mesh mesh = meshFilter.sharedMesh;
            if (mesh == null)
            {
                return false;
            }
            


            // Convert variable into a struct with a limited set of fields.
            // Only struct support by the job system c#
            Vector3[] localVertices = mesh.vertices;
            int[] meshTriangles = mesh.triangles;

            NativeArray<Vector3> vertices = new NativeArray<Vector3>(localVertices, Allocator.TempJob);
            NativeArray<int> triangles = new NativeArray<int>(meshTriangles, Allocator.TempJob);
            // There is one slot per triangle, so 36 indices give 12 slots. Uninitialized memory is
            // fine because Execute writes every distance slot. Normal slots are written only on
            // hits.
            NativeArray<float> hitDistances = new NativeArray<float>(meshTriangles.Length / 3, Allocator.TempJob,NativeArrayOptions.UninitializedMemory);
            NativeArray<Vector3> hitNormals = new NativeArray<Vector3>(meshTriangles.Length / 3, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            // Construct a Ray
            Ray ray = new Ray(position, direction.normalized);
            // Vertices are copied in local space. The job applies this matrix, so the object's
            // position, rotation and scale affect the hit.
            Matrix4x4 localToWorldMatrix = meshFilter.transform.localToWorldMatrix;
            // Construct the job instance and populate the inputs.
            // The inputs are passed to the job scheduler
            RaycastMeshJob raycastJob = new()
            {
                vertices = vertices,
                triangles = triangles,
                ray = ray,
                localToWorldMatrix = localToWorldMatrix,
                hitDistances = hitDistances,
                hitNormals = hitNormals,
            };
            // Schedule a parallel-for job. First parameter is how many for-each iterations to perform.
            // The second parameter is the batch size, essentially the no-overhead innerloop length
            JobHandle jobHandle = raycastJob.Schedule(meshTriangles.Length / 3, 64);

            // Wait until the job has finished
            jobHandle.Complete();
            // Get the closest hit from the list of results
            // Assume false until set true
            bool hit = false;
            // Threads don't know the distance we hit, so can't return our result faster, while other threads are still running
            // Instead, we wait until all threads are done, and then we check for the best result

            float closestHitDist = Mathf.Infinity;
            UnityEngine.Vector3 closestNormal = Vector3.zero;
            for (int i = 0; i < hitDistances.Length; i++)
            {
                // Misses hold Infinity and can never pass the strict less-than. This also means an
                // unwritten normal slot is never read. On equal distances the lower triangle index
                // wins.
                if (hitDistances[i] < closestHitDist && hitDistances[i] < maxDistance)
                {
                    closestHitDist = hitDistances[i];
                    closestNormal = hitNormals[i];
                    hit = true;
                }
            }

            if (hit)
            {
                // With a zero direction every determinant is zero and nothing is hit, so this line
                // is reached only with a usable direction.
                hitResult = new MeshRaycastHit(position + (direction.normalized * closestHitDist), closestHitDist, closestNormal);
            }
            // remember to cleanup
            if(vertices.IsCreated) vertices.Dispose();
            // The arrays are released only after the results have been read. The early returns
            // above happen before any allocation.
            if(triangles.IsCreated) triangles.Dispose();
            if(hitDistances.IsCreated) hitDistances.Dispose();
            if(hitNormals.IsCreated) hitNormals.Dispose();

            // Let callers know if we found a valid hit result
            return hit;
        }

        /// <summary>
        /// Burst-compiled job for raycasting against a mesh.
        /// </summary>

        // Burst Compile decorator lets unity know this can be compiled into native instructions, very fast
        [BurstCompile]
        public struct RaycastMeshJob : IJobParallelFor
        {
            // Read only decorator lets unity know we will only read from this var, which is helpful for the job system to help optimize

            [ReadOnly] public NativeArray<Vector3> vertices;
            [ReadOnly] public NativeArray<int> triangles;
            [ReadOnly] public Matrix4x4 localToWorldMatrix;
            [ReadOnly] public Ray ray;
            // Results are written per triangle index
            public NativeArray<float> hitDistances;
            public NativeArray<Vector3> hitNormals;

            // Tests one triangle against the ray
            public void Execute(int index)
            {
                // Triangles are stored as flat index triples, so triangle 2 reads indices 6, 7 and
                // 8.
                int startIndex = index * 3;

                int triangleIndexA = triangles[startIndex];
                int triangleIndexB = triangles[startIndex + 1];
                int triangleIndexC = triangles[startIndex + 2];

                // Transform the triangle corners into world space
                Vector3 pointA = localToWorldMatrix.MultiplyPoint3x4(vertices[triangleIndexA]);
                Vector3 pointB = localToWorldMatrix.MultiplyPoint3x4(vertices[triangleIndexB]);
                Vector3 pointC = localToWorldMatrix.MultiplyPoint3x4(vertices[triangleIndexC]);
                float hitDist = IntersectRayTriangle(ray, pointA, pointB, pointC);

                if (!float.IsNaN(hitDist))
                {
                    hitDistances[index] = hitDist;
                    // The sign follows the triangle's winding order. It is not flipped to face the
                    // ray.
                    hitNormals[index] = Vector3.Cross(pointC-pointB,pointA-pointB).normalized;
                }
                else
                {
                    // Infinity marks a miss so the closest-hit search skips it.
                    hitDistances[index] = Mathf.Infinity;
                }
            }

            /// <summary>
            /// Performs ray triangle intersection using the popular Möller-Trumbore algorithm.
            /// </summary>
            private static float IntersectRayTriangle(Ray ray, Vector3 v0, Vector3 v1, Vector3 v2)
            {
                // Möller-Trumbore. The determinant is near zero when the ray runs parallel to the
                // triangle's plane. Its sign is not checked, so both faces can be hit.
                Vector3 edge1 = v1 - v0;
                Vector3 edge2 = v2 - v0;

                Vector3 rayCrossEdge2 = Vector3.Cross(ray.direction, edge2);
                float det = Vector3.Dot(edge1, rayCrossEdge2);

                // if determinant is near zero, ray lies in plane of triangle
                if (det > -0.000001 && det < 0.000001)
                {
                    return float.NaN;
                }

                float invDet = 1.0f / det;
                Vector3 originStart = ray.origin - v0;
                float u = invDet * Vector3.Dot(originStart, rayCrossEdge2);

                // u outside 0..1 puts the crossing point outside the triangle.
                if (u < 0 || u > 1)
                {
                    return float.NaN;
                }

                Vector3 originStartCrossEdge1 = Vector3.Cross(originStart, edge1);
                float v = invDet * Vector3.Dot(ray.direction, originStartCrossEdge1);

                // Together u and v must stay within the triangle, meaning v >= 0 and u + v <= 1.
                if (v < 0 || u + v > 1)
                {
                    return float.NaN;
                }

                float t = invDet * Vector3.Dot(edge2, originStartCrossEdge1);

                // t is the distance along the normalized ray. Hits at or behind the origin are
                // rejected, so a ray starting on a surface ignores that surface.
                if (t > 0.000001)
                {
                    return t;
                }
                else
                {
                    return float.NaN;
                }
            }
        }
    }
}
