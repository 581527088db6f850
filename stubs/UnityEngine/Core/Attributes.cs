// Stand-in for UnityEngine's attributes (empty: they only mark code), RuntimeInitializeOnLoadMethod (read by the stand-in player) and RequireComponent (honoured by AddComponent).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only two load times exist in this stub. Unity's enum also has earlier ones, such as
    /// SubsystemRegistration, AfterAssembliesLoaded and BeforeSplashScreen.
    /// </summary>
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public partial class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; set; }
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public partial class RequireComponent : Attribute
    {
        /// <summary>
        /// These fields are internal and readonly in this stub. In Unity they are public fields, so
        /// game code can read them there.
        /// </summary>
        internal readonly Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    public partial class HideInInspector : Attribute { }
    public partial class SerializeField : Attribute { }
    public partial class SerializeReference : Attribute { }
    public partial class ExecuteInEditMode : Attribute { }
    public partial class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public partial class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public partial class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public partial class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public partial class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    public partial class ColorUsageAttribute : Attribute { public ColorUsageAttribute(bool showAlpha, bool hdr) { } }
    public partial class GradientUsageAttribute : Attribute { public GradientUsageAttribute(bool hdr) { } }
    public partial class ContextMenuItemAttribute : Attribute { public ContextMenuItemAttribute(string name, string function) { } }
    public partial class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public partial class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
