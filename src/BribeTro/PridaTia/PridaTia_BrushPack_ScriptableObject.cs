/*
 * Asset that groups brush assets in an array. GetBrush indexes it directly, so an index outside
 * 0..Length-1 throws IndexOutOfRangeException.
 */
using UnityEngine;

namespace BribeTro.PridaTia
{
    [CreateAssetMenu(fileName = "New Brush Pack", menuName = "PridaTia/Brush/New Brush Pack")]
    public class PridaTia_BrushPack_ScriptableObject : ScriptableObject
    {
        public PridaTia_Brush_ScriptableObject[] brushes = new PridaTia_Brush_ScriptableObject[0];

        public PridaTia_Brush_ScriptableObject GetBrush(int index)
        {
            return brushes[index];
        }
    } // class
} // namespace
