/*
 * Empty base component for role behaviours such as AiPatrol.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.AI;

public class AiBaseRole : MonoBehaviour
{
    
}
