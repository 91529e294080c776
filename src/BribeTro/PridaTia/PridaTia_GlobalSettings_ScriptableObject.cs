/*
 * Empty ScriptableObject type with no fields and no asset menu entry.
 */
using UnityEngine;

namespace BribeTro.PridaTia
{
    public class PridaTia_GlobalSettings_ScriptableObject : ScriptableObject
    {

    } // class
} // namespace
