/*
 * Tests of how characters look. A player's sprite steps through a sheet's frames, in the row for
 * its facing, under a camera-facing billboard and a shadow. Sheets are cut into frames by
 * SpriteSheetService, fed by a loader that makes blank textures sized from their names. Cameras
 * aim at the player, orbit with the right mouse button and drive the depth-of-field focus. Turn,
 * Aim, Focus and Bearing turn scene state into numbers that the asserts compare.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

public class LookTests : SceneTest
{
    /// <summary>
    /// Example: Turn(350, 10) = ((-340 % 360) + 540) % 360 - 180 = 200 - 180 = 20, the short way
    /// round.
    /// </summary>
    static float Turn(float from, float to) => ((to - from) % 360 + 540) % 360 - 180; // signed, -180..180

    [Fact]
    public void TheSheetsFramesPlayThePoseInTheFacingsRowUnderABillboardWithAShadow()
    {
        Start("--scene", "TestMovement");
        GameObject player = Find("Player");
        Transform visual = player.transform.Find("Visual");
        var renderer = player.GetComponentInChildren<SpriteRenderer>();
        // Column counts frames from the left. Row counts from the top, because rect.y is measured
        // from the bottom: with 64 px height, y = 48 and 16 px frames, (64 - 48) / 16 - 1 = 0.
        int Column() => (int)(renderer.sprite.rect.x / renderer.sprite.rect.width);
        int Row() => (int)((renderer.sprite.texture.height - renderer.sprite.rect.y) / renderer.sprite.rect.height) - 1;
        Run("frames 2");
        Transform shadow = Find("Player's Shadow").transform;
        Assert.Equal(("default", 16f, 16f), (renderer.sprite.texture.name, renderer.sprite.rect.width, renderer.sprite.rect.height)); // 64 px high: 4 rows
        Assert.Equal(1, Column()); // Stand

        // Records the column each time it changes, with the time of the change, so columns lists
        // the frames in playing order.
        var columns = new List<int> { Column() };
        var changes = new List<float>();
        Run("move 0 1");
        for (int i = 0; i < 45; i++, Engine.Frame())
            if (Column() != columns[^1]) { columns.Add(Column()); changes.Add(Time.time); }
        Assert.Equal(new[] { 1, 0, 3, 2, 3, 0 }, columns); // Walk's frames
        // The average gap between changes: at 6 fps, 1 / 6 ≈ 0.1667 s, inside 0.16 to 0.17.
        Assert.InRange((changes[^1] - changes[0]) / (changes.Count - 1), 0.16f, 0.17f); // at 6 fps, the overshoot carried
        Assert.Equal((int)PoseDirection.North, Row()); // walking away from the camera shows the back
        Assert.Equal(player.transform.position + new Vector3(0, 0, 0.3f), shadow.position);

        Run("move 1 0\nframes 30");
        Assert.Equal((int)PoseDirection.East, Row());
        Assert.Equal(player.transform.position + new Vector3(0, 0, 0.3f), shadow.position);
        Assert.InRange(player.transform.eulerAngles.y, 80, 100); // turned right, yet the sprite keeps facing the camera, upright:
        // The visual's yaw matches the camera's yaw turned half round, so the sprite faces the
        // camera whatever way the body turned.
        Assert.InRange(Turn(Camera.main.transform.eulerAngles.y + 180, visual.eulerAngles.y), -1, 1);
        Assert.InRange(Turn(0, visual.eulerAngles.x), -1, 1);

        // NoMovement for 1 s must override the walk pose on the next frames.
        player.GetComponent<StatusManager>().AddStatus("KnockedOut", StatusType.NoMovement, 1);
        Run("frames 2");
        Assert.Equal(4, Column()); // Dead's frame, whatever the walk asks
    }

    /// <summary>
    /// A loader whose textures take their size from the name: "200x256" gives a 200 × 256 texture
    /// named "200x256".
    /// </summary>
    private class SizedSheets : ISpriteLoader // sheets named by their size, e.g. "200x256"
    {
        public override Task PreloadSpriteTextures(List<string> names) => Task.CompletedTask;
        public override string[] GetSpriteSheetNames() => new string[0];
        public override Texture2D GetSpriteTexture(string name) =>
            new Texture2D(int.Parse(name.Split('x')[0]), int.Parse(name.Split('x')[1])) { name = name };
    }

    [Fact]
    public void SheetsAreCutIntoFourRowsOfSquareFramesDroppingLeftoverColumns()
    {
        ServiceLocator.Initialize();
        ServiceLocator.Current.Register<ISpriteLoader>(new SizedSheets());
        var service = new SpriteSheetService();
        SpriteSheetAsset sheet = service.GetSpriteAsset("200x256"); // 64 px frames: 3 columns, 8 px left over
        Assert.Equal((4, 3), (sheet.rows, sheet.columns));
        // Row 0 is the top row: y = 256 - 64 = 192.
        Assert.Equal(new Rect(0, 192, 64, 64), sheet.sprites[0][0].rect); // row 0 is the top
        // Row 3, column 2 starts at x = 2 × 64 = 128 on the bottom edge, y = 0.
        Assert.Equal(new Rect(128, 0, 64, 64), sheet.sprites[3][2].rect);
        sheet = service.GetSpriteAsset("272x64"); // the placeholder sheets: 17 columns of 16 px
        Assert.Equal(17, sheet.columns);
        // 64 px over 4 rows gives 16 px frames; row 1 starts at y = 64 - 2 × 16 = 32, and column
        // 16 at x = 16 × 16 = 256.
        Assert.Equal(new Rect(256, 32, 16, 16), sheet.sprites[1][16].rect);
    }

    [Fact]
    public void CamerasEndAimedAtTheLocalPlayerOrbitWhileTheRightButtonIsHeldAndKeepItInFocus()
    {
        Start("--scene", "TestCamera");
        Transform walker = Find("Walker").transform, main = Find("Camera").transform;
        // The angle in degrees between a camera's forward and the line from that camera to the
        // walker raised by above; 0 means aimed straight at it.
        float Aim(string camera, float above = 0) =>
            Vector3.Angle(Find(camera).transform.forward, walker.position + Vector3.up * above - Find(camera).transform.position);
        // Reads the focus distance of the DepthOfField override in the Volume's profile.
        float Focus() { Find("Volume").GetComponent<Volume>().profile.TryGet(out DepthOfField dof); return dof.focusDistance.value; }
        Run("frames 2\nmove 1 0\nframes 30\nmove 0 0\nframes 60");
        Assert.Equal(0, Aim("Camera", 1), 1); // just above the player
        Assert.Equal(10, Aim("SimpleCamera"), 1); // with their 10 degree screen offset
        Assert.Equal(10, Aim("ProportionalCamera"), 1);
        Assert.Equal((walker.position.x, walker.position.x), (Find("SimpleCamera").transform.position.x, Find("ProportionalCamera").transform.position.x));
        Assert.Equal(Vector3.Distance(main.position, walker.position), Focus(), 3);

        // The camera's compass angle around the walker: 0 with the camera along +z from it, 180
        // along -z.
        float Bearing() => Mathf.Atan2(main.position.x - walker.position.x, main.position.z - walker.position.z) * Mathf.Rad2Deg;
        Run("mouse down 1\nmouse move 20 0\nframes 60\nmouse up 1\nmouse move 20 0\nframes 60");
        Assert.Equal(60, Turn(180, Bearing()), 1); // 20 px at 3 degrees each, only while held
        Assert.Equal(0, Aim("Camera", 1), 1);
        Assert.Equal(Vector3.Distance(main.position, walker.position), Focus(), 3);

        // Start again, so the scene is replaced and the objects found above no longer count.
        Start("--scene", "Arena", "--tags", "Host"); // the arena's camera and focus find the joined player
        Run("frames 5\ntype NameInput Ann\nclick JoinButton\nframes 60");
        // The joined player is found by its LocalPlayer tag, since it is spawned at join.
        walker = GameObject.FindWithTag("LocalPlayer").transform;
        main = Find("Camera").transform;
        Assert.Equal(0, Aim("Camera", 1), 1);
        Assert.Equal(Vector3.Distance(main.position, walker.position), Focus(), 3);
    }
}
