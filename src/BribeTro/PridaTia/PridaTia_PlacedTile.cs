using System.Collections.Generic;
using UnityEngine;

namespace BribeTro.PridaTia
{
    /// <summary>
    /// Used to serialize the data of placed tiles on the Tilemap
    /// </summary>
    [System.Serializable]
    public class PridaTia_PlacedTile
    {
        /// <summary>
        /// A blank tile that doesn't render anything. Tilemaps initially default to this tile.
        /// </summary>
        public static readonly PridaTia_PlacedTile blankTile = new PridaTia_PlacedTile();

        /// <summary>
        /// The array of tiles that will be solved to. This helps the Tilemap's render calls avoid checking neighboring chunks when
        /// a tile's MeshIndex changes, and speeds up rule checks.
        /// </summary>
        [System.NonSerialized]
        public ChunkmapTileIndex[] neighboringTiles = null;

        /// <summary>
        /// If this tile's fill state is 1, then it's full. Otherwise, it's empty
        /// </summary>
        [SerializeField]
        public bool isFull = false;

        /// <summary>
        /// If this tile is hidden by neighboring tiles
        /// </summary>
        [SerializeField]
        public bool isOccluded = false;

        /// <summary>
        /// A reference to the spawned prefab instance. This also represents if a tile has a prefab instance or not.
        /// </summary>
        [SerializeField]
        public GameObject spawnedPrefabInstance = null;

        /// <summary>
        /// Helps track that there was a prefab instance at some point on this tile
        /// </summary>
        [SerializeField]
        public bool hadPrefabInstance = false;

        /// <summary>
        /// References the tile state with the tile's Tilemap
        /// </summary>
        [SerializeField]
        public int indexOfTileset = 0;

        /// <summary>
        /// References the tile state with the tile's Tilemap
        /// </summary>
        [SerializeField]
        public int indexOfTileInTileset = 0;

        /// <summary>
        /// References the rule config of the tile (if applicable)
        /// </summary>
        [SerializeField]
        public int indexOfRuleSubTile = 0;

        /// <summary>
        /// References the tile state with the tile's Tilemap state (if applicable)
        /// </summary>
        [SerializeField]
        public int indexOfRuleState = -1;

        /// <summary>The last stored state of custom attributes that the tile has. Calculated each chunk rebuild.</summary>
        [SerializeField]
        public PridaTia_Tileset_ScriptableObject.CustomAttributeStruct customAttributes = new PridaTia_Tileset_ScriptableObject.CustomAttributeStruct(false, false);

        /// <summary> The rendered position of the tile in the world. </summary>
        [SerializeField]
        public Vector3 worldPosition = Vector3.zero;

        /// <summary>
        /// A list of mesh indices that are combined to render a single tile
        /// </summary>
        public UsedMeshIndices[] usedMeshesIndices = null;

        /// <summary>The rotation of the tile (if used)</summary>
        [SerializeField]
        public Vector3 meshRotation = Vector3.zero;

        /// <summary>The rotation of the tile from its Prefab Modifier</summary>
        [SerializeField]
        public Vector3 customTileRotation = Vector3.zero;

        /// <summary>The rotation of the tile from its 3D Rule Tile Transformations</summary>
        [SerializeField]
        public Vector3 usedRuleRotation = Vector3.zero;

        /// <summary>The scale of the tile (if used)</summary>
        [SerializeField]
        public Vector3 meshScale = Vector3.zero;

        /// <summary>The offset of the tile when rendered (if used)</summary>
        [SerializeField]
        public Vector3 meshOffset = Vector3.zero;

        /// <summary> The local index of the tile within its chunk when iterating through it </summary>
        [SerializeField]
        public Vector3Int indexInChunk = Vector3Int.zero;

        /// <summary> The global index of the tile when iterating through the Chunkmap </summary>
        [SerializeField]
        public Vector3Int indexInChunkMap = Vector3Int.zero;

        /// <summary>
        /// Copies this tile
        /// </summary>
        public PridaTia_PlacedTile CopySelf()
        {
            PridaTia_PlacedTile newPlacedTile = new PridaTia_PlacedTile();

            newPlacedTile.isFull = this.isFull;
            newPlacedTile.isOccluded = this.isOccluded;
            // The copy points at the same scene instance as the source and does not spawn a new
            // one.
            newPlacedTile.spawnedPrefabInstance = this.spawnedPrefabInstance;
            newPlacedTile.hadPrefabInstance = this.hadPrefabInstance;
            // Arrays are reference types, so the copy and the source share one usedMeshesIndices
            // array. Replacing the array on one tile leaves the other unchanged, but writing into
            // its elements is seen by both.
            newPlacedTile.usedMeshesIndices = this.usedMeshesIndices;
            newPlacedTile.indexOfTileset = this.indexOfTileset;
            newPlacedTile.indexOfTileInTileset = this.indexOfTileInTileset;
            newPlacedTile.indexOfRuleSubTile = this.indexOfRuleSubTile;
            newPlacedTile.indexOfRuleState = this.indexOfRuleState;
            newPlacedTile.customAttributes = this.customAttributes;

            newPlacedTile.worldPosition = this.worldPosition;
            newPlacedTile.meshRotation = this.meshRotation;
            newPlacedTile.customTileRotation = this.customTileRotation;
            newPlacedTile.usedRuleRotation = this.usedRuleRotation;
            newPlacedTile.meshScale = this.meshScale;
            newPlacedTile.meshOffset = this.meshOffset;
            newPlacedTile.indexInChunk = this.indexInChunk;
            newPlacedTile.indexInChunkMap = this.indexInChunkMap;

            // When the source has no neighbour data the copy keeps null, so
            // CalculateNeighboringTiles must run before the copy's neighbours are read.
            if(this.neighboringTiles != null)
            {
                // The neighbour array is copied element by element, so the copy's neighbour list
                // can be recalculated without touching the source. Entries are structs, so each
                // one is copied by value.
                newPlacedTile.neighboringTiles = new ChunkmapTileIndex[27];
                for (int i = 0; i < this.neighboringTiles.Length; i++)
                {
                    newPlacedTile.neighboringTiles[i] = this.neighboringTiles[i];
                }
            }

            return newPlacedTile;
        }

        /// <summary>
        /// Stores the tilemap index of a tile within a chunk, and the tile's index within that chunk
        /// </summary>
        [System.Serializable]
        public struct ChunkmapTileIndex
        {
            /// <summary>What chunk am I located in?</summary>
            [SerializeField]
            public Vector3Int indexOfChunk;

            /// <summary>What index am I located in within my chunk?</summary>
            [SerializeField]
            public Vector3Int tileIndexInChunk;

            /// <param name="newIndexOfChunk">Chunk index</param>
            /// <param name="newIndexOfTileInChunk">Internal chunk index</param>
            public ChunkmapTileIndex(Vector3Int newIndexOfChunk, Vector3Int newIndexOfTileInChunk)
            {
                this.indexOfChunk = newIndexOfChunk;
                this.tileIndexInChunk = newIndexOfTileInChunk;
            }
        }

        /// <summary>
        /// Helps off-load multi-mesh rendering to only use relevant indices
        /// </summary>
        [System.Serializable]
        public struct UsedMeshIndices
        {
            /// <summary>
            /// The rule config index that this mesh is located in
            /// </summary>
            public int indexOfRuleConfig;

            /// <summary>
            /// The tile state index that this mesh is located in
            /// </summary>
            public int indexOfTileState;

            /// <summary>
            /// The mesh index that this mesh is located in
            /// </summary>
            public int indexOfMeshInList;

            public UsedMeshIndices(int newIndexOfRuleConfig, int newIndexOfTileState, int newIndexOfMeshInList)
            {
                this.indexOfRuleConfig = newIndexOfRuleConfig;

                this.indexOfTileState = newIndexOfTileState;

                this.indexOfMeshInList = newIndexOfMeshInList;
            }
        }

        /// <summary>The neighbor tiles offset by 1 index so that we don't access out of range tiles (essentially, the neighboring tile is centralized)</summary>
        static Vector3Int[] neighborOffsets = new Vector3Int[]
        {
            new Vector3Int(-1, 1, 1),
            new Vector3Int(0, 1, 1),
            new Vector3Int(1, 1, 1),

            new Vector3Int(-1, 1, 0),
            new Vector3Int(0, 1, 0),
            new Vector3Int(1, 1, 0),

            new Vector3Int(-1, 1, -1),
            new Vector3Int(0, 1, -1),
            new Vector3Int(1, 1, -1),

            new Vector3Int(-1, 0, 1),
            new Vector3Int(0, 0, 1),
            new Vector3Int(1, 0, 1),

            new Vector3Int(-1, 0, 0),
            new Vector3Int(0, 0, 0),
            new Vector3Int(1, 0, 0),

            new Vector3Int(-1, 0, -1),
            new Vector3Int(0, 0, -1),
            new Vector3Int(1, 0, -1),

            new Vector3Int(-1, -1, 1),
            new Vector3Int(0, -1, 1),
            new Vector3Int(1, -1, 1),

            new Vector3Int(-1, -1, 0),
            new Vector3Int(0, -1, 0),
            new Vector3Int(1, -1, 0),

            new Vector3Int(-1, -1, -1),
            new Vector3Int(0, -1, -1),
            new Vector3Int(1, -1, -1),
        };

        /// <summary>An index that is out of range, used when the neighbor tile we're calculating is outside the chunkmap bounds</summary>
        static Vector3Int neighborOutOfRangeIndex = new Vector3Int(-999, -999, -999);

        /// <summary> Calculates the Chunkmap index of the given tile index </summary>
        public ChunkmapTileIndex GetFullTilemapIndex()
        {
            // The chunk comes from indexInChunkMap and the cell from indexInChunk, so both must be
            // kept current when the tile moves.
            return new ChunkmapTileIndex(indexInChunkMap, indexInChunk);
        }

        /// <summary> Calculates neighboring tile indices and stores them in an array </summary>
        /// <param name="theTilemap">The Tilemap this tile is placed on</param>
        public void CalculateNeighboringTiles(PridaTia_Tilemap theTilemap)
        {
            // The array is only created when missing and is otherwise overwritten in place.
            // ClearNeighboringTileIndices sets it back to null so the next call allocates it
            // again.
            if (neighboringTiles == null)
            {
                neighboringTiles = new ChunkmapTileIndex[27];
            }

            // Fills slots in the order of neighborOffsets, so slot i always holds the neighbour at
            // that offset. Slot 13 is the tile itself, and each axis is wrapped on its own, so a
            // corner neighbour can change chunk on up to three axes.
            for (int i = 0; i < 27; i++)
            {
                // We are identifying neighbor tiles by their ChunkmapTileIndex, because they could be in another chunk
                ChunkmapTileIndex newIndex = new ChunkmapTileIndex(this.indexInChunkMap, this.indexInChunk + neighborOffsets[i]);

                // Where are we now?
                if (newIndex.tileIndexInChunk.x > theTilemap.chunkSize.x - 1)
                {
                    // Move me over
                    newIndex.indexOfChunk.x++;

                    // Move my index to the new position
                    newIndex.tileIndexInChunk.x = 0;
                }
                else if (newIndex.tileIndexInChunk.x < 0)
                {
                    // Move me to the left
                    newIndex.indexOfChunk.x--;

                    // Move my index to the new position
                    newIndex.tileIndexInChunk.x = theTilemap.chunkSize.x - 1;
                }

                // Where Y?
                if (newIndex.tileIndexInChunk.y > theTilemap.chunkSize.y - 1)
                {
                    // Move me up
                    newIndex.indexOfChunk.y++;

                    // Move my index to the new position
                    newIndex.tileIndexInChunk.y = 0;

                }
                else if (newIndex.tileIndexInChunk.y < 0)
                {
                    // Move me down 
                    newIndex.indexOfChunk.y--;

                    // Move my index to the new position
                    newIndex.tileIndexInChunk.y = theTilemap.chunkSize.y - 1;
                }

                // Where Z?
                if (newIndex.tileIndexInChunk.z > theTilemap.chunkSize.z - 1)
                {
                    // Move me forward
                    newIndex.indexOfChunk.z++;

                    // Move my index to the new position
                    newIndex.tileIndexInChunk.z = 0;

                }
                else if (newIndex.tileIndexInChunk.z < 0)
                {
                    // Move me backward
                    newIndex.indexOfChunk.z--;

                    // Move my index to the new position
                    newIndex.tileIndexInChunk.z = theTilemap.chunkSize.z - 1;
                }

                // Did we hit the limits of the Chunkmap?
                if (theTilemap.chunkMap.IsIndexValid(newIndex.indexOfChunk) == false)
                {
                    // Then this neighbor is off the edge of the terrain, and we can't evaluate it. So, set to some negative value.
                    newIndex.indexOfChunk = neighborOutOfRangeIndex;
                    // Both the chunk index and the tile index are set to the sentinel, so a caller
                    // can test either field to spot a neighbour that lies beyond the chunkmap
                    // edge.
                    newIndex.tileIndexInChunk = neighborOutOfRangeIndex;
                }

                // Every one of the 27 slots is written on each call, including out-of-range ones,
                // so no stale index from an earlier position survives.
                neighboringTiles[i] = newIndex;
            }
        }

        /// <summary>Clears the neighbor tile list on this tile. Used when the tile's index changes.</summary>
        public void ClearNeighboringTileIndices()
        {
            // The neighbour indices are derived from this tile's position, so they stop matching
            // once the position changes. Setting the array to null forces a full recalculation.
            neighboringTiles = null;
        }

        /// <summary> Gets the rule config on the tile, if it uses it.  </summary>
        /// <param name="usedTilesetPalette">The palette the tile's definition is taken from</param>
        public string GetUsedName(PridaTia_TilesetPalette_ScriptableObject usedTilesetPalette)
        {
            PridaTia_TileDefinition tileDefinition = GetTileDefinition(usedTilesetPalette);
            string returnString = "None (default)";
            // Only the rule index is range-checked here. Any index outside the definition's rules,
            // including a negative one, falls back to the default label.
            if(indexOfRuleSubTile > -1 && indexOfRuleSubTile < tileDefinition.rules.Count)
            {
                returnString = tileDefinition.rules[indexOfRuleSubTile].name;
            }

            return returnString;
        }

        /// <summary> Returns a tile definition from the tilemap this tile uses for rendering </summary>
        public PridaTia_TileDefinition GetTileDefinition(PridaTia_TilesetPalette_ScriptableObject tilesetPalette)
        {
            return tilesetPalette.TryGetTileDefinition(this.indexOfTileset, this.indexOfTileInTileset);
        }

        /// <summary> Which rule tile layers we can interact with </summary>
        public PridaTia_TileDefinition.RuleTileLayer GetAffectedRuleTileLayers(PridaTia_TilesetPalette_ScriptableObject tilesetPalette)
        {
            // An empty tile does not restrict which layers its neighbours match, so it reports
            // Any. A full tile uses the layer of the definition's first layer preset, so that list
            // must hold at least one entry.
            if(isFull)
            {
                return tilesetPalette.TryGetTileDefinition(this.indexOfTileset, this.indexOfTileInTileset).tileLayerPresets[0].tileLayer;
            }

            return PridaTia_TileDefinition.RuleTileLayer.Any;
        }

        /// <summary> Gets the render layer from the tile definition </summary>
        public int GetUsedRenderLayer(PridaTia_TilesetPalette_ScriptableObject tilesetPalette)
        {
            return tilesetPalette.TryGetTileDefinition(this.indexOfTileset, this.indexOfTileInTileset).layer;
        }

        /// <summary>
        /// Gets what tile layers we're allowed to intersect with 
        /// </summary>
        public PridaTia_TileDefinition.RuleTileLayer GetTileIntersectionLayers(PridaTia_TilesetPalette_ScriptableObject tilesetPalette)
        {
            return tilesetPalette.TryGetTileDefinition(this.indexOfTileset, this.indexOfTileInTileset).canIntersectTheseTileLayers;
        }

        /// <summary> Returns the tile definition's used rule (if applicable) </summary>
        public bool GetUsedTileState(PridaTia_TilesetPalette_ScriptableObject tilesetPalette, out PridaTia_TileDefinition.TileRuleConfig.CompoundRuleActionBlock usedTileState)
        {
            // All four indices are range-checked in turn, from the tileset down to the variation.
            // indexOfRuleState starts at -1, so a freshly created tile reports no variation.
            if(indexOfTileset >= 0 && indexOfTileset < tilesetPalette.tilesets.Length)
            {
                if(indexOfTileInTileset >= 0 && indexOfTileInTileset < tilesetPalette.tilesets[indexOfTileset].tiles.Count)
                {
                    if(indexOfRuleSubTile >= 0 && indexOfRuleSubTile < tilesetPalette.tilesets[indexOfTileset].tiles[indexOfTileInTileset].rules.Count)
                    {
                        if (indexOfRuleState >= 0 && indexOfRuleState < tilesetPalette.tilesets[indexOfTileset].tiles[indexOfTileInTileset].rules[indexOfRuleSubTile].tileVariations.Count)
                        {
                            usedTileState = tilesetPalette.tilesets[indexOfTileset].tiles[indexOfTileInTileset].rules[indexOfRuleSubTile].tileVariations[indexOfRuleState];
                            return true;
                        }
                    }
                }
            }

            // The out value is always assigned, so callers get a default block together with false
            // whenever any index is out of range.
            usedTileState = new PridaTia_TileDefinition.TileRuleConfig.CompoundRuleActionBlock(false);
            return false;
        }

        /// <summary>
        /// Returns the mesh this tile will render with
        /// </summary>
        public Mesh[] GetUsedMeshes(PridaTia_TilesetPalette_ScriptableObject tilesetPalette, PridaTia_Tilemap usedTilemap)
        {
            Mesh[] returnMeshes;

            // If our index of the list of states is -1, then we use the base mesh!
            if (usedMeshesIndices[0].indexOfRuleConfig == -1)
            {
                // Sanity
                if(tilesetPalette.tilesets[indexOfTileset].tiles[indexOfTileInTileset].meshConfig.meshes.Count <= usedMeshesIndices[0].indexOfMeshInList)
                {
                    // Correct the rule index
                    this.usedMeshesIndices = new UsedMeshIndices[]{ new UsedMeshIndices(0, 0, -1)};
                    usedTilemap.SolveIndiviudualRuleTile(this, tilesetPalette, false);
                    // And error
                    Debug.LogError("After editing a Mesh List on a Tileset, it is HIGHLY recommended that you click \"Recalculate All Tiles\" in the inspector window. Some tiles may have unexpected behaviour if you don't recalculate them.");
                }

                // display the whole mesh list, or just the one mesh index, if it's not -1
                if (usedMeshesIndices[0].indexOfMeshInList == -1)
                {
                    returnMeshes = tilesetPalette.tilesets[indexOfTileset].tiles[indexOfTileInTileset].meshConfig.meshes.ToArray();
                }
                else
                {
                    returnMeshes = new Mesh[1] { tilesetPalette.tilesets[indexOfTileset].tiles[indexOfTileInTileset].meshConfig.meshes[this.usedMeshesIndices[0].indexOfMeshInList] };
                }
            } 
            // We use a list of multiple meshes on this tile! So, combine this list from the meshes it uses.
            else
            {
                List<Mesh> returnList = new List<Mesh>();

                // Meshes from every entry are appended in array order. The result can therefore
                // hold duplicates when two entries point at the same variation.
                for(int i = 0; i < this.usedMeshesIndices.Length; i++)
                {
                    // This is the same range check as for the base list, but against the
                    // variation's GetUsedMeshes. On failure the array is replaced with a single
                    // entry and the tile is solved again.
                    if(tilesetPalette.tilesets[indexOfTileset].tiles[indexOfTileInTileset].rules[this.usedMeshesIndices[i].indexOfRuleConfig].tileVariations[this.usedMeshesIndices[i].indexOfTileState].GetUsedMeshes().Length <= this.usedMeshesIndices[i].indexOfMeshInList)
                    {
                        // Correct the rule index
                        this.usedMeshesIndices = new UsedMeshIndices[] { new UsedMeshIndices(0, 0, -1) };
                        usedTilemap.SolveIndiviudualRuleTile(this, tilesetPalette, false);
                        // And error
                        Debug.LogError("After editing a Mesh List on a Tileset, it is HIGHLY recommended that you click \"Recalculate All Tiles\" in the inspector window. Some tiles may have unexpected behaviour if you don't recalculate them");
                    }

                    // An indexOfMeshInList of -1 takes all of this variation's meshes. Otherwise
                    // it takes just the mesh at that position.
                    if (this.usedMeshesIndices[i].indexOfMeshInList == -1)
                    {
                        returnList.AddRange(tilesetPalette.tilesets[indexOfTileset].tiles[indexOfTileInTileset].rules[this.usedMeshesIndices[i].indexOfRuleConfig].tileVariations[this.usedMeshesIndices[i].indexOfTileState].GetUsedMeshes());
                    }
                    else
                    {
                        returnList.Add(tilesetPalette.tilesets[indexOfTileset].tiles[indexOfTileInTileset].rules[this.usedMeshesIndices[i].indexOfRuleConfig].tileVariations[this.usedMeshesIndices[i].indexOfTileState].GetUsedMeshes()[this.usedMeshesIndices[i].indexOfMeshInList]);
                    }

                   
                }

                returnMeshes = returnList.ToArray();
            }

           
            return returnMeshes;
        }

        /// <summary> Gets the prefab of the tile, if it uses one. </summary>
        public GameObject GetUsedPrefab(PridaTia_TilesetPalette_ScriptableObject tilesetPalette)
        {
            GameObject returnPrefab = null;
            
            if(this.GetUsedTileState(tilesetPalette, out PridaTia_TileDefinition.TileRuleConfig.CompoundRuleActionBlock usedTileState))
            {
                if(usedTileState.hasPrefab)
                {
                    returnPrefab = usedTileState.usedPrefab;
                }
            }

            return returnPrefab;
        }

        /// <summary> Returns the rule tile layers, falling back to default layer </summary>
        public PridaTia_TileDefinition.RuleTileLayer GetRuleTileLayer(PridaTia_TilesetPalette_ScriptableObject tilesetPalette)
        {
            PridaTia_TileDefinition.RuleTileLayer returnLayer;

            // This method and the ones after it share one pattern. A setting on the active rule
            // variation wins only when its has-flag is set. Otherwise, or when there is no valid
            // variation, the definition's meshConfig value is used.
            if(this.GetUsedTileState(tilesetPalette, out PridaTia_TileDefinition.TileRuleConfig.CompoundRuleActionBlock usedTileState))
            {
                if (usedTileState.hasTileLayer)
                {
                    returnLayer = usedTileState.GetUsedTileLayer();
                }
                else
                {
                    returnLayer = this.GetTileDefinition(tilesetPalette).meshConfig.tileLayer;
                }
            }
            else
            {
                returnLayer = this.GetTileDefinition(tilesetPalette).meshConfig.tileLayer;
            }

            return returnLayer;
        }

        /// <summary> Returns whether this tile can be occluded, falling back to default behaviour. </summary>
        public bool GetCanBeOccluded(PridaTia_TilesetPalette_ScriptableObject tilesetPalette)
        {
            bool returnValue;

            if(this.GetUsedTileState(tilesetPalette, out PridaTia_TileDefinition.TileRuleConfig.CompoundRuleActionBlock usedTileState))
            {
                // One hasOcclusionSetting flag governs both whether the tile can be occluded and
                // whether it occludes others, so a variation overrides both or neither.
                if(usedTileState.hasOcclusionSetting)
                {
                    returnValue = usedTileState.GetCanBeOccluded();
                }
                else
                {
                    returnValue = this.GetTileDefinition(tilesetPalette).meshConfig.canBeOccluded;
                }
            }
            else
            {
                returnValue = this.GetTileDefinition(tilesetPalette).meshConfig.canBeOccluded;
            }

            return returnValue;
        }

        /// <summary> Returns whether this tile can occlude, falling back to default behaviour. </summary>
        public bool GetIsOccluder(PridaTia_TilesetPalette_ScriptableObject tilesetPalette)
        {
            bool returnValue;

            if (this.GetUsedTileState(tilesetPalette, out PridaTia_TileDefinition.TileRuleConfig.CompoundRuleActionBlock usedTileState))
            {
                if (usedTileState.hasOcclusionSetting)
                {
                    returnValue = usedTileState.GetCanOccludeOtherTiles();
                }
                else
                {
                    returnValue = this.GetTileDefinition(tilesetPalette).meshConfig.canOccludeOtherTiles;
                }
            }
            else
            {
                returnValue = this.GetTileDefinition(tilesetPalette).meshConfig.canOccludeOtherTiles;
            }

            return returnValue;
        }

        /// <summary> Returns whether this tile has a collider, falling back to default behaviour. </summary>
        public bool GetHasCollider(PridaTia_TilesetPalette_ScriptableObject tilesetPalette)
        {
            bool returnValue;

            if (this.GetUsedTileState(tilesetPalette, out PridaTia_TileDefinition.TileRuleConfig.CompoundRuleActionBlock usedTileState))
            {
                if (usedTileState.hasCollider)
                {
                    // Every collider mode other than None counts as having a collider.
                    returnValue = (usedTileState.GetUsedColliderMode() == PridaTia_TileDefinition.ColliderMode.None) ? false : true;
                }
                else
                {
                    returnValue = (this.GetTileDefinition(tilesetPalette).meshConfig.colliderMode == PridaTia_TileDefinition.ColliderMode.None) ? false : true;
                }
            }
            else
            {
                returnValue = (this.GetTileDefinition(tilesetPalette).meshConfig.colliderMode == PridaTia_TileDefinition.ColliderMode.None) ? false: true;
            }

            return returnValue;
        }

        /// <summary>Returns this tile's custom collider mesh, if it has any.</summary>
        public Mesh GetColliderMesh(PridaTia_TilesetPalette_ScriptableObject tilesetPalette)
        {
            PridaTia_TileDefinition usedDefinition = this.GetTileDefinition(tilesetPalette);
            Mesh returnMesh = null;

            // The variation's collider mesh is used only when hasColliderMesh is set. Otherwise
            // the definition's custom mesh is used, and the result is null when neither exists.
            if (this.GetUsedTileState(tilesetPalette, out PridaTia_TileDefinition.TileRuleConfig.CompoundRuleActionBlock usedTileState))
            {
                if (usedTileState.hasColliderMesh)
                {
                    returnMesh = usedTileState.GetUsedColliderMesh();
                }
                else
                {
                    if(usedDefinition.meshConfig.customColliderMesh != null)
                    {
                        returnMesh = usedDefinition.meshConfig.customColliderMesh;
                    }
                }
            }
            else
            {
                if (usedDefinition.meshConfig.customColliderMesh != null)
                {
                    returnMesh = usedDefinition.meshConfig.customColliderMesh;
                }
            }

            return returnMesh;
        }

        /// <summary> Returns this tile's collider type, falling back to default behaviour </summary>
        public PridaTia_TileDefinition.ColliderMode GetColliderMode(PridaTia_TilesetPalette_ScriptableObject tilesetPalette)
        {
            PridaTia_TileDefinition.ColliderMode returnMode;

            if (this.GetUsedTileState(tilesetPalette, out PridaTia_TileDefinition.TileRuleConfig.CompoundRuleActionBlock usedTileState))
            {
                if (usedTileState.hasCollider)
                {
                    returnMode = usedTileState.GetUsedColliderMode();
                }
                else
                {
                    returnMode = this.GetTileDefinition(tilesetPalette).meshConfig.colliderMode;
                }
            }
            else
            {
                returnMode = this.GetTileDefinition(tilesetPalette).meshConfig.colliderMode;
            }

            return returnMode;
        }

        /// <summary> Returns this tile's collider size, falling back to default behaviour </summary>
        public Vector3 GetColliderSize(PridaTia_TilesetPalette_ScriptableObject tilesetPalette)
        {
            Vector3 returnSize;

            if (this.GetUsedTileState(tilesetPalette, out PridaTia_TileDefinition.TileRuleConfig.CompoundRuleActionBlock usedTileState))
            {
                // Collider size follows the same hasCollider flag as the collider mode, so a
                // variation that overrides the mode also overrides the scale.
                if (usedTileState.hasCollider)
                {
                    returnSize = usedTileState.GetUsedColliderScale();
                }
                else
                {
                    returnSize = this.GetTileDefinition(tilesetPalette).meshConfig.colliderScale;
                }
            }
            else
            {
                returnSize = this.GetTileDefinition(tilesetPalette).meshConfig.colliderScale;
            }

            return returnSize;
        }

        /// <summary> Returns the Material this tile should use </summary>
        public Material GetUsedMaterial(PridaTia_TilesetPalette_ScriptableObject tilesetPalette)
        {
            // The material always comes from the tile definition. A rule variation cannot override
            // it here.
            return tilesetPalette.TryGetTileDefinition(this.indexOfTileset, this.indexOfTileInTileset).material;
        }
    }
}
