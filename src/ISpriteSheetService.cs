/*
 * ISpriteSheetService looks up a SpriteSheetAsset by name and returns sprite names as a string
 * array.
 */
using UnityEngine;

public interface ISpriteSheetService : IGameService
{
	SpriteSheetAsset GetSpriteAsset(string spriteName);
	string[] GetAllSpriteNames();
}
