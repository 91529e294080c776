/*
 * Tileset asset holding a serialized list of tile definitions, a cached list of tile indices, an
 * editor tint color and a stored version string. Three static GUI colors are shared by every
 * tileset. Unity does not serialize static fields, so those colors are not saved with any asset.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BribeTro.PridaTia
{
    [CreateAssetMenu(fileName = "New Tileset", menuName = "PridaTia/Tileset/New Tileset")]
    public class PridaTia_Tileset_ScriptableObject : ScriptableObject
    {
        /// <summary>
        /// Pair of serialized flags, with a constructor that sets both.
        /// </summary>
        [System.Serializable]
        public struct CustomAttributeStruct
        {
            [SerializeField]
            public bool customAttributeA;
            [SerializeField]
            public bool customAttributeB;

            public CustomAttributeStruct(bool newAttributeA, bool newAttributeB)
            {
                customAttributeA = newAttributeA;
                customAttributeB = newAttributeB;
            }

        } // struct

        [SerializeField]
        public string VERSIONCONTROL_LASTUSEDVERSION = "0.7.1";

        public static Color guiCollider_Color = new Color(0.75f, 1, 0.75f, 1);
        public static Color guiMesh_Color = new Color(0.65f, 0.95f, 1, 1);
        public static Color guiOcclusion_Color = new Color(1f, 0.6f, 1f, 1);

        /// <summary>
        /// Per-asset editor tint, white by default.
        /// </summary>
        public Color editorColor = Color.white;

        /// <summary> The list of tiles that this tileset contains </summary>
        [SerializeField]
        public List<PridaTia_TileDefinition> tiles = new List<PridaTia_TileDefinition>(1);

        /// <summary> Cached index list of tiles </summary>
        [SerializeField]
        public List<int> tileIndexList = new List<int>();
    } // class
} // namespace
