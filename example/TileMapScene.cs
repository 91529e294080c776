// The tile map's start (src/BribeTro): builds its scene, a PridaTia_Master with a palette of a cube tile and a rule tile,
// and the door example, and runs the tile-map commands of standard input, printing what they did.
using System;
using System.Globalization;
using System.Linq;
using BribeTro;
using BribeTro.PridaTia;
using PridaTia;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Builds a tile-map scene, then runs text commands against it, printing one line per command.
/// Build must run first: Command finds the PridaTia_Master anew on every call and returns false
/// when none exists. Build's palette holds one tileset, where tile 0 is the cube and tile 1 is the
/// rule tile; the place command's TILE word indexes into it. Each command reads the master's
/// tilemap, palette and transform, and passes them on to the tilemap's methods. The map command
/// replaces the master with a new one, which later calls then find.
/// </summary>
public static class TileMapScene
{
    public static void Build()
    {
        // The primitive is only needed for its built-in mesh; destroying the object leaves the
        // shared mesh that the tile keeps.
        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        var tile = new PridaTia_TileDefinition { name = "Cube", material = new Material { name = "Cube" } };
        tile.meshConfig.meshes[0] = cube.GetComponent<MeshFilter>().sharedMesh;
        Object.DestroyImmediate(cube);
        var tileset = ScriptableObject.CreateInstance<PridaTia_Tileset_ScriptableObject>();
        // Added first, so this is tile index 0.
        tileset.tiles.Add(tile);
        // The rule tile (tile 1): a flat quad alone, a cube once another of its kind (layer Ground_1) stands beside it.
        var quad = new Mesh { name = "Quad", vertices = new[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(-0.5f, 0, 0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(0.5f, 0, -0.5f) },
            uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) } };
        // Set after the vertices, since Unity checks the indices against the vertex count. Both
        // triangles wind so that their face normal is +y.
        quad.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        var rule = new PridaTia_TileDefinition { name = "Rule", material = tile.material };
        rule.meshConfig.meshes[0] = quad;
        rule.meshConfig.tileLayer = PridaTia_TileDefinition.RuleTileLayer.Ground_1;
        var joined = new PridaTia_TileDefinition.TileRuleConfig { name = "Joined", anyRotationIsEnabledForAtLeastOneRule = true };
        joined.compoundRules[0].relationRules.Add(new PridaTia_TileDefinition.TileRelation
            { neighbor = PridaTia_TileDefinition.TileRelation.Neighbor.Middle_Five, requiredNeighborState = PridaTia_TileDefinition.TileRelation.NeighborState.Exists });
        // The variation swaps in the cube's mesh, and SetCachedValues runs only after that mesh is
        // in place.
        joined.tileVariations[0].actions[0].value_ObjectSelectionList[0] = tile.meshConfig.meshes[0];
        joined.tileVariations[0].SetCachedValues();
        rule.rules.Add(joined);
        // Index 0 is the Joined rule just added, the only one in rules.
        rule.ruleIndexList.Add(0);
        tileset.tiles.Add(rule);
        var palette = ScriptableObject.CreateInstance<PridaTia_TilesetPalette_ScriptableObject>();
        palette.tilesets = new[] { tileset };
        palette.ResizeTilesetInteractionMatrix();
        // The object is active, so Awake runs inside AddComponent and resets the map before the
        // palette is assigned on this same line.
        new GameObject("TileMap").AddComponent<PridaTia_Master>().tilesetPalette = palette;

        var door = new GameObject("Door");
        door.AddComponent<PridaTia_Examples_Door>().doorAnimator = door.AddComponent<Animator>();
    }

    /// <summary>
    /// place X Y Z [TILE] (0 the cube, 1 the rule tile), remove X Y Z [rebuild], force|query X Y Z, attr X Y Z A B (0/1), rebuild,
    /// rebuildasync, occluded [async], counts, raycast X Z, slab add X Y Z, slab remove X Y Z AX AY AZ (the side to drop),
    /// map X Y Z (a new empty map whose master sits there), door. Returns false for any other word.
    /// </summary>
    public static bool Command(string[] w)
    {
        // Looking the master up on each call lets commands after map use the new master.
        var master = Object.FindAnyObjectByType<PridaTia_Master>();
        if (master == null) return false;
        PridaTia_Tilemap map = master.thisTilemap;
        PridaTia_TilesetPalette_ScriptableObject palette = master.tilesetPalette;
        Transform t = master.transform;
        // Invariant culture reads "1.5" the same in every locale. A missing word throws
        // IndexOutOfRangeException and a word that is not a number throws FormatException.
        float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
        Vector3 At() => new Vector3(F(1), F(2), F(3));
        PridaTia_PlacedTile tile;
        switch (w[0])
        {
            case "place":
                // TILE defaults to 0, the cube.
                Console.WriteLine(map.TryPlaceTile(At(), Vector3.zero, t, 0, w.Length > 4 ? int.Parse(w[4]) : 0, default, palette, out tile) ? "placed " + tile.worldPosition : "cannot place at " + At());
                return true;
            case "force":
                Console.WriteLine(map.ForcePlaceTile(At(), Vector3.zero, t, 0, 0, default, palette, out tile) ? "forced " + tile.worldPosition : "cannot force at " + At());
                return true;
            case "attr":
                // Only the word "1" means true, so any other word gives false.
                var attributes = new PridaTia_Tileset_ScriptableObject.CustomAttributeStruct(w[4] == "1", w[5] == "1");
                Console.WriteLine(map.TrySetTileAttributes(At(), attributes, t, palette, out tile) ? "attributes set on " + tile.worldPosition : "no tile at " + At());
                return true;
            case "remove":
                // The last argument is true only when the fifth word is exactly "rebuild".
                Console.WriteLine(map.TryRemoveTileByWorldPosition(t, At(), palette, out tile, true, w.Length > 4 && w[4] == "rebuild") ? "removed " + tile.worldPosition : "no tile at " + At());
                return true;
            case "query":
                // A round trip: the tile found by position is looked up again by its full index.
                // The printed comparison shows whether both lookups give the same tile.
                if (map.TryGetTileByPosition(At(), out tile) && tile.isFull && map.TryGetTileByIndex(tile.GetFullTilemapIndex(), out var byIndex))
                    Console.WriteLine($"tile at {tile.worldPosition}: chunk {tile.indexInChunkMap}, cell {tile.indexInChunk}, found by index: {byIndex == tile}");
                else Console.WriteLine("no tile at " + map.SnapToGrid(At()));
                return true;
            case "rebuild":
                map.RebuildPendingChunks(t, palette);
                PrintCounts(master);
                return true;
            case "rebuildasync":
                // The callback runs once per step, so steps counts the frames. Command returns
                // before the rebuild ends, and the counts are printed later, when finished is
                // true.
                int steps = 0;
                SpecialCoroutines.PlayerCoroutines.Execute(map.RebuildPendingChunksAsync(t, palette), finished =>
                {
                    steps++;
                    if (finished) { Console.Write($"rebuilt frame by frame in {steps} frames: "); PrintCounts(master); }
                });
                return true;
            case "occluded":
                // The optional second word "async" is passed on as the flag.
                map.RemoveOccludedTilesAndRebuild(t, palette, w.Length > 1 && w[1] == "async");
                PrintCounts(master);
                return true;
            case "slab":
                // X Y Z start at the third word. For remove, words six to eight give the side to
                // drop.
                if (w[1] == "add") map.TryAddChunkAtPosition(new Vector3(F(2), F(3), F(4)), master);
                else map.TryRemoveChunkAtPosition(new Vector3(F(2), F(3), F(4)), master, new Vector3(F(5), F(6), F(7)));
                Console.WriteLine("chunk map " + map.serializableChunkMapSize + " from " + map.chunkmapPosition);
                return true;
            case "map":
                // DestroyImmediate, unlike Destroy, removes the object at once, so the next
                // FindAnyObjectByType cannot return the old master.
                Object.DestroyImmediate(master.gameObject);
                var moved = new GameObject("TileMap");
                // Positioned before AddComponent, because Awake resets the map on this transform.
                moved.transform.position = At();
                moved.AddComponent<PridaTia_Master>().tilesetPalette = palette;
                Console.WriteLine("map from " + moved.GetComponent<PridaTia_Master>().thisTilemap.chunkmapPosition);
                return true;
            case "counts":
                PrintCounts(master);
                return true;
            case "raycast":
                // The ray starts at height 100 and points straight down. For example, "raycast 2
                // 3" casts from (2, 100, 3).
                Vector3 from = new Vector3(F(1), 100, F(2));
                // Misses become null and are filtered out, and the nearest hit by distance is
                // printed.
                var hits = master.GetComponentsInChildren<MeshFilter>()
                    .Select(f => MeshRaycaster.RayCastMesh(from, Vector3.down, f, out var h) ? (MeshRaycaster.MeshRaycastHit?)h : null)
                    .Where(h => h.HasValue).OrderBy(h => h.Value.distance).ToList();
                Console.WriteLine(hits.Count > 0 ? $"hit {hits[0].Value.point}, normal {hits[0].Value.normal}" : "no hit below " + from);
                return true;
            case "door":
                // FindAnyObjectByType returns null when no door exists, so this throws.
                Console.WriteLine("door triggers: " + string.Join(", ", Object.FindAnyObjectByType<PridaTia_Examples_Door>().doorAnimator.Triggers));
                return true;
        }
        return false;
    }

    private static void PrintCounts(PridaTia_Master master)
    {
        var meshes = master.GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh).ToList();
        // Colliders without a mesh are skipped.
        var colliders = master.GetComponentsInChildren<MeshCollider>().Select(c => c.sharedMesh).Where(m => m != null).ToList();
        // triangles.Length counts indices, three per triangle, so one cube mesh of 12 triangles
        // adds 36.
        Console.WriteLine($"combined meshes {meshes.Count}: {meshes.Sum(m => m.vertexCount)} vertices, {meshes.Sum(m => m.triangles.Length)} indices; " +
                          $"colliders {colliders.Count}: {colliders.Sum(m => m.vertexCount)} vertices, {colliders.Sum(m => m.triangles.Length)} indices");
    }
}
