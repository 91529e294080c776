/*
 * Asset holding a single brush texture, created from the PridaTia Brush menu.
 */
using UnityEngine;

namespace BribeTro.PridaTia
{
    [CreateAssetMenu(fileName = "New Custom Brush", menuName = "PridaTia/Brush/New Brush")]
    public class PridaTia_Brush_ScriptableObject : ScriptableObject
    {
        public Texture2D texture;
    } // class
} // namespace
