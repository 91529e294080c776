/*
 * Unity component that keeps one chunk in a field the editor saves, which callers set, read or
 * clear.
 */
using Unity.Burst.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering.VirtualTexturing;

namespace BribeTro.PridaTia
{
    public class PridaTia_ChunkSavedDataHolder : MonoBehaviour
    {

        /// <summary>
        /// SerializeReference saves the chunk as a managed reference, which keeps its actual
        /// runtime type and allows null.
        /// </summary>
        [SerializeReference]
        public PridaTia_TilemapChunk serializableChunk;
        public void ClearData()
        {
            serializableChunk = null;
        }
        public void SetData(PridaTia_TilemapChunk theChunk)
        {
            serializableChunk = theChunk;
        }
        public PridaTia_TilemapChunk GetData()
        {
            return serializableChunk;   
        }
    }
}
