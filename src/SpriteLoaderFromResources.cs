/*
 * Loads sprite-sheet textures from the Resources "SpriteSheets" folder on each request, so
 * preloading has nothing to do and completes at once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

public class SpriteLoaderFromResources : ISpriteLoader
{
  [SerializeField]
  private string defaultSpriteSheetName = "default";

  public override async Task PreloadSpriteTextures(List<string> spriteSheetFiles)
  {
    await Task.CompletedTask;
  }

  public override Texture2D GetSpriteTexture(string name)
  {
    Texture2D texture = Resources.Load<Texture2D>($"SpriteSheets/{name}");
    // A missing sheet falls back to the default sheet; null is returned if the default is missing
    // too, or was itself the name asked for.
    if (texture == null)
    {
      Debug.LogWarning($"SpriteSheet {name} not found in Resources. Using default.");
      if (name != defaultSpriteSheetName)
      {
        texture = Resources.Load<Texture2D>($"SpriteSheets/{defaultSpriteSheetName}");
        if (texture == null)
        {
          Debug.LogError($"Default SpriteSheet {defaultSpriteSheetName} not found in Resources.");
        }
      }
    }
    return texture;
  }

  public override string[] GetSpriteSheetNames()
  {
    // Loads every Texture2D under SpriteSheets just to read the names.
    return Resources.LoadAll("SpriteSheets", typeof(Texture2D)).Select(obj => obj.name).ToArray();
  }
}
