/*
 * Holds one chunk of a 3D tilemap: a fixed grid of placed tiles that is turned into combined
 * render and collider meshes under one scene object. Tiles are created and cleared through the
 * grid, and the grid is mirrored into a flat serialized list so LoadChunkData can restore it.
 * UpdateChunk is the drawing entry point: when the chunk is marked changed it calls RebuildChunk,
 * which groups tile meshes by render layer and by material and smoothing angle, adds virtual
 * intersection pieces, and merges each group with a Burst job; UpdateChunk then creates the layer
 * and mesh objects and assigns the results. Visibility toggling caches the last UpdateChunk
 * arguments so a culled chunk can be rebuilt when shown again, and neighbor data is computed only
 * while the chunk is visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

namespace BribeTro.PridaTia
{
    /// <summary>
    /// Serializable so the grid size, placement, flat tile list and scene object references are
    /// stored with the owner; the 3D grid itself is not serialized and must be rebuilt from
    /// serializableTileList through LoadChunkData.
    /// </summary>
    [System.Serializable]
    public class PridaTia_TilemapChunk
    {
        #region Variables

        [SerializeField]
        public int indexOfSavedData = -1;
        /// <summary>
        /// Set by ToggleVisibility; while it is true during play, UpdateChunk skips rebuilding. It
        /// is not serialized, so a loaded chunk starts as not culled.
        /// </summary>
        [NonSerialized]
        public bool isCulled;
        /// <summary>
        /// Recomputed by UpdateChunk as whether placedTilesInChunk has any entries; an empty chunk
        /// has its root scene object destroyed.
        /// </summary>
        [SerializeField]
        public bool isFull;
        /// <summary>
        /// Position of this chunk in the tilemap's chunk map; copied into every tile it creates and
        /// pushed to all existing tiles by SetIndexInChunkMap.
        /// </summary>
        [SerializeField]
        public Vector3Int indexInChunkMap;
        [SerializeField]
        public Vector3 cellSize = Vector3.one;
        /// <summary>
        /// Treated as the middle of the chunk: GetTileIndexByPosition measures from half a chunk
        /// below it, and every mesh and collider matrix subtracts it so combined vertices are local
        /// to the root object placed here.
        /// </summary>
        [SerializeField]
        public Vector3 worldPosition;
        /// <summary>
        /// Grid dimensions in tiles per axis, copied from the tilemap in CreateChunk and used again
        /// by LoadChunkData to size tileGrid.
        /// </summary>
        [SerializeField]
        public Vector3Int unscaledChunkSize; //How many unscaled chunks in each direction

        /// <summary>
        /// Runtime lookup indexed [x, y, z]; a null entry means no tile object exists at that cell.
        /// It is a 1x1x1 placeholder until CreateChunk or LoadChunkData sizes it.
        /// </summary>
        [NonSerialized]
        public PridaTia_PlacedTile[,,] tileGrid = new PridaTia_PlacedTile[1, 1, 1]; //[X][Y][Z]
        /// <summary>
        /// Flat mirror of tileGrid, held with SerializeReference so tile objects and null slots
        /// survive serialization. Example with a 4x2x4 grid: cell (1, 1, 3) lives at 1*2*4 + (1*4 +
        /// 3) = 15.
        /// </summary>
        [SerializeReference]
        public List<PridaTia_PlacedTile> serializableTileList = new List<PridaTia_PlacedTile>(); //Must be created in a linear way -> [x * tileGrid.GetLength(1) * tileGrid.GetLength(2) + (y * tileGrid.GetLength(2) + z)] for x / [y/z] LOOKUPS!!
        /// <summary>
        /// Cells of placed tiles; RebuildChunk and TryRemoveOccludedTiles iterate this list instead
        /// of the whole grid, and its count decides isFull. This class only removes entries from
        /// it.
        /// </summary>
        [SerializeField]
        public List<Vector3Int> placedTilesInChunk = new List<Vector3Int>();
        /// <summary>
        /// Cells whose tiles use a prefab, collected by RebuildChunk and consumed then cleared by
        /// UpdateChunk once the root object exists.
        /// </summary>
        List<Vector3Int> prefabTilesToUpdate = new List<Vector3Int>();

        /// <summary>
        /// Root scene object of the chunk; layer objects are parented to it and prefab instances
        /// are attached to it.
        /// </summary>
        [SerializeField]
        public GameObject thisSceneObject;
        /// <summary>
        /// Dirty flag: starts true so the first UpdateChunk builds the chunk; DestroyTileAtIndex
        /// sets it, and UpdateChunk clears it before rebuilding.
        /// </summary>
        [SerializeField]
        public bool hasChanged = true;
        /// <summary>
        /// Replaced wholesale by RebuildChunk with one entry per render layer that the chunk's
        /// tiles actually use.
        /// </summary>
        [SerializeField]
        public PridaTia_ChunkLayer[] chunkLayers = new PridaTia_ChunkLayer[0];
        /// <summary>
        /// Sibling index of thisSceneObject under the tilemap transform, or -1 after the object is
        /// destroyed or while a rebuild is running.
        /// </summary>
        [SerializeField]
        public int indexOfSceneObject = -1;

        /// <summary>
        /// Makes the neighbor pass run once per visible period; ClearNeighboringTileIndices resets
        /// it when the chunk is culled.
        /// </summary>
        [NonSerialized]
        public bool hasCalculatedNeighbors;

        /// <summary>
        /// Taken from a temporary cube primitive on the first rebuild and reused as the default and
        /// primitive collider mesh.
        /// </summary>
        [SerializeField]
        Mesh internal_PrimitiveMesh_Cube;

        /// <summary>
        /// Per render layer result: the merged mesh groups, the merged collider mesh and the
        /// layer's scene object, plus the lists that gather input meshes and matrices during
        /// RebuildChunk.
        /// </summary>
        [Serializable]
        public class PridaTia_ChunkLayer
        {
            /// <summary>
            /// Unity layer number; assigned to the layer object and its mesh children, and shown by
            /// name through LayerMask.LayerToName.
            /// </summary>
            [SerializeField]
            public int layer;
            /// <summary>
            /// Array copy of tempMeshGroups made after merging, read by UpdateChunk to create one
            /// renderer object per group.
            /// </summary>
            [NonSerialized]
            public PridaTia_ChunkMesh[] meshes;
            /// <summary>
            /// Merged and welded collider mesh for every tile on this layer; assigned to the layer
            /// object's MeshCollider.
            /// </summary>
            [NonSerialized]
            public Mesh colliderMesh;

            [SerializeField]
            public GameObject sceneObject;
            [SerializeField]
            public int indexOfSceneObject = -1;


            //Temp Mesh Data
            public List<Mesh> tempColliderMeshList = new List<Mesh>();
            /// <summary>
            /// Kept parallel with tempColliderMeshList: entry i is the chunk-local transform for
            /// collider mesh i.
            /// </summary>
            public List<Matrix4x4> tempColliderMeshMatricesList = new List<Matrix4x4>();

            /// <summary>
            /// One entry per distinct pair of material and smoothing angle found on this layer.
            /// </summary>
            public List<PridaTia_ChunkMesh> tempMeshGroups = new List<PridaTia_ChunkMesh>();

            /// <summary>
            /// Called by UpdateChunk after the results have been handed to components; it drops
            /// references only, so the meshes stay with the MeshFilter and MeshCollider that
            /// received them. Afterwards the temp lists are null, so this layer object cannot
            /// gather input again.
            /// </summary>
            public void CleanUpTempArrays()
            {
                meshes = null;
                colliderMesh = null;

                tempColliderMeshList = null;
                tempColliderMeshMatricesList = null;

                tempMeshGroups = null;
            }
        }

        /// <summary>
        /// A set of tile meshes sharing one material and smoothing angle, merged into a single mesh
        /// drawn by one renderer object.
        /// </summary>
        [Serializable]
        public class PridaTia_ChunkMesh
        {
            [SerializeField]
            public Material material;
            [SerializeField]
            public Mesh combinedMesh;
            /// <summary>
            /// Grouping key: 0 when the tile definition does not smooth seams, otherwise its
            /// smoothing angle; also appended to the object name when above 0.
            /// </summary>
            [SerializeField]
            public int smoothingAngle;
            /// <summary>
            /// Copied from each tile added to the group, so the last one added decides it; when
            /// true the merged mesh's normals are recalculated with meshSmoothingAngle.
            /// </summary>
            [SerializeField]
            public bool smoothMeshSeams;
            [SerializeField]
            public int meshSmoothingAngle;

            [SerializeField]
            public GameObject sceneObject;
            /// <summary>
            /// Sibling index of the group's object under its layer object.
            /// </summary>
            [SerializeField]
            public int indexOfSceneObject = -1;

            //Temp Mesh Data
            public List<Mesh> tempMeshList = new List<Mesh>();
            /// <summary>
            /// Parallel to tempMeshList: matrix i places mesh i relative to the chunk's
            /// worldPosition.
            /// </summary>
            public List<Matrix4x4> tempMeshMatricesList = new List<Matrix4x4>();
        }
        #endregion

        #region Tile Handling

        /// <summary>
        /// Copies grid dimensions and cell size from the tilemap, allocates an empty grid and
        /// appends one null slot per cell to serializableTileList in x, then y, then z order, which
        /// is the order the flat index formula expects. Slots are appended, so the list must start
        /// empty for indices to line up. Neighbor data is marked as not yet calculated.
        /// </summary>
        public void CreateChunk(PridaTia_Tilemap theTilemap, Vector3 newWorldPosition, Vector3Int newIndexInChunkMap)
        {
            hasCalculatedNeighbors = false;

            indexInChunkMap = newIndexInChunkMap;
            worldPosition = newWorldPosition;
            unscaledChunkSize = theTilemap.chunkSize;
            cellSize = theTilemap.cellSize;
            tileGrid = new PridaTia_PlacedTile[unscaledChunkSize.x, unscaledChunkSize.y, unscaledChunkSize.z];

            for (int x = 0; x < tileGrid.GetLength(0); x++)
            {
                for (int y = 0; y < tileGrid.GetLength(1); y++)
                {
                    for (int z = 0; z < tileGrid.GetLength(2); z++)
                    {
                        tileGrid[x, y, z] = null;
                        serializableTileList.Add(tileGrid[x, y, z]);
                    }
                }
            }
        }

        /// <summary>
        /// Converts a world position to a cell with GetTileIndexByPosition and defers to
        /// CreateTileAtIndex, so the position must map to a cell inside this grid.
        /// </summary>
        public PridaTia_PlacedTile CreateTileAtPosition(Vector3 position, PridaTia_Tilemap theTilemap)
        {
            Vector3Int chunkTileIndex = GetTileIndexByPosition(position);
            return CreateTileAtIndex(chunkTileIndex, theTilemap);
        }

        /// <summary>
        /// Returns the existing tile object if the cell already has one; otherwise creates an
        /// empty, not full tile with zeroed rotations, stores it in both the grid and the flat
        /// list, computes its neighbors and then recomputes the neighbors of each surrounding tile.
        /// The index must be inside the grid or the array access throws.
        /// </summary>
        public PridaTia_PlacedTile CreateTileAtIndex(Vector3Int tileIndex, PridaTia_Tilemap theTilemap)
        {
            if (tileGrid[tileIndex.x, tileIndex.y, tileIndex.z] != null)
            {
                return tileGrid[tileIndex.x, tileIndex.y, tileIndex.z];
            }

            //Update tile
            Vector3 halfSize = unscaledChunkSize;
            // Half the grid size kept as floats, so odd sizes give a half-cell centre, e.g. 5
            // becomes 2.5.
            halfSize.x /= 2;
            halfSize.y /= 2;
            halfSize.z /= 2;

            //The centered tile index
            //X = -2 => 2
            //Y =  0 => 0
            //Z = -2 => 2

            Vector3 newTileIndex = Vector3.zero;
            // Shifts the index so the middle cell is 0: with 4 cells on X, index 0 becomes -2 and
            // index 3 becomes 1.
            newTileIndex.Set(tileIndex.x - halfSize.x, tileIndex.y - halfSize.y, tileIndex.z - halfSize.z);

            //Snap to nearet grid position (cell centres lie half a cell past worldPosition on X and Z)
            Vector3 newTilePos = theTilemap.SnapToGrid(worldPosition + new Vector3(cellSize.x, 0, cellSize.z) / 2) + Vector3.Scale(newTileIndex, theTilemap.cellSize);

            // The tile object is created in the grid first and then the same object is written
            // into the flat list, so both refer to one instance.
            tileGrid[tileIndex.x, tileIndex.y, tileIndex.z] = new PridaTia_PlacedTile();

            tileGrid[tileIndex.x, tileIndex.y, tileIndex.z].indexInChunk = new Vector3Int(tileIndex.x, tileIndex.y, tileIndex.z);
            tileGrid[tileIndex.x, tileIndex.y, tileIndex.z].isFull = false;
            tileGrid[tileIndex.x, tileIndex.y, tileIndex.z].worldPosition = newTilePos;
            tileGrid[tileIndex.x, tileIndex.y, tileIndex.z].meshRotation = Vector3.zero;
            tileGrid[tileIndex.x, tileIndex.y, tileIndex.z].customTileRotation = Vector3.zero;
            tileGrid[tileIndex.x, tileIndex.y, tileIndex.z].usedRuleRotation = Vector3.zero;
            tileGrid[tileIndex.x, tileIndex.y, tileIndex.z].indexInChunkMap = indexInChunkMap;

            // Same flat index as described on serializableTileList, keeping the serialized copy in
            // step with the grid.
            serializableTileList[tileIndex.x *
                                tileGrid.GetLength(1) *
                                tileGrid.GetLength(2) +
                                (
                                tileIndex.y * tileGrid.GetLength(2) +
                                tileIndex.z
                                )] = tileGrid[tileIndex.x, tileIndex.y, tileIndex.z];

            // The new tile's neighbors are computed after it is stored, then each non-null
            // neighbor from the 0-degree lookup recomputes its own, so both sides reflect the new
            // cell.
            tileGrid[tileIndex.x, tileIndex.y, tileIndex.z].CalculateNeighboringTiles(theTilemap);

            //Update all neighoring tiles
            PridaTia_PlacedTile[] neighboringTiles = PridaTia_TileDefinition.TileRelation.GetNeighboringTiles_0_Degrees_Y(theTilemap, tileGrid[tileIndex.x, tileIndex.y, tileIndex.z]);
            for (int i = 0; i < neighboringTiles.Length; i++)
            {
                if (neighboringTiles[i] != null)
                {
                    //Check For Border
                    neighboringTiles[i].CalculateNeighboringTiles(theTilemap);
                }
            }

            return tileGrid[tileIndex.x, tileIndex.y, tileIndex.z];
        }

        /// <summary>
        /// Clears the cell in the flat list and the grid and marks the chunk dirty so the next
        /// UpdateChunk rebuilds. placedTilesInChunk is left as is; RebuildChunk and
        /// TryRemoveOccludedTiles skip listed cells whose grid entry is null.
        /// </summary>
        public void DestroyTileAtIndex(Vector3Int tileIndex)
        {
            serializableTileList[tileIndex.x *
                                tileGrid.GetLength(1) *
                                tileGrid.GetLength(2) +
                                (
                                tileIndex.y * tileGrid.GetLength(2) +
                                tileIndex.z
                                )] = null;
            tileGrid[tileIndex.x, tileIndex.y, tileIndex.z] = null;
            hasChanged = true;
        }

        /// <summary>
        /// Synchronous neighbor pass over every non-null tile; the flag is set before the loop, so
        /// repeat calls do nothing until ClearNeighboringTileIndices resets it.
        /// </summary>
        public void TryCalculateNeighboringTiles(PridaTia_Tilemap theTilemap) //Can only be called when this is visible
        {
            if (hasCalculatedNeighbors) { return; }
            hasCalculatedNeighbors = true;

            int gridX = tileGrid.GetLength(0);
            int gridY = tileGrid.GetLength(1);
            int gridZ = tileGrid.GetLength(2);

            for (int x = 0; x < gridX; x++)
            {
                for (int y = 0; y < gridY; y++)
                {
                    for (int z = 0; z < gridZ; z++)
                    {
                        if (tileGrid[x, y, z] != null)
                        {
                            //Check For Border
                            tileGrid[x, y, z].CalculateNeighboringTiles(theTilemap);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverse of the neighbor pass, run when the chunk is culled; returns at once when the
        /// flag is not set.
        /// </summary>
        public void ClearNeighboringTileIndices()
        {
            if (!hasCalculatedNeighbors) { return; }
            hasCalculatedNeighbors = false;

            int gridX = tileGrid.GetLength(0);
            int gridY = tileGrid.GetLength(1);
            int gridZ = tileGrid.GetLength(2);

            for (int x = 0; x < gridX; x++)
            {
                for (int y = 0; y < gridY; y++)
                {
                    for (int z = 0; z < gridZ; z++)
                    {
                        if (tileGrid[x, y, z] != null)
                        {
                            //Check For Border
                            tileGrid[x, y, z].ClearNeighboringTileIndices();
                        }
                    }
                }
            }
        }

        #endregion

        #region Chunk Handling
        /// <summary>
        /// Destroys only the root chunk object, which takes its layer and mesh children with it;
        /// tile data is kept. DestroyImmediate works in both edit mode and play mode.
        /// </summary>
        public void DestroyChunkObject()
        {
            if (thisSceneObject != null) { GameObject.DestroyImmediate(thisSceneObject); }
        }

        /// <summary>
        /// Moves the chunk to a new slot in the chunk map and copies the index into every existing
        /// tile so their chunk references stay in step.
        /// </summary>
        public void SetIndexInChunkMap(Vector3Int newIndex)
        {
            indexInChunkMap = newIndex;
            for (int x = 0; x < tileGrid.GetLength(0); x++)
            {
                for (int y = 0; y < tileGrid.GetLength(1); y++)
                {
                    for (int z = 0; z < tileGrid.GetLength(2); z++)
                    {
                        if (tileGrid[x, y, z] != null)
                        {
                            tileGrid[x, y, z].indexInChunkMap = newIndex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the runtime grid after deserialization by reading serializableTileList in the
        /// same x, y, z order used to write it. The list must hold at least X*Y*Z entries for the
        /// current unscaledChunkSize.
        /// </summary>
        public void LoadChunkData()
        {
            tileGrid = new PridaTia_PlacedTile[unscaledChunkSize.x, unscaledChunkSize.y, unscaledChunkSize.z];
            int index = 0;
            for (int x = 0; x < tileGrid.GetLength(0); x++)
            {
                for (int y = 0; y < tileGrid.GetLength(1); y++)
                {
                    for (int z = 0; z < tileGrid.GetLength(2); z++)
                    {
                        // A stored tile that is not full is treated as empty: its list slot is
                        // nulled too, so list and grid stay identical and only filled cells keep
                        // objects.
                        if (serializableTileList[index] != null && serializableTileList[index].isFull == false)
                        {
                            serializableTileList[index] = null;
                        }
                        tileGrid[x, y, z] = serializableTileList[index];
                        index++;
                    }
                }
            }
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Direct grid read; the index must be in range, and an empty cell gives null.
        /// </summary>
        public PridaTia_PlacedTile GetTileByIndex(Vector3Int index)
        {
            return tileGrid[index.x, index.y, index.z];
        }

        /// <summary>
        /// Maps the position to a cell and returns whatever the grid holds there, null for an empty
        /// cell; the position must map inside the grid.
        /// </summary>
        public PridaTia_PlacedTile TryGetTileByPosition(Vector3 lookupPosition)
        {
            Vector3Int tileIndex = GetTileIndexByPosition(lookupPosition);
            return tileGrid[tileIndex.x, tileIndex.y, tileIndex.z];
        }

        /// <summary>
        /// Converts a world position to grid indices by measuring from the chunk's minimum corner,
        /// half a chunk below worldPosition; Y is shifted up half a cell more, so Y cell boundaries
        /// sit half a cell lower than X and Z. Example with cell size 1 and a 4x4x4 chunk at the
        /// origin: x = -1.5 gives floor(-1.5 + 2) = 0, y = 0 gives floor(0 + 2 + 0.5) = 2. Results
        /// are not clamped, so positions outside the chunk give indices below 0 or at or above the
        /// grid size.
        /// </summary>
        public Vector3Int GetTileIndexByPosition(Vector3 lookupPosition)
        {
            Vector3 halfCellSize = cellSize / 2;
            Vector3 halfChunkSize = Vector3.Scale(unscaledChunkSize, cellSize) / 2;
            float xIndex = Mathf.Floor((lookupPosition.x - worldPosition.x + halfChunkSize.x) / cellSize.x);
            float yIndex = Mathf.Floor((lookupPosition.y - worldPosition.y + halfChunkSize.y + halfCellSize.y) / cellSize.y);
            float zIndex = Mathf.Floor((lookupPosition.z - worldPosition.z + halfChunkSize.z) / cellSize.z);

            // RoundToInt only converts the already floored floats to ints.
            return new Vector3Int(Mathf.RoundToInt(xIndex), Mathf.RoundToInt(yIndex), Mathf.RoundToInt(zIndex));
        }

        /// <summary>
        /// Records the culled state and shows or hides the root object. Becoming culled clears
        /// neighbor data; becoming visible starts the frame-spread neighbor pass on the master
        /// component, only while that component's object is active, since a coroutine needs an
        /// active host.
        /// </summary>
        public void ToggleVisibility(bool isVisible, PridaTia_Master tileMasterScript)
        {
            bool previouslyCulled = false;
            // True only for a culled to visible transition; staying visible or turning culled
            // never triggers the replay below.
            if (isCulled == true && isVisible == true)
            {
                previouslyCulled = true;
            }

            isCulled = !isVisible;

            if (thisSceneObject != null)
                thisSceneObject.SetActive(isVisible);

            // Replays UpdateChunk with the arguments cached by its last call, so changes skipped
            // while culled in play mode get built now; nothing runs if UpdateChunk has never been
            // called.
            if (previouslyCulled)
            {
                if (cached_TilemapTransform != null)
                {
                    // cached_palette is tested with Unity's object truth check, which is also
                    // false for a destroyed asset.
                    if (cached_Tilemap != null
                    && cached_palette)
                    {
                        UpdateChunk(cached_TilemapTransform, cached_Tilemap, cached_palette);
                    }
                }
            }

            if (isCulled)
            {
                ClearNeighboringTileIndices();
            }
            else if (tileMasterScript != null && tileMasterScript.gameObject.activeSelf)
            {
                tileMasterScript.StartCoroutine(TryCalculateNeighboringTiles_Async(tileMasterScript.thisTilemap));
            }
        }

        /// <summary>
        /// Same work as TryCalculateNeighboringTiles spread over frames: it yields at the end of a
        /// frame after each (x, y) column of Z cells, so a 4x4x4 chunk takes 16 frames. The flag is
        /// set only once the whole grid has been processed.
        /// </summary>
        public IEnumerator TryCalculateNeighboringTiles_Async(PridaTia_Tilemap theTilemap) //Can only be called when this is visible
        {
            int gridX = tileGrid.GetLength(0);
            int gridY = tileGrid.GetLength(1);
            int gridZ = tileGrid.GetLength(2);

            if (!hasCalculatedNeighbors)
            {
                for (int x = 0; x < gridX; x++)
                {
                    for (int y = 0; y < gridY; y++)
                    {
                        for (int z = 0; z < gridZ; z++)
                        {
                            if (tileGrid[x, y, z] != null)
                            {
                                //Check For Border
                                tileGrid[x, y, z].CalculateNeighboringTiles(theTilemap);
                            }
                        }
                        yield return new WaitForEndOfFrame();
                    }
                }
                hasCalculatedNeighbors = true;
            }
        }
        #endregion

        #region Rebuild Chunks

        /// <summary>
        /// Keeps a tile's prefab instance matched to its state. An instance on a tile that is no
        /// longer full is destroyed and the tile marked as having none. A full tile without an
        /// instance gets one only in play mode and only when hadPrefabInstance is false; the block
        /// after that then parents it to the chunk object and sets position, rotation, scale and
        /// name. Empty cells are ignored.
        /// </summary>
        public void UpdatePrefabInstance(Vector3Int indexOfTile, PridaTia_TilesetPalette_ScriptableObject theTilesetPalette)
        {
            PridaTia_PlacedTile thisPlacedTile = tileGrid[indexOfTile.x, indexOfTile.y, indexOfTile.z];
            if (thisPlacedTile == null) { return; }

            GameObject usedPrefab = thisPlacedTile.GetUsedPrefab(theTilesetPalette);
            if (thisPlacedTile.spawnedPrefabInstance != null)
            {
                if (!thisPlacedTile.isFull)
                {
                    GameObject.DestroyImmediate(thisPlacedTile.spawnedPrefabInstance);
                    thisPlacedTile.hadPrefabInstance = false;
                }
            }

            if (thisPlacedTile.spawnedPrefabInstance == null && thisPlacedTile.isFull)
            {
                if (Application.isPlaying && thisPlacedTile.hadPrefabInstance == false)
                {
                    // The rotation given here leaves out customTileRotation; the full rotation is
                    // applied through eulerAngles just below.
                    thisPlacedTile.spawnedPrefabInstance = GameObject.Instantiate(usedPrefab, thisPlacedTile.worldPosition + thisPlacedTile.meshOffset, Quaternion.Euler(thisPlacedTile.usedRuleRotation + thisPlacedTile.meshRotation));
                }
                if (thisPlacedTile.spawnedPrefabInstance != null)
                {
                    // thisSceneObject must exist here; UpdateChunk creates it before calling this
                    // method.
                    thisPlacedTile.spawnedPrefabInstance.transform.parent = thisSceneObject.transform;
                    thisPlacedTile.spawnedPrefabInstance.transform.position = thisPlacedTile.worldPosition + thisPlacedTile.meshOffset;
                    thisPlacedTile.spawnedPrefabInstance.transform.eulerAngles = thisPlacedTile.usedRuleRotation + thisPlacedTile.meshRotation + thisPlacedTile.customTileRotation;
                    // The prefab's own scale multiplied per axis by the tile's mesh scale, e.g.
                    // (2, 1, 1) times (1, 0.5, 1) gives (2, 0.5, 1).
                    thisPlacedTile.spawnedPrefabInstance.transform.localScale = Vector3.Scale(usedPrefab.transform.localScale, thisPlacedTile.meshScale);
                    thisPlacedTile.spawnedPrefabInstance.name = usedPrefab.name + " - Offset: " + thisPlacedTile.meshOffset;
                    thisPlacedTile.hadPrefabInstance = true;
                }
            }
        }

        /// <summary>
        /// Turns every listed tile that is both full and occluded back into an empty tile,
        /// resetting its rule state, meshes and rotations, and drops its cell from
        /// placedTilesInChunk. The tile objects stay in the grid. Cells are collected first and
        /// removed after the scan so the list is not changed while indexed. Returns whether
        /// anything was removed; hasChanged is not set here.
        /// </summary>
        public bool TryRemoveOccludedTiles()
        {
            bool removedTiles = false;
            List<Vector3Int> destroyTiles = new List<Vector3Int>();
            for (int i = 0; i < placedTilesInChunk.Count; i++)
            {
                PridaTia_PlacedTile checkedTile = tileGrid[placedTilesInChunk[i].x, placedTilesInChunk[i].y, placedTilesInChunk[i].z];
                if (checkedTile != null)
                {
                    if (checkedTile.isFull
                    && (checkedTile.isOccluded))
                    {
                        checkedTile.isFull = false;
                        checkedTile.isOccluded = false;
                        checkedTile.indexOfRuleSubTile = -1;
                        checkedTile.indexOfRuleState = -1;
                        checkedTile.usedMeshesIndices = null;
                        checkedTile.meshRotation = Vector3.zero;
                        checkedTile.customTileRotation = Vector3.zero;
                        checkedTile.usedRuleRotation = Vector3.zero;
                        destroyTiles.Add(placedTilesInChunk[i]);
                        removedTiles = true;
                    }
                }
            }

            for (int i = 0; i < destroyTiles.Count; i++)
            {
                // List.Remove drops the first matching cell index.
                placedTilesInChunk.Remove(destroyTiles[i]);
            }

            return removedTiles;
        }

        /// <summary>
        /// Arguments of the most recent UpdateChunk call, kept so ToggleVisibility can rebuild the
        /// chunk when it becomes visible again.
        /// </summary>
        Transform cached_TilemapTransform;
        PridaTia_Tilemap cached_Tilemap;
        PridaTia_TilesetPalette_ScriptableObject cached_palette;

        /// <summary>
        /// Refreshes the chunk's scene objects. It caches its arguments, updates isFull, and
        /// returns early when nothing changed or when the chunk is culled during play; in edit mode
        /// culled chunks still rebuild. An empty chunk loses its root object. Otherwise
        /// RebuildChunk produces new layer data, the root object is created under the tilemap
        /// transform if needed, prefab tiles are refreshed, and each layer gets a collider object
        /// with one child renderer object per mesh group.
        /// </summary>
        public void UpdateChunk(Transform tilemapTransform, PridaTia_Tilemap theTilemap, PridaTia_TilesetPalette_ScriptableObject thePalette)
        {
            cached_TilemapTransform = tilemapTransform;
            cached_Tilemap = theTilemap;
            cached_palette = thePalette;

            // Computed before the early return, so isFull stays current even when no rebuild
            // happens.
            isFull = (placedTilesInChunk.Count > 0);
            if (hasChanged == false || (isCulled && Application.isPlaying)) { return; }
            // Cleared before rebuilding; the assignment at the end leaves it false once the
            // objects are built.
            hasChanged = false;
            if (isFull == false)
            {
                if (thisSceneObject != null)
                {
                    // Destroying the root also removes its layer objects and prefab children.
                    GameObject.DestroyImmediate(thisSceneObject);
                    indexOfSceneObject = -1;
                }
                return;
            }

            // RebuildChunk destroys the old layer objects and replaces chunkLayers, so the loop
            // below works on fresh layer entries.
            RebuildChunk(theTilemap, thePalette);

            if (thisSceneObject == null)
            {
                thisSceneObject = new GameObject();
                thisSceneObject.transform.parent = tilemapTransform;
            }

            // The name carries the root object's sibling index, e.g. "Tilemap Chunk - 3" for the
            // fourth child.
            indexOfSceneObject = thisSceneObject.transform.GetSiblingIndex();
            thisSceneObject.name = "Tilemap Chunk - " + indexOfSceneObject.ToString();
            thisSceneObject.transform.position = worldPosition;

            // Runs after the root object exists because UpdatePrefabInstance parents instances to
            // it.
            for (int i = 0; i < prefabTilesToUpdate.Count; i++)
            {
                UpdatePrefabInstance(prefabTilesToUpdate[i], thePalette);
            }
            prefabTilesToUpdate.Clear();

            for (int layerSlot = 0; layerSlot < chunkLayers.Length; layerSlot++)
            {
                MeshCollider thisCollider = null;

                // A newly created layer object gets a MeshCollider; a reused one is expected to
                // have one already.
                if (chunkLayers[layerSlot].sceneObject == null)
                {
                    chunkLayers[layerSlot].sceneObject = new GameObject();
                    thisCollider = chunkLayers[layerSlot].sceneObject.AddComponent<MeshCollider>();
                }
                else
                {
                    thisCollider = chunkLayers[layerSlot].sceneObject.GetComponent<MeshCollider>();
                }

                chunkLayers[layerSlot].sceneObject.transform.parent = thisSceneObject.transform;
                chunkLayers[layerSlot].sceneObject.transform.localPosition = Vector3.zero;
                chunkLayers[layerSlot].indexOfSceneObject = chunkLayers[layerSlot].sceneObject.transform.GetSiblingIndex();
                chunkLayers[layerSlot].sceneObject.layer = chunkLayers[layerSlot].layer; //Only set when creating newly, if updating then the used layer should not be changing
                chunkLayers[layerSlot].sceneObject.name = "Tile Layer - " + LayerMask.LayerToName(chunkLayers[layerSlot].layer);

                // Any previous collider mesh is destroyed before the new one is assigned, since
                // each merged mesh belongs to one chunk layer.
                if (thisCollider.sharedMesh) { GameObject.DestroyImmediate(thisCollider.sharedMesh); }
                thisCollider.sharedMesh = chunkLayers[layerSlot].colliderMesh;

                for (int meshSlot = 0; meshSlot < chunkLayers[layerSlot].meshes.Length; meshSlot++)
                {
                    // Groups without a merged mesh or material get no object, e.g. a group whose
                    // meshes were all skipped as unreadable, or tiles with no material.
                    if (chunkLayers[layerSlot].meshes[meshSlot].combinedMesh == null || chunkLayers[layerSlot].meshes[meshSlot].material == null)
                        continue;

                    MeshFilter thisFilter = null;
                    MeshRenderer thisRenderer = null;

                    if (chunkLayers[layerSlot].meshes[meshSlot].sceneObject == null)
                    {
                        chunkLayers[layerSlot].meshes[meshSlot].sceneObject = new GameObject();
                        thisRenderer = chunkLayers[layerSlot].meshes[meshSlot].sceneObject.AddComponent<MeshRenderer>();
                        thisFilter = chunkLayers[layerSlot].meshes[meshSlot].sceneObject.AddComponent<MeshFilter>();
                    }
                    else
                    {
                        thisRenderer = chunkLayers[layerSlot].meshes[meshSlot].sceneObject.GetComponent<MeshRenderer>();
                        thisFilter = chunkLayers[layerSlot].meshes[meshSlot].sceneObject.GetComponent<MeshFilter>();
                    }

                    chunkLayers[layerSlot].meshes[meshSlot].sceneObject.transform.parent = chunkLayers[layerSlot].sceneObject.transform;
                    chunkLayers[layerSlot].meshes[meshSlot].sceneObject.transform.localPosition = Vector3.zero;
                    chunkLayers[layerSlot].meshes[meshSlot].indexOfSceneObject = chunkLayers[layerSlot].meshes[meshSlot].sceneObject.transform.GetSiblingIndex();

                    // The old mesh is destroyed before assignment, as with the collider above.
                    if (thisFilter.sharedMesh) { GameObject.DestroyImmediate(thisFilter.sharedMesh); }
                    chunkLayers[layerSlot].meshes[meshSlot].sceneObject.layer = chunkLayers[layerSlot].layer; //Only set when creating newly, if updating then the used layer should not be changing
                    thisFilter.sharedMesh = chunkLayers[layerSlot].meshes[meshSlot].combinedMesh;
                    thisRenderer.sharedMaterial = chunkLayers[layerSlot].meshes[meshSlot].material;
                    chunkLayers[layerSlot].meshes[meshSlot].sceneObject.name = "Combined Mesh - " + chunkLayers[layerSlot].meshes[meshSlot].material.name;
                    if (chunkLayers[layerSlot].meshes[meshSlot].smoothingAngle > 0)
                    {
                        // Example name: a material "Stone" smoothed at 60 gives "Combined Mesh -
                        // Stone (Smoothed 60°)".
                        chunkLayers[layerSlot].meshes[meshSlot].sceneObject.name += " (Smoothed " + chunkLayers[layerSlot].meshes[meshSlot].smoothingAngle + "°)";
                    }
                }

                // A layer whose groups were all skipped has no renderer children, so its object
                // and collider are removed.
                if (chunkLayers[layerSlot].sceneObject.transform.childCount == 0)
                {
                    GameObject.DestroyImmediate(chunkLayers[layerSlot].sceneObject);
                }

                // Drops the temp lists and result references now that the meshes are held by
                // components.
                chunkLayers[layerSlot].CleanUpTempArrays();
            }
            hasChanged = false;
        }

        /// <summary>
        /// Builds fresh per-layer mesh data for every full, unoccluded listed tile, after
        /// destroying the old layer objects and their meshes. Each tile is filed under its render
        /// layer and then under a group keyed by material and smoothing angle. For tiles that
        /// intersect other rule layers, virtual copies placed on matching neighbor cells add extra
        /// meshes and colliders, and the tile's own rule is solved again against them. Finally each
        /// group's meshes and each layer's colliders are merged with ProcessVisualMeshDataJob and
        /// chunkLayers is replaced.
        /// </summary>
        private void RebuildChunk(PridaTia_Tilemap theTilemap, PridaTia_TilesetPalette_ScriptableObject tilesetPalette)
        {
            // Refilled below with the cells of tiles that use a prefab.
            prefabTilesToUpdate.Clear();

            // Reset here; UpdateChunk sets it again from the root object's sibling index.
            indexOfSceneObject = -1;
            for (int layerSlot = 0; layerSlot < chunkLayers.Length; layerSlot++)
            {
                // The combined meshes belong to this chunk, so they go with their layer object.
                if (chunkLayers[layerSlot].sceneObject != null)
                {
                    foreach (MeshFilter oldFilter in chunkLayers[layerSlot].sceneObject.GetComponentsInChildren<MeshFilter>(true))
                    {
                        if (oldFilter.sharedMesh) { GameObject.DestroyImmediate(oldFilter.sharedMesh); }
                    }
                    MeshCollider oldCollider = chunkLayers[layerSlot].sceneObject.GetComponent<MeshCollider>();
                    // The layer object is expected to carry a MeshCollider, which UpdateChunk adds
                    // when it creates one.
                    if (oldCollider.sharedMesh) { GameObject.DestroyImmediate(oldCollider.sharedMesh); }
                }
                GameObject.DestroyImmediate(chunkLayers[layerSlot].sceneObject);
            }

            //Cache the primitive mesh of a cube
            if (internal_PrimitiveMesh_Cube == null)
            {
                // A temporary primitive is made only to take its built-in cube mesh; destroying
                // the object leaves the shared mesh usable.
                GameObject cubePrimitive = GameObject.CreatePrimitive(PrimitiveType.Cube);
                internal_PrimitiveMesh_Cube = cubePrimitive.GetComponent<MeshFilter>().sharedMesh;
                GameObject.DestroyImmediate(cubePrimitive);
            }

            // New layers collected during this rebuild; becomes chunkLayers at the end.
            List<PridaTia_ChunkLayer> tempLayerList = new List<PridaTia_ChunkLayer>();

            for (int tileIndex = 0; tileIndex < placedTilesInChunk.Count; tileIndex++)
            {
                PridaTia_PlacedTile currentTile = tileGrid[placedTilesInChunk[tileIndex].x, placedTilesInChunk[tileIndex].y, placedTilesInChunk[tileIndex].z];

                // Listed cells may be null after DestroyTileAtIndex, and occluded tiles produce no
                // geometry.
                if (currentTile != null
                    && currentTile.isFull
                    && currentTile.isOccluded == false)
                {
                    PridaTia_TileDefinition thisTileDefinition = currentTile.GetTileDefinition(tilesetPalette);
                    if (thisTileDefinition != null)
                    {
                        Material usedMaterial = currentTile.GetUsedMaterial(tilesetPalette);
                        int usedLayerInt = currentTile.GetUsedRenderLayer(tilesetPalette);
                        // The angle is 0 whenever the definition does not smooth seams, so all
                        // unsmoothed tiles with the same material share one group.
                        int usedSmoothingAngle = (currentTile.GetTileDefinition(tilesetPalette).smoothMeshSeams) ? currentTile.GetTileDefinition(tilesetPalette).meshSmoothingAngle : 0;

                        int meshLayerIndex = -1;
                        // Linear search for an existing layer entry; a layer entry is created on
                        // first use, so layer order follows placedTilesInChunk.
                        for (int i = 0; i < tempLayerList.Count; i++)
                        {
                            if (usedLayerInt == tempLayerList[i].layer)
                            {
                                meshLayerIndex = i;
                                break;
                            }
                        }

                        if (meshLayerIndex == -1)
                        {
                            //Create
                            PridaTia_ChunkLayer newLayer = new PridaTia_ChunkLayer();
                            newLayer.layer = usedLayerInt;
                            tempLayerList.Add(newLayer);
                            meshLayerIndex = tempLayerList.Count - 1;
                        }

                        int meshGroupIndex = -1;
                        // Groups match only when both material and smoothing angle are equal; the
                        // same material at 0 and at 45 degrees forms two groups.
                        for (int i = 0; i < tempLayerList[meshLayerIndex].tempMeshGroups.Count; i++)
                        {
                            if (
                                    (
                                        (usedMaterial == tempLayerList[meshLayerIndex].tempMeshGroups[i].material)
                                        && (usedSmoothingAngle == tempLayerList[meshLayerIndex].tempMeshGroups[i].smoothingAngle)
                                    )
                                )
                            {
                                meshGroupIndex = i;
                                break;
                            }
                        }

                        if (meshGroupIndex == -1)
                        {
                            //Create
                            PridaTia_ChunkMesh newMeshGroup = new PridaTia_ChunkMesh();
                            newMeshGroup.material = usedMaterial;
                            newMeshGroup.smoothingAngle = usedSmoothingAngle;
                            tempLayerList[meshLayerIndex].tempMeshGroups.Add(newMeshGroup);
                            meshGroupIndex = tempLayerList[meshLayerIndex].tempMeshGroups.Count - 1;
                        }

                        // Rule layers this tile cuts into; None skips the whole intersection pass.
                        PridaTia_TileDefinition.RuleTileLayer affectedRuleTileLayers = currentTile.GetTileIntersectionLayers(tilesetPalette);
                        PridaTia_PlacedTile[] occludedNeighboringTiles = null;

                        // The current tile's neighbors, kept so some slots can later be replaced
                        // by virtual intersection tiles before its rule is solved again.
                        PridaTia_PlacedTile[] cachedNeighboringTiles = PridaTia_TileDefinition.TileRelation.GetNeighboringTiles_0_Degrees_Y(theTilemap, currentTile);
                        if (affectedRuleTileLayers != PridaTia_TileDefinition.RuleTileLayer.None)
                        {
                            // Only neighbor slots 9 through 17 are candidates; slots 9, 11, 15 and
                            // 17 are skipped when the definition does not allow diagonal
                            // intersection.
                            for (int i = 9; i < 18; i++)
                            {
                                if (thisTileDefinition.allowDiagonalIntersection == false)
                                {
                                    switch (i)
                                    {
                                        case 9: continue;
                                        case 11: continue;
                                        case 15: continue;
                                        case 17: continue;
                                    }
                                }

                                PridaTia_PlacedTile possiblyOccludedTile = cachedNeighboringTiles[i];
                                // A neighbor qualifies only when it exists, sits at exactly the
                                // same world height, belongs to a tileset the palette says should
                                // interact with this one, is full, and shares a rule layer flag
                                // with the layers this tile affects.
                                if (possiblyOccludedTile != null
                                && possiblyOccludedTile.worldPosition.y == currentTile.worldPosition.y
                                && tilesetPalette.CheckTilesetsShouldInteract(currentTile.indexOfTileset, possiblyOccludedTile.indexOfTileset)
                                && possiblyOccludedTile.isFull
                                && PridaTia_TileDefinition.DoesTileLayerShareFlag(possiblyOccludedTile.GetRuleTileLayer(tilesetPalette), affectedRuleTileLayers))
                                {
                                    // Checks the cell one step below the neighbor against this
                                    // tile's placement mask: a full tile there must share a flag
                                    // with the mask unless the mask is Any; with no full tile
                                    // there, the mask must be None or Any.
                                    bool canCountAsBelowTile = false;
                                    Vector3 lowerTilePos = possiblyOccludedTile.worldPosition;
                                    lowerTilePos.y -= cellSize.y;

                                    if (theTilemap.TryGetTileByPosition(lowerTilePos, out PridaTia_PlacedTile lowerTile) && lowerTile.isFull)
                                    {
                                        if (PridaTia_TileDefinition.DoesTileLayerShareFlag(thisTileDefinition.tilePlacementMask, lowerTile.GetRuleTileLayer(tilesetPalette))
                                        || thisTileDefinition.tilePlacementMask == PridaTia_TileDefinition.RuleTileLayer.Any)
                                        {
                                            canCountAsBelowTile = true;
                                        }
                                    }
                                    else if (thisTileDefinition.tilePlacementMask == PridaTia_TileDefinition.RuleTileLayer.None
                                    || thisTileDefinition.tilePlacementMask == PridaTia_TileDefinition.RuleTileLayer.Any)
                                    {
                                        canCountAsBelowTile = true;
                                    }

                                    if (canCountAsBelowTile == true)
                                    {
                                        // A virtual copy of this tile moved onto the neighbor's
                                        // cell; it is never stored in the grid and is used only to
                                        // generate meshes and colliders.
                                        PridaTia_PlacedTile occludingNewTile = currentTile.CopySelf();
                                        occludingNewTile.worldPosition = possiblyOccludedTile.worldPosition;
                                        occludingNewTile.indexInChunk = possiblyOccludedTile.indexInChunk;
                                        occludingNewTile.indexInChunkMap = possiblyOccludedTile.indexInChunkMap;

                                        occludingNewTile.CalculateNeighboringTiles(theTilemap);
                                        PridaTia_PlacedTile[] occludingNewTile_neighboringTiles = PridaTia_TileDefinition.TileRelation.GetNeighboringTiles_0_Degrees_Y(theTilemap, occludingNewTile);

                                        //Remove All Tiles that have the same layer
                                        for (int j = 0; j < occludingNewTile_neighboringTiles.Length; j++)
                                        {
                                            // In slots 9 to 17, full neighbors on the affected
                                            // layers become blankTile, and every empty slot
                                            // becomes blankTile, so the virtual tile is solved as
                                            // if its same-layer surroundings were blank.
                                            if (occludingNewTile_neighboringTiles[j] != null)
                                            {
                                                if (occludingNewTile_neighboringTiles[j].isFull && PridaTia_TileDefinition.DoesTileLayerShareFlag(occludingNewTile_neighboringTiles[j].GetRuleTileLayer(tilesetPalette), affectedRuleTileLayers))
                                                {
                                                    if (j > 8 && j < 18)
                                                    {
                                                        occludingNewTile_neighboringTiles[j] = PridaTia_PlacedTile.blankTile;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                occludingNewTile_neighboringTiles[j] = PridaTia_PlacedTile.blankTile;
                                            }
                                        }
                                        // Picks the rule state for the virtual tile from this
                                        // edited neighbor array instead of the real grid.
                                        theTilemap.SolveVirtualRuleTile(occludingNewTile, tilesetPalette, occludingNewTile_neighboringTiles);

                                        //Cut Out Offset - For an offsetted Neighboring tile, e.g. On the X axis, cut out near the neighboring tiles
                                        Vector3 placedTileOffset = Vector3.zero;
                                        Vector3 placedTileScale = currentTile.meshScale;
                                        float minScale = 1;
                                        float theScale = 1 - minScale;
                                        if (possiblyOccludedTile.worldPosition.x > currentTile.worldPosition.x)
                                        {
                                            float previousScaleX = placedTileScale.x * minScale;
                                            float scaleX = placedTileScale.x * theScale;
                                            placedTileScale.x = previousScaleX;
                                            placedTileOffset.x -= scaleX / 2;
                                        }
                                        else if (possiblyOccludedTile.worldPosition.x < currentTile.worldPosition.x)
                                        {
                                            float previousScaleX = placedTileScale.x * minScale;
                                            float scaleX = placedTileScale.x * theScale;
                                            placedTileScale.x = previousScaleX;
                                            placedTileOffset.x += scaleX / 2;
                                        }
                                        else if (possiblyOccludedTile.worldPosition.z > currentTile.worldPosition.z)
                                        {
                                            float previousScaleZ = placedTileScale.z * minScale;
                                            float scaleZ = placedTileScale.z * theScale;
                                            placedTileScale.z = previousScaleZ;
                                            placedTileOffset.z -= scaleZ / 2;
                                        }
                                        else if (possiblyOccludedTile.worldPosition.z < currentTile.worldPosition.z)
                                        {
                                            float previousScaleZ = placedTileScale.z * minScale;
                                            float scaleZ = placedTileScale.z * theScale;
                                            placedTileScale.z = previousScaleZ;
                                            placedTileOffset.z += scaleZ / 2;
                                        }

                                        // The solved virtual tile's meshes join the current tile's
                                        // group, placed at the neighbor's cell relative to the
                                        // chunk and using the current tile's mesh offset.
                                        Mesh[] otherTileMeshes = occludingNewTile.GetUsedMeshes(tilesetPalette, theTilemap);

                                        //Mesh Group Handling
                                        for (int meshIndex = 0; meshIndex < otherTileMeshes.Length; meshIndex++)
                                        {
                                            if (otherTileMeshes[meshIndex] != null)
                                            {
                                                tempLayerList[meshLayerIndex].tempMeshGroups[meshGroupIndex].tempMeshList.Add(otherTileMeshes[meshIndex]);
                                                tempLayerList[meshLayerIndex].tempMeshGroups[meshGroupIndex].tempMeshMatricesList.Add
                                                (
                                                    Matrix4x4.TRS
                                                    (
                                                    (-worldPosition + occludingNewTile.worldPosition + placedTileOffset + currentTile.meshOffset),
                                                    Quaternion.Euler(occludingNewTile.usedRuleRotation + occludingNewTile.meshRotation + occludingNewTile.customTileRotation),
                                                    placedTileScale
                                                    )
                                                 );
                                            }
                                        }

                                        //Collider Handling
                                        if (CalculateIndividualTileCollider(occludingNewTile, theTilemap, tilesetPalette, out Mesh[] colliderMeshes, out Matrix4x4[] colliderMatrices))
                                        {
                                            // Collider pieces for the virtual tile go into this
                                            // layer's collider input, each paired with its matrix
                                            // at the same position.
                                            for (int colliderIndex = 0; colliderIndex < colliderMeshes.Length; colliderIndex++)
                                            {
                                                tempLayerList[meshLayerIndex].tempColliderMeshList.Add(colliderMeshes[colliderIndex]);
                                                tempLayerList[meshLayerIndex].tempColliderMeshMatricesList.Add(colliderMatrices[colliderIndex]);
                                            }
                                        }

                                        //Attempt to rebuild the neighboring tiles neighbors if they become occluded while they should not be!
                                        if (occludedNeighboringTiles == null)
                                        {
                                            // Sized 27 so it can be indexed by the same slot
                                            // numbers as the neighbor arrays; created only when
                                            // the first virtual tile is made.
                                            occludedNeighboringTiles = new PridaTia_PlacedTile[27];
                                        }
                                        // Slot i records which neighbor cell this virtual tile
                                        // stands in for.
                                        occludedNeighboringTiles[i] = occludingNewTile;
                                    }
                                }
                            }
                        }

                        // When virtual tiles were made, those that are full and on a layer this
                        // tile affects replace the matching neighbor slots, and the current tile's
                        // rule is solved again so its own shape accounts for the intersection
                        // pieces.
                        if (occludedNeighboringTiles != null
                            && occludedNeighboringTiles.Length > 0)
                        {
                            for (int i = 0; i < occludedNeighboringTiles.Length; i++)
                            {
                                if (occludedNeighboringTiles[i] != null
                                    && occludedNeighboringTiles[i].isFull
                                    && PridaTia_TileDefinition.DoesTileLayerShareFlag(occludedNeighboringTiles[i].GetRuleTileLayer(tilesetPalette), currentTile.GetAffectedRuleTileLayers(tilesetPalette)))
                                {
                                    cachedNeighboringTiles[i] = occludedNeighboringTiles[i];
                                }
                            }
                            theTilemap.SolveVirtualRuleTile(currentTile, tilesetPalette, cachedNeighboringTiles);
                        }

                        //Get its meshes
                        Mesh[] usedMeshes = currentTile.GetUsedMeshes(tilesetPalette, theTilemap);
                        //Mesh Group Handling
                        for (int i = 0; i < usedMeshes.Length; i++)
                        {
                            // Null entries in the tile's mesh list are skipped.
                            if (usedMeshes[i] != null)
                            {
                                // Only logged; the mesh is still added to a group whose material
                                // is null, and UpdateChunk later skips that group.
                                if (usedMaterial == null)
                                {
                                    Debug.LogError("No Material was selected for the tile " + thisTileDefinition.name + ". No mesh will be generated.");
                                }
                                // Unreadable meshes are logged and left out of the merge.
                                if (!usedMeshes[i].isReadable)
                                {
                                    Debug.LogError("Failed to create combined mesh. Make sure " + usedMeshes[i].name + " has 'Read/Write' enabled in the import settings.");
                                    continue;
                                }
                                // Each tile added overwrites the group's seam settings, so the
                                // last tile added decides them.
                                tempLayerList[meshLayerIndex].tempMeshGroups[meshGroupIndex].smoothMeshSeams = thisTileDefinition.smoothMeshSeams;
                                tempLayerList[meshLayerIndex].tempMeshGroups[meshGroupIndex].meshSmoothingAngle = thisTileDefinition.meshSmoothingAngle;
                                tempLayerList[meshLayerIndex].tempMeshGroups[meshGroupIndex].tempMeshList.Add(usedMeshes[i]);
                                // The matrix places the mesh relative to the chunk's
                                // worldPosition, where the root object sits; rotation adds rule,
                                // mesh and custom rotations as Euler angles.
                                tempLayerList[meshLayerIndex].tempMeshGroups[meshGroupIndex].tempMeshMatricesList.Add
                                (
                                    Matrix4x4.TRS
                                    (
                                    (-worldPosition + currentTile.worldPosition + currentTile.meshOffset),
                                    Quaternion.Euler(currentTile.usedRuleRotation + currentTile.meshRotation + currentTile.customTileRotation),
                                    currentTile.meshScale
                                    )
                                 );
                            }
                        }

                        //Collider Handling
                        if (CalculateIndividualTileCollider(currentTile, theTilemap, tilesetPalette, out Mesh[] tileColliderMeshes, out Matrix4x4[] tileColliderMatrices))
                        {
                            for (int i = 0; i < tileColliderMeshes.Length; i++)
                            {
                                tempLayerList[meshLayerIndex].tempColliderMeshList.Add(tileColliderMeshes[i]);
                                tempLayerList[meshLayerIndex].tempColliderMeshMatricesList.Add(tileColliderMatrices[i]);
                            }
                        }

                        // Tiles that use a prefab are queued; UpdateChunk spawns or updates their
                        // instances after the root object exists.
                        if (currentTile.GetUsedPrefab(tilesetPalette) != null)
                        {
                            prefabTilesToUpdate.Add(currentTile.indexInChunk);
                        }
                    }
                }
            }

            #region Combine Meshes

            // Each non-empty group becomes one mesh with 32-bit indices, positions in stream 0 and
            // normals in stream 1; each layer's collider inputs become one welded mesh.
            for (int layerIndex = 0; layerIndex < tempLayerList.Count; layerIndex++)
            {
                PridaTia_ChunkLayer layer = tempLayerList[layerIndex];
                for (int meshGroupIndex = 0; meshGroupIndex < layer.tempMeshGroups.Count; meshGroupIndex++)
                {
                    if (layer.tempMeshGroups[meshGroupIndex].tempMeshList.Count > 0)
                    {
                        List<Mesh> tempVisualList = layer.tempMeshGroups[meshGroupIndex].tempMeshList;
                        List<Matrix4x4> tempVisualMatrix = layer.tempMeshGroups[meshGroupIndex].tempMeshMatricesList;

                        var job = new ProcessVisualMeshDataJob();
                        // Input arrays are sized to the list count, which can exceed the number of
                        // non-null meshes; only the first meshCount entries are filled and
                        // processed.
                        job.CreateInputArrays(tempVisualList.Count);

                        List<Mesh> usedMeshes = new List<Mesh>();

                        int vertexCount = 0;
                        int indexCount = 0;

                        int meshCount = 0;
                        List<Vector2> uvs = new List<Vector2>();
                        List<Vector2> uvs2 = new List<Vector2>();
                        List<Vector2> uvs3 = new List<Vector2>();

                        for (int meshIndex = 0; meshIndex < tempVisualList.Count; meshIndex++)
                        {
                            var mesh = tempVisualList[meshIndex];
                            if (mesh != null)
                            {
                                usedMeshes.Add(mesh);
                                // Running totals give each mesh its write offsets: meshes with 24
                                // and 8 vertices and 36 and 12 indices start at vertex 0 and 24
                                // and at index 0 and 36, for totals of 32 vertices and 48 indices.
                                job.vertexStart[meshCount] = vertexCount;
                                job.indexStart[meshCount] = indexCount;
                                job.xform[meshCount] = tempVisualMatrix[meshIndex];

                                vertexCount += mesh.vertexCount;
                                // UVs are appended in the same mesh order, so UV i lines up with
                                // merged vertex i as long as every mesh has each channel.
                                uvs.AddRange(mesh.uv);
                                uvs2.AddRange(mesh.uv2);
                                uvs3.AddRange(mesh.uv3);
                                indexCount += (int)mesh.GetIndexCount(0);

                                // Seeded with +infinity as minimum and -infinity as maximum so the
                                // first vertex sets both bounds.
                                job.bounds[meshCount] = new float3x2(float.PositiveInfinity, float.NegativeInfinity);
                                meshCount++;
                            }
                        }

                        // Job index k reads mesh k of this array, matching the offsets and matrix
                        // stored at k.
                        job.meshData = Mesh.AcquireReadOnlyMeshData(usedMeshes);

                        Mesh.MeshDataArray outputMeshData = Mesh.AllocateWritableMeshData(1);
                        job.outputMesh = outputMeshData[0];
                        // 32-bit indices allow merged meshes with more than 65535 vertices.
                        job.outputMesh.SetIndexBufferParams(indexCount, IndexFormat.UInt32);
                        job.outputMesh.SetVertexBufferParams(vertexCount,
                            new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, 0),
                            new VertexAttributeDescriptor(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3, 1)
                        );

                        // Batch size 2; each mesh writes only its own vertex and index ranges, so
                        // the parallel writes do not overlap.
                        JobHandle handle = job.Schedule(meshCount, 2);

                        var combinedMesh = new Mesh();
                        combinedMesh.name = "Combined Visual Mesh";
                        // Topology comes from the first mesh, so every mesh in a group is treated
                        // as having that topology; the submesh spans all merged indices and
                        // vertices.
                        var sub = new SubMeshDescriptor(0, indexCount, usedMeshes[0].GetTopology(0));
                        sub.firstVertex = 0;
                        sub.vertexCount = vertexCount;

                        // Must complete before the per-mesh bounds are read and the output mesh is
                        // applied.
                        handle.Complete();

                        // Union of the per-mesh boxes computed in the job, turned into centre and
                        // size: min (-1, 0, -1) and max (1, 2, 1) give centre (0, 1, 0) and size
                        // (2, 2, 2).
                        float3x2 overallBounds = new float3x2(float.PositiveInfinity, float.NegativeInfinity);
                        for (int i = 0; i < meshCount; i++)
                        {
                            var aabb = job.bounds[i];
                            overallBounds.c0 = math.min(overallBounds.c0, aabb.c0);
                            overallBounds.c1 = math.max(overallBounds.c1, aabb.c1);
                        }
                        sub.bounds = new Bounds((overallBounds.c0 + overallBounds.c1) * 0.5f, overallBounds.c1 - overallBounds.c0);

                        job.outputMesh.subMeshCount = 1;
                        job.outputMesh.SetSubMesh(0, sub, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds);
                        // Bounds recalculation and index validation are skipped because bounds are
                        // set from the job's result and indices were rebased by the job.
                        Mesh.ApplyAndDisposeWritableMeshData(outputMeshData, new[] { combinedMesh }, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds);
                        combinedMesh.bounds = sub.bounds;

                        // Compares the collected UV count with the merged vertex count to detect
                        // meshes without a first UV channel.
                        if (uvs.Count != combinedMesh.vertices.Length)
                        {
                            Debug.LogError("Some of your tiles may be missing UV channels! Please make sure each mesh has at least 1 UV channel assigned in your 3D modeling program.");
                        }
                        combinedMesh.uv = uvs.ToArray();
                        combinedMesh.uv2 = uvs2.ToArray();
                        combinedMesh.uv3 = uvs3.ToArray();

                        // Recalculates normals across the merged mesh with the group's angle, so
                        // seams between tile meshes are shaded together.
                        if (layer.tempMeshGroups[meshGroupIndex].smoothMeshSeams)
                        {
                            NormalSolver.RecalculateNormalsDisconnected(combinedMesh, layer.tempMeshGroups[meshGroupIndex].meshSmoothingAngle);
                        }

                        // Called only after all channels, including UVs, are set.
                        combinedMesh.Optimize();
                        layer.tempMeshGroups[meshGroupIndex].combinedMesh = combinedMesh;
                        // meshData and bounds are disposed here; the other input arrays are freed
                        // at job completion through DeallocateOnJobCompletion.
                        job.meshData.Dispose();
                        job.bounds.Dispose();
                    }
                }

                // Copied even when some groups produced no mesh; UpdateChunk skips those.
                layer.meshes = layer.tempMeshGroups.ToArray();

                if (layer.tempColliderMeshList.Count > 0)
                {
                    List<Mesh> tempColliderList = layer.tempColliderMeshList;
                    List<Matrix4x4> tempColliderMatrix = layer.tempColliderMeshMatricesList;

                    // The collider merge reuses the same job; no UV channels are collected.
                    var job = new ProcessVisualMeshDataJob();
                    job.CreateInputArrays(tempColliderList.Count);

                    List<Mesh> usedMeshes = new List<Mesh>();

                    int vertexCount = 0;
                    int indexCount = 0;

                    int meshCount = 0;

                    for (int meshIndex = 0; meshIndex < tempColliderList.Count; meshIndex++)
                    {
                        var mesh = tempColliderList[meshIndex];
                        if (mesh != null)
                        {
                            usedMeshes.Add(mesh);
                            job.vertexStart[meshCount] = vertexCount;
                            job.indexStart[meshCount] = indexCount;
                            job.xform[meshCount] = tempColliderMatrix[meshIndex];

                            vertexCount += mesh.vertexCount;
                            indexCount += (int)mesh.GetIndexCount(0);

                            job.bounds[meshCount] = new float3x2(float.PositiveInfinity, float.NegativeInfinity);
                            meshCount++;
                        }
                    }

                    job.meshData = Mesh.AcquireReadOnlyMeshData(usedMeshes);

                    Mesh.MeshDataArray outputMeshData = Mesh.AllocateWritableMeshData(1);
                    job.outputMesh = outputMeshData[0];
                    job.outputMesh.SetIndexBufferParams(indexCount, IndexFormat.UInt32);
                    job.outputMesh.SetVertexBufferParams(vertexCount,
                        new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, 0),
                        new VertexAttributeDescriptor(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3, 1)
                    );

                    JobHandle handle = job.Schedule(meshCount, 2);

                    var combinedMesh = new Mesh();
                    combinedMesh.name = "Combined Collider Mesh";
                    var sub = new SubMeshDescriptor(0, indexCount, usedMeshes[0].GetTopology(0));
                    sub.firstVertex = 0;
                    sub.vertexCount = vertexCount;

                    handle.Complete();

                    float3x2 overallBounds = new float3x2(float.PositiveInfinity, float.NegativeInfinity);
                    for (int i = 0; i < meshCount; i++)
                    {
                        var aabb = job.bounds[i];
                        overallBounds.c0 = math.min(overallBounds.c0, aabb.c0);
                        overallBounds.c1 = math.max(overallBounds.c1, aabb.c1);
                    }
                    sub.bounds = new Bounds((overallBounds.c0 + overallBounds.c1) * 0.5f, overallBounds.c1 - overallBounds.c0);

                    job.outputMesh.subMeshCount = 1;
                    job.outputMesh.SetSubMesh(0, sub, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds);
                    Mesh.ApplyAndDisposeWritableMeshData(outputMeshData, new[] { combinedMesh }, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds);
                    combinedMesh.bounds = sub.bounds;

                    // Welds the merged collider mesh through the project's extension method with
                    // the given tolerances.
                    PridaTia_ExtensionMethods.Weld(combinedMesh, 0.01f, 0.1f);
                    layer.colliderMesh = combinedMesh;
                    job.meshData.Dispose();
                    job.bounds.Dispose();
                }
            }
            // Replaces the previous layers, whose objects were destroyed at the start.
            chunkLayers = tempLayerList.ToArray();
            #endregion
        }

        #region Physics

        /// <summary>
        /// Produces collider meshes and chunk-local matrices for one tile. With a collider the
        /// default is the cached cube; CustomMesh uses the tile's collider mesh placed like the
        /// tile mesh and scaled by the collider size, and FromTileMesh uses the tile's own meshes
        /// with its mesh transform. Returns whether the first mesh is non-null; without a collider
        /// it returns false with one null mesh and an identity matrix.
        /// </summary>
        bool CalculateIndividualTileCollider(PridaTia_PlacedTile thisTile, PridaTia_Tilemap thisTilemap, PridaTia_TilesetPalette_ScriptableObject tilesetPalette, out Mesh[] usedColliderMeshes, out Matrix4x4[] usedColliderMatrices)
        {
            usedColliderMeshes = new Mesh[1];
            if (thisTile.GetHasCollider(tilesetPalette))
            {
                usedColliderMeshes[0] = internal_PrimitiveMesh_Cube;
                bool useColliderSizes = false;
                bool useOffset = false;
                PridaTia_TileDefinition.ColliderMode usedColliderMode = thisTile.GetColliderMode(tilesetPalette);

                //Set The Collider Mesh
                if (usedColliderMode == PridaTia_TileDefinition.ColliderMode.Primitive)
                {
                    usedColliderMeshes[0] = internal_PrimitiveMesh_Cube;
                }
                else if (usedColliderMode == PridaTia_TileDefinition.ColliderMode.CustomMesh)
                {
                    usedColliderMeshes[0] = thisTile.GetColliderMesh(tilesetPalette);
                    useOffset = true;
                }
                else if (usedColliderMode == PridaTia_TileDefinition.ColliderMode.FromTileMesh)
                {
                    // FromTileMesh can yield several meshes; each gets its own matrix below.
                    usedColliderMeshes = thisTile.GetUsedMeshes(tilesetPalette, thisTilemap);
                    useColliderSizes = true;
                }

                //Create Default Matrices
                usedColliderMatrices = new Matrix4x4[usedColliderMeshes.Length];

                //For Each Mesh , Do the Same Routine
                for (int i = 0; i < usedColliderMeshes.Length; i++)
                {
                    if (usedColliderMeshes[i] != null)
                    {
                        if (!usedColliderMeshes[i].isReadable)
                        {
                            // Only logged; the unreadable mesh is still returned.
                            Debug.LogError("Failed to create collider mesh. Make sure " + usedColliderMeshes[i].name + " has 'Read/Write' enabled in the import settings.");
                        }

                        // Default placement scales by cell size, collider size and mesh bounds,
                        // and lowers the box so its bottom matches a full-size box: with cell
                        // height 1 and collider height 0.5, the offset is -0.25 and the 0.5 tall
                        // box spans -0.5 to 0 around the tile position.
                        Vector3 usedColliderSize = thisTile.GetColliderSize(tilesetPalette);
                        Vector3 colliderSize = Vector3.Scale(thisTilemap.cellSize, usedColliderSize);
                        colliderSize = Vector3.Scale(colliderSize, usedColliderMeshes[i].bounds.size);
                        Vector3 usedOffset = Vector3.zero;
                        usedOffset.y = -0.5f * thisTilemap.cellSize.y * (1 - usedColliderSize.y);

                        usedColliderMatrices[i] = Matrix4x4.TRS((-worldPosition + thisTile.worldPosition + usedOffset), Quaternion.identity, colliderSize);

                        // FromTileMesh uses the same matrix as the visual mesh, so collider and
                        // render geometry line up.
                        if (useColliderSizes)
                        {
                            usedColliderMatrices[i] = Matrix4x4.TRS((-worldPosition + thisTile.worldPosition + thisTile.meshOffset), Quaternion.Euler(thisTile.usedRuleRotation + thisTile.meshRotation + thisTile.customTileRotation), thisTile.meshScale);
                        }
                        else if (useOffset)
                        {
                            usedColliderMatrices[i] = Matrix4x4.TRS((-worldPosition + thisTile.worldPosition + thisTile.meshOffset), Quaternion.Euler(thisTile.usedRuleRotation + thisTile.meshRotation + thisTile.customTileRotation), colliderSize);
                        }
                    }
                }

                // Only the first mesh is checked, so a null in a later slot still returns true.
                return usedColliderMeshes[0] != null;
            }
            else
            {
                usedColliderMatrices = new Matrix4x4[] { Matrix4x4.identity };
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Burst-compiled parallel job that writes each input mesh, transformed by its matrix, into
        /// a shared output mesh at that mesh's offsets and records its bounds. Used for both visual
        /// and collider merges.
        /// </summary>
        [BurstCompile]
        struct ProcessVisualMeshDataJob : IJobParallelFor
        {
            // Inputs (Visual Or Collision)
            [Unity.Collections.ReadOnly] public Mesh.MeshDataArray meshData;

            // Outputs
            public Mesh.MeshData outputMesh;

            [Unity.Collections.ReadOnly, DeallocateOnJobCompletion] public NativeArray<int> vertexStart;
            [Unity.Collections.ReadOnly, DeallocateOnJobCompletion] public NativeArray<int> indexStart;
            [Unity.Collections.ReadOnly, DeallocateOnJobCompletion] public NativeArray<float4x4> xform;
            /// <summary>
            /// Per-mesh bounds written by each job index; read after completion and disposed by
            /// RebuildChunk.
            /// </summary>
            public NativeArray<float3x2> bounds;

            /// <summary>
            /// Scratch buffers for one mesh's positions and normals, replaced with larger ones when
            /// a mesh has more vertices than they hold.
            /// </summary>
            [Unity.Collections.LowLevel.Unsafe.NativeDisableContainerSafetyRestriction]
            private NativeArray<float3> tempVertices;

            [Unity.Collections.LowLevel.Unsafe.NativeDisableContainerSafetyRestriction]
            private NativeArray<float3> tempNormals;

            /// <summary>
            /// Allocates the per-mesh input arrays with TempJob lifetime; must be called before
            /// offsets and matrices are filled.
            /// </summary>
            public void CreateInputArrays(int meshCount)
            {
                vertexStart = new NativeArray<int>(meshCount, Allocator.TempJob);
                indexStart = new NativeArray<int>(meshCount, Allocator.TempJob);
                xform = new NativeArray<float4x4>(meshCount, Allocator.TempJob);
                bounds = new NativeArray<float3x2>(meshCount, Allocator.TempJob);
            }

            /// <summary>
            /// Processes one mesh: transforms positions as points (w = 1) and normals as directions
            /// (w = 0, then normalized), writes them from vertexStart onward, grows the bounds,
            /// then copies submesh 0's indices shifted by vertexStart.
            /// </summary>
            public void Execute(int index)
            {
                // Input mesh
                var mesh = meshData[index];

                int vertexCount = mesh.vertexCount;
                var matrix = xform[index];

                int firstVertex = vertexStart[index];

                // Allocate temporary buffers or reuse if large enough
                if (!tempVertices.IsCreated || tempVertices.Length < vertexCount)
                {
                    if (tempVertices.IsCreated) tempVertices.Dispose();
                    tempVertices = new NativeArray<float3>(vertexCount, Allocator.Temp);
                }

                if (!tempNormals.IsCreated || tempNormals.Length < vertexCount)
                {
                    if (tempNormals.IsCreated) tempNormals.Dispose();
                    tempNormals = new NativeArray<float3>(vertexCount, Allocator.Temp);
                }

                // Reinterpret lets the float3 scratch arrays receive Vector3 data directly, as
                // both are three floats.
                mesh.GetVertices(tempVertices.Reinterpret<Vector3>());
                mesh.GetNormals(tempNormals.Reinterpret<Vector3>());

                var dstVerts = outputMesh.GetVertexData<float3>(stream: 0);
                var dstNormals = outputMesh.GetVertexData<float3>(stream: 1);
                var boundsAcc = bounds[index];

                for (int i = 0; i < vertexCount; i++)
                {
                    float3 v = tempVertices[i];
                    v = math.mul(matrix, new float4(v, 1)).xyz;
                    dstVerts[i + firstVertex] = v;

                    float3 n = tempNormals[i];
                    n = math.normalize(math.mul(matrix, new float4(n, 0)).xyz);
                    dstNormals[i + firstVertex] = n;

                    boundsAcc.c0 = math.min(boundsAcc.c0, v);
                    boundsAcc.c1 = math.max(boundsAcc.c1, v);
                }

                bounds[index] = boundsAcc;

                // Indices
                int indexStart = this.indexStart[index];
                // Only submesh 0 is copied, matching how index totals were summed with
                // GetIndexCount(0).
                int indexCount = mesh.GetSubMesh(0).indexCount;
                var dstIndices = outputMesh.GetIndexData<int>();

                // Source indices may be 16 or 32 bit; both are widened and rebased, e.g. source
                // index 3 in a mesh starting at vertex 24 becomes 27.
                if (mesh.indexFormat == IndexFormat.UInt16)
                {
                    var src = mesh.GetIndexData<ushort>();
                    for (int i = 0; i < indexCount; i++)
                        dstIndices[i + indexStart] = firstVertex + src[i];
                }
                else
                {
                    var src = mesh.GetIndexData<int>();
                    for (int i = 0; i < indexCount; i++)
                        dstIndices[i + indexStart] = firstVertex + src[i];
                }
            }
        }

        #endregion
    }
}
