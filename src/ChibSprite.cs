using UnityEngine;

/// <summary>
/// Shows one frame of a sprite sheet on the character's SpriteRenderer: the column is the frame
/// index, the row is the facing (PoseDirection) relative to the camera.
/// </summary>
public class ChibSprite : MonoBehaviour
{
    /// <summary>
    /// The sheet shown; Start shows it when nothing else gave the character a sheet by then.
    /// </summary>
    [SerializeField] private string spriteSheetName = "default";

    private SpriteRenderer spriteRenderer;
    private SpriteSheetAsset spriteSheet;
    // ChibAnimated starts in Stand, whose frame is 1.
    private int frameIndex = 1;
    private PoseDirection facing = PoseDirection.South;

    protected virtual void Awake()
    {
        // The renderer sits on a child, which BillboardEffect keeps facing the camera.
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    }

    private void Start()
    {
        if (spriteSheet == null)
        {
            SetSprite(spriteSheetName);
        }
    }

    protected virtual void Update()
    {
        PoseDirection newFacing = GetFacing();
        if (newFacing != facing)
        {
            facing = newFacing;
            SetSprite(frameIndex);
        }
    }

    /// <summary>
    /// The sprite faces the camera, so the row is the character's yaw taken from the camera's:
    /// looking the camera's way shows the back (North), turned right East, towards the camera the
    /// front (South), left West. Yaw 0 is +z, as BaseMovement turns the character.
    /// </summary>
    private PoseDirection GetFacing()
    {
        float cameraYaw = Camera.main != null ? Camera.main.transform.eulerAngles.y : 0f;
        return (PoseDirection)(Mathf.RoundToInt((transform.eulerAngles.y - cameraYaw + 360f) / 90f) % 4);
    }

    protected bool SetSprite(int frameIndex)
    {
        if (spriteSheet == null || frameIndex < 0 || frameIndex >= spriteSheet.columns)
        {
            return false;
        }
        this.frameIndex = frameIndex;
        spriteRenderer.sprite = spriteSheet.sprites[(int)facing][frameIndex];
        return true;
    }

    /// <summary>
    /// "random" picks one of the service's sheet names; the current frame is shown from the new sheet.
    /// </summary>
    public bool SetSprite(string spriteSheetName)
    {
        ISpriteSheetService spriteSheetService = ServiceLocator.Get<ISpriteSheetService>();
        if (spriteSheetName == "random")
        {
            string[] names = spriteSheetService.GetAllSpriteNames();
            spriteSheetName = names[Random.Range(0, names.Length)];
        }

        SpriteSheetAsset asset = spriteSheetService.GetSpriteAsset(spriteSheetName);
        if (asset == null)
        {
            return false;
        }
        spriteSheet = asset;
        this.spriteSheetName = spriteSheetName;
        SetSprite(frameIndex);
        return true;
    }
}
