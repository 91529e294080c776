/*
 * Groups tileset assets and keeps a square boolean matrix of which tileset pairs interact, stored
 * as a list of rows so Unity can serialize it. Row i, entry j answers
 * CheckTilesetsShouldInteract(i, j), and (i, j) and (j, i) are separate entries.
 * ResizeTilesetInteractionMatrix must run after the tilesets array changes length, because the
 * lookup indexes the matrix without range checks. Entries belong to an index, not to a tileset
 * asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BribeTro.PridaTia
{
    [CreateAssetMenu(fileName = "New Tileset Palette", menuName = "PridaTia/Tileset/New Tileset Palette")]
    public class PridaTia_TilesetPalette_ScriptableObject : ScriptableObject
    {
        public PridaTia_Tileset_ScriptableObject[] tilesets = new PridaTia_Tileset_ScriptableObject[0];

        [System.Serializable]
        public struct SerializableBoolList
        {
            public List<bool> list;

            /// <summary>
            /// New rows start with every entry set to true, so pairs interact until an entry is
            /// turned off.
            /// </summary>
            public SerializableBoolList(int count)
            {
                this.list = new List<bool>();
                for (int i = 0; i < count; i++)
                {
                    this.list.Add(true);
                }
            }

            /// <summary>
            /// Grows by appending true entries or shrinks by removing entries from the end. An
            /// equal count leaves the list unchanged.
            /// </summary>
            public void TryResizeList(int newCount)
            {
                int difference = newCount - this.list.Count;
                if (difference > 0)
                {
                    for (int i = 0; i < difference; i++)
                        this.list.Add(true);
                }
                else
                if (difference < 0)
                {
                    difference = Mathf.Abs(difference);
                    for (int i = 0; i < difference; i++)
                    {
                        this.list.RemoveAt(this.list.Count - 1);
                    }
                }
            }
        }
        [SerializeField]
        public  List<SerializableBoolList> serializableTilesetInteractionMatrix = new List<SerializableBoolList>();

        /// <summary>
        /// Returns null instead of throwing when either index is out of range for the palette or
        /// for the chosen tileset.
        /// </summary>
        public PridaTia_TileDefinition TryGetTileDefinition(int tilesetIndex, int tileIndex)
        {
            if ((tilesetIndex >= 0 && tilesetIndex < this.tilesets.Length) &&
                (tileIndex >= 0 && tileIndex < this.tilesets[tilesetIndex].tiles.Count))
            {
                return this.tilesets[tilesetIndex].tiles[tileIndex];
            }

            return null;
        }

        public void ResizeTilesetInteractionMatrix()
        {
            // Going from 2 to 3 tilesets adds one new row of 3 true entries here. The loop below
            // then extends the two older rows to length 3.
            int difference = tilesets.Length - serializableTilesetInteractionMatrix.Count;
            if (difference > 0)
            {
                for (int i = 0; i < difference; i++)
                {
                    SerializableBoolList newList = new SerializableBoolList(tilesets.Length);
                    this.serializableTilesetInteractionMatrix.Add(newList);
                }
            }
            else
            if (difference < 0)
            {
                difference = Mathf.Abs(difference);
                for (int i = 0; i < difference; i++)
                {
                    this.serializableTilesetInteractionMatrix.RemoveAt(this.serializableTilesetInteractionMatrix.Count - 1);
                }
            }

            // Rows are structs, but calling TryResizeList on the indexed copy still changes the
            // stored row, because the copy shares the same List<bool> reference.
            for (int i = 0; i < serializableTilesetInteractionMatrix.Count; i++)
            {
                if (serializableTilesetInteractionMatrix[i].list.Count != tilesets.Length)
                {
                    serializableTilesetInteractionMatrix[i].TryResizeList(tilesets.Length);
                }
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException if either index falls outside the matrix, for example
        /// when the matrix has not been resized after tilesets changed.
        /// </summary>
        public bool CheckTilesetsShouldInteract(int indexA, int indexB)
        {
            return this.serializableTilesetInteractionMatrix[indexA].list[indexB];
        }
    } // class
} // namespace
