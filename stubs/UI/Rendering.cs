// Stand-in for the Render Pipeline Core and URP volume and decal types (Unity engine not available here): they hold their values; nothing is rendered.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>Adds an override of type T (what a scene's profile holds).</summary>
        public T Add<T>() where T : VolumeComponent
        {
            var component = CreateInstance<T>();
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class VolumeComponent : ScriptableObject { }

    public class VolumeParameter<T>
    {
        [SerializeField] private T m_Value;

        public virtual T value { get => m_Value; set => m_Value = value; }
    }

    public sealed class MinFloatParameter : VolumeParameter<float>
    {
        public float min;

        public MinFloatParameter(float value, float min) { this.min = min; this.value = value; }

        public override float value { get => base.value; set => base.value = Mathf.Max(value, min); }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class DepthOfField : VolumeComponent
    {
        public MinFloatParameter focusDistance = new MinFloatParameter(10f, 0.1f);
    }

    public class DecalProjector : MonoBehaviour
    {
        public Vector3 size = Vector3.one;
    }
}
