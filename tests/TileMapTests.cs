using BribeTro;
using BribeTro.PridaTia;
using UnityEngine;
using Xunit;

public class TileMapTests
{
    private static int[] Counts(PridaTia_Master master)
    {
        Mesh visual = master.GetComponentInChildren<MeshFilter>().sharedMesh, collider = master.GetComponentInChildren<MeshCollider>().sharedMesh;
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
        Assert.Equal(new Vector3(1, 0, 0), second.worldPosition);
        map.RebuildPendingChunks(master.transform, master.tilesetPalette);
        Assert.Equal(new[] { 48, 72, 12 }, Counts(master)); // two cubes; the welded collider shares 4 corners

        Assert.True(MeshRaycaster.RayCastMesh(new Vector3(1, 10, 0), Vector3.down, master.GetComponentInChildren<MeshFilter>(), out var hit));
        Assert.Equal(0.375f, hit.point.y, 4); // a cube scaled to the 0.75 cell height
        Assert.Equal(Vector3.up, hit.normal);

        Assert.True(map.TryRemoveTileByWorldPosition(master.transform, Vector3.zero, master.tilesetPalette, out _, true));
        SpecialCoroutines.PlayerCoroutines.Execute(map.RebuildPendingChunksAsync(master.transform, master.tilesetPalette));
        Engine.Frames(2);
        Assert.Equal(new[] { 24, 36, 8 }, Counts(master));

        // A copy of the master loads the saved map instead of resetting it.
        var copy = Object.Instantiate(master.gameObject).GetComponent<PridaTia_Master>();
        Assert.True(copy.thisTilemap.TryGetTileByPosition(new Vector3(1, 0, 0), out var loaded) && loaded.isFull);
        Assert.False(copy.thisTilemap.TryGetTileByPosition(Vector3.zero, out _));
    }
}
