/*
 * Component storing an undo stack index and the last cursor draw position, both hidden in the
 * Inspector.
 */
using UnityEngine;
using BribeTro;

namespace BribeTro.PridaTia
{
    public class PridaTia_UndoHandler : MonoBehaviour
    {
        [HideInInspector]
        public int currentUndoStackIndex;

        [HideInInspector]
        public Vector3 lastCursorDrawPosition;
    }
}
