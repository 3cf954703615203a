using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    // The mirror keys and property holder the mirrored gadgets (GraphicGadgetMirror,
    // LiveMirroredGadget) use, written from their callers.

    /// <summary>
    /// Holds a mirror's editor-only values (GadgetMirroringProperties, the mirrored gadget
    /// properties); a value set through a property definition is raised as this object's change.
    /// </summary>
    public class GadgetMirrorPropertyHolder : PropertyChangedNotifierBase, IExposedChangedNotificationMethod
    {
        void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// Keys a mirror's property holder on the mirror root: one holder for each mirror object.
    /// </summary>
    public sealed class NonPersistentMirrorKey : IEquatable<NonPersistentMirrorKey>
    {
        private readonly object m_Mirror;

        public NonPersistentMirrorKey(object mirror)
        {
            m_Mirror = mirror ?? throw new ArgumentNullException(nameof(mirror));
        }

        public bool Equals(NonPersistentMirrorKey other) => other != null && ReferenceEquals(m_Mirror, other.m_Mirror);

        public override bool Equals(object obj) => Equals(obj as NonPersistentMirrorKey);

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(m_Mirror);
    }

    /// <summary>
    /// A link of the mirrored gadget resolved for the mirror's variable: equal when the source link,
    /// the mirror's variable and the property are the same.
    /// </summary>
    public struct MirroredLinkKey : IEquatable<MirroredLinkKey>
    {
        public MirroredLinkKey(HmiLinkBase sourceLink, HmiLinkBase variable, PropertyDefinitionBase property)
        {
            SourceLink = sourceLink;
            Variable = variable;
            Property = property;
        }

        public HmiLinkBase SourceLink { get; }

        public HmiLinkBase Variable { get; }

        public PropertyDefinitionBase Property { get; }

        public bool Equals(MirroredLinkKey other) =>
            Equals(SourceLink, other.SourceLink) && Equals(Variable, other.Variable) && Equals(Property, other.Property);

        public override bool Equals(object obj) => obj is MirroredLinkKey other && Equals(other);

        public override int GetHashCode() =>
            ((SourceLink?.GetHashCode() ?? 0) * 397 ^ (Variable?.GetHashCode() ?? 0)) * 397 ^ (Property?.GetHashCode() ?? 0);
    }

    /// <summary>
    /// The chart mappings a mirror copied from its source gadget: equal while the source mappings,
    /// the mirror's variable and the property stay the same, so the copy is reused.
    /// </summary>
    public sealed class MirroredChartMappingsKey : IEquatable<MirroredChartMappingsKey>
    {
        public MirroredChartMappingsKey(ChartMappings sourceMappings, HmiLinkBase variable, PropertyDefinitionBase property)
        {
            SourceMappings = sourceMappings;
            Variable = variable;
            Property = property;
        }

        public ChartMappings SourceMappings { get; }

        public HmiLinkBase Variable { get; }

        public PropertyDefinitionBase Property { get; }

        public bool Equals(MirroredChartMappingsKey other) =>
            other != null && ReferenceEquals(SourceMappings, other.SourceMappings) && Equals(Variable, other.Variable) && Equals(Property, other.Property);

        public override bool Equals(object obj) => Equals(obj as MirroredChartMappingsKey);

        public override int GetHashCode() =>
            ((SourceMappings != null ? System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(SourceMappings) : 0) * 397 ^ (Variable?.GetHashCode() ?? 0)) * 397 ^ (Property?.GetHashCode() ?? 0);
    }
}
