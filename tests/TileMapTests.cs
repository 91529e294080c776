/*
 * Tests a chunked tile map. Placing, removing and slab edits queue chunks, and synchronous or
 * coroutine rebuilds combine their tiles into a visual mesh and a welded collider mesh. The first
 * test drives the map API directly after Engine.Reset and TileMapScene.Build. The rest start the
 * TileMap scene and send text commands through Run, which must include a rebuild (or an async
 * rebuild plus frame steps) before mesh counts are read.
 */
using System.Linq;
using BribeTro;
using BribeTro.PridaTia;
using UnityEngine;
using Xunit;

public class TileMapTests : SceneTest
{
    /// <summary>
    /// Sums vertex counts over every MeshFilter under the first master found, so one drawn cube
    /// adds 24 and a lone quad adds 4.
    /// </summary>
    private static int Drawn() => Object.FindAnyObjectByType<PridaTia_Master>().GetComponentsInChildren<MeshFilter>().Sum(f => f.sharedMesh.vertexCount);

    private static int[] Counts(PridaTia_Master master)
    {
        // Reads only the first MeshFilter and MeshCollider, so the expected values assume the
        // tiles share one chunk.
        Mesh visual = master.GetComponentInChildren<MeshFilter>().sharedMesh, collider = master.GetComponentInChildren<MeshCollider>().sharedMesh;
        // The middle value is the triangle index count: two cubes give 2 × 12 triangles × 3 = 72,
        // while welding leaves 16 − 4 = 12 collider vertices.
        return new[] { visual.vertexCount, visual.triangles.Length, collider.vertexCount };
    }

    [Fact]
    public void CubeTilesCombineIntoAChunkMeshThatIsRebuiltHitAndLoaded()
    {
        Engine.Reset();
        TileMapScene.Build();
        var master = Object.FindAnyObjectByType<PridaTia_Master>();
        PridaTia_Tilemap map = master.thisTilemap;
        Assert.True(map.TryPlaceTile(new Vector3(0, 0, 0), Vector3.zero, master.transform, 0, 0, default, master.tilesetPalette, out _));
        Assert.True(map.TryPlaceTile(new Vector3(1, 0.2f, 0), Vector3.zero, master.transform, 0, 0, default, master.tilesetPalette, out var second));
        // The y of 0.2 is snapped down to the cell at y 0.
        Assert.Equal(new Vector3(1, 0, 0), second.worldPosition);
        map.RebuildPendingChunks(master.transform, master.tilesetPalette);
        Assert.Equal(new[] { 48, 72, 12 }, Counts(master)); // two cubes; the welded collider shares 4 corners

        Assert.True(MeshRaycaster.RayCastMesh(new Vector3(1, 10, 0), Vector3.down, master.GetComponentInChildren<MeshFilter>(), out var hit));
        Assert.Equal(0.375f, hit.point.y, 4); // a cube scaled to the 0.75 cell height
        Assert.Equal(Vector3.up, hit.normal);

        Mesh oldVisual = master.GetComponentInChildren<MeshFilter>().sharedMesh, oldCollider = master.GetComponentInChildren<MeshCollider>().sharedMesh;
        Assert.True(map.TryRemoveTileByWorldPosition(master.transform, Vector3.zero, master.tilesetPalette, out _, true));
        // The async rebuild runs as a coroutine, so the two stepped frames let it finish before
        // the counts are read.
        SpecialCoroutines.PlayerCoroutines.Execute(map.RebuildPendingChunksAsync(master.transform, master.tilesetPalette));
        Engine.Frames(2);
        // One cube is left: 24 vertices, 36 indices and 8 welded corners.
        Assert.Equal(new[] { 24, 36, 8 }, Counts(master));
        Assert.False(oldVisual || oldCollider); // the rebuild freed the meshes it replaced

        var diggable = new PridaTia_TileDefinition { isDiggable = true, requiredDigStrength = 3 }.CopySelf();
        // Checks that CopySelf keeps both dig fields.
        Assert.Equal((true, 3), (diggable.isDiggable, diggable.requiredDigStrength));

        // A copy of the master loads the saved map instead of resetting it.
        var copy = Object.Instantiate(master.gameObject).GetComponent<PridaTia_Master>();
        // The copy must see the cube at x 1 and no tile at the origin, which shows the removal was
        // saved too.
        Assert.True(copy.thisTilemap.TryGetTileByPosition(new Vector3(1, 0, 0), out var loaded) && loaded.isFull);
        Assert.False(copy.thisTilemap.TryGetTileByPosition(Vector3.zero, out _));
    }

    [Fact]
    public void SlabsAndRemovalsRebuildEveryPlacedTileUnderTheTilemap()
    {
        Start("--scene", "TileMap");
        Run("place 0 0 0\nslab add -15 0 0\nrebuild");
        Assert.Equal(24, Drawn()); // the queued chunk moved up an index with the new slab
        Run("place 65 0 0\nslab remove 65 0 0 -1 0 0\nrebuild"); // the queued chunk went with the slab
        Assert.Equal(24, Drawn());
        Run("place 30 0 0\nplace 31 0 0\nremove 31 0 0 rebuild"); // its chunk first built by the removal
        Assert.Equal(48, Drawn());
    }

    [Fact]
    public void ARuleTileJoinsItsKindAndAnEmptiedOccludedSlotDrawsTheTilePlacedThere()
    {
        Start("--scene", "TileMap");
        Run("place 0 0 0 1\nrebuild");
        Assert.Equal(4, Drawn()); // alone: a quad
        Run("place 1 0 0 1\nrebuild");
        Assert.Equal(48, Drawn()); // joined: two cubes
        // Fills a 3 × 3 × 3 block of rule tiles at cell heights 0, 0.75 and 1.5.
        Run(string.Join("\n", from x in "012" from y in new[] { "0", "0.75", "1.5" } from z in "012" select $"place {x} {y} {z} 1"));
        Run("occluded\nremove 1 1.5 1\nplace 1 0.75 1 0\nrebuild"); // a cube where the hidden rule tile was
        // 27 cells less the removed top centre leaves 26, each drawn as a 24-vertex cube.
        Assert.Equal(26 * 24, Drawn());
    }

    [Fact]
    public void AsyncRebuildsBuildWhatIsQueuedWhileTheyRun()
    {
        Start("--scene", "TileMap");
        Run("place 0 0 0\nplace 30 0 0\nrebuildasync\nframes 1\nplace 50 0 0\nframes 3");
        // 72 is three cubes, so the tile placed at x 50 while the rebuild ran is built as well.
        Assert.Equal(72, Drawn());
        Run("remove 50 0 0\noccluded async\nframes 4");
        Assert.Equal(48, Drawn());
    }

    [Fact]
    public void AMapWhoseMasterSitsAtXOnePlacesItsTileInTheMastersCell()
    {
        Start("--scene", "TileMap");
        Run("map 1 0 0\nplace 1 0 0");
        Assert.True(Object.FindAnyObjectByType<PridaTia_Master>().thisTilemap.TryGetTileByPosition(new Vector3(1, 0, 0), out var tile) && tile.isFull);
        // The tile lands at chunk index (10, 0, 10), while its world position stays at (1, 0, 0).
        Assert.Equal((new Vector3Int(10, 0, 10), new Vector3(1, 0, 0)), (tile.indexInChunk, tile.worldPosition));
    }
}
