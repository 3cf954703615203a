using System;
using System.Linq;
using System.Reflection;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    /// <summary>
    /// A grid part that makes the rules of a property for a target (and the object the target was
    /// reached from) in code; null when it has none for it.
    /// </summary>
    public abstract partial class SimplePropertyGridRulesGenerator : SimplePropertyGridPart
    {
        private static readonly MethodInfo m_Generate = typeof(SimplePropertyGridRulesGenerator)
            .GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
            .First(x => x.Name == "GenerateRulesFor" && x.IsGenericMethodDefinition);

        /// <summary>Rules that add nothing: the property keeps its default display (from the
        /// modules' generators, which return them for the properties they don't handle).</summary>
        public static SimplePropertyGridRules<T> EmptyRules<T>()
        {
            return new SimplePropertyGridRules<T>();
        }

        /// <summary>The rules of the options added for the target's type (Add), else rules that add nothing.</summary>
        protected virtual SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
        {
            return GenerateRulesFromOptions(prop, targetSource, target) ?? EmptyRules<T>();
        }

        /// <summary>The rules for a property of any type (dispatched on its value type).</summary>
        public SimplePropertyGridRules GenerateRulesFor(PropertyDefinitionBase prop, object targetSource, object target)
        {
            if (prop == null)
                throw new ArgumentNullException("prop");
            try
            {
                return (SimplePropertyGridRules)m_Generate.MakeGenericMethod(prop.PropertyValueType).Invoke(this, new[] { prop, targetSource, target });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }
    }
}
