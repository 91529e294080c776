/*
 * Describes one kind of grid tile and the rule machinery that decides how it appears among its 27
 * surrounding cells. A PridaTia_TileDefinition owns a list of TileRuleConfig. Each config tests
 * its CompoundRules against a neighbor array that TileRelation builds, optionally re-indexed for
 * 90, 180 and 270 degree turns, and reports the turn that matched. Each config also carries
 * CompoundRuleActionBlock variations: their conditions gate them, and their actions supply meshes,
 * a prefab, a collider, a tile layer, occlusion flags and random offset, rotation and scale. An
 * action block scans its actions once in SetCachedValues, and its getters read that cached result,
 * so the scan must be redone after any edit to the actions. Every level offers CopySelf for
 * duplication, and RuleTileLayer masks are compared through DoesTileLayerShareFlag.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BribeTro.PridaTia
{
    /// <summary>
    /// Serializable tile-kind record. A new instance takes the values set in the parameterless
    /// constructor below, and fields that constructor skips keep their language defaults.
    /// </summary>
    [System.Serializable]
    public class PridaTia_TileDefinition
    {
        /// <summary>
        /// The constructor never sets this, so a new definition starts at the enum's zero member,
        /// TileType.All.
        /// </summary>
        public TileType tileDefinitionType;

        /// <summary>
        /// Starts as Any in the constructor, which is every one of the 32 bits set.
        /// </summary>
        public RuleTileLayer tilePlacementMask;

        [SerializeField] public string name;
        public Color editorColor;

        /// <summary>
        /// A struct, so assignment copies its fields. Its meshes list is still a reference, and
        /// even TileMeshConfig.CopySelf hands that same list to the copy.
        /// </summary>
        [SerializeField] public TileMeshConfig meshConfig;

        [SerializeField] public bool smoothMeshSeams;

        /// <summary>
        /// Defaults to 80 in the constructor. smoothMeshSeams defaults to true.
        /// </summary>
        [SerializeField] public int meshSmoothingAngle;
        [SerializeField] public Material material;

        public bool scaleMesh_XAxis;

        public bool scaleMesh_YAxis;

        public bool scaleMesh_ZAxis;
        /// <summary>
        /// Defaults to Vector3.one. All three per-axis scale flags above default to true.
        /// </summary>
        public Vector3 customMeshScale;

        [SerializeField] public int layer;

        /// <summary>
        /// The constructor never sets this, so it starts as RuleTileLayer.None (0).
        /// </summary>
        [SerializeField] public RuleTileLayer canIntersectTheseTileLayers;

        [SerializeField] public bool allowDiagonalIntersection;

        public bool isDiggable;

        /// <summary>
        /// Defaults to 1, while isDiggable keeps its default of false.
        /// </summary>
        public int requiredDigStrength;

        /// <summary>
        /// A new definition starts with one preset named "Default Layers" whose mask is Any.
        /// </summary>
        [SerializeField] public List<RuleTileLayerPresetStruct> tileLayerPresets;

        /// <summary>
        /// CopySelf deep-copies this list one TileRuleConfig.CopySelf at a time, so edits to a
        /// copy's rules do not reach the source's rule objects.
        /// </summary>
        [SerializeField] public List<TileRuleConfig> rules;

        /// <summary>
        /// Plain integers that CopySelf copies element by element into a fresh list.
        /// </summary>
        [SerializeField] public List<int> ruleIndexList;

        /// <summary>
        /// DoConditionsPass reads customAttributeA and customAttributeB from the placed tile. The
        /// two name fields below start as fixed default text.
        /// </summary>
        [SerializeField] public bool useCustomAttributes;

        [SerializeField] public string customAttributeName_A;

        [SerializeField] public string customAttributeName_B;

        /// <summary>
        /// Builds a separate definition. Value fields and Unity object references such as material
        /// are assigned directly, and the three lists are rebuilt. The rules and ruleIndexList
        /// loops add into the empty lists that the new object's constructor already created, so
        /// this relies on that constructor having run. Those two lists and tileLayerPresets must be
        /// non-null on this instance, or the loops throw.
        /// </summary>
        public PridaTia_TileDefinition CopySelf()
        {
            PridaTia_TileDefinition grid_TileDefinition = new PridaTia_TileDefinition();

            grid_TileDefinition.editorColor = editorColor;
            grid_TileDefinition.tileDefinitionType = tileDefinitionType;
            grid_TileDefinition.tilePlacementMask = tilePlacementMask;
            grid_TileDefinition.name = name;
            // Goes through TileMeshConfig.CopySelf. Its meshes list is still the source's list
            // object, so adding or removing meshes on one definition shows in the other.
            grid_TileDefinition.meshConfig = meshConfig.CopySelf();
            grid_TileDefinition.smoothMeshSeams = smoothMeshSeams;

            grid_TileDefinition.meshSmoothingAngle = meshSmoothingAngle;
            grid_TileDefinition.material = material;
            grid_TileDefinition.scaleMesh_XAxis = scaleMesh_XAxis;
            grid_TileDefinition.scaleMesh_YAxis = scaleMesh_YAxis;
            grid_TileDefinition.scaleMesh_ZAxis = scaleMesh_ZAxis;
            grid_TileDefinition.customMeshScale = customMeshScale;
            grid_TileDefinition.layer = layer;

            grid_TileDefinition.canIntersectTheseTileLayers = canIntersectTheseTileLayers;
            grid_TileDefinition.allowDiagonalIntersection = allowDiagonalIntersection;
            grid_TileDefinition.isDiggable = isDiggable;
            grid_TileDefinition.requiredDigStrength = requiredDigStrength;

            // Replaces the constructor's list so the copy holds exactly the source's presets and
            // not an extra "Default Layers" entry. The presets are structs, so each Add stores a
            // value copy.
            grid_TileDefinition.tileLayerPresets = new List<RuleTileLayerPresetStruct>();
            for (int p = 0; p < this.tileLayerPresets.Count; p++)
            {
                grid_TileDefinition.tileLayerPresets.Add(this.tileLayerPresets[p]);
            }

            // Each rule is copied through TileRuleConfig.CopySelf, which rebuilds its compound
            // rules and variations rather than sharing them.
            for (int r = 0; r < this.rules.Count; r++)
            {
                grid_TileDefinition.rules.Add(rules[r].CopySelf());
            }

            for (int i = 0; i < ruleIndexList.Count; i++)
            {
                grid_TileDefinition.ruleIndexList.Add(ruleIndexList[i]);
            }

            grid_TileDefinition.useCustomAttributes = useCustomAttributes;
            grid_TileDefinition.customAttributeName_A = customAttributeName_A;
            grid_TileDefinition.customAttributeName_B = customAttributeName_B;
            return grid_TileDefinition;
        }

        /// <summary>
        /// Sets the editor-facing defaults. Fields not named here keep language defaults:
        /// tileDefinitionType is All, material null, layer 0, canIntersectTheseTileLayers None,
        /// allowDiagonalIntersection false, isDiggable false and useCustomAttributes false.
        /// </summary>
        public PridaTia_TileDefinition()
        {
            this.tilePlacementMask = RuleTileLayer.Any;

            this.name = "New Tile";
            this.editorColor = Color.white;
            // Both arguments are true, so the default mesh settings allow this tile to be occluded
            // and to occlude others. Its meshes list starts with one null slot.
            this.meshConfig = new TileMeshConfig(true, true);
            this.smoothMeshSeams = true;
            this.meshSmoothingAngle = 80;
            this.scaleMesh_XAxis = true;
            this.scaleMesh_YAxis = true;
            this.scaleMesh_ZAxis = true;
            this.customMeshScale = Vector3.one;
            this.requiredDigStrength = 1;
            this.tileLayerPresets = new List<RuleTileLayerPresetStruct>()
            {
                new RuleTileLayerPresetStruct("Default Layers"),
            };
            this.rules = new List<TileRuleConfig>();
            this.ruleIndexList = new List<int>();
            this.customAttributeName_A = "Custom Tile Attribute 1";
            this.customAttributeName_B = "Custom Tile Attribute 2";
        }

        /// <summary>
        /// Returns every declared value of enum T as a typed array. T must be an enum type, or
        /// Enum.GetValues throws ArgumentException. Values come back sorted by their unsigned
        /// magnitude, so for RuleTileLayer None comes first and Any, with all bits set, comes last.
        /// </summary>
        public static T[] GetEnumValues<T>()
        {
            return System.Enum.GetValues(typeof(T)).Cast<T>().ToArray<T>();
        }

        /// <summary>
        /// Built once when the type initializes and reused by every DoesTileLayerShareFlag call, so
        /// the enum is not reflected on each comparison. It includes None and Any, which the loop
        /// skips.
        /// </summary>
        private static readonly RuleTileLayer[] allTileLayers = GetEnumValues<RuleTileLayer>();

        /// <summary>
        /// Reports whether two layer masks have at least one named layer bit in common. None on
        /// either side gives false. Example: (Ground_1 | Water) = 5 against Water = 4 returns true
        /// at Water; Any against Ground_2 returns true at Ground_2; Ground_1 against Ground_2 finds
        /// no common bit and returns false.
        /// </summary>
        public static bool DoesTileLayerShareFlag(RuleTileLayer layers1, RuleTileLayer layers2)
        {
            if (layers1 == RuleTileLayer.None || layers2 == RuleTileLayer.None)
            {
                return false;
            }

            bool valuesAreEqual = (layers1 & RuleTileLayer.Any) != 0 && (layers2 & RuleTileLayer.Any) == 0
                                || (layers2 & RuleTileLayer.Any) != 0 && (layers1 & RuleTileLayer.Any) == 0;

            if (!valuesAreEqual)
            {
                // Walks the cached enum values in ascending order and stops at the first
                // single-bit layer set in both masks. Only bits 0 through 30 have named members,
                // so bit 31, which only Any carries, never counts as shared by itself.
                for (int i = 0; i < allTileLayers.Length; i++)
                {
                    RuleTileLayer currentLayer = allTileLayers[i];
                    // None has no bits to test. Testing Any would match any two non-empty masks,
                    // making every pair report a shared flag.
                    if (currentLayer != RuleTileLayer.None && currentLayer != RuleTileLayer.Any)
                    {
                        if ((layers1 & currentLayer) != 0 && (layers2 & currentLayer) != 0)
                        {
                            valuesAreEqual = true;
                            break;
                        }
                    }
                }
            }

            return valuesAreEqual;
        }

        /// <summary>
        /// Per-definition mesh, offset, rotation, collider and occlusion settings. The two-bool
        /// constructor fills every field. A plain `new TileMeshConfig()` leaves meshes null and
        /// colliderScale zero.
        /// </summary>
        [System.Serializable]
        public struct TileMeshConfig
        {
            [SerializeField] public Mesh mesh;
            [SerializeField] public List<Mesh> meshes;
            [SerializeField] public TileRuleConfig.CompoundRuleActionBlock.RuleAction.ListSelectionType meshSelectionType;
            [Tooltip("This offsets the mesh from the center of the tile relative to the rotation of the mesh. This is scaled by Cell Size.")] [SerializeField] public Vector3 meshOffset;
            [Tooltip("This adds additional rotation to the mesh AFTER the rules are evaluated and offset is applied.")] [SerializeField] public Vector3 additionalMeshRotation;
            /// <summary>
            /// Each override flag pairs with the value fields after it: tileLayer, the two
            /// occlusion booleans, and the collider fields. The constructor leaves all three
            /// overrides false.
            /// </summary>
            [SerializeField] public bool overrideRuleTileLayer;
            [SerializeField] public RuleTileLayer tileLayer;
            [SerializeField] public bool overrideOcclusionSettings;
            [SerializeField] public bool canBeOccluded;
            [SerializeField] public bool canOccludeOtherTiles;

            [SerializeField] public bool overrideCollider;
            [SerializeField] public ColliderMode colliderMode;
            [SerializeField] public Mesh customColliderMesh;
            [SerializeField] public Vector3 colliderScale;

            /// <summary>
            /// Starts with no mesh, zero offset and rotation, no override, a Primitive collider at
            /// unit scale, and the two occlusion flags taken from the arguments.
            /// </summary>
            public TileMeshConfig(bool newCanBeOccluded, bool newCanOcclude)
            {
                mesh = null;
                // One null slot rather than an empty list, so index 0 exists for code that reads
                // the first entry.
                this.meshes = new List<Mesh>(1) { null };
                meshSelectionType = TileRuleConfig.CompoundRuleActionBlock.RuleAction.ListSelectionType.Single;
                meshOffset = Vector3.zero;
                additionalMeshRotation = Vector3.zero;
                customColliderMesh = null;
                tileLayer = RuleTileLayer.None;
                overrideOcclusionSettings = false;
                overrideCollider = false;
                overrideRuleTileLayer = false;
                canBeOccluded = newCanBeOccluded;
                canOccludeOtherTiles = newCanOcclude;
                // Primitive here, whereas RuleAction and the action block cache start their
                // collider modes at None.
                colliderMode = ColliderMode.Primitive;
                colliderScale = Vector3.one;
            }

            /// <summary>
            /// Field-by-field copy built in an object initializer. Mesh assets and the meshes list
            /// are shared by reference with the source, and only the value-type fields are
            /// independent.
            /// </summary>
            public TileMeshConfig CopySelf()
            {
                return new TileMeshConfig()
                {
                    mesh = mesh,
                    meshes = meshes,
                    meshSelectionType = meshSelectionType,
                    meshOffset = meshOffset,
                    additionalMeshRotation = additionalMeshRotation,
                    overrideRuleTileLayer = overrideRuleTileLayer,
                    tileLayer = tileLayer,
                    overrideOcclusionSettings = overrideOcclusionSettings,
                    canBeOccluded = canBeOccluded,
                    canOccludeOtherTiles = canOccludeOtherTiles,
                    overrideCollider = overrideCollider,
                    colliderMode = colliderMode,
                    customColliderMesh = customColliderMesh,
                    colliderScale = colliderScale,
                };
            }
        }

        /// <summary>
        /// A named layer mask. Its constructor sets the mask to Any, so a preset created by name
        /// covers every layer until it is edited.
        /// </summary>
        [System.Serializable]
        public struct RuleTileLayerPresetStruct
        {
            public RuleTileLayer tileLayer;
            public string name;

            public RuleTileLayerPresetStruct(string newName)
            {
                name = newName;
                tileLayer = RuleTileLayer.Any;
            }
        }

        /// <summary>
        /// One rule configuration. It holds compound neighbor rules that decide whether the
        /// configuration applies, and the tile variations it can produce when it does. The
        /// parameterless constructor gives one default of each.
        /// </summary>
        [System.Serializable]
        public class TileRuleConfig
        {
            [SerializeField] public string name;
            [SerializeField] public bool isEnabled;

            /// <summary>
            /// Each entry is an independent action block with its own conditions and cached
            /// results. Which entry a caller uses is decided outside this class.
            /// </summary>
            [SerializeField] public List<CompoundRuleActionBlock> tileVariations;

            /// <summary>
            /// When true, DoRelationRulesPass returns false at once for a tile flagged as an
            /// intersection, before any neighbor is examined.
            /// </summary>
            [SerializeField] public bool ignoreIfIntersecting;

            /// <summary>
            /// Compound rules are alternatives: DoRelationRulesPass succeeds on the first one whose
            /// relation rules all pass.
            /// </summary>
            [SerializeField] public List<CompoundRule> compoundRules;

            /// <summary>
            /// Read by DoRelationRulesPass. When true, every compound rule is tried against four
            /// rotated neighbor views. When false, only the view chosen by the tile's Y rotation is
            /// tried. CopySelf copies it as stored.
            /// </summary>
            [SerializeField] public bool anyRotationIsEnabledForAtLeastOneRule;

            /// <summary>
            /// Pairs gating conditions with an ordered action list. The fields below the two lists
            /// are a serialized cache of what the actions amount to. SetCachedValues rewrites that
            /// cache, and the getters return it.
            /// </summary>
            [System.Serializable]
            public class CompoundRuleActionBlock
            {
                public List<RuleCondition> conditions;

                public List<RuleAction> actions;

                /// <summary>
                /// The cached fields start here. Because they are serialized, they keep whatever
                /// the last SetCachedValues, reset or constructor left, even if the actions change
                /// afterward.
                /// </summary>
                [SerializeField] public bool hasAvailableMesh;

                [SerializeField] public RuleAction.ListSelectionType meshSelectionType;

                [SerializeField] public Mesh[] usedMeshes;

                [SerializeField] public bool hasPrefab;

                [SerializeField] public GameObject usedPrefab;

                [SerializeField] public bool hasTileLayer;
                [SerializeField] public RuleTileLayer usedTileLayer;

                [SerializeField] public bool hasCollider;
                [SerializeField] public ColliderMode usedColliderMode;

                [SerializeField] public bool hasColliderMesh;
                [SerializeField] public Mesh usedCustomColliderMesh;
                [SerializeField] public Vector3 usedColliderScale;

                [SerializeField] public bool hasOcclusionSetting;
                [SerializeField] public bool usedCanBeOccluded;
                [SerializeField] public bool usedCanOccludeOtherTiles;

                [SerializeField] public bool hasMeshOffset;
                [SerializeField] public bool shouldOverwriteMeshOffset;

                [SerializeField] public bool hasMeshRotation;

                [SerializeField] public bool hasMeshScale;
                [SerializeField] public bool shouldOverwriteMeshScale;

                /// <summary>
                /// Indices into actions for the action that supplies rotation, offset or scale, or
                /// -1 when there is none. CalculateVector3Value indexes actions with them, so they
                /// are valid only while the action list matches the last scan.
                /// </summary>
                [SerializeField] public int indexOfRotationSettings;
                [SerializeField] public int indexOfOffsetSettings;
                [SerializeField] public int indexOfScaleSettings;

                /// <summary>
                /// True when the scan met a Stop action. Actions after that Stop were not applied
                /// to the cache.
                /// </summary>
                [SerializeField] public bool hasStopState;

                /// <summary>
                /// One gating test for an action block. Its fields are plain values, so CopySelf is
                /// a straight copy.
                /// </summary>
                [System.Serializable]
                public struct RuleCondition
                {
                    public enum ConditionType
                    {
                        AttributeA,
                        AttributeB,
                        PercentChance,
                    }

                    /// <summary>
                    /// Inverts the AttributeA and AttributeB checks only. DoConditionsPass ignores
                    /// it for PercentChance.
                    /// </summary>
                    public bool not;

                    public ConditionType conditionType;

                    /// <summary>
                    /// Read only when conditionType is PercentChance. It is passed unchanged to the
                    /// random roll.
                    /// </summary>
                    public int percentChance;

                    public RuleCondition CopySelf()
                    {
                        return new RuleCondition()
                        {
                            not = not,
                            conditionType = conditionType,
                            percentChance = percentChance,
                        };
                    }
                }

                /// <summary>
                /// One effect in an action list. A single struct carries value fields for every
                /// action type, and SetCachedValues reads only those that belong to actionType.
                /// </summary>
                [System.Serializable]

                public struct RuleAction
                {
                    /// <summary>
                    /// The numbers are explicit and not in declaration order. Unity stores enum
                    /// fields by number, so renumbering a member would relabel every saved action
                    /// that uses it.
                    /// </summary>
                    public enum ActionType
                    {
                        SetMesh = 0,
                        SetPrefab = 8,
                        SetCollider = 1,
                        SetTileLayer = 2,
                        SetOcclusion = 3,
                        AddOffset = 4, //Additionally. Which means this is added to the existing offset
                        AddRotation = 5, //Additionally. Which means this is added to the existing rotation
                        AddScale = 9,
                        SetOffset = 6, //Overwrites the existing offset from the configuration
                        SetScale = 10,
                        Stop = 7,
                    }

                    public ActionType actionType;

                    /// <summary>
                    /// SetCachedValues handles Single separately and treats Random and UseAll the
                    /// same way, copying every list entry.
                    /// </summary>
                    public enum ListSelectionType
                    {
                        Single,
                        Random,
                        UseAll,
                    }

                    /// <summary>
                    /// SetCachedValues never reads this. SetMesh takes its meshes from
                    /// value_ObjectSelectionList.
                    /// </summary>
                    public Mesh value_Mesh;
                    /// <summary>
                    /// For SetMesh, every entry must be a Mesh or null when the selection type is
                    /// not Single, because the cached copy casts each one. In Single mode only
                    /// index 0 is read.
                    /// </summary>
                    public List<UnityEngine.Object> value_ObjectSelectionList;
                    public ListSelectionType value_ObjectSelectionType;

                    public GameObject value_Prefab;

                    public RuleTileLayer value_TileLayer;

                    public ColliderMode value_ColliderMode;
                    public Mesh value_CustomColliderMesh;
                    public Vector3 value_ColliderScale;

                    public bool value_CanBeOccluded;
                    public bool value_CanOccludeOtherTiles;

                    /// <summary>
                    /// Chooses how CalculateVector3Value turns this action into a vector: per-axis
                    /// random ranges, or one random pick from value_Vector3List.
                    /// </summary>
                    public enum Vector3SettingType
                    {
                        Range,
                        List,
                    }

                    public Vector3SettingType value_Vector3SettingType;

                    /// <summary>
                    /// Must hold at least one vector when the setting type is List. Picking from an
                    /// empty list throws.
                    /// </summary>
                    public List<Vector3> value_Vector3List;

                    /// <summary>
                    /// Each Vector2 is a per-axis range, x the minimum and y the maximum. Example:
                    /// RandomizationY of (0, 2) yields a Y component anywhere from 0 to 2.
                    /// </summary>
                    public Vector2 value_RandomizationX;
                    public Vector2 value_RandomizationY;
                    public Vector2 value_RandomizationZ;

                    /// <summary>
                    /// Copies every field. value_Vector3List gets a new list, but
                    /// value_ObjectSelectionList is assigned, so both actions then share one
                    /// selection list. value_Vector3List must be non-null, so a default(RuleAction)
                    /// throws here while one built by the bool constructor does not.
                    /// </summary>
                    public RuleAction CopySelf()
                    {
                        RuleAction ruleAction = new RuleAction();

                        ruleAction.actionType = this.actionType;
                        ruleAction.value_Mesh = this.value_Mesh;
                        ruleAction.value_ObjectSelectionList = this.value_ObjectSelectionList;
                        ruleAction.value_ObjectSelectionType = this.value_ObjectSelectionType;
                        ruleAction.value_Prefab = this.value_Prefab;
                        ruleAction.value_TileLayer = this.value_TileLayer;
                        ruleAction.value_ColliderMode = this.value_ColliderMode;
                        ruleAction.value_CustomColliderMesh = this.value_CustomColliderMesh;
                        ruleAction.value_ColliderScale = this.value_ColliderScale;

                        ruleAction.value_CanBeOccluded = this.value_CanBeOccluded;
                        ruleAction.value_CanOccludeOtherTiles = this.value_CanOccludeOtherTiles;
                        ruleAction.value_Vector3SettingType = this.value_Vector3SettingType;
                        ruleAction.value_Vector3List = new List<Vector3>();
                        for (int v = 0; v < this.value_Vector3List.Count; v++)
                        {
                            ruleAction.value_Vector3List.Add(value_Vector3List[v]);
                        }

                        ruleAction.value_RandomizationX = value_RandomizationX;
                        ruleAction.value_RandomizationY = value_RandomizationY;
                        ruleAction.value_RandomizationZ = value_RandomizationZ;
                        return ruleAction;
                    }

                    /// <summary>
                    /// The argument's value is ignored. Calling this constructor instead of
                    /// default(RuleAction) gives non-null lists and a Stop action. It also sets
                    /// value_CanBeOccluded true, value_CanOccludeOtherTiles false and a unit
                    /// collider scale.
                    /// </summary>
                    public RuleAction(bool pointlessBool)
                    {
                        this.actionType = ActionType.Stop;
                        this.value_Mesh = null;
                        // One null slot, so SetMesh in Single mode can read index 0 without an
                        // out-of-range error.
                        this.value_ObjectSelectionList = new List<UnityEngine.Object>(1) { null };
                        this.value_ObjectSelectionType = ListSelectionType.Single;
                        this.value_Prefab = null;

                        this.value_TileLayer = RuleTileLayer.None;
                        this.value_ColliderMode = ColliderMode.None;
                        this.value_CustomColliderMesh = null;
                        this.value_ColliderScale = Vector3.one;
                        this.value_CanBeOccluded = true;
                        this.value_CanOccludeOtherTiles = false;

                        // Defaults to List mode with one zero vector, so an offset, rotation or
                        // scale action added this way yields (0, 0, 0) until it is edited.
                        this.value_Vector3SettingType = Vector3SettingType.List;
                        this.value_RandomizationX = Vector2.zero;
                        this.value_RandomizationY = Vector2.zero;
                        this.value_RandomizationZ = Vector2.zero;
                        this.value_Vector3List = new List<Vector3>(1) { new Vector3(0, 0, 0) };
                    }
                }

                /// <summary>
                /// Starts from a block with no default actions. It fills the conditions and actions
                /// with per-item copies and then copies every cached field, so the copy is usable
                /// without a new SetCachedValues. The source's conditions and actions must be
                /// non-null.
                /// </summary>
                public CompoundRuleActionBlock CopySelf()
                {
                    CompoundRuleActionBlock compoundRuleActionBlock = new CompoundRuleActionBlock(false);

                    compoundRuleActionBlock.conditions = new List<RuleCondition>();
                    compoundRuleActionBlock.actions = new List<RuleAction>();

                    compoundRuleActionBlock.conditions = new List<RuleCondition>();
                    for (int i = 0; i < this.conditions.Count; i++)
                    {
                        compoundRuleActionBlock.conditions.Add(this.conditions[i].CopySelf());
                    }

                    compoundRuleActionBlock.actions = new List<RuleAction>();
                    for (int i = 0; i < this.actions.Count; i++)
                    {
                        compoundRuleActionBlock.actions.Add(this.actions[i].CopySelf());
                    }

                    compoundRuleActionBlock.hasAvailableMesh = hasAvailableMesh;
                    compoundRuleActionBlock.meshSelectionType = meshSelectionType;
                    compoundRuleActionBlock.hasPrefab = hasPrefab;
                    compoundRuleActionBlock.hasTileLayer = hasTileLayer;
                    compoundRuleActionBlock.hasCollider = hasCollider;
                    compoundRuleActionBlock.hasColliderMesh = hasColliderMesh;
                    compoundRuleActionBlock.hasOcclusionSetting = hasOcclusionSetting;
                    compoundRuleActionBlock.hasMeshOffset = hasMeshOffset;
                    compoundRuleActionBlock.shouldOverwriteMeshOffset = shouldOverwriteMeshOffset;
                    compoundRuleActionBlock.hasMeshRotation = hasMeshRotation;
                    compoundRuleActionBlock.hasMeshScale = hasMeshScale;
                    compoundRuleActionBlock.shouldOverwriteMeshScale = shouldOverwriteMeshScale;
                    compoundRuleActionBlock.hasStopState = hasStopState;
                    // The usedMeshes array is assigned, not cloned, so writing into an element
                    // changes the cached meshes of both blocks.
                    compoundRuleActionBlock.usedMeshes = usedMeshes;
                    compoundRuleActionBlock.usedPrefab = usedPrefab;
                    compoundRuleActionBlock.indexOfRotationSettings = indexOfRotationSettings;
                    compoundRuleActionBlock.indexOfOffsetSettings = indexOfOffsetSettings;
                    compoundRuleActionBlock.indexOfScaleSettings = indexOfScaleSettings;

                    compoundRuleActionBlock.usedTileLayer = usedTileLayer;
                    compoundRuleActionBlock.usedColliderMode = usedColliderMode;
                    compoundRuleActionBlock.usedCustomColliderMesh = usedCustomColliderMesh;
                    compoundRuleActionBlock.usedColliderScale = usedColliderScale;
                    compoundRuleActionBlock.usedCanBeOccluded = usedCanBeOccluded;
                    compoundRuleActionBlock.usedCanOccludeOtherTiles = usedCanOccludeOtherTiles;

                    return compoundRuleActionBlock;
                }

                /// <summary>
                /// With true, the action list gets a SetMesh action followed by a Stop action; with
                /// false, both lists stay empty. In both cases the cache starts in the same state
                /// ResetCachedValues produces, so hasAvailableMesh is false even with the default
                /// SetMesh until SetCachedValues runs.
                /// </summary>
                public CompoundRuleActionBlock(bool useDefaultVariables)
                {
                    this.conditions = new List<RuleCondition>();
                    this.actions = new List<RuleAction>();

                    if (useDefaultVariables)
                    {
                        // Both actions start as Stop through RuleAction(false), and only the first
                        // is switched to SetMesh. Its selection list holds one null, so a scan
                        // would cache usedMeshes as a one-element array containing null.
                        RuleAction setTileMeshAction = new RuleAction(false);
                        RuleAction failAction = new RuleAction(false);
                        setTileMeshAction.actionType = RuleAction.ActionType.SetMesh;
                        failAction.actionType = RuleAction.ActionType.Stop;

                        this.actions.Add(setTileMeshAction);
                        this.actions.Add(failAction);
                    }

                    this.hasAvailableMesh = false;
                    this.meshSelectionType = RuleAction.ListSelectionType.Single;
                    this.hasPrefab = false;
                    this.hasTileLayer = false;
                    this.hasCollider = false;
                    this.hasColliderMesh = false;
                    this.hasOcclusionSetting = false;
                    this.hasMeshOffset = false;
                    this.shouldOverwriteMeshOffset = false;
                    this.hasMeshRotation = false;
                    this.hasMeshScale = false;
                    this.shouldOverwriteMeshScale = false;
                    this.hasStopState = false;
                    this.usedMeshes = null;
                    this.usedPrefab = null;
                    // The -1 sentinel tells CalculateVector3Value to return Vector3.zero.
                    this.indexOfRotationSettings = -1;
                    this.indexOfOffsetSettings = -1;
                    this.indexOfScaleSettings = -1;
                    this.usedTileLayer = RuleTileLayer.None;
                    this.usedColliderMode = ColliderMode.None;
                    this.usedCustomColliderMesh = null;
                    this.usedColliderScale = Vector3.one;
                    this.usedCanBeOccluded = true;
                    this.usedCanOccludeOtherTiles = true;
                }

                /// <summary>
                /// Every condition must pass, and the first failure returns false. An empty list,
                /// or any condition type not handled below, lets the block pass.
                /// </summary>
                public bool DoConditionsPass(PridaTia_PlacedTile checkThisTile)
                {
                    if (conditions.Count > 0)
                    {
                        for (int c = 0; c < conditions.Count; c++)
                        {
                            // Fails when the attribute equals the not flag. With not false,
                            // customAttributeA must be true; with not true, a true attribute
                            // fails.
                            if (conditions[c].conditionType == RuleCondition.ConditionType.AttributeA)
                            {
                                if (checkThisTile.customAttributes.customAttributeA == conditions[c].not) //In-case the not bool is true
                                {
                                    return false;
                                }
                            }
                            else if (conditions[c].conditionType == RuleCondition.ConditionType.AttributeB)
                            {
                                if (checkThisTile.customAttributes.customAttributeB == conditions[c].not) //In-case the not bool is true
                                {
                                    return false;
                                }
                            }
                            else if (conditions[c].conditionType == RuleCondition.ConditionType.PercentChance)
                            {
                                // Rolls anew on every call, so the same tile can pass once and
                                // fail the next time. Because the loop returns at the first
                                // failure, rolls placed after a failing condition are never made.
                                if (!RNGGods.TryPercentChance(conditions[c].percentChance))
                                {
                                    return false;
                                }
                            }
                        }
                    }

                    return true;
                }

                /// <summary>
                /// Restores every cached field to the constructor's starting values.
                /// SetCachedValues calls it first so that an action removed since the last scan
                /// leaves no stale flag or index behind.
                /// </summary>
                private void ResetCachedValues()
                {
                    this.hasAvailableMesh = false;

                    this.hasPrefab = false;

                    this.hasTileLayer = false;
                    this.hasCollider = false;
                    this.hasColliderMesh = false;
                    this.hasOcclusionSetting = false;
                    this.hasMeshOffset = false;
                    this.shouldOverwriteMeshOffset = false;
                    this.hasMeshRotation = false;
                    this.hasMeshScale = false;
                    this.shouldOverwriteMeshScale = false;
                    this.hasStopState = false;

                    this.meshSelectionType = RuleAction.ListSelectionType.Single;
                    this.usedMeshes = null;
                    this.usedPrefab = null;

                    this.indexOfRotationSettings = -1;
                    this.indexOfOffsetSettings = -1;
                    this.indexOfScaleSettings = -1;

                    this.usedTileLayer = RuleTileLayer.None;
                    this.usedColliderMode = ColliderMode.None;
                    this.usedCustomColliderMesh = null;
                    this.usedColliderScale = Vector3.one;
                    this.usedCanBeOccluded = true;
                    this.usedCanOccludeOtherTiles = true;
                }

                /// <summary>
                /// Rebuilds the cache from the actions in list order. A later action of the same
                /// kind overwrites an earlier one, and Stop ends the scan. Example: [SetMesh,
                /// AddOffset, Stop, SetScale] gives hasAvailableMesh true, indexOfOffsetSettings 1,
                /// hasStopState true, and indexOfScaleSettings -1, because SetScale sits after the
                /// Stop.
                /// </summary>
                public void SetCachedValues()
                {
                    ResetCachedValues();

                    for (int i = 0; i < actions.Count; i++)
                    {
                        RuleAction ruleAction = actions[i];
                        if (ruleAction.actionType == RuleAction.ActionType.SetMesh)
                        {
                            if (ruleAction.value_ObjectSelectionType == RuleAction.ListSelectionType.Single)
                            {
                                // Single mode caches exactly one slot. A first entry that is null
                                // or not a Mesh leaves that slot null. The list must hold at least
                                // one entry, or index 0 throws.
                                usedMeshes = new Mesh[1];
                                if (ruleAction.value_ObjectSelectionList[0] is Mesh theUsedMesh)
                                {
                                    usedMeshes[0] = theUsedMesh;
                                }
                            }
                            else
                            {
                                // Random and UseAll copy every entry with a hard cast. A null
                                // entry stays null, and a non-Mesh object throws
                                // InvalidCastException.
                                usedMeshes = new Mesh[ruleAction.value_ObjectSelectionList.Count];
                                for (int m = 0; m < this.usedMeshes.Length; m++)
                                {
                                    usedMeshes[m] = (Mesh)ruleAction.value_ObjectSelectionList[m];
                                }
                            }

                            this.meshSelectionType = ruleAction.value_ObjectSelectionType;

                            hasAvailableMesh = true;
                        }
                        else if (ruleAction.actionType == RuleAction.ActionType.SetPrefab)
                        {
                            this.usedPrefab = ruleAction.value_Prefab;
                            hasPrefab = true;
                        }
                        else if (ruleAction.actionType == RuleAction.ActionType.SetCollider)
                        {
                            this.usedColliderMode = ruleAction.value_ColliderMode;
                            this.usedColliderScale = ruleAction.value_ColliderScale;
                            this.usedCustomColliderMesh = ruleAction.value_CustomColliderMesh;
                            hasCollider = true;
                            // Unity's overloaded != on UnityEngine.Object also treats a destroyed
                            // mesh as null, so hasColliderMesh is false for it.
                            hasColliderMesh = usedCustomColliderMesh != null;
                        }
                        else if (ruleAction.actionType == RuleAction.ActionType.SetTileLayer)
                        {
                            this.usedTileLayer = ruleAction.value_TileLayer;
                            hasTileLayer = true;
                        }
                        else if (ruleAction.actionType == RuleAction.ActionType.SetOcclusion)
                        {
                            this.usedCanBeOccluded = ruleAction.value_CanBeOccluded;
                            this.usedCanOccludeOtherTiles = ruleAction.value_CanOccludeOtherTiles;
                            hasOcclusionSetting = true;
                        }
                        else if (ruleAction.actionType == RuleAction.ActionType.AddOffset)
                        {
                            // AddOffset and SetOffset share one index, so the last of them wins
                            // and shouldOverwriteMeshOffset reflects its kind. Example:
                            // [SetOffset, AddOffset] ends with index 1 and overwrite false.
                            indexOfOffsetSettings = i;
                            shouldOverwriteMeshOffset = false;
                            hasMeshOffset = true;
                        }
                        else if (ruleAction.actionType == RuleAction.ActionType.AddRotation)
                        {
                            // Rotation has only an additive form, so no overwrite flag is set.
                            indexOfRotationSettings = i;
                            hasMeshRotation = true;
                        }
                        else if (ruleAction.actionType == RuleAction.ActionType.SetOffset)
                        {
                            indexOfOffsetSettings = i;
                            shouldOverwriteMeshOffset = true;
                            hasMeshOffset = true;
                        }
                        else if (ruleAction.actionType == RuleAction.ActionType.SetScale)
                        {
                            // SetScale and AddScale share indexOfScaleSettings in the same
                            // last-wins way as the offset actions.
                            indexOfScaleSettings = i;
                            shouldOverwriteMeshScale = true;
                            hasMeshScale = true;
                        }
                        else if (ruleAction.actionType == RuleAction.ActionType.AddScale)
                        {
                            indexOfScaleSettings = i;
                            shouldOverwriteMeshScale = false;
                            hasMeshScale = true;
                        }
                        else if (ruleAction.actionType == RuleAction.ActionType.Stop)
                        {
                            // Breaking here means anything after the first Stop is never cached,
                            // even if later actions would set meshes or offsets.
                            hasStopState = true;
                            break;
                        }
                    }
                }

                /// <summary>
                /// Returns the cached array itself, not a copy. It is null when no SetMesh was
                /// scanned, and may contain null slots.
                /// </summary>
                public Mesh[] GetUsedMeshes()
                {
                    return this.usedMeshes;
                }

                /// <summary>
                /// Draws a new random value on every call, so two calls for the same block can
                /// return different offsets. Vector3.zero means no offset action was cached.
                /// </summary>
                public Vector3 GetOffset()
                {
                    return CalculateVector3Value(indexOfOffsetSettings);
                }

                public Vector3 GetScale()
                {
                    return CalculateVector3Value(indexOfScaleSettings);
                }

                /// <summary>
                /// Same per-call randomness as GetOffset, based on the cached AddRotation action.
                /// </summary>
                public Vector3 GetRotation()
                {
                    return CalculateVector3Value(indexOfRotationSettings);
                }

                public RuleTileLayer GetUsedTileLayer()
                {
                    return this.usedTileLayer;
                }

                public ColliderMode GetUsedColliderMode()
                {
                    return this.usedColliderMode;
                }

                public Vector3 GetUsedColliderScale()
                {
                    return this.usedColliderScale;
                }

                public Mesh GetUsedColliderMesh()
                {
                    return this.usedCustomColliderMesh;
                }

                public bool GetCanBeOccluded()
                {
                    return this.usedCanBeOccluded;
                }

                public bool GetCanOccludeOtherTiles()
                {
                    return this.usedCanOccludeOtherTiles;
                }

                /// <summary>
                /// Turns one cached action into a vector. An index of -1 gives Vector3.zero.
                /// Otherwise, Range mode draws each axis independently and List mode picks one
                /// stored vector. The index must still point into actions, so the action list must
                /// not shrink after the last SetCachedValues.
                /// </summary>
                private Vector3 CalculateVector3Value(int actionIndex)
                {
                    Vector3 calculatedOffset = Vector3.zero;
                    if (actionIndex > -1)
                    {
                        if (actions[actionIndex].value_Vector3SettingType == RuleAction.Vector3SettingType.Range)
                        {
                            // Unity's float Random.Range includes both ends. Example: X (0, 2), Y
                            // (0, 0) and Z (-1, 1) can give (1.3, 0, -0.4), and Y is always
                            // exactly 0.
                            calculatedOffset.x = Random.Range(actions[actionIndex].value_RandomizationX.x, actions[actionIndex].value_RandomizationX.y);
                            calculatedOffset.y = Random.Range(actions[actionIndex].value_RandomizationY.x, actions[actionIndex].value_RandomizationY.y);
                            calculatedOffset.z = Random.Range(actions[actionIndex].value_RandomizationZ.x, actions[actionIndex].value_RandomizationZ.y);
                        }
                        else if (actions[actionIndex].value_Vector3SettingType == RuleAction.Vector3SettingType.List)
                        {
                            // The integer Random.Range excludes its upper bound, so for a
                            // three-entry list it picks index 0, 1 or 2. With an empty list it
                            // returns 0 and the indexing throws.
                            calculatedOffset = actions[actionIndex].value_Vector3List[Random.Range(0, actions[actionIndex].value_Vector3List.Count)];
                        }
                    }

                    return calculatedOffset;
                }
            }

            /// <summary>
            /// One alternative inside a rule configuration. All of its relation rules must hold for
            /// it to pass. The bool constructor gives it an empty, non-null relation list.
            /// </summary>
            [System.Serializable]
            public struct CompoundRule
            {
                /// <summary>
                /// The constructor defaults this to true. DoRelationRulesPass decides rotations
                /// from the configuration-level flag.
                /// </summary>
                [SerializeField] public bool anyRotation;

                [SerializeField] public bool useAdvancedRules;

                [SerializeField] public List<TileRelation> relationRules;

                /// <summary>
                /// Starts from the bool constructor, so the copy gets its own empty list before
                /// each relation is copied into it. The source's relationRules must be non-null,
                /// which a default(CompoundRule) does not satisfy.
                /// </summary>
                public CompoundRule CopySelf()
                {
                    CompoundRule copyRule = new CompoundRule(false);
                    copyRule.anyRotation = this.anyRotation;
                    copyRule.useAdvancedRules = this.useAdvancedRules;
                    for (int i = 0; i < this.relationRules.Count; i++)
                    {
                        copyRule.relationRules.Add(this.relationRules[i].CopySelf());
                    }

                    return copyRule;
                }

                /// <summary>
                /// The argument's value is ignored. This constructor differs from
                /// default(CompoundRule) by creating the relation list and setting anyRotation
                /// true.
                /// </summary>
                public CompoundRule(bool pointlessVariableForConstructor)
                {
                    this.anyRotation = true;
                    this.useAdvancedRules = false;
                    this.relationRules = new List<TileRelation>();
                }
            }

            /// <summary>
            /// The constructor adds one default variation and one default compound rule, but both
            /// lists are then replaced. The copy therefore holds exactly the source's entries, each
            /// deep-copied.
            /// </summary>
            public TileRuleConfig CopySelf()
            {
                TileRuleConfig tileRuleCopy = new TileRuleConfig();
                tileRuleCopy.name = this.name;
                tileRuleCopy.isEnabled = this.isEnabled;
                tileRuleCopy.ignoreIfIntersecting = this.ignoreIfIntersecting;
                tileRuleCopy.compoundRules = new List<CompoundRule>();
                for (int i = 0; i < this.compoundRules.Count; i++)
                {
                    tileRuleCopy.compoundRules.Add(this.compoundRules[i].CopySelf());
                }

                tileRuleCopy.tileVariations = new List<CompoundRuleActionBlock>();
                for (int i = 0; i < this.tileVariations.Count; i++)
                {
                    tileRuleCopy.tileVariations.Add(this.tileVariations[i].CopySelf());
                }

                tileRuleCopy.anyRotationIsEnabledForAtLeastOneRule = this.anyRotationIsEnabledForAtLeastOneRule;
                return tileRuleCopy;
            }

            /// <summary>
            /// Checks this configuration's compound rules against the 27 neighbors of
            /// theTileToSolve and reports through rotationThatSucceeded the Y turn that matched.
            /// Neighbors that are null, or whose tileset should not interact with the solved tile's
            /// tileset, count as empty. The method returns false when the configuration is
            /// disabled, when it is skipped for intersections, or when no compound rule passes in
            /// any tried view.
            /// </summary>
            public bool DoRelationRulesPass(PridaTia_PlacedTile[] neighborsAt0Degrees, PridaTia_PlacedTile theTileToSolve, PridaTia_TilesetPalette_ScriptableObject theTilesetPalette, Vector3 tileRotation, bool isIntersectionTile, out Vector3 rotationThatSucceeded)
            {
                // Set to the input first, so a failure, or a match in the first view, returns the
                // caller's rotation unchanged.
                rotationThatSucceeded = tileRotation;

                if (!this.isEnabled)
                {
                    return false;
                }

                if (this.ignoreIfIntersecting && isIntersectionTile == true)
                {
                    return false;
                }

                // Only the Y component decides rotation. X and Z pass through to the output
                // untouched.
                float rotateByDegrees = tileRotation.y;
                PridaTia_PlacedTile[] neighbors0Degrees = neighborsAt0Degrees;
                PridaTia_PlacedTile[] neighbors90Degrees = null;
                PridaTia_PlacedTile[] neighbors180Degrees = null;
                PridaTia_PlacedTile[] neighbors270Degrees = null;

                // In this branch, the first view stays unrotated whatever tileRotation.y is, and
                // three rotated views are added.
                if (this.anyRotationIsEnabledForAtLeastOneRule)
                {
                    neighbors90Degrees = TileRelation.GetNeighboringTiles_90_Degrees_Y(neighborsAt0Degrees);
                    neighbors180Degrees = TileRelation.GetNeighboringTiles_180_Degrees_Y(neighborsAt0Degrees);
                    neighbors270Degrees = TileRelation.GetNeighboringTiles_270_Degrees_Y(neighborsAt0Degrees);
                }
                else
                {
                    // The cast truncates, so only values from 90.0 up to just below 91 select the
                    // 90 view, and likewise for 180 and 270. Example: 89.9 becomes 89 and uses the
                    // unrotated array, and so do 450 and -90.
                    if ((int)rotateByDegrees == 90)
                    {
                        neighbors0Degrees = TileRelation.GetNeighboringTiles_90_Degrees_Y(neighborsAt0Degrees);
                    }
                    else if ((int)rotateByDegrees == 180)
                    {
                        neighbors0Degrees = TileRelation.GetNeighboringTiles_180_Degrees_Y(neighborsAt0Degrees);
                    }
                    else if ((int)rotateByDegrees == 270)
                    {
                        neighbors0Degrees = TileRelation.GetNeighboringTiles_270_Degrees_Y(neighborsAt0Degrees);
                    }
                }


                PridaTia_PlacedTile[][] rotations;
                if (this.anyRotationIsEnabledForAtLeastOneRule)
                {
                    // Views are tried in this fixed order, so when several turns would match, the
                    // smallest one wins.
                    rotations = new PridaTia_PlacedTile[][] { neighbors0Degrees, neighbors90Degrees, neighbors180Degrees, neighbors270Degrees };
                }
                else
                {
                    rotations = new PridaTia_PlacedTile[][] { neighbors0Degrees };
                }

                // Computed once and reused for every relation that does not check its own layers.
                RuleTileLayer theTileLayer = theTileToSolve.GetAffectedRuleTileLayers(theTilesetPalette);

                // Rotation is the outer loop: at each view, every compound rule is tried before
                // the next view. A compound rule with no relations leaves passedAllConditions true
                // and passes immediately.
                for (int neighborRotation = 0; neighborRotation < rotations.Length; neighborRotation++)
                {
                    for (int cr = 0; cr < this.compoundRules.Count; cr++)
                    {
                        CompoundRule currentCompoundRule = this.compoundRules[cr];
                        bool passedAllConditions = true;

                        for (int tr = 0; tr < currentCompoundRule.relationRules.Count; tr++)
                        {
                            TileRelation relationRule = currentCompoundRule.relationRules[tr];

                            // The Neighbor enum value is the array slot, 0 to 26, so enum
                            // numbering and the array layout must stay in step.
                            PridaTia_PlacedTile neighborTile = rotations[neighborRotation][(int)relationRule.neighbor];
                            // Taken from the real neighbor before any replacement below, so it can
                            // be non-null even when that neighbor is then treated as blank.
                            PridaTia_TileDefinition definition = neighborTile?.GetTileDefinition(theTilesetPalette);
                            // Missing neighbors, and neighbors from tilesets that should not
                            // interact, are swapped for the blank tile marked not full, so every
                            // later check sees an empty cell.
                            if (neighborTile == null || !theTilesetPalette.CheckTilesetsShouldInteract(theTileToSolve.indexOfTileset, neighborTile.indexOfTileset))
                            {
                                neighborTile = PridaTia_PlacedTile.blankTile;
                                neighborTile.isFull = false;
                            }

                            if (relationRule.checkTileLayers == true)
                            {
                                // Uses the relation's own mask instead of the solved tile's.
                                // Example: a relation set to Water passes Exists only when the
                                // neighbor is full, has a definition, and reports a layer
                                // containing the Water bit.
                                bool relationTileLayerEvaluation = neighborTile.isFull && definition != null &&
                                                                   DoesTileLayerShareFlag(relationRule.tileLayer, neighborTile.GetRuleTileLayer(theTilesetPalette));

                                // Exists needs the evaluation true and Does_Not_Exist needs it
                                // false. Any mismatch fails this compound rule, and the break
                                // skips its remaining relations.
                                if (relationRule.requiredNeighborState == TileRelation.NeighborState.Exists & relationTileLayerEvaluation == true ||
                                    relationRule.requiredNeighborState == TileRelation.NeighborState.Does_Not_Exist & relationTileLayerEvaluation == false)
                                {
                                    passedAllConditions = true;
                                }
                                else
                                {
                                    passedAllConditions = false;
                                    break;
                                }
                            }
                            else
                            {
                                // The default path counts a neighbor as present only if it shares
                                // a layer with the solved tile. Example: a Ground_1 tile next to a
                                // full Water-only tile treats that neighbor as empty.
                                if (definition == null || !DoesTileLayerShareFlag(theTileLayer, neighborTile.GetRuleTileLayer(theTilesetPalette)))
                                {
                                    neighborTile = PridaTia_PlacedTile.blankTile;
                                    neighborTile.isFull = false;
                                }

                                // Compares the neighbor's fullness, converted to a number, with
                                // the state's value: Does_Not_Exist is 0 and Exists is 1. Example:
                                // an empty cell against a required Exists compares 0 with 1 and
                                // fails.
                                bool evaluation = PridaTia_ExtensionMethods.ToInt(neighborTile.isFull) == (int)relationRule.requiredNeighborState;

                                if (evaluation == false)
                                {
                                    passedAllConditions = false;
                                    break;
                                }
                            }
                        }

                        if (passedAllConditions)
                        {
                            // Maps the view index to degrees. Index 0 has no case, so a match in
                            // the first view keeps the Y rotation the caller passed.
                            switch (neighborRotation)
                            {
                                case 1:
                                    rotationThatSucceeded.y = 90;
                                    break;

                                case 2:
                                    rotationThatSucceeded.y = 180;
                                    break;

                                case 3:
                                    rotationThatSucceeded.y = 270;
                                    break;
                            }

                            return true;
                        }
                    }
                }

                // Also reached when compoundRules is empty, since there is then nothing to pass.
                return false;
            }

            /// <summary>
            /// A fresh configuration is enabled. It has one variation with a SetMesh then Stop
            /// action, and one compound rule with no relations, so it passes against any neighbors.
            /// ignoreIfIntersecting and the any-rotation flag stay false.
            /// </summary>
            public TileRuleConfig()
            {
                this.name = "New Rule Configuration";
                this.isEnabled = true;

                this.tileVariations = new List<CompoundRuleActionBlock>(1) { new CompoundRuleActionBlock(true) };
                this.compoundRules = new List<CompoundRule>(1) { new CompoundRule(false) };
            }
        }

        /// <summary>
        /// A single requirement on one neighbor cell. It also holds the static helpers that gather
        /// the 27 neighbors and re-index them for quarter turns about Y.
        /// </summary>
        [System.Serializable]
        public class TileRelation
        {
            /// <summary>
            /// 27 slots: index = 9 × level + cell, with levels Top 0, Middle 1 and Bottom 2, and
            /// cells 0 to 8 read as row cell/3, column cell%3. Middle_Four (13) is the centre of
            /// the block. The rotation helpers keep each level and map cell 4 to itself.
            /// </summary>
            public enum Neighbor
            {
                Top_Zero = 0,
                Top_One = 1,
                Top_Two = 2,
                Top_Three = 3,
                Top_Four = 4,
                Top_Five = 5,
                Top_Six = 6,
                Top_Seven = 7,
                Top_Eight = 8,
                Middle_Zero = 9,
                Middle_One = 10,
                Middle_Two = 11,
                Middle_Three = 12,
                Middle_Four = 13,
                Middle_Five = 14,
                Middle_Six = 15,
                Middle_Seven = 16,
                Middle_Eight = 17,
                Bottom_Zero = 18,
                Bottom_One = 19,
                Bottom_Two = 20,
                Bottom_Three = 21,
                Bottom_Four = 22,
                Bottom_Five = 23,
                Bottom_Six = 24,
                Bottom_Seven = 25,
                Bottom_Eight = 26
            }

            /// <summary>
            /// The numbers are compared directly with the converted isFull, so Does_Not_Exist must
            /// stay 0 and Exists must stay 1.
            /// </summary>
            public enum NeighborState
            {
                Does_Not_Exist = 0,
                Exists = 1
            }

            [SerializeField] public Neighbor neighbor;
            [SerializeField] public NeighborState requiredNeighborState;

            /// <summary>
            /// When false, the neighbor is judged against the solved tile's layers. When true,
            /// tileLayer below is used instead, and the neighbor must also have a definition.
            /// </summary>
            [SerializeField] public bool checkTileLayers;

            [SerializeField] public RuleTileLayer tileLayer;

            /// <summary>
            /// Fills the 27-slot array in the stored order of centerTile.neighboringTiles. The
            /// index list is computed on first use when it is null, and it must hold at least 27
            /// entries. Each slot gets whatever TryGetTileByIndex writes, and the rule check treats
            /// null slots as empty.
            /// </summary>
            public static PridaTia_PlacedTile[] GetNeighboringTiles_0_Degrees_Y(PridaTia_Tilemap thisTilemap, PridaTia_PlacedTile centerTile)
            {
                PridaTia_PlacedTile[] neighbors = new PridaTia_PlacedTile[27];

                if (centerTile.neighboringTiles == null)
                {
                    centerTile.CalculateNeighboringTiles(thisTilemap);
                }

                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[0], out neighbors[0]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[1], out neighbors[1]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[2], out neighbors[2]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[3], out neighbors[3]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[4], out neighbors[4]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[5], out neighbors[5]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[6], out neighbors[6]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[7], out neighbors[7]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[8], out neighbors[8]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[9], out neighbors[9]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[10], out neighbors[10]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[11], out neighbors[11]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[12], out neighbors[12]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[13], out neighbors[13]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[14], out neighbors[14]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[15], out neighbors[15]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[16], out neighbors[16]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[17], out neighbors[17]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[18], out neighbors[18]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[19], out neighbors[19]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[20], out neighbors[20]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[21], out neighbors[21]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[22], out neighbors[22]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[23], out neighbors[23]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[24], out neighbors[24]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[25], out neighbors[25]);
                thisTilemap.TryGetTileByIndex(centerTile.neighboringTiles[26], out neighbors[26]);
                return neighbors;
            }

            /// <summary>
            /// Re-indexes each level for a quarter turn: new cell at (row r, column c) takes the
            /// old cell at (row c, column 2 − r). Example: new Top_Zero takes old Top_Two, and new
            /// Top_Three takes old Top_One. The input must have at least 27 slots.
            /// </summary>
            public static PridaTia_PlacedTile[] GetNeighboringTiles_90_Degrees_Y(PridaTia_PlacedTile[] neighborsAt0Degrees)
            {
                PridaTia_PlacedTile[] neighbors = new PridaTia_PlacedTile[27];
                neighbors[(int)Neighbor.Top_Zero] = neighborsAt0Degrees[(int)Neighbor.Top_Two];
                neighbors[(int)Neighbor.Top_One] = neighborsAt0Degrees[(int)Neighbor.Top_Five];
                neighbors[(int)Neighbor.Top_Two] = neighborsAt0Degrees[(int)Neighbor.Top_Eight];

                neighbors[(int)Neighbor.Top_Three] = neighborsAt0Degrees[(int)Neighbor.Top_One];
                neighbors[(int)Neighbor.Top_Four] = neighborsAt0Degrees[(int)Neighbor.Top_Four];
                neighbors[(int)Neighbor.Top_Five] = neighborsAt0Degrees[(int)Neighbor.Top_Seven];

                neighbors[(int)Neighbor.Top_Six] = neighborsAt0Degrees[(int)Neighbor.Top_Zero];
                neighbors[(int)Neighbor.Top_Seven] = neighborsAt0Degrees[(int)Neighbor.Top_Three];
                neighbors[(int)Neighbor.Top_Eight] = neighborsAt0Degrees[(int)Neighbor.Top_Six];

                neighbors[(int)Neighbor.Middle_Zero] = neighborsAt0Degrees[(int)Neighbor.Middle_Two];
                neighbors[(int)Neighbor.Middle_One] = neighborsAt0Degrees[(int)Neighbor.Middle_Five];
                neighbors[(int)Neighbor.Middle_Two] = neighborsAt0Degrees[(int)Neighbor.Middle_Eight];

                neighbors[(int)Neighbor.Middle_Three] = neighborsAt0Degrees[(int)Neighbor.Middle_One];
                neighbors[(int)Neighbor.Middle_Four] = neighborsAt0Degrees[(int)Neighbor.Middle_Four];
                neighbors[(int)Neighbor.Middle_Five] = neighborsAt0Degrees[(int)Neighbor.Middle_Seven];

                neighbors[(int)Neighbor.Middle_Six] = neighborsAt0Degrees[(int)Neighbor.Middle_Zero];
                neighbors[(int)Neighbor.Middle_Seven] = neighborsAt0Degrees[(int)Neighbor.Middle_Three];
                neighbors[(int)Neighbor.Middle_Eight] = neighborsAt0Degrees[(int)Neighbor.Middle_Six];

                neighbors[(int)Neighbor.Bottom_Zero] = neighborsAt0Degrees[(int)Neighbor.Bottom_Two];
                neighbors[(int)Neighbor.Bottom_One] = neighborsAt0Degrees[(int)Neighbor.Bottom_Five];
                neighbors[(int)Neighbor.Bottom_Two] = neighborsAt0Degrees[(int)Neighbor.Bottom_Eight];

                neighbors[(int)Neighbor.Bottom_Three] = neighborsAt0Degrees[(int)Neighbor.Bottom_One];
                neighbors[(int)Neighbor.Bottom_Four] = neighborsAt0Degrees[(int)Neighbor.Bottom_Four];
                neighbors[(int)Neighbor.Bottom_Five] = neighborsAt0Degrees[(int)Neighbor.Bottom_Seven];

                neighbors[(int)Neighbor.Bottom_Six] = neighborsAt0Degrees[(int)Neighbor.Bottom_Zero];
                neighbors[(int)Neighbor.Bottom_Seven] = neighborsAt0Degrees[(int)Neighbor.Bottom_Three];
                neighbors[(int)Neighbor.Bottom_Eight] = neighborsAt0Degrees[(int)Neighbor.Bottom_Six];
                return neighbors;
            }

            /// <summary>
            /// A half turn within each level: new cell i takes old cell 8 − i. Example: Middle_Zero
            /// swaps with Middle_Eight, and Middle_Four stays.
            /// </summary>
            public static PridaTia_PlacedTile[] GetNeighboringTiles_180_Degrees_Y(PridaTia_PlacedTile[] neighborsAt0Degrees)
            {
                PridaTia_PlacedTile[] neighbors = new PridaTia_PlacedTile[27];

                neighbors[(int)Neighbor.Top_Zero] = neighborsAt0Degrees[(int)Neighbor.Top_Eight];
                neighbors[(int)Neighbor.Top_One] = neighborsAt0Degrees[(int)Neighbor.Top_Seven];
                neighbors[(int)Neighbor.Top_Two] = neighborsAt0Degrees[(int)Neighbor.Top_Six];

                neighbors[(int)Neighbor.Top_Three] = neighborsAt0Degrees[(int)Neighbor.Top_Five];
                neighbors[(int)Neighbor.Top_Four] = neighborsAt0Degrees[(int)Neighbor.Top_Four];
                neighbors[(int)Neighbor.Top_Five] = neighborsAt0Degrees[(int)Neighbor.Top_Three];

                neighbors[(int)Neighbor.Top_Six] = neighborsAt0Degrees[(int)Neighbor.Top_Two];
                neighbors[(int)Neighbor.Top_Seven] = neighborsAt0Degrees[(int)Neighbor.Top_One];
                neighbors[(int)Neighbor.Top_Eight] = neighborsAt0Degrees[(int)Neighbor.Top_Zero];

                neighbors[(int)Neighbor.Middle_Zero] = neighborsAt0Degrees[(int)Neighbor.Middle_Eight];
                neighbors[(int)Neighbor.Middle_One] = neighborsAt0Degrees[(int)Neighbor.Middle_Seven];
                neighbors[(int)Neighbor.Middle_Two] = neighborsAt0Degrees[(int)Neighbor.Middle_Six];

                neighbors[(int)Neighbor.Middle_Three] = neighborsAt0Degrees[(int)Neighbor.Middle_Five];
                neighbors[(int)Neighbor.Middle_Four] = neighborsAt0Degrees[(int)Neighbor.Middle_Four];
                neighbors[(int)Neighbor.Middle_Five] = neighborsAt0Degrees[(int)Neighbor.Middle_Three];

                neighbors[(int)Neighbor.Middle_Six] = neighborsAt0Degrees[(int)Neighbor.Middle_Two];
                neighbors[(int)Neighbor.Middle_Seven] = neighborsAt0Degrees[(int)Neighbor.Middle_One];
                neighbors[(int)Neighbor.Middle_Eight] = neighborsAt0Degrees[(int)Neighbor.Middle_Zero];

                neighbors[(int)Neighbor.Bottom_Zero] = neighborsAt0Degrees[(int)Neighbor.Bottom_Eight];
                neighbors[(int)Neighbor.Bottom_One] = neighborsAt0Degrees[(int)Neighbor.Bottom_Seven];
                neighbors[(int)Neighbor.Bottom_Two] = neighborsAt0Degrees[(int)Neighbor.Bottom_Six];

                neighbors[(int)Neighbor.Bottom_Three] = neighborsAt0Degrees[(int)Neighbor.Bottom_Five];
                neighbors[(int)Neighbor.Bottom_Four] = neighborsAt0Degrees[(int)Neighbor.Bottom_Four];
                neighbors[(int)Neighbor.Bottom_Five] = neighborsAt0Degrees[(int)Neighbor.Bottom_Three];

                neighbors[(int)Neighbor.Bottom_Six] = neighborsAt0Degrees[(int)Neighbor.Bottom_Two];
                neighbors[(int)Neighbor.Bottom_Seven] = neighborsAt0Degrees[(int)Neighbor.Bottom_One];
                neighbors[(int)Neighbor.Bottom_Eight] = neighborsAt0Degrees[(int)Neighbor.Bottom_Zero];
                return neighbors;
            }

            /// <summary>
            /// The inverse of the 90 degree mapping: new (r, c) takes old (2 − c, r). Example: new
            /// Bottom_Zero takes old Bottom_Six. Applying the 90 mapping and then this one returns
            /// the original order.
            /// </summary>
            public static PridaTia_PlacedTile[] GetNeighboringTiles_270_Degrees_Y(PridaTia_PlacedTile[] neighborsAt0Degrees)
            {
                PridaTia_PlacedTile[] neighbors = new PridaTia_PlacedTile[27];

                neighbors[(int)Neighbor.Top_Zero] = neighborsAt0Degrees[(int)Neighbor.Top_Six];
                neighbors[(int)Neighbor.Top_One] = neighborsAt0Degrees[(int)Neighbor.Top_Three];
                neighbors[(int)Neighbor.Top_Two] = neighborsAt0Degrees[(int)Neighbor.Top_Zero];

                neighbors[(int)Neighbor.Top_Three] = neighborsAt0Degrees[(int)Neighbor.Top_Seven];
                neighbors[(int)Neighbor.Top_Four] = neighborsAt0Degrees[(int)Neighbor.Top_Four];
                neighbors[(int)Neighbor.Top_Five] = neighborsAt0Degrees[(int)Neighbor.Top_One];

                neighbors[(int)Neighbor.Top_Six] = neighborsAt0Degrees[(int)Neighbor.Top_Eight];
                neighbors[(int)Neighbor.Top_Seven] = neighborsAt0Degrees[(int)Neighbor.Top_Five];
                neighbors[(int)Neighbor.Top_Eight] = neighborsAt0Degrees[(int)Neighbor.Top_Two];

                neighbors[(int)Neighbor.Middle_Zero] = neighborsAt0Degrees[(int)Neighbor.Middle_Six];
                neighbors[(int)Neighbor.Middle_One] = neighborsAt0Degrees[(int)Neighbor.Middle_Three];
                neighbors[(int)Neighbor.Middle_Two] = neighborsAt0Degrees[(int)Neighbor.Middle_Zero];

                neighbors[(int)Neighbor.Middle_Three] = neighborsAt0Degrees[(int)Neighbor.Middle_Seven];
                neighbors[(int)Neighbor.Middle_Four] = neighborsAt0Degrees[(int)Neighbor.Middle_Four];
                neighbors[(int)Neighbor.Middle_Five] = neighborsAt0Degrees[(int)Neighbor.Middle_One];

                neighbors[(int)Neighbor.Middle_Six] = neighborsAt0Degrees[(int)Neighbor.Middle_Eight];
                neighbors[(int)Neighbor.Middle_Seven] = neighborsAt0Degrees[(int)Neighbor.Middle_Five];
                neighbors[(int)Neighbor.Middle_Eight] = neighborsAt0Degrees[(int)Neighbor.Middle_Two];

                neighbors[(int)Neighbor.Bottom_Zero] = neighborsAt0Degrees[(int)Neighbor.Bottom_Six];
                neighbors[(int)Neighbor.Bottom_One] = neighborsAt0Degrees[(int)Neighbor.Bottom_Three];
                neighbors[(int)Neighbor.Bottom_Two] = neighborsAt0Degrees[(int)Neighbor.Bottom_Zero];

                neighbors[(int)Neighbor.Bottom_Three] = neighborsAt0Degrees[(int)Neighbor.Bottom_Seven];
                neighbors[(int)Neighbor.Bottom_Four] = neighborsAt0Degrees[(int)Neighbor.Bottom_Four];
                neighbors[(int)Neighbor.Bottom_Five] = neighborsAt0Degrees[(int)Neighbor.Bottom_One];

                neighbors[(int)Neighbor.Bottom_Six] = neighborsAt0Degrees[(int)Neighbor.Bottom_Eight];
                neighbors[(int)Neighbor.Bottom_Seven] = neighborsAt0Degrees[(int)Neighbor.Bottom_Five];
                neighbors[(int)Neighbor.Bottom_Eight] = neighborsAt0Degrees[(int)Neighbor.Bottom_Two];
                return neighbors;
            }

            /// <summary>
            /// All four fields are values, so the copy shares nothing with the source.
            /// </summary>
            public TileRelation CopySelf()
            {
                return new TileRelation()
                {
                    neighbor = this.neighbor,
                    requiredNeighborState = this.requiredNeighborState,
                    checkTileLayers = this.checkTileLayers,
                    tileLayer = this.tileLayer,
                };
            }
        }

        /// <summary>
        /// Collider choice. TileMeshConfig defaults to Primitive, while RuleAction and the action
        /// block cache default to None.
        /// </summary>
        public enum ColliderMode
        {
            None,
            Primitive,
            FromTileMesh,
            CustomMesh,
        }

        /// <summary>
        /// Used as a bitmask: None is 0, each named layer is one of bits 0 to 30, and Any is ~0
        /// (-1), which also sets bit 31 that no named layer uses. Masks are combined with | and
        /// tested through DoesTileLayerShareFlag.
        /// </summary>
        public enum RuleTileLayer
        {
            None = 0,
            Ground_1 = 1 << 0,
            Ground_2 = 1 << 1,
            Water = 1 << 2,
            Layer3 = 1 << 3,
            Layer4 = 1 << 4,
            Layer5 = 1 << 5,
            Layer6 = 1 << 6,
            Layer7 = 1 << 7,
            Layer8 = 1 << 8,
            Layer9 = 1 << 9,
            Layer10 = 1 << 10,
            Layer11 = 1 << 11,
            Layer12 = 1 << 12,
            Layer13 = 1 << 13,
            Layer14 = 1 << 14,
            Layer15 = 1 << 15,
            Layer16 = 1 << 16,
            Layer17 = 1 << 17,
            Layer18 = 1 << 18,
            Layer19 = 1 << 19,
            Layer20 = 1 << 20,
            Layer21 = 1 << 21,
            Layer22 = 1 << 22,
            Layer23 = 1 << 23,
            Layer24 = 1 << 24,
            Layer25 = 1 << 25,
            Layer26 = 1 << 26,
            Layer27 = 1 << 27,
            Layer28 = 1 << 28,
            Layer29 = 1 << 29,
            Layer30 = 1 << 30,
            Any = ~0,
        }

        /// <summary>
        /// All is the zero member, which is the value a new definition's tileDefinitionType gets.
        /// </summary>
        public enum TileType
        {
            All,
            Mesh,
            Prefab,
        }
    }
}
