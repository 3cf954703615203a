/*
 * Converts project and code model objects into a property target. Variables and library elements
 * become their reference metadata, writable or read-only as asked; FBD nodes go through their
 * variable model, code-unit items through their declaration element, and anything else is returned
 * unchanged. The object overload dispatches on runtime type to the typed overloads.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;


namespace RALROVO.Core.Extensions.HmiEditor
{
    public static class PropertyTargetMappingExtensions
    {
        public static object MapObjectToPropertyTarget(this VariableModel obj, bool writable)
        {
            if (writable)
            {
                return obj.GetRef().GetMetadataWritable(null);
            }
            else
            {
                return obj.GetRef().GetMetadata();
            }
        }

        public static object MapObjectToPropertyTarget(this LibraryElement obj, bool writable)
        {
            if (writable)
            {
                return obj.GetRef().GetMetadataWritable(null);
            }
            else
            {
                return obj.GetRef().GetMetadata();
            }
        }

        public static object MapObjectToPropertyTarget(this FbdNode obj, bool writable)
        {
            // Returns null when the node has no variable model, element or variable; otherwise the
            // VariableModel overload maps the variable with the same flag.
            var variable = obj.GetVariableModel(null);

            if (variable == null || variable.Element == null || variable.Element.Variable == null)
            {
                return null;
            }
            else
            {
                return variable.Element.Variable.MapObjectToPropertyTarget(writable);
            }
        }

        public static object MapObjectToPropertyTarget(this Item obj, bool writable)
        {
            // Only items whose TypeId is "codeunit" are converted. Their element is returned
            // writable whatever flag is passed, and a missing element gives null.
            if (obj.TypeId == "codeunit")
            {
                var element = CodeUnitProperties.DeclarationReference.Get(obj).Element;

                if (element == null)
                {
                    return null;
                }
                else
                {
                    return element.GetRef().GetMetadataWritable(null);
                }
            }
            else
            {
                return obj;
            }
        }

        public static object MapObjectToPropertyTarget(this object obj, bool writable)
        {

            // A null obj throws NullReferenceException at GetType. The casts give each call a
            // specific static type so it binds to a typed overload and does not recurse here.
            // Checks run in order, so the first matching type wins.
            var type = obj.GetType();

            if (typeof(VariableModel).IsAssignableFrom(type))
            {
                return (obj as VariableModel).MapObjectToPropertyTarget(writable);
            }
            else if (typeof(LibraryElement).IsAssignableFrom(type))
            {
                return (obj as LibraryElement).MapObjectToPropertyTarget(writable);
            }
            else if (typeof(FbdNode).IsAssignableFrom(type))
            {
                return (obj as FbdNode).MapObjectToPropertyTarget(writable);
            }
            if (typeof(RALROVO.ApplicationModel.Infrastructure.Document.Item).IsAssignableFrom(type))
            {
                return (obj as RALROVO.ApplicationModel.Infrastructure.Document.Item).MapObjectToPropertyTarget(writable);
            }
            else
            {
                return obj;
            }
        }
    }
}
