using UnityEngine;

namespace BribeTro.PridaTia
{
    /// <summary>
    /// The scene component that owns a tilemap and the palette its tiles come from. On Awake it
    /// loads the map saved in its hidden holder objects, or resets a new map on this transform.
    /// </summary>
    public class PridaTia_Master : MonoBehaviour
    {
        public PridaTia_Tilemap thisTilemap = new PridaTia_Tilemap();
        public PridaTia_TilesetPalette_ScriptableObject tilesetPalette;

        private void Awake()
        {
            if (thisTilemap.isInitialized)
            {
                thisTilemap.LoadTilemap();
            }
            else
            {
                thisTilemap.ResetTilemap(transform, this);
            }
        }
    } // class
} // namespace
