/*
 * Cuts sprite sheet textures into a grid of square sprites and caches each result by name.
 * GetSpriteAsset first checks the cache. On a miss it asks the sprite loader for a texture, slices
 * it into four rows and stores the asset, so each sheet is sliced once per service instance. The
 * loader is resolved from the ServiceLocator in the constructor, so it must be registered before
 * this service is created.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteSheetService : ISpriteSheetService, IGameService
{
    private ISpriteLoader spriteLoader;
    protected Dictionary<string, SpriteSheetAsset> SpriteSheetCache = new Dictionary<string, SpriteSheetAsset>();

    private const int DEFAULT_ROWS = 4;

    public SpriteSheetService()
    {
        spriteLoader = ServiceLocator.Get<ISpriteLoader>();
    }

    protected Sprite[][] CreateSpriteArray(Texture2D texture)
    {
        // Each frame is square, one quarter of the texture height on a side. A 240x192 texture
        // gives 48-pixel frames and 240 / 48 = 5 columns. Leftover width is ignored.
        int width = texture.height / DEFAULT_ROWS;
        int height = width;

        // Check that height is evenly divisible by the rows
        if (texture.height % DEFAULT_ROWS != 0)
        {
            // Slicing still proceeds, and any leftover pixel rows at the bottom go unused.
            Debug.LogWarning($"Texture {texture.name} height ({texture.height}) is not evenly divisible by rows ({DEFAULT_ROWS}).");
        }

        int rows = DEFAULT_ROWS;
        int sheetsPerRow = texture.width / width;

        
        Sprite[][] spriteSheet = new Sprite[rows][];

        const float MIN_VERT_PIXELS = 48f;
        const float MAX_VERT_PIXELS = 64f;
        const float MIN_PIVOT_Y_NORMALIZED = 0.12f;
        const float MAX_PIVOT_Y_NORMALIZED = 0.22f;

        for (int row = 0; row < rows; row++)
        {
            spriteSheet[row] = new Sprite[sheetsPerRow];
            for (int col = 0; col < sheetsPerRow; col++)
            {
                // Pivot height grows with frame size: 48-pixel frames get 0.12, 56-pixel frames
                // 0.17 and 64-pixel frames 0.22. Lerp clamps, so smaller or larger frames get the
                // end values. The value does not depend on row or column.
                float t = Mathf.Lerp(MIN_PIVOT_Y_NORMALIZED, MAX_PIVOT_Y_NORMALIZED, (width - MIN_VERT_PIXELS) / (MAX_VERT_PIXELS - MIN_VERT_PIXELS));
                // Unity rects start at the bottom-left, so row 0 is the top strip. With a height
                // of 192 and a frame size of 48, row 0 starts at y = 144.
                Rect spriteRect = new Rect(
                    col * width,
                    (texture.height - (row + 1) * height),
                    width,
                    height
                );

                // 18 is the pixels-per-unit, so a 48-pixel frame spans about 2.67 world units.
                spriteSheet[row][col] = Sprite.Create(texture, spriteRect, new Vector2(0.5f, t), 18);
                spriteSheet[row][col].texture.filterMode = FilterMode.Point;
            }
        }

        return spriteSheet;
    }

    public virtual SpriteSheetAsset GetSpriteAsset(string name)
    {
        if (SpriteSheetCache.TryGetValue(name, out SpriteSheetAsset cachedAsset))
        {
            return cachedAsset;
        }

        // A missing texture is logged and returns null without being cached, so later calls try
        // again.
        Texture2D texture = spriteLoader.GetSpriteTexture(name);

        if (texture == null)
        {
            Debug.LogError("SpriteSheet " + name + " not found by SpriteLoader");
            return null;
        }

        texture.filterMode = FilterMode.Point;

        Sprite[][] spriteFrames = CreateSpriteArray(texture);



        // The column count is taken from the first row, since every row has the same length.
        SpriteSheetAsset asset = new SpriteSheetAsset(name, texture, spriteFrames, DEFAULT_ROWS, spriteFrames[0].Length
        );

        SpriteSheetCache[name] = asset;
        return asset;
    }

    public string[] GetAllSpriteNames()
    {
        return spriteLoader.GetSpriteSheetNames();
    }
}
