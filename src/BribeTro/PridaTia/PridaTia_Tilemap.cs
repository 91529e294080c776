using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Serialization;


#pragma warning disable 0219


namespace BribeTro.PridaTia
{
    /// <summary>
    /// Serializable tile grid split into chunks. Tile data lives in chunkMap at runtime and
    /// survives scene saves through the hidden holder objects. serializableChunkMapSize records the
    /// chunk dimensions.
    /// </summary>
    [Serializable]
    public class PridaTia_Tilemap
    {
        [Header("GRID SETTINGS:")]
        [HideInInspector] public Vector3 cellSize = new Vector3(1, 0.75f, 1);

        [HideInInspector] public Vector3Int gridSizeInTiles = new Vector3Int(0, 0, 0);
        [HideInInspector] public Vector3Int gridSizeInChunks = new Vector3Int(4, 4, 4);
        [HideInInspector] public Vector3Int chunkSize = new Vector3Int(20, 20, 20);

        [SerializeField] public bool isInitialized;

        /// <summary>
        /// Not serialized. LoadTilemap rebuilds it from the saved-data holders.
        /// </summary>
        [NonSerialized] public PridaTia_TilemapChunk[,,] chunkMap = new PridaTia_TilemapChunk[1, 1, 1];
        private List<Vector3Int> pendingChunksToUpdate = new List<Vector3Int>();

        [NonSerialized]
        public List<PridaTia_ChunkSavedDataHolder> chunkSavedDataHolders =
            new List<PridaTia_ChunkSavedDataHolder>();

        [HideInInspector] public Vector3 scaledChunkSize;
        [HideInInspector] public Vector3 chunkSearchOffset;
        [SerializeField] public Transform mainTransform;
        [SerializeField] public Vector3 chunkmapPosition;
        [SerializeField] public float baseYPosition;
        /// <summary>
        /// Must always equal the chunk map's dimensions. LoadTilemap uses it to size chunkMap.
        /// </summary>
        [SerializeField] public Vector3Int serializableChunkMapSize;
        [SerializeField] public Transform chunkDataHolderParent;


        #region MODIFICATION_METHODS

        /// <summary>
        /// Force creates a tile at the given position, even if there is already a tile at the position.
        /// </summary>
        /// <param name="worldPosition">The position to place the tile at.</param>
        /// <param name="customRotation">The rotation to use for the tile.</param>
        /// <param name="tilemapTransform">The transform of the parent PridaTia_Tilemap.</param>
        /// <param name="indexOfTileset">The index of the tileset to use.</param>
        /// <param name="indexOfTileInTileset">The index of the tile within the tileset to use.</param>
        /// <param name="customAttributes">The custom attributes to use for the tile.
        /// Use the Gamedata_TileAttributes create menu item to create and configure these in your project.</param>
        /// <param name="theTile">The newly created tile that was returned.</param>
        /// <param name="theTilePalette">The tile palette to use when determining what the custom mesh for the tiles is.</param>
        /// <param name="solveTilesRules">Whether the tile rules should be re-calculated after this.</param>
        /// <param name="rebuildChunk">Whether the chunk the tile was placed in should be rebuilt.</param>
        /// <returns>True if the tile was placed successfully, false otherwise.</returns>
        public bool ForcePlaceTile(Vector3 worldPosition, Vector3 customRotation, Transform tilemapTransform,
            int indexOfTileset, int indexOfTileInTileset, PridaTia_Tileset_ScriptableObject.CustomAttributeStruct customAttributes,
            PridaTia_TilesetPalette_ScriptableObject theTilePalette, out PridaTia_PlacedTile theTile, bool solveTilesRules = true,
            bool rebuildChunk = false)
        {
            theTile = null;
            PridaTia_PlacedTile tileToEdit = null;
            // The lookup fails both when no chunk covers the position and when the chunk has no
            // tile object in that cell. In the second case an empty tile slot is created so it can
            // be filled below.
            if (!TryGetTileByPosition(worldPosition, out var tileAtPosition))
            {
                //Do we have a tilemap chunk at this position in the grid?
                if (tileAtPosition == null
                    && TryGetChunkByPosition(worldPosition, out var theChunk, out var indexInMap))
                {
                    tileToEdit = theChunk.CreateTileAtPosition(worldPosition, this);
                }
            }

            if (tileToEdit != null || TryGetTileByPosition(worldPosition, out tileToEdit))
            {
                var chunk = chunkMap[tileToEdit.indexInChunkMap.x, tileToEdit.indexInChunkMap.y,
                    tileToEdit.indexInChunkMap.z];
                // A tile that is already full is left untouched and the call returns false.
                // Placement only fills empty slots.
                if (chunk != null && !tileToEdit.isFull)
                {
                    tileToEdit.isFull = true;
                    tileToEdit.indexOfTileset = indexOfTileset;
                    tileToEdit.indexOfTileInTileset = indexOfTileInTileset;
                    // Rule indices are reset to -1 so the rule solve starts from the unsolved
                    // state. If solving is skipped, the tile keeps these values until a later
                    // solve.
                    tileToEdit.indexOfRuleSubTile = -1;
                    tileToEdit.indexOfRuleState =
                        -1;
                    tileToEdit.customAttributes = customAttributes;
                    tileToEdit.meshRotation = Vector3.zero;
                    tileToEdit.customTileRotation = customRotation;
                    tileToEdit.usedRuleRotation = Vector3.zero;
                    // The index is recorded before solving so that the chunk already lists the
                    // tile when the neighbours are re-evaluated.
                    chunk.placedTilesInChunk.Add(tileToEdit.indexInChunk);
                    if (solveTilesRules)
                    {
                        SolveRuleTileGroup(tileToEdit, theTilePalette, rebuildChunk, tilemapTransform);
                    }

                    if (rebuildChunk)
                    {
                        // hasChanged is read before UpdateChunk, so saving depends on whether the
                        // chunk was dirty before this rebuild.
                        var wasChanged = chunk.hasChanged;
                        chunk.UpdateChunk(tilemapTransform, this,
                            theTilePalette);
                        if (wasChanged)
                        {
                            TrySaveChunk(chunk);
                        }
                    }
                    else
                    {
                        // Without an immediate rebuild, the chunk is queued and redrawn by
                        // RebuildPendingChunks or its async form.
                        TryAddChunkToPendingList(chunk.indexInChunkMap);
                    }

                    theTile = tileToEdit;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries to place a tile at the given position.
        /// </summary>
        /// <param name="worldPosition">The position to place the tile at.</param>
        /// <param name="customRotation">The rotation to use for the tile.</param>
        /// <param name="tilemapTransform">The transform of the parent PridaTia_Tilemap.</param>
        /// <param name="indexOfTileset">The index of the tileset to use.</param>
        /// <param name="indexOfTileInTileset">The index of the tile within the tileset to use.</param>
        /// <param name="customAttributes">The custom attributes to use for the tile.
        /// Use the Gamedata_TileAttributes create menu item to create and configure these in your project.</param>
        /// <param name="theTile">The newly created tile that was returned.</param>
        /// <param name="theTilePalette">The tile palette to use when determining what the custom mesh for the tiles is.</param>
        /// <param name="solveTilesRules">Whether the tile rules should be re-calculated after this.</param>
        /// <param name="rebuildChunk">Whether the chunk the tile was placed in should be rebuilt.</param>
        /// <returns>True if the tile was placed successfully, false otherwise.</returns>
        public bool TryPlaceTile(Vector3 worldPosition, Vector3 customRotation, Transform tilemapTransform,
            int indexOfTileset, int indexOfTileInTileset, PridaTia_Tileset_ScriptableObject.CustomAttributeStruct customAttributes,
            PridaTia_TilesetPalette_ScriptableObject theTilePalette, out PridaTia_PlacedTile theTile, bool solveTilesRules = true,
            bool rebuildChunk = false)
        {
            theTile = null;
            // An unknown tileset or tile index rejects the placement before any tile slot is
            // created.
            var tileDefAbove = theTilePalette.TryGetTileDefinition(indexOfTileset, indexOfTileInTileset);
            if (tileDefAbove == null)
            {
                return false;
            }

            if (!TryGetTileByPosition(worldPosition, out var tileAtPosition))
            {
                if (tileAtPosition == null
                    && TryGetChunkByPosition(worldPosition, out var theChunk, out var indexInMap))
                {
                    theChunk.CreateTileAtPosition(worldPosition, this);
                }
            }

            var canCreateTile = false;
            //First, check if a tile exists at this position:
            if (TryGetTileByPosition(worldPosition, out tileAtPosition))
            {
                //Then get the tile below this one:
                var posBelow = tileAtPosition.worldPosition;
                // The support check looks exactly one cell height below the tile's snapped
                // position.
                posBelow.y -= cellSize.y;
                if (TryGetTileByPosition(posBelow, out var tileBelow) && tileBelow.isFull)
                {
                    //The placement of this tile has a condition that it can only be placed if a tile in X layer (ex: floor) is adjacent:
                    if (PridaTia_TileDefinition.DoesTileLayerShareFlag(tileDefAbove.tilePlacementMask,
                            tileBelow.GetRuleTileLayer(theTilePalette))
                        || tileDefAbove.tilePlacementMask == PridaTia_TileDefinition.RuleTileLayer.Any)
                    {
                        canCreateTile = true;
                    }
                }
                //The placement of this tile has a condition that it can only be placed if a tile in X layer (ex: floor) is adjacent:
                else if (tileDefAbove.tilePlacementMask == 0
                         || tileDefAbove.tilePlacementMask == PridaTia_TileDefinition.RuleTileLayer.Any)
                {
                    //Can only be placed if there is no tile below and the tile's placement condition is empty:
                    canCreateTile = true;
                }
            }

            return canCreateTile
                   && ForcePlaceTile(worldPosition, customRotation, tilemapTransform, indexOfTileset,
                       indexOfTileInTileset, customAttributes, theTilePalette,
                       out theTile,
                       solveTilesRules, rebuildChunk);
        }

        /// <summary>
        /// Tries to set the attributes on a tile.
        /// </summary>
        /// <param name="worldPosition">The position of the tile to edit.</param>
        /// <param name="newAttributes">The new custom attributes to set on the tile.</param>
        /// <param name="tilemapTransform">The transform of the parent PridaTia_Tilemap.</param>
        /// <param name="theTilePalette">The tile palette to use when determining what the custom mesh for the tiles is.</param>
        /// <param name="theTile">The tile that was edited.</param>
        /// <param name="rebuildChunk">Whether the chunk the tile is in should be rebuilt.</param>
        /// <returns>True if the tile was edited successfully, false otherwise.</returns>
        public bool TrySetTileAttributes(Vector3 worldPosition,
            PridaTia_Tileset_ScriptableObject.CustomAttributeStruct newAttributes, Transform tilemapTransform,
            PridaTia_TilesetPalette_ScriptableObject theTilePalette, out PridaTia_PlacedTile theTile,
            bool rebuildChunk = false)
        {
            theTile = null;
            if (TryGetTileByPosition(worldPosition, out var tileToEdit))
            {
                var chunk = chunkMap[tileToEdit.indexInChunkMap.x, tileToEdit.indexInChunkMap.y,
                    tileToEdit.indexInChunkMap.z];
                if (chunk != null && tileToEdit.isFull)
                {
                    tileToEdit.customAttributes = newAttributes;
                    SolveRuleTileGroup(tileToEdit, theTilePalette, rebuildChunk, tilemapTransform);
                    if (rebuildChunk)
                    {
                        var wasChanged = chunk.hasChanged;
                        chunk.UpdateChunk(tilemapTransform, this,
                            theTilePalette);
                        if (wasChanged)
                        {
                            TrySaveChunk(chunk);
                        }
                    }
                    else
                    {
                        TryAddChunkToPendingList(chunk.indexInChunkMap);
                    }

                    theTile = tileToEdit;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes a tile at the given position.
        /// </summary>
        /// <param name="tilemapTransform">The transform of the parent PridaTia_Tilemap.</param>
        /// <param name="worldPosition">The position of the tile to remove.</param>
        /// <param name="theTilePalette">The tile palette to use when determining what the custom mesh for the tiles is.</param>
        /// <param name="theTile">The tile that was removed.</param>
        /// <param name="solveTilesRules">Whether the tile's rules should be solved after this has been removed.</param>
        /// <param name="rebuildChunk">Whether the chunk the tile was created in should be rebuilt.</param>
        /// <returns>True if the tile was removed, false otherwise.</returns>
        public bool TryRemoveTileByWorldPosition(Transform tilemapTransform, Vector3 worldPosition,
            PridaTia_TilesetPalette_ScriptableObject theTilePalette,
            out PridaTia_PlacedTile theTile, bool solveTilesRules, bool rebuildChunk = false)
        {
            theTile = null;
            if (TryGetTileByPosition(worldPosition, out var tileWereEditing)
                && TryRemoveTile(tilemapTransform, tileWereEditing, theTilePalette, solveTilesRules,
                    rebuildChunk))
            {
                theTile = tileWereEditing;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries to remove a tile from the PridaTia_Tilemap.
        /// </summary>
        /// <param name="tilemapTransform">The transform of the parent PridaTia_Tilemap.</param>
        /// <param name="theTileWereEditing">The to remove.</param>
        /// <param name="theTilePalette">The tile palette to use when determining what the custom mesh for the tiles is.</param>
        /// <param name="solveTilesRules">Whether the tile's rules should be solved after this has been removed.</param>
        /// <param name="rebuildChunk">Whether the chunk the tile was created in should be rebuilt.</param>
        /// <returns>True if the tile was removed, false otherwise.</returns>
        public bool TryRemoveTile(Transform tilemapTransform, PridaTia_PlacedTile theTileWereEditing,
            PridaTia_TilesetPalette_ScriptableObject theTilePalette, bool solveTilesRules, bool rebuildChunk = false)
        {
            if (theTileWereEditing.isFull)
            {
                // All rule and mesh state is cleared so that a later placement in this slot starts
                // fresh.
                theTileWereEditing.isFull = false;
                theTileWereEditing.isOccluded = false;
                theTileWereEditing.indexOfRuleSubTile = -1;
                theTileWereEditing.indexOfRuleState = -1;
                theTileWereEditing.meshOffset = Vector3.zero;
                theTileWereEditing.meshRotation = Vector3.zero;
                theTileWereEditing.customTileRotation = Vector3.zero;
                theTileWereEditing.usedRuleRotation = Vector3.zero;
                var chunk = chunkMap[theTileWereEditing.indexInChunkMap.x, theTileWereEditing.indexInChunkMap.y,
                    theTileWereEditing.indexInChunkMap.z];
                // The prefab instance is updated while the tile still belongs to the chunk's
                // index. The rule solve then runs with the tile already empty, so neighbours see
                // it as gone. Only after that is the tile object destroyed.
                chunk.UpdatePrefabInstance(theTileWereEditing.indexInChunk, theTilePalette);
                chunk.placedTilesInChunk.Remove(theTileWereEditing.indexInChunk);
                if (solveTilesRules)
                {
                    SolveRuleTileGroup(theTileWereEditing, theTilePalette, rebuildChunk, tilemapTransform);
                }

                // The destroy comes after the rule solve, because the solve looks up this tile's
                // neighbours through the tile itself.
                chunk.DestroyTileAtIndex(theTileWereEditing.indexInChunk);
                if (rebuildChunk)
                {
                    var wasChanged = chunk.hasChanged;
                    chunk.UpdateChunk(tilemapTransform, this,
                        theTilePalette);
                    if (wasChanged)
                    {
                        TrySaveChunk(chunk);
                    }
                }
                else
                {
                    TryAddChunkToPendingList(chunk.indexInChunkMap);
                }

                return true;
            }

            return false;
        }

        #endregion

        #region CHUNKMAP_METHODS

        /// <summary>
        /// Tries to add a chunk to the pending list.
        /// Pending chunks are chunks that will be rebuilt asynchronously later on.
        /// </summary>
        /// <param name="indexOfChunkToAdd">The index of the chunk to pend at in the chunkmap.</param>
        public void TryAddChunkToPendingList(Vector3Int indexOfChunkToAdd)
        {
            // The pending list holds each chunk index at most once, so repeated edits in one chunk
            // rebuild it a single time.
            if (!pendingChunksToUpdate.Contains(indexOfChunkToAdd))
            {
                pendingChunksToUpdate.Add(indexOfChunkToAdd);
            }
        }

        /// <summary>
        /// Rebuilds a single chunk in the PridaTia_Tilemap.
        /// </summary>
        /// <param name="indexOfChunk">The index of the chunk to rebuild.</param>
        /// <param name="currentTilesetPalette">The palette that the tile ruleset is using.</param>
        public void RebuildSingleChunk(Vector3Int indexOfChunk,
            PridaTia_TilesetPalette_ScriptableObject currentTilesetPalette)
        {
            var chunkToEdit = chunkMap[indexOfChunk.x, indexOfChunk.y, indexOfChunk.z];
            if (chunkToEdit.isFull)
            {
                for (var x = 0; x < chunkToEdit.tileGrid.GetLength(0); x++) //Row:
                for (var y = 0; y < chunkToEdit.tileGrid.GetLength(1); y++) //Column
                for (var z = 0; z < chunkToEdit.tileGrid.GetLength(2); z++) //Depth
                {
                    var tile = chunkToEdit.tileGrid[x, y, z];
                    if (tile != null)
                    {
                        SolveIndiviudualRuleTile(tile, currentTilesetPalette);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds any pending chunks in the PridaTia_Tilemap.
        /// </summary>
        /// <param name="tilemapTransform">The transform of the parent PridaTia_Tilemap.</param>
        /// <param name="thePalette">The palette that the tile ruleset is using.</param>
        public void RebuildPendingChunks(Transform tilemapTransform,
            PridaTia_TilesetPalette_ScriptableObject thePalette)
        {
            // The list is walked backwards and cleared only once all entries are rebuilt.
            for (var i = pendingChunksToUpdate.Count - 1; i >= 0; i--)
            {
                chunkMap[pendingChunksToUpdate[i].x, pendingChunksToUpdate[i].y, pendingChunksToUpdate[i].z]
                    .UpdateChunk(tilemapTransform, this, thePalette);
                TrySaveChunk(chunkMap[pendingChunksToUpdate[i].x, pendingChunksToUpdate[i].y, pendingChunksToUpdate[i].z]);
            }

            pendingChunksToUpdate.Clear();
        }

        /// <summary>
        /// Rebuilds any pending chunks in the PridaTia_Tilemap.
        /// Pending chunks are chunks that have been marked to be rebuilt.
        /// </summary>
        /// <param name="tilemapTransform">The transform of the parent PridaTia_Tilemap.</param>
        /// <param name="thePalette">The palette that the tile ruleset is using.</param>
        /// <returns>IEnumerator</returns>
        public IEnumerator RebuildPendingChunksAsync(Transform tilemapTransform,
            PridaTia_TilesetPalette_ScriptableObject thePalette)
        {
            // The last queued chunk is built and leaves the queue, until the queue is empty, so
            // chunks queued while the coroutine is paused between frames are built as well.
            for (var i = pendingChunksToUpdate.Count - 1; i >= 0; i = pendingChunksToUpdate.Count - 1)
            {
                if (chunkMap.IsIndexValid(pendingChunksToUpdate[i]))
                {
                    chunkMap[pendingChunksToUpdate[i].x, pendingChunksToUpdate[i].y, pendingChunksToUpdate[i].z]
                        .UpdateChunk(tilemapTransform, this, thePalette);
                    TrySaveChunk(chunkMap[pendingChunksToUpdate[i].x, pendingChunksToUpdate[i].y,
                        pendingChunksToUpdate[i].z]);
                }

                pendingChunksToUpdate.RemoveAt(i);
                // One pending chunk is rebuilt per frame.
                yield return null;
            }

            pendingChunksToUpdate.Clear();
        }

        /// <summary>
        /// Rebuilds the PridaTia_Tilemap's visual representation, and saves every chunk that had changed.
        /// The list of pending chunks is cleared afterwards.
        /// </summary>
        /// <param name="tilemapTransform">The transform of the parent PridaTia_Tilemap.</param>
        /// <param name="theTilemap">The PridaTia_Tilemap that will be rebuilt.</param>
        /// <param name="thePalette">The palette that the tile ruleset is using.</param>
        /// <param name="showProgressBarInEditor">Whether a start-up progress bar should be shown in the editor.</param>
        public void RebuildAllChunks(Transform tilemapTransform, PridaTia_Tilemap theTilemap,
            PridaTia_TilesetPalette_ScriptableObject thePalette, bool showProgressBarInEditor)
        {
            //Rebuild all of the chunks:
            for (var x = 0; x < chunkMap.GetLength(0); x++) //Row:
            for (var y = 0; y < chunkMap.GetLength(1); y++) //Column
            for (var z = 0; z < chunkMap.GetLength(2); z++) //Depth
            {
                // hasChanged is captured before UpdateChunk so that only chunks that were dirty
                // beforehand are saved.
                var wasChanged = chunkMap[x, y, z].hasChanged;
                chunkMap[x, y, z].UpdateChunk(tilemapTransform, theTilemap,
                    thePalette);
                if (wasChanged)
                {
                    TrySaveChunk(chunkMap[x, y, z]);
                }
            }

            pendingChunksToUpdate.Clear(); //Otherwise, the old chunks are recreated afterwards when the builder goes to rebuild after startup...
        }

        /// <summary>
        /// Rebuilds all of the chunks asynchronously, saves them, and posts the updates to the chunk.
        /// </summary>
        /// <param name="tilemapTransform">The parent PridaTia_Tilemap transform.</param>
        /// <param name="theTilemap">The Tilemap to rebuild.</param>
        /// <param name="thePalette">The palette the tilemap is using.</param>
        /// <returns></returns>
        public IEnumerator RebuildAllChunksAsync(Transform tilemapTransform, PridaTia_Tilemap theTilemap,
            PridaTia_TilesetPalette_ScriptableObject thePalette)
        {
            //Rebuild all of the chunks:
            for (int chunkX = 0; chunkX < chunkMap.GetLength(0); chunkX++)
            {
                for (int chunkY = 0; chunkY < chunkMap.GetLength(1); chunkY++)
                {
                    for (int chunkZ = 0; chunkZ < chunkMap.GetLength(2); chunkZ++)
                    {
                        var wasChanged = chunkMap[chunkX, chunkY, chunkZ].hasChanged;
                        chunkMap[chunkX, chunkY, chunkZ].UpdateChunk(tilemapTransform,
                            theTilemap,
                            thePalette);
                        if (wasChanged)
                        {
                            TrySaveChunk(chunkMap[chunkX, chunkY, chunkZ]);
                        }

                        // Every chunk yields a frame, empty ones included. A map of 4x4x4 chunks
                        // therefore takes 64 frames.
                        yield return null;
                    }
                }
            }

            pendingChunksToUpdate.Clear(); //Otherwise, the old chunks are recreated afterwards when the builder goes to rebuild after startup...
        }

        #endregion

        #region RULETILE_METHODS

        /// <summary>
        /// Processes all rule tiles and updates the visual representation of them.
        /// This is normally used when the tilesets are reloaded or when frequent modifications are made.
        /// </summary>
        /// <param name="theCurrentTilesetPalette">The current tilset palette</param>
        /// <param name="showProgressBarInEditor">Whether to show a progress bar in the editor.</param>
        public void SolveAllRuleTiles(PridaTia_TilesetPalette_ScriptableObject theCurrentTilesetPalette,
            bool showProgressBarInEditor)
        {
            for (var x = 0; x < chunkMap.GetLength(0); x++) //Row:
            {
                for (var y = 0; y < chunkMap.GetLength(1); y++) //Column
                {
                    for (var z = 0; z < chunkMap.GetLength(2); z++) //Depth
                    {
                        var chunk = chunkMap[x, y, z];
                        // Chunks with no full content are skipped entirely, which avoids scanning
                        // their tile grids.
                        if (chunk.isFull)
                        {
                            for (var xx = 0; xx < chunk.tileGrid.GetLength(0); xx++) //Row:
                            {
                                for (var yy = 0; yy < chunk.tileGrid.GetLength(1); yy++) //Column
                                {
                                    for (var zz = 0; zz < chunk.tileGrid.GetLength(2); zz++) //Depth
                                    {
                                        var tile = chunk.tileGrid[xx, yy, zz];
                                        if (tile != null)
                                        {
                                            SolveIndiviudualRuleTile(tile, theCurrentTilesetPalette);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Completely rebuilds the tilemap, with the option to solve rule tiles before.
        /// The solving of rule tiles is very computationally heavy and should only be done as necessary.
        /// Typically, rule tiles are solved automatically when the tiles are laid or removed.
        /// </summary>
        /// <param name="tilemapTransform">The transform of the parent PridaTia_Tilemap.</param>
        /// <param name="theCurrentTilesetPalette">The tile palette being used in the tilemap.</param>
        /// <param name="solveRuleTiles">Whether rule tiles should be re-calculated as well.</param>
        /// <param name="showProgressBarInEditor">Whether to show a progress bar in the editor when this is run.</param>
        public void RebuildTilemap(Transform tilemapTransform,
            PridaTia_TilesetPalette_ScriptableObject theCurrentTilesetPalette, bool solveRuleTiles,
            bool showProgressBarInEditor)
        {
            //First, lets do all the rule tiles:
            if (solveRuleTiles)
            {
                // Rules are solved before any chunk is rebuilt, so the rebuilt meshes use the new
                // rule results.
                SolveAllRuleTiles(theCurrentTilesetPalette,
                    showProgressBarInEditor);
            }

            //Then do all the chunks:
            for (var x = 0; x < chunkMap.GetLength(0); x++) //Row:
            {
                for (var y = 0; y < chunkMap.GetLength(1); y++) //Column
                {
                    for (var z = 0; z < chunkMap.GetLength(2); z++) //Depth
                    {
                        var chunk = chunkMap[x, y, z];
                        // When rules are not re-solved, every chunk is forced dirty so that
                        // RebuildAllChunks saves it. Solving already marks the touched chunks
                        // dirty through SolveIndiviudualRuleTile.
                        if (!solveRuleTiles)
                        {
                            chunk.hasChanged = true;
                        }
                    }
                }
            }

            RebuildAllChunks(tilemapTransform, this, theCurrentTilesetPalette,
                showProgressBarInEditor);
        }

        /// <summary>
        /// Executes a check for any tiles in the entire tilemap that shouldn't be visible, because it's completely obstructed by occluders that surround it.
        /// This typically will mark many tiles as pending to be rebuild, so you should consider passing in true for async if you want to generate a tilemap that is not
        /// already done.
        /// </summary>
        /// <param name="tilemapTransform">The transform of the parent tilemap.</param>
        /// <param name="theCurrentTilesetPalette">The current tileset being used.</param>
        /// <param name="async">Whether the checking should be done asynchronously or not.</param>
        public void RemoveOccludedTilesAndRebuild(Transform tilemapTransform,
            PridaTia_TilesetPalette_ScriptableObject theCurrentTilesetPalette, bool async)
        {
            //First, solve the rule tiles because it's an important part of this:
            SolveAllRuleTiles(theCurrentTilesetPalette, true);

            //Then check all of the chunks:
            for (var x = 0; x < chunkMap.GetLength(0); x++) //Row:
            {
                for (var y = 0; y < chunkMap.GetLength(1); y++) //Column
                {
                    for (var z = 0; z < chunkMap.GetLength(2); z++) //Depth
                    {
                        var chunk = chunkMap[x, y, z];
                        // Only chunks reporting that they removed something are queued for a
                        // rebuild.
                        if (chunk.TryRemoveOccludedTiles())
                        {
                            TryAddChunkToPendingList(new Vector3Int(x, y, z));
                        }
                    }
                }
            }

            //Then do all the chunks:
            if (async)
            {
                SpecialCoroutines.PlayerCoroutines.Execute(RebuildPendingChunksAsync(tilemapTransform, theCurrentTilesetPalette));
            }
            else
            {
                RebuildPendingChunks(tilemapTransform, theCurrentTilesetPalette);
            }
        }

        /// <summary>
        /// Gets all tiles in the tilemap that are of a certain time, and all other touching tiles that are of the same type.
        /// </summary>
        /// <param name="checkTheseTiles">The tiles to check for. This method recursively stems out from these tiles, so you need to pass in at least one to kick off this chain.</param>
        /// <param name="allConnectedTiles">The list containing all the connected tiles.</param>
        /// <param name="ignoreOccludedTiles">Whether tiles that are occluded should be ignored by the check.</param>
        private void GetAllConnectedTilesOfSameType(List<PridaTia_PlacedTile> checkTheseTiles,
            ref List<PridaTia_PlacedTile> allConnectedTiles, bool ignoreOccludedTiles)
        {
            var tilesThatNeedChecking = new List<PridaTia_PlacedTile>();
            for (var z = 0; z < checkTheseTiles.Count; z++)
            {
                var tileInQuestion = checkTheseTiles[z];
                var neighborTiles =
                    PridaTia_TileDefinition.TileRelation.GetNeighboringTiles_0_Degrees_Y(this, tileInQuestion);

                for (var i = 0; i < neighborTiles.Length; i++)
                {
                    // Indices 0, 2, 6 and 8, and the same four offset by 9 and by 18, are skipped.
                    // That leaves 15 of the 27 entries, including 13, for the connected-tile
                    // flood.
                    switch (i)
                    {
                        case 0:
                        case 2:
                        case 6:
                        case 8:
                        case 9:
                        case 11:
                        case 15:
                        case 17:
                        case 18:
                        case 20:
                        case 24:
                        case 26:
                            continue;
                    }

                    var tileFace = neighborTiles[i];
                    // A neighbour joins the group only when it is full, shares both tileset
                    // indices with the tile being checked, and is not already listed. The Contains
                    // check is what stops the recursion from revisiting tiles forever.
                    if ((tileFace != null) && (tileFace.isFull)
                                           && !(tileFace.isOccluded && ignoreOccludedTiles)
                                           && !allConnectedTiles.Contains(tileFace)
                                           && (tileInQuestion.indexOfTileset == tileFace.indexOfTileset &&
                                               tileInQuestion.indexOfTileInTileset == tileFace.indexOfTileInTileset))
                    {
                        tilesThatNeedChecking.Add(tileFace);
                        allConnectedTiles.Add(tileFace);
                    }
                }
            }

            //Keep stemming out to connected tiles:
            if (tilesThatNeedChecking.Count > 0)
            {
                // Each recursion level checks only the tiles newly found on the previous level.
                // The search ends when a level finds nothing new.
                GetAllConnectedTilesOfSameType(tilesThatNeedChecking, ref allConnectedTiles, ignoreOccludedTiles);
            }
        }

        /// <summary>
        /// Solves a ruleset of tiles stemming out from the given tile.
        /// This must be done when laying or removing a tile that has connected sides. Particularly if those connections change the shape of the tile.
        /// </summary>
        /// <param name="theCenterTile">The tile that's stemming out the check. All surrounding tile will be updated if they changed.</param>
        /// <param name="currentTilePalette">The current palette the tiles are using.</param>
        /// <param name="rebuildChunks">Whether the chunk should be immediately rebuilt. This could be expensive, but perhaps worth it.</param>
        /// <param name="tilemapTransform">The parent tilemap's transform.</param>
        /// <param name="recursionIgnoreTheseTiles">The tiles to ignore during the check. These are tiles that have already been checked.</param>
        public void SolveRuleTileGroup(PridaTia_PlacedTile theCenterTile,
            PridaTia_TilesetPalette_ScriptableObject currentTilePalette, bool rebuildChunks, Transform tilemapTransform,
            List<PridaTia_PlacedTile.ChunkmapTileIndex> recursionIgnoreTheseTiles = null)
        {
            // The same ignore list is shared down the whole recursion. Each tile is expanded as a
            // centre only once per call, which bounds the recursion.
            recursionIgnoreTheseTiles ??= new List<PridaTia_PlacedTile.ChunkmapTileIndex>();
            recursionIgnoreTheseTiles.Add(theCenterTile.GetFullTilemapIndex());
            SolveIndiviudualRuleTile(theCenterTile, currentTilePalette);

            var tilesThatNeedChecking = new List<PridaTia_PlacedTile>();
            var neighborTiles =
                PridaTia_TileDefinition.TileRelation.GetNeighboringTiles_0_Degrees_Y(this, theCenterTile);

            foreach (var t in neighborTiles)
            {
                //For fully connected tiles, this will recalculate ALL the rule tiles of the surrounding tiles
                //Doing this will make each of the tiles realize they are now fully surrounded, and change their tile to be whatever the rule tells them to...
                if (t != null && t.isFull)
                {
                    var prevLayer = t.GetRuleTileLayer(currentTilePalette);
                    SolveIndiviudualRuleTile(t, currentTilePalette);

                    // Only neighbours whose rule layer actually changed spread the solve further.
                    // Neighbours that merely got re-solved stop here.
                    if (prevLayer != t.GetRuleTileLayer(currentTilePalette)
                        && !recursionIgnoreTheseTiles.Contains(t.GetFullTilemapIndex()))
                    {
                        tilesThatNeedChecking.Add(t);
                    }
                }
            }

            for (var z = 0; z < tilesThatNeedChecking.Count; z++)
            {
                if (!recursionIgnoreTheseTiles.Contains(tilesThatNeedChecking[z].GetFullTilemapIndex()))
                {
                    SolveRuleTileGroup(tilesThatNeedChecking[z], currentTilePalette, false, tilemapTransform,
                        recursionIgnoreTheseTiles);
                }
            }

            // The centre tile is solved again after its neighbours have settled, because its own
            // rules may depend on their new state.
            SolveIndiviudualRuleTile(theCenterTile, currentTilePalette);
            if (rebuildChunks)
            {
                // A chunk is rebuilt once even if several neighbours lie in it. Chunks reached
                // only through recursion are not rebuilt here, because recursive calls pass false.
                var doneChunks = new List<Vector3Int>();
                for (var i = 0; i < neighborTiles.Length; i++)
                {
                    var tile = neighborTiles[i];
                    if (tile != null)
                    {
                        if (!doneChunks.Contains(tile.indexInChunkMap))
                        {
                            doneChunks.Add(tile.indexInChunkMap);
                            //Rebuild each neighboring chunk once:
                            chunkMap[tile.indexInChunkMap.x, tile.indexInChunkMap.y, tile.indexInChunkMap.z]
                                .UpdateChunk(tilemapTransform, this, currentTilePalette);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Solves a rule tile to determine its final appearance.
        /// Note that this is done automatically when laying or removing a tile that is connected with other tiles.
        /// </summary>
        /// <param name="theTileToEdit">The tile to solve.</param>
        /// <param name="theTilePalette">The current tile palette being used by the tilemap.</param>
        /// <param name="useVirtualNeighbors">Whether the tiles being used are real, vs. simulated. Simulated tiles are normally used just for auto-tiling previews.</param>
        /// <param name="virtualNeighbors">The virtual tiles to use (only usually used in the editing/auto-tiling process).</param>
        public void SolveIndiviudualRuleTile(PridaTia_PlacedTile theTileToEdit,
            PridaTia_TilesetPalette_ScriptableObject theTilePalette, bool useVirtualNeighbors = false,
            PridaTia_PlacedTile[] virtualNeighbors = null)
        {
            var tileDef = theTileToEdit.GetTileDefinition(theTilePalette);
            if (tileDef == null)
            {
                return;
            }

            if (!useVirtualNeighbors)
            {
                // The chunk is marked changed and queued before the early returns. This way an
                // emptied tile still triggers a rebuild of its chunk.
                chunkMap[theTileToEdit.indexInChunkMap.x, theTileToEdit.indexInChunkMap.y, theTileToEdit.indexInChunkMap.z].hasChanged = true;
                chunkMap[theTileToEdit.indexInChunkMap.x, theTileToEdit.indexInChunkMap.y, theTileToEdit.indexInChunkMap.z].TryCalculateNeighboringTiles(this);
                TryAddChunkToPendingList(theTileToEdit.indexInChunkMap);
            }

            // Empty tiles get no rule or mesh solving. Only the chunk bookkeeping above runs for
            // them.
            if (!theTileToEdit.isFull)
            {
                return;
            }

            // Get neighboring tiles:  
            var neighborTiles = virtualNeighbors;
            // Virtual neighbours skip both the chunk bookkeeping and the real neighbour lookup.
            // Preview solving therefore never marks chunks or queues them.
            if (!useVirtualNeighbors)
            {
                neighborTiles =
                    PridaTia_TileDefinition.TileRelation.GetNeighboringTiles_0_Degrees_Y(this, theTileToEdit);
            }

            var occluderCount = 0;
            if (theTileToEdit.GetCanBeOccluded(theTilePalette))
            {
                foreach (var tile in neighborTiles)
                {
                    if (tile != null && tile.isFull && tile.GetIsOccluder(theTilePalette))
                    {
                        occluderCount++;
                    }
                }
            }

            // The tile is hidden only when the count reaches 27. With a 27-slot neighbourhood,
            // every slot must hold a full occluder. Tiles that cannot be occluded keep a count of
            // 0 and are never hidden.
            theTileToEdit.isOccluded = occluderCount >= 27;
            // An occluded tile keeps its previous rule indices and mesh data. Only its visibility
            // changes.
            if (theTileToEdit.isOccluded)
            {
                return;
            }

            //Store the previous rule state so we can check for a change later:
            var prevRuleState = (theTileToEdit.indexOfRuleSubTile, theTileToEdit.indexOfRuleState);

            //Start by setting the initial data, from when this tile was laid down, sort of like a preview state:
            var meshRotation = tileDef.meshConfig.additionalMeshRotation;
            var meshOffset = tileDef.meshConfig.meshOffset;
            var meshScale = tileDef.customMeshScale;
            var usedSomeMesh = false;
            var usedMeshesIndices = new List<PridaTia_PlacedTile.UsedMeshIndices>();
            var hadStopState = false;
            for (var i = 0; i < tileDef.ruleIndexList.Count; i++)
            {
                var ruleListIndex = tileDef.ruleIndexList[i];
                var theRule = tileDef.rules[ruleListIndex];
                if (theRule.DoRelationRulesPass(neighborTiles, theTileToEdit, theTilePalette,
                        theRule.anyRotationIsEnabledForAtLeastOneRule
                            ? Vector3.zero
                            : theTileToEdit.meshRotation, useVirtualNeighbors, out var usedRuleRotation))
                {
                    for (var j = 0; j < theRule.tileVariations.Count; j++)
                    {
                        var tileVariation = theRule.tileVariations[j];
                        if (!tileVariation.DoConditionsPass(theTileToEdit))
                        {
                            continue;
                        }

                        // The last variation that passes wins the indices. Later passing
                        // variations overwrite earlier ones until a stop state is hit.
                        theTileToEdit.indexOfRuleSubTile = ruleListIndex;
                        theTileToEdit.indexOfRuleState = j;
                        if (tileVariation.hasAvailableMesh)
                        {
                            if (tileVariation.meshSelectionType ==
                                PridaTia_TileDefinition.TileRuleConfig.CompoundRuleActionBlock.RuleAction
                                    .ListSelectionType.Random)
                            {
                                usedMeshesIndices.Add(
                                    new PridaTia_PlacedTile.UsedMeshIndices(ruleListIndex, j,
                                        UnityEngine.Random.Range(0, tileVariation.usedMeshes.Length)));
                            }
                            else
                            {
                                usedMeshesIndices.Add(
                                    new PridaTia_PlacedTile.UsedMeshIndices(ruleListIndex, j, -1));
                            }

                            usedSomeMesh = true;
                        }

                        meshRotation += tileVariation.GetRotation();
                        theTileToEdit.usedRuleRotation = usedRuleRotation;
                        // The overwrite flags reset the accumulated value to zero, so this
                        // variation's value replaces the tile definition's base value instead of
                        // adding to it.
                        if (tileVariation.shouldOverwriteMeshOffset)
                        {
                            meshOffset = Vector3.zero;
                        }

                        if (tileVariation.shouldOverwriteMeshScale)
                        {
                            meshScale = Vector3.zero;
                        }

                        // The offset is rotated by the rule's rotation, so a rule matched at 90
                        // degrees moves the mesh in the rotated direction.
                        meshOffset += Quaternion.Euler(usedRuleRotation.x, usedRuleRotation.y, usedRuleRotation.z) *
                                      tileVariation.GetOffset();
                        meshScale += Quaternion.Euler(usedRuleRotation.x + meshRotation.x,
                                         usedRuleRotation.y + meshRotation.y, usedRuleRotation.z + meshRotation.z) *
                                     tileVariation.GetScale();
                        // A stop state ends both the variation loop and the rule loop, so no later
                        // rule can change the result.
                        if (tileVariation.hasStopState)
                        {
                            hadStopState = true;
                            break;
                        }
                    }

                    if (hadStopState)
                    {
                        break;
                    }
                }
            }

            // Without a stop state, the rule indices fall back to -1 even if some variation
            // matched. The mesh data computed below still includes the accumulated rotation,
            // offset and scale.
            if (!hadStopState)
            {
                theTileToEdit.indexOfRuleSubTile = -1;
                theTileToEdit.indexOfRuleState = -1;
            }

            // In the editor the mesh data is always recomputed. In a player it is recomputed only
            // when either rule index changed, or when a fresh tile has no mesh data yet.
            if (((theTileToEdit.indexOfRuleSubTile, theTileToEdit.indexOfRuleState) != prevRuleState) ||
                Application.isEditor || theTileToEdit.usedMeshesIndices == null)
            {
                // When no variation supplied a mesh, the tile definition's own mesh list is used.
                // The rule indices (-1, -1) mark that case.
                if (!usedSomeMesh)
                {
                    if (tileDef.meshConfig.meshSelectionType ==
                        PridaTia_TileDefinition.TileRuleConfig.CompoundRuleActionBlock.RuleAction.ListSelectionType
                            .Random)
                    {
                        usedMeshesIndices.Add(new PridaTia_PlacedTile.UsedMeshIndices(-1, -1,
                            UnityEngine.Random.Range(0, tileDef.meshConfig.meshes.Count)));
                    }
                    else
                    {
                        usedMeshesIndices.Add(new PridaTia_PlacedTile.UsedMeshIndices(-1, -1, -1));
                    }
                }

                theTileToEdit.usedMeshesIndices = usedMeshesIndices.ToArray();
                theTileToEdit.meshRotation = meshRotation;

                var finalMeshOffset = Vector3.zero;
                // This keeps a Y-scaled mesh resting on the cell floor. For example,
                // customMeshScale.y = 0.5 gives -0.5 * (1 - 0.5) = -0.25, and after scaling by
                // cellSize.y = 0.75 the offset is -0.1875.
                finalMeshOffset.y = -0.5f * (1 - theTilePalette.tilesets[theTileToEdit.indexOfTileset]
                    .tiles[theTileToEdit.indexOfTileInTileset].customMeshScale.y);
                finalMeshOffset += meshOffset;
                // Offsets are authored in cell units, so they are multiplied by cellSize to get
                // world units.
                finalMeshOffset = Vector3.Scale(finalMeshOffset, cellSize);
                theTileToEdit.meshOffset = finalMeshOffset;

                var finalMeshScale = Vector3.one;
                // Each axis is stretched to the cell size only when the tile definition asks for
                // it. Otherwise it stays 1 before the rule scale is applied.
                finalMeshScale.x = theTilePalette.tilesets[theTileToEdit.indexOfTileset]
                    .tiles[theTileToEdit.indexOfTileInTileset].scaleMesh_XAxis
                    ? cellSize.x
                    : 1;
                finalMeshScale.y = theTilePalette.tilesets[theTileToEdit.indexOfTileset]
                    .tiles[theTileToEdit.indexOfTileInTileset].scaleMesh_YAxis
                    ? cellSize.y
                    : 1;
                finalMeshScale.z = theTilePalette.tilesets[theTileToEdit.indexOfTileset]
                    .tiles[theTileToEdit.indexOfTileInTileset].scaleMesh_ZAxis
                    ? cellSize.z
                    : 1;
                finalMeshScale = Vector3.Scale(finalMeshScale, meshScale);
                theTileToEdit.meshScale = finalMeshScale;
            }
        }

        /// <summary>
        /// Solves a virtual rule tile to determine its final appearance.
        /// This is typically done not using the actual state of the tilemap, but instead as a virtual simulation of placing a tile at a given position.
        /// </summary>
        /// <param name="theTileToEdit">The virtual tile to be changed.</param>
        /// <param name="theTilePalette">The tile palette the tilemap is using.</param>
        /// <param name="customNeighbors">The virtual tiles that are neighbors to the center tile.</param>
        public void SolveVirtualRuleTile(PridaTia_PlacedTile theTileToEdit,
            PridaTia_TilesetPalette_ScriptableObject theTilePalette,
            PridaTia_PlacedTile[] customNeighbors)
        {
            SolveIndiviudualRuleTile(theTileToEdit, theTilePalette, true, customNeighbors);
        }

        #endregion

        private void DestroyChunkMeshes()
        {
            if (chunkMap == null)
            {
                return;
            }

            for (var x = 0; x < chunkMap.GetLength(0); x++) //Row:
            {
                for (var y = 0; y < chunkMap.GetLength(1); y++) //Column
                {
                    for (var z = 0; z < chunkMap.GetLength(2); z++) //Depth
                    {
                        if (chunkMap[x, y, z] != null)
                        {
                            chunkMap[x, y, z].DestroyChunkObject();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Will return true if a given position is directly touching an edge of the tilemap, or false if it is in the middle.
        /// The returned offset is the amount the position is/isn't touching an adjacent side.
        /// </summary>
        /// <param name="worldPosition">The position to check.</param>
        /// <param name="adjacentChunkPosition">The position of the adjacent chunk that was found, if any.</param>
        /// <param name="offsetFromTilemap">The offset from the adjacent side, or if the position is in the middle of the map.</param>
        /// <returns></returns>
        public bool IsPositionAdjacentToTilemap(Vector3 worldPosition, out Vector3 adjacentChunkPosition, out Vector3 offsetFromTilemap)
        {
            // The map is probed one whole chunk away in each of the six directions.
            TryGetChunkByPosition(worldPosition + (Vector3.right * scaledChunkSize.x), out var checkChunk_pos_X, out var indexInChunkMap);
            TryGetChunkByPosition(worldPosition + (Vector3.up * scaledChunkSize.y), out var checkChunk_pos_Y, out indexInChunkMap);
            TryGetChunkByPosition(worldPosition + (Vector3.forward * scaledChunkSize.z), out var checkChunk_pos_Z, out indexInChunkMap);

            TryGetChunkByPosition(worldPosition - (Vector3.right * scaledChunkSize.x), out var checkChunk_negative_X, out indexInChunkMap);
            TryGetChunkByPosition(worldPosition - (Vector3.up * scaledChunkSize.y), out var checkChunk_negative_Y, out indexInChunkMap);
            TryGetChunkByPosition(worldPosition - (Vector3.forward * scaledChunkSize.z), out var checkChunk_negative_Z, out indexInChunkMap);

            offsetFromTilemap = Vector3.zero;
            adjacentChunkPosition = Vector3.zero;
            var result = false;

            // When chunks lie on both sides of an axis, the positive side wins. The offset points
            // back toward the map from the probed position.
            if (checkChunk_pos_X is not null)
            {
                result = true;
                offsetFromTilemap.x -= scaledChunkSize.x;
                adjacentChunkPosition = checkChunk_pos_X.worldPosition;
            }
            else if (checkChunk_negative_X is not null)
            {
                result = true;
                offsetFromTilemap.x += scaledChunkSize.x;
                adjacentChunkPosition = checkChunk_negative_X.worldPosition;
            }

            if (checkChunk_pos_Y is not null)
            {
                result = true;
                offsetFromTilemap.y -= scaledChunkSize.y;
                adjacentChunkPosition = checkChunk_pos_Y.worldPosition;
            }
            else if (checkChunk_negative_Y is not null)
            {
                result = true;
                offsetFromTilemap.y += scaledChunkSize.y;
                adjacentChunkPosition = checkChunk_negative_Y.worldPosition;
            }

            if (checkChunk_pos_Z is not null)
            {
                result = true;
                offsetFromTilemap.z -= scaledChunkSize.z;
                adjacentChunkPosition = checkChunk_pos_Z.worldPosition;
            }
            else if (checkChunk_negative_Z is not null)
            {
                result = true;
                offsetFromTilemap.z += scaledChunkSize.z;
                adjacentChunkPosition = checkChunk_negative_Z.worldPosition;
            }

            return result;
        }
        
        /// <summary>
        /// Tries to add a second level of chunks to the tilemap at the given position.
        /// Will only work if the position is adjacent to the tilemap.
        /// If the position is not adjacent to the tilemap, then nothing happens.
        /// </summary>
        /// <param name="tryPosition">The attempted world position that was placed.</param>
        /// <param name="tilemapMaster">The tilemap master.</param>
        public void TryAddChunkAtPosition(Vector3 tryPosition, PridaTia_Master tilemapMaster)
        {
            // The same six probes decide on which side of the map the new chunk slab is added.
            TryGetChunkByPosition(tryPosition + (Vector3.right * scaledChunkSize.x), out var checkChunk_pos_X, out var indexInChunkMap);
            TryGetChunkByPosition(tryPosition + (Vector3.up * scaledChunkSize.y), out var checkChunk_pos_Y, out indexInChunkMap);
            TryGetChunkByPosition(tryPosition + (Vector3.forward * scaledChunkSize.z), out var checkChunk_pos_Z, out indexInChunkMap);

            TryGetChunkByPosition(tryPosition - (Vector3.right * scaledChunkSize.x), out var checkChunk_negative_X, out indexInChunkMap);
            TryGetChunkByPosition(tryPosition - (Vector3.up * scaledChunkSize.y), out var checkChunk_negative_Y, out indexInChunkMap);
            TryGetChunkByPosition(tryPosition - (Vector3.forward * scaledChunkSize.z), out var checkChunk_negative_Z, out indexInChunkMap);

            var newMapSize = new Vector3Int(chunkMap.GetLength(0), chunkMap.GetLength(1), chunkMap.GetLength(2));
            var offset = Vector3Int.zero;
            var newWorldPosition = Vector3.zero;

            var result = false;
            // A chunk found at +X means the new slab lies below index 0. Old chunks shift up by
            // one index, and the map origin moves back one chunk (-20 units with the defaults).
            if (checkChunk_pos_X is not null)
            {
                result = true;
                newMapSize.x++;
                offset.x++;
                newWorldPosition.x = -scaledChunkSize.x;
            }
            else if(checkChunk_negative_X is not null)
            {
                result = true;
                newMapSize.x++;
            }
            
            if (checkChunk_pos_Y is not null)
            {
                result = true;
                newMapSize.y++;
                offset.y++;
                newWorldPosition.y = -scaledChunkSize.y;
            }
            else if(checkChunk_negative_Y is not null)
            {
                result = true;
                newMapSize.y++;
            }
            
            if (checkChunk_pos_Z is not null)
            {
                result = true;
                newMapSize.z++;
                offset.z++;
                newWorldPosition.z = -scaledChunkSize.z;
            }
            else if(checkChunk_negative_Z is not null)
            {
                result = true;
                newMapSize.z++;
            }
            
            // A position with no chunk one step away on any axis leaves the map untouched.
            if (!result)
            {
                return;
            }
            
            var previousChunkMap = chunkMap;
            gridSizeInChunks = newMapSize;
            chunkMap = new PridaTia_TilemapChunk[gridSizeInChunks.x, gridSizeInChunks.y, gridSizeInChunks.z];
            serializableChunkMapSize = new Vector3Int(gridSizeInChunks.x, gridSizeInChunks.y, gridSizeInChunks.z);
            //We don't have to bother with creating new chunk data, because we are adding chunkMaps from our old chunks:
            TryCreateChunkSavedDataHolder();

            var xLength = previousChunkMap.GetLength(0);
            var yLength = previousChunkMap.GetLength(1);
            var zLength = previousChunkMap.GetLength(2);
            for (var x = 0; x < xLength; x++) //Row:
            {
                for (var y = 0; y < yLength; y++) //Column
                {
                    for (var z = 0; z < zLength; z++) //Depth
                    {
                        var offsetIndex = Vector3Int.zero;
                        offsetIndex.x = x + offset.x;
                        offsetIndex.y = y + offset.y;
                        offsetIndex.z = z + offset.z;
                        chunkMap[offsetIndex.x, offsetIndex.y, offsetIndex.z] =
                            previousChunkMap[x, y, z];
                        // Moved chunks must learn their new index, because tiles and lookups read
                        // indexInChunkMap.
                        chunkMap[offsetIndex.x, offsetIndex.y, offsetIndex.z].SetIndexInChunkMap(offsetIndex);
                    }
                }
            }
            chunkmapPosition += newWorldPosition;
            pendingChunksToUpdate = pendingChunksToUpdate.ConvertAll(index => index + offset);
            
            var mapSizeX = chunkMap.GetLength(0);
            var mapSizeY = chunkMap.GetLength(1);
            var mapSizeZ = chunkMap.GetLength(2);

            for (var x = 0; x < mapSizeX; x++)
            {
                for (var y = 0; y < mapSizeY; y++)
                {
                    for (var z = 0; z < mapSizeZ; z++)
                    {
                        if (chunkMap[x, y, z] == null)
                        {
                            chunkMap[x, y, z] =
                                new PridaTia_TilemapChunk();

                            var theChunk = chunkMap[x, y, z];
                            // Chunk positions are raised by half a chunk height, 7.5 with the
                            // defaults, matching the layout used in ResetTilemap.
                            var shift = new Vector3(0, scaledChunkSize.y / 2, 0);
                            var position = chunkmapPosition
                                           + (new Vector3(x * scaledChunkSize.x, y * scaledChunkSize.y,
                                               z * scaledChunkSize.z)) + shift;
                            theChunk.CreateChunk(this,
                                position, new Vector3Int(x, y, z));
                        }

                        // Saved data is created for every chunk in index order, so
                        // indexOfSavedData matches each holder's child position.
                        CreateChunkSavedData(chunkMap[x, y, z]);
                    }
                }
            }

            for (var x = 0; x < chunkMap.GetLength(0); x++)
            {
                for (var y = 0; y < chunkMap.GetLength(1); y++)
                {
                    for (var z = 0; z < chunkMap.GetLength(2); z++)
                    {
                        // Neighbour links are cleared on every chunk because indices changed. Only
                        // chunks with content recalculate them now; the rest recalculate on
                        // demand.
                        chunkMap[x, y, z].hasCalculatedNeighbors = false;
                        if (chunkMap[x, y, z].isFull)
                        {
                            chunkMap[x, y, z].TryCalculateNeighboringTiles(this);
                        }
                    }
                }
            }

            SetBasePosition();
        }
        
        /// <summary>
        /// Removes one whole slab of chunks on the map's outer face. The probed position must lie
        /// inside a chunk, and axisBias selects which outer face may be removed.
        /// </summary>
        public void TryRemoveChunkAtPosition(Vector3 tryPosition, PridaTia_Master tilemapMaster, Vector3 axisBias)
        {
            TryGetChunkByPosition(tryPosition, out var checkChunk_Center, out var indexInChunkMap);
            TryGetChunkByPosition(tryPosition + (Vector3.right * scaledChunkSize.x), out var checkChunk_pos_X, out indexInChunkMap);
            TryGetChunkByPosition(tryPosition + (Vector3.up * scaledChunkSize.y), out var checkChunk_pos_Y, out indexInChunkMap);
            TryGetChunkByPosition(tryPosition + (Vector3.forward * scaledChunkSize.z), out var checkChunk_pos_Z, out indexInChunkMap);

            TryGetChunkByPosition(tryPosition - (Vector3.right * scaledChunkSize.x), out var checkChunk_negative_X, out indexInChunkMap);
            TryGetChunkByPosition(tryPosition - (Vector3.up * scaledChunkSize.y), out var checkChunk_negative_Y, out indexInChunkMap);
            TryGetChunkByPosition(tryPosition - (Vector3.forward * scaledChunkSize.z), out var checkChunk_negative_Z, out indexInChunkMap);

            var newMapSize = new Vector3Int(chunkMap.GetLength(0), chunkMap.GetLength(1), chunkMap.GetLength(2));
            var offset = Vector3Int.zero;
            var newWorldPosition = Vector3.zero;
            var result = false;
            if (checkChunk_Center is not null)
            {
                // A chunk at +X with none at -X means the position is on the low X face. Removing
                // it drops index 0, so the remaining chunks shift down and the origin moves
                // forward one chunk.
                if (checkChunk_pos_X is not null && checkChunk_negative_X is null && axisBias == Vector3.right)
                {
                    result = true;
                    newMapSize.x--;
                    offset.x--;
                    newWorldPosition.x = scaledChunkSize.x;
                }
                else if(checkChunk_negative_X is not null && checkChunk_pos_X is null && axisBias == Vector3.left)
                {
                    result = true;
                    newMapSize.x--;
                }
                
                if (checkChunk_pos_Y is not null && checkChunk_negative_Y is null && axisBias == Vector3.up)
                {
                    result = true;
                    newMapSize.y--;
                    offset.y--;
                    newWorldPosition.y = scaledChunkSize.y;
                }
                else if(checkChunk_negative_Y is not null && checkChunk_pos_Y is null && axisBias == Vector3.down)
                {
                    result = true;
                    newMapSize.y--;
                }
                
                if (checkChunk_pos_Z is not null && checkChunk_negative_Z is null && axisBias == Vector3.forward)
                {
                    result = true;
                    newMapSize.z--;
                    offset.z--;
                    newWorldPosition.z = scaledChunkSize.z;
                }
                else if(checkChunk_negative_Z is not null && checkChunk_pos_Z is null && axisBias == Vector3.back)
                {
                    result = true;
                    newMapSize.z--;
                }
            }

            if (!result)
            {
                return;
            }

            var previousChunkMap = chunkMap;
            gridSizeInChunks = newMapSize;
            chunkMap = new PridaTia_TilemapChunk[gridSizeInChunks.x, gridSizeInChunks.y, gridSizeInChunks.z];
            serializableChunkMapSize = new Vector3Int(gridSizeInChunks.x, gridSizeInChunks.y, gridSizeInChunks.z);
            //We don't have to bother with creating new chunk data, because we are adding chunkMaps from our old chunks:
            TryCreateChunkSavedDataHolder();

            var xLength = chunkMap.GetLength(0);
            var yLength = chunkMap.GetLength(1);
            var zLength = chunkMap.GetLength(2);

            List<PridaTia_TilemapChunk> skipChunks = new List<PridaTia_TilemapChunk>();
            for (var x = 0; x < xLength; x++) //Row:
            {
                for (var y = 0; y < yLength; y++) //Column
                {
                    for (var z = 0; z < zLength; z++) //Depth
                    {
                        var offsetIndex = Vector3Int.zero;
                        // offset is -1 on the axis whose low slab is dropped. So new index x reads
                        // old index x + 1, and old index 0 is left out.
                        offsetIndex.x = x - offset.x;
                        offsetIndex.y = y - offset.y;
                        offsetIndex.z = z - offset.z;
                        chunkMap[x, y, z] =
                            previousChunkMap[offsetIndex.x, offsetIndex.y, offsetIndex.z];
                        chunkMap[x, y, z].SetIndexInChunkMap(new Vector3Int(x, y, z));
                        // Kept chunks are recorded so that only the dropped slab's chunk objects
                        // are destroyed below.
                        skipChunks.Add(chunkMap[x, y, z]);
                    }
                }
            }
            
            for (var x = 0; x < previousChunkMap.GetLength(0); x++) //Row:
            {
                for (var y = 0; y < previousChunkMap.GetLength(1); y++) //Column
                {
                    for (var z = 0; z < previousChunkMap.GetLength(2); z++) //Depth
                    {
                        if (!skipChunks.Contains(previousChunkMap[x, y, z]))
                        {
                            previousChunkMap[x, y, z].DestroyChunkObject();
                        }
                    }
                }
            }
            chunkmapPosition += newWorldPosition;
            pendingChunksToUpdate = pendingChunksToUpdate.ConvertAll(index => index + offset).FindAll(chunkMap.IsIndexValid);
            
            var mapSizeX = chunkMap.GetLength(0);
            var mapSizeY = chunkMap.GetLength(1);
            var mapSizeZ = chunkMap.GetLength(2);

            for (var x = 0; x < mapSizeX; x++)
            {
                for (var y = 0; y < mapSizeY; y++)
                {
                    for (var z = 0; z < mapSizeZ; z++)
                    {
                        CreateChunkSavedData(chunkMap[x, y, z]);
                    }
                }
            }

            for (var x = 0; x < chunkMap.GetLength(0); x++)
            {
                for (var y = 0; y < chunkMap.GetLength(1); y++)
                {
                    for (var z = 0; z < chunkMap.GetLength(2); z++)
                    {
                        chunkMap[x, y, z].hasCalculatedNeighbors = false;
                        if (chunkMap[x, y, z].isFull)
                        {
                            chunkMap[x, y, z].TryCalculateNeighboringTiles(this);
                        }
                    }
                }
            }
            
            for (var x = 0; x < chunkMap.GetLength(0); x++)
            {
                for (var y = 0; y < chunkMap.GetLength(1); y++)
                {
                    for (var z = 0; z < chunkMap.GetLength(2); z++)
                    {
                        // Chunks on the new border are queued for a rebuild, because faces that
                        // were hidden by the removed slab may now be exposed.
                        if (x == 0 || x == chunkMap.GetLength(0) - 1
                                   || y == 0 || y == chunkMap.GetLength(1) - 1
                                   || z == 0 || z == chunkMap.GetLength(2) - 1)
                        {
                            if (chunkMap[x, y, z].isFull)
                            {
                                TryAddChunkToPendingList(new Vector3Int(x, y, z));
                            }
                        }
                    }
                }
            }

            SetBasePosition();
        }
        #region INITIALIZATION_METHODS

        /// <summary>
        /// Resets the tilemap, wiping it for all its data.
        /// </summary>
        /// <param name="newTransform">The new transform.</param>
        /// <param name="tilemapMaster">The master tilemap.</param>
        public void ResetTilemap(Transform newTransform, PridaTia_Master tilemapMaster)
        {
            // With the defaults, chunkSize (20, 20, 20) times cellSize (1, 0.75, 1) gives
            // scaledChunkSize (20, 15, 20).
            scaledChunkSize = Vector3.Scale(chunkSize.ToVector3(), cellSize);
            chunkSearchOffset = scaledChunkSize / 2;
            // Chunk lookup is offset by half a chunk on X and Z but only half a cell on Y: 10,
            // 0.375 and 10 with the defaults.
            chunkSearchOffset.y = cellSize.y / 2;

            mainTransform = newTransform;
            // The transform is snapped to the grid and then moved back half a cell on X and Z. Y
            // is not shifted.
            mainTransform.position = SnapToGrid(mainTransform.position) -
                                     (new Vector3(cellSize.x, 0, cellSize.z) / 2);
            // All chunk positions and chunk lookups are measured from this origin.
            chunkmapPosition = mainTransform.position;

            DestroyChunkMeshes();
            
            TryCreateChunkSavedDataHolder();
            // With the defaults, 4 chunks of 20 tiles give 80 tiles per axis.
            gridSizeInTiles = new Vector3Int(gridSizeInChunks.x * chunkSize.x,
                gridSizeInChunks.y * chunkSize.y, gridSizeInChunks.z * chunkSize.z);
            chunkMap = new PridaTia_TilemapChunk[gridSizeInChunks.x, gridSizeInChunks.y,
                gridSizeInChunks.z];
            // Old holder data is cleared before new holders are created, so every chunk gets a
            // fresh entry in order.
            ResetChunkSavedData();
            serializableChunkMapSize = new Vector3Int(gridSizeInChunks.x, gridSizeInChunks.y, gridSizeInChunks.z);
            for (var x = 0; x < chunkMap.GetLength(0); x++)
            {
                for (var y = 0; y < chunkMap.GetLength(1); y++)
                {
                    for (var z = 0; z < chunkMap.GetLength(2); z++)
                    {
                        chunkMap[x, y, z] =
                            new PridaTia_TilemapChunk();

                        var theChunk = chunkMap[x, y, z];
                        var shift = new Vector3(0, scaledChunkSize.y / 2, 0);
                        var position = chunkmapPosition
                                       + (new Vector3(x * scaledChunkSize.x, y * scaledChunkSize.y,
                                           z * scaledChunkSize.z)) + shift;
                        theChunk.CreateChunk(this,
                            position, new Vector3Int(x, y, z));
                        CreateChunkSavedData(chunkMap[x, y, z]);
                    }
                }
            }

            SetBasePosition();
            
            isInitialized = true;
        }

        /// <summary>
        /// Sets the base vertical position of the tilemap (needed for grounding behaviours).
        /// </summary>
        private void SetBasePosition()
        {
            // A temporary tile is created at index (0, 0, 0) only to read its world height, and is
            // removed again. The cell is left as it was found.
            if (chunkMap.IsIndexValid(new Vector3Int(0, 0, 0))
                && chunkMap[0, 0, 0].tileGrid.IsIndexValid(new Vector3Int(0, 0, 0)))
            {
                var makeNewTile = chunkMap[0, 0, 0].tileGrid[0, 0, 0] == null;
                if (makeNewTile)
                {
                    chunkMap[0, 0, 0].CreateTileAtIndex(Vector3Int.zero, this);
                }
                baseYPosition = chunkMap[0, 0, 0].tileGrid[0, 0, 0].worldPosition.y;
                if (makeNewTile)
                {
                    chunkMap[0, 0, 0].DestroyTileAtIndex(Vector3Int.zero);
                }
            }
        }

        #endregion

        #region FILESTREAMING_METHODS

        /// <summary>
        /// Creates the ChunkSavedDataHolder folder.
        /// This is typically just an important Unity GameObject that is used to hold saved
        /// chunk data.
        /// </summary>
        public void TryCreateChunkSavedDataHolder()
        {
            // Any holder children that already exist are destroyed. After this call, no chunk's
            // saved data is valid until it is recreated.
            chunkSavedDataHolders.Clear();
            //Find or create the data holder:
            chunkDataHolderParent = mainTransform.Find("TilemapDataMaster - DO NOT DELETE");
            if (chunkDataHolderParent != null)
            {
                // Children are destroyed from the last index down, so destroying one does not
                // shift the indices still to be visited.
                for (var i = chunkDataHolderParent.childCount - 1; i >= 0; i--)
                {
                    GameObject.DestroyImmediate(chunkDataHolderParent.GetChild(i).gameObject);
                }
            }
            else
            {
                var metadata = new GameObject("TilemapDataMaster - DO NOT DELETE");
                metadata.transform.parent = mainTransform;
                metadata.transform.localPosition = Vector3.zero;
                chunkDataHolderParent = metadata.transform;
            }

            // The holder parent and each child are hidden from the hierarchy but stay in the
            // scene, so they are saved with it.
            chunkDataHolderParent.hideFlags = HideFlags.HideInHierarchy;
        }

        /// <summary>
        /// Creates a new savedata file for a given chunk.
        /// </summary>
        /// <param name="theChunk">The chunk for which the savedata will be created.</param>
        public void CreateChunkSavedData(PridaTia_TilemapChunk theChunk)
        {
            var holderInstance = new GameObject("TilemapDataChild - DO NOT DELETE");
            holderInstance.transform.parent = chunkDataHolderParent;
            holderInstance.transform.localPosition = Vector3.zero;
            holderInstance.hideFlags = HideFlags.HideInHierarchy;
            chunkSavedDataHolders.Add(holderInstance.AddComponent<PridaTia_ChunkSavedDataHolder>());
            chunkSavedDataHolders[^1].SetData(theChunk);
            // indexOfSavedData is the holder's position in the list. It matches the child order
            // that FindChunkSavedDataHolders rebuilds from.
            theChunk.indexOfSavedData = chunkSavedDataHolders.Count - 1;
        }

        /// <summary>
        /// Finds existing chunk saved data on the system.
        /// </summary>
        public void FindChunkSavedDataHolders()
        {
            if (chunkDataHolderParent == null)
            {
                return;
            }

            chunkSavedDataHolders.Clear();
            for (var i = 0; i < chunkDataHolderParent.childCount; i++)
            {
                // The list is rebuilt in child order, so holder positions line up with the stored
                // indexOfSavedData values.
                chunkSavedDataHolders.Add(chunkDataHolderParent.GetChild(i).GetComponent<PridaTia_ChunkSavedDataHolder>());
            }
        }

        /// <summary>
        /// Destroys all created chunk data.
        /// </summary>
        public void ResetChunkSavedData()
        {
            for (var i = 0; i < chunkSavedDataHolders.Count; i++)
            {
                chunkSavedDataHolders[i].ClearData();
            }

            chunkSavedDataHolders.Clear();
        }

        /// <summary>
        /// Tries to save the chunk.
        /// </summary>
        /// <param name="thisChunk">The chunk to save.</param>
        public void TrySaveChunk(PridaTia_TilemapChunk thisChunk)
        {
        }

        #endregion
        
        #region FILESTREAMING_METHODS

        /// <summary>
        /// Loads all chunk data in (from the ChunkSavedDataHolders).
        /// </summary>
        /// <param name="editorProgressBarMessage">The progress bar string to show what it's doing, if in the editor.</param>
        public void LoadTilemap(string editorProgressBarMessage = "Loading Tilemap...")
        {
            // chunkMap is not serialized. Its size is restored from serializableChunkMapSize, and
            // it is reallocated only when the dimensions differ.
            gridSizeInChunks = serializableChunkMapSize;
            if (chunkMap.GetLength(0) != gridSizeInChunks.x || chunkMap.GetLength(1) != gridSizeInChunks.y || chunkMap.GetLength(2) != gridSizeInChunks.z)
            {
                chunkMap = new PridaTia_TilemapChunk[gridSizeInChunks.x, gridSizeInChunks.y, gridSizeInChunks.z];
            }

            // Without a holder parent, the map keeps its size but its chunks stay null.
            if (chunkDataHolderParent == null)
            {
                //This tilemap has just not been rebuilt, since it most likely did not have a saved chunk data thing to begin with:
                return;
            }
            
            FindChunkSavedDataHolders();
            
            for (var i = 0; i < chunkSavedDataHolders.Count; i++)
            {
                // A holder whose chunk has indexOfSavedData -1 is skipped. Otherwise, the chunk is
                // placed at the index it stored.
                if (chunkSavedDataHolders[i].serializableChunk != null && chunkSavedDataHolders[i].serializableChunk.indexOfSavedData != -1)
                {
                    var chunkData = chunkSavedDataHolders[chunkSavedDataHolders[i].serializableChunk.indexOfSavedData].GetData();
                    chunkMap[chunkData.indexInChunkMap.x, chunkData.indexInChunkMap.y, chunkData.indexInChunkMap.z] = chunkData;
                    chunkMap[chunkData.indexInChunkMap.x, chunkData.indexInChunkMap.y, chunkData.indexInChunkMap.z].LoadChunkData();
                }
            }
            
            for (var x = 0; x < chunkMap.GetLength(0); x++)
            {
                for (var y = 0; y < chunkMap.GetLength(1); y++)
                {
                    for (var z = 0; z < chunkMap.GetLength(2); z++)
                    {
                        // Any cell still empty after loading gets a new, empty chunk at its
                        // computed position. This way every chunkMap entry is non-null afterwards.
                        if (chunkMap[x, y, z] == null)
                        {
                            chunkMap[x, y, z] =
                                new PridaTia_TilemapChunk();

                            var theChunk = chunkMap[x, y, z];
                            var shift = new Vector3(0, scaledChunkSize.y / 2, 0);
                            var position = chunkmapPosition + 
                                           (new Vector3(x * scaledChunkSize.x, y * scaledChunkSize.y, z * scaledChunkSize.z)) + shift;
                            theChunk.CreateChunk(this,
                                position, new Vector3Int(x, y, z));
                        }
                    }
                }
            }

            SetBasePosition();
        }

        /// <summary>
        /// Unloads the Tilemap from memory (typically only done when streaming data in and out).
        /// </summary>
        public void UnloadTilemapFromMemory()
        {
            // Clearing the holder list is enough to make IsLoaded report false. The chunk map
            // itself is kept.
            chunkSavedDataHolders.Clear(); //The chunks here are essential to preserve all tile data for streamed tilemaps
        }

        /// <summary>
        /// Whether the tilemap is currently loaded or not.
        /// </summary>
        /// <returns>True or false.</returns>
        public bool IsLoaded()
        {
            // The map counts as loaded only when holders are listed and the chunk map has a
            // non-zero X dimension.
            return chunkSavedDataHolders.Count > 0 && chunkMap.GetLength(0) != 0;
        }

        #endregion

        #region UTILITY_METHODS

        /// <summary>
        /// Snaps a position to match the grid of the Tilemap.
        /// </summary>
        /// <param name="thePos">The position to snap.</param>
        /// <returns>A snapped position which matches the Tilemap's snapping grid.</returns>
        public Vector3 SnapToGrid(Vector3 thePos)
        {
            // Rounds to the nearest cell. With cellSize.y = 0.75, a y of 1.0 gives 1.0 / 0.75 =
            // 1.33, which rounds to 1 and becomes 0.75.
            thePos.x = Mathf.RoundToInt(thePos.x / cellSize.x) * cellSize.x;
            thePos.y = Mathf.RoundToInt(thePos.y / cellSize.y) * cellSize.y;
            thePos.z = Mathf.RoundToInt(thePos.z / cellSize.z) * cellSize.z;
            return thePos;
        }

        /// <summary>
        /// Snaps a position to match the grid of the Tilemap.
        /// </summary>
        /// <param name="thePos">The position to snap.</param>
        /// <returns>A snapped position which matches the Tilemap's snapping grid.</returns>
        public Vector3 SnapToGrid_Floor(Vector3 thePos)
        {
            // Same as SnapToGrid, but always rounds toward negative infinity: y = 1.4 gives
            // floor(1.87) = 1, which becomes 0.75.
            thePos.x = Mathf.Floor(thePos.x / cellSize.x) * cellSize.x;
            thePos.y = Mathf.Floor(thePos.y / cellSize.y) * cellSize.y;
            thePos.z = Mathf.Floor(thePos.z / cellSize.z) * cellSize.z;
            return thePos;
        }
        
        /// <summary>
        /// Snaps a position to match the grid of the Tilemap.
        /// </summary>
        /// <param name="thePos">The position to snap.</param>
        /// <returns>A snapped position which matches the Tilemap's snapping grid.</returns>
        public Vector3 SnapToGrid_Ceil(Vector3 thePos)
        {
            // Always rounds up: y = 0.8 gives ceil(1.07) = 2, which becomes 1.5.
            thePos.x = Mathf.Ceil(thePos.x / cellSize.x) * cellSize.x;
            thePos.y = Mathf.Ceil(thePos.y / cellSize.y) * cellSize.y;
            thePos.z = Mathf.Ceil(thePos.z / cellSize.z) * cellSize.z;
            return thePos;
        }

        /// <summary>
        /// Finds a chunk based on an attempted world-snapped position.
        /// </summary>
        /// <param name="worldPosition">The position to check.</param>
        /// <param name="resultingChunk">The resulting chunk that was found, if any.</param>
        /// <param name="usedIndex">The index into the tilemap that the tile would be placed at.</param>
        /// <returns>True if the chunk was found, false if not, or if it was null.</returns>
        public bool TryGetChunkByPosition(Vector3 worldPosition, out PridaTia_TilemapChunk resultingChunk, out Vector3Int usedIndex)
        {
            resultingChunk = null;
            // Each axis maps to floor((position + chunkSearchOffset - chunkmapPosition) /
            // scaledChunkSize). With the defaults, scaledChunkSize is (20, 15, 20) and
            // chunkSearchOffset is (10, 0.375, 10). A position 15 units past chunkmapPosition on X
            // gives (15 + 10) / 20 = 1.25, which floors to chunk 1. Positions before the origin
            // floor to negative indices, which the bounds check below rejects.
            usedIndex = new Vector3Int(Mathf.RoundToInt(System.MathF.Floor(
                    (worldPosition.x + chunkSearchOffset.x - chunkmapPosition.x) /
                    scaledChunkSize.x)),
                Mathf.RoundToInt(System.MathF.Floor(
                    (worldPosition.y + chunkSearchOffset.y - chunkmapPosition.y) /
                    scaledChunkSize.y)),
                Mathf.RoundToInt(System.MathF.Floor(
                    (worldPosition.z + chunkSearchOffset.z - chunkmapPosition.z) /
                    scaledChunkSize.z)));
            // An out-of-range index returns false with a null chunk and does not throw, so callers
            // can probe neighbouring chunk positions freely.
            if (chunkMap.IsIndexValid(usedIndex))
            {
                resultingChunk = chunkMap[usedIndex.x, usedIndex.y,
                    usedIndex.z];
                return resultingChunk != null;
            }

            return false;
        }
        
        /// <summary>
        /// Tries to get a chunk by index.
        /// </summary>
        /// <param name="chunkIndex">The index to check in the chunkmap.</param>
        /// <param name="resultingChunk">The resulting chunk found.</param>
        /// <returns>True if a chunk was found at the indexed position. False if not, or if it was null.</returns>
        public bool TryGetChunkByIndex(Vector3Int chunkIndex, out PridaTia_TilemapChunk resultingChunk)
        {
            resultingChunk = null;
            if (chunkMap.IsIndexValid(chunkIndex))
            {
                resultingChunk = chunkMap[chunkIndex.x, chunkIndex.y, chunkIndex.z];
                return resultingChunk != null;
            }

            return false;
        }

        /// <summary>
        /// Tries to get a tile based on a position.
        /// </summary>
        /// <param name="worldPosition">The position to check, in world coordinates.</param>
        /// <param name="theTile">The found tile located at the position, if any.</param>
        /// <param name="useThisChunk">Optionally pass in a chunk to start the search from. Not required.</param>
        /// <returns>True if a tile was found. False if not, or if it was null.</returns>
        public bool TryGetTileByPosition(Vector3 worldPosition, out PridaTia_PlacedTile theTile,
            PridaTia_TilemapChunk useThisChunk = null)
        {
            theTile = null;
            if (useThisChunk == null)
            {
                // Without a given chunk, the chunk is found from the position first. A position
                // outside the map returns false.
                TryGetChunkByPosition(worldPosition, out useThisChunk, out _);
            }

            if (useThisChunk != null)
            {
                theTile = useThisChunk.TryGetTileByPosition(worldPosition);
                return theTile != null;
            }

            return false;
        }

        /// <summary>
        /// Tries to find a tile by the chunkmap index holder object.
        /// </summary>
        /// <param name="indexHolder">The indexHolder to solve the index from.</param>
        /// <param name="theTile">The resulting tile, if found.</param>
        /// <returns>True if the tile was found. False if not found, or if the returned value is null.</returns>
        public bool TryGetTileByIndex(PridaTia_PlacedTile.ChunkmapTileIndex indexHolder, out PridaTia_PlacedTile theTile)
        {
            theTile = null;
            if (chunkMap.IsIndexValid(indexHolder.indexOfChunk))
            {
                var theChunk = chunkMap[indexHolder.indexOfChunk.x, indexHolder.indexOfChunk.y, indexHolder.indexOfChunk.z];
                if (theChunk != null && theChunk.tileGrid.IsIndexValid(indexHolder.tileIndexInChunk))
                {
                    // Neighbour links are calculated before the tile is read, so the returned tile
                    // can be used for neighbour queries at once.
                    theChunk.TryCalculateNeighboringTiles(this);
                    theTile = theChunk.GetTileByIndex(indexHolder.tileIndexInChunk);
                    return theTile != null;
                }
            }

            return false;
        }

        #endregion
    }
}
