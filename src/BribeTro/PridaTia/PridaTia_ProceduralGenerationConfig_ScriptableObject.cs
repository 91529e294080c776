/*
 * Stores an ordered array of randomizer gates, each deciding whether a position passes a percent
 * roll or a 3D noise threshold. DoesPass holds the only logic. Disabled or None gates always pass.
 * Percent gates roll Unity's Random, and noise gates sample RNGGods.GetPerlinNoise3D at a scaled,
 * offset position. Each constructor sets every field and enables the gate, while gates loaded from
 * an asset keep their stored field values.
 */
using UnityEngine;

namespace BribeTro.PridaTia
{
    [CreateAssetMenu(fileName = "New ProcGen Config (currenty unusable)", menuName = "PridaTia/Procedural/ProcGen Config (currently unusable)")]
    public class PridaTia_ProceduralGenerationConfig_ScriptableObject : ScriptableObject
    {
        [System.Serializable]
        public struct RandomizerGate
        {
            public enum RandomType
            {
                None,
                PercentChance,
                Noise,
            };

            public enum NoiseType
            {
                Perlin,
            };

            public bool isEnabled;
            public RandomType type;
            public int percentChance;
            public NoiseType noiseType;
            public Vector3 noiseScale;
            public Vector3 noiseOffset;
            public float noiseThreshold;

            public RandomizerGate(RandomType newRandomType, int newPercentChance, NoiseType newNoiseType, 
                float newNoiseThreshold, Vector3 newNoiseScale, Vector3 newNoiseOffset)
            {
                this.percentChance = newPercentChance;
                this.noiseType = newNoiseType;
                this.noiseScale = newNoiseScale;
                this.noiseOffset = newNoiseOffset;
                this.noiseThreshold = newNoiseThreshold;
                this.type = newRandomType;
                this.isEnabled = true;
            }

            /// <summary>
            /// Builds a percent-only gate. The noise fields are zeroed, and DoesPass never reads
            /// them for PercentChance gates.
            /// </summary>
            public RandomizerGate(int newPercentChance)
            {
                this.percentChance = newPercentChance;
                this.noiseType = NoiseType.Perlin;
                this.noiseScale = Vector3.zero;
                this.noiseOffset = Vector3.zero;
                this.noiseThreshold = 0;
                this.type = RandomType.PercentChance;
                this.isEnabled = true;

            }

            /// <summary>
            /// Builds a noise-only gate. percentChance is set to 100, but DoesPass ignores it for
            /// Noise gates.
            /// </summary>
            public RandomizerGate(NoiseType newNoiseType, float newNoiseThreshold, Vector3 newNoiseScale, Vector3 newNoiseOffset)
            {
                this.percentChance = 100;
                this.noiseType = newNoiseType;
                this.noiseScale = newNoiseScale;
                this.noiseOffset = newNoiseOffset;
                this.noiseThreshold = newNoiseThreshold;
                this.type = RandomType.Noise;
                isEnabled = true;
            }

            /// <summary>
            /// Only Noise gates read the position. Percent gates ignore it and draw a fresh random
            /// value on each call, so repeated calls at one position can give different results.
            /// </summary>
            public bool DoesPass(Vector3 perlinPosition)
            {
                if (this.type == RandomType.None || !isEnabled)
                    return true;

                if (this.type == RandomType.PercentChance)
                {
                    // Random.value lies in [0, 1], so a chance of 100 always passes, 50 passes
                    // about half the time, and any negative value never passes.
                    return Random.value * 100 <= this.percentChance;
                }
                else if (this.type == RandomType.Noise)
                {
                    // The scale is multiplied by 0.1 first. With a scale of (1,1,1), position (10,
                    // 0, 20) becomes (1, 0, 2) before the offset is added.
                    perlinPosition = Vector3.Scale(perlinPosition, this.noiseScale * 0.1f) + this.noiseOffset;
                    // The threshold is remapped from 0..1 to -1..1. A threshold of 0.75 passes
                    // samples at or below 0.5, and 0.5 passes samples at or below 0.
                    return RNGGods.GetPerlinNoise3D(perlinPosition.x, perlinPosition.y, perlinPosition.z) <= ((this.noiseThreshold * 2) - 1);
                }

                // Reached only for a type value outside the declared enum, and that case fails the
                // gate.
                return false;
            }
        };

        public RandomizerGate[] randomizerGates = new RandomizerGate[0];
    } // class
} // namespace
