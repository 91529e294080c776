/*
 * Abstract game service for sprite-sheet textures: preload a list of names, fetch one texture, or
 * list all sheet names.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public abstract class ISpriteLoader : IGameService
{
  protected const int DEFAULT_ROWS = 4;
  protected const int DEFAULT_COLS = 4;

  public abstract Task PreloadSpriteTextures(List<string> names);
  public abstract Texture2D GetSpriteTexture(string name);
  public abstract string[] GetSpriteSheetNames();
}
