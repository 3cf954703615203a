/*
 * Gathers the variables visible to a program or function block. These are its own declared
 * variables, plus, on request, the global variables referenced by nodes of its FBD graph and the
 * variables named by data-role data points. The LibraryElement overload dispatches on the runtime
 * type. Both global queries read the shared "solution_items" lookup on every call, and each
 * overload removes duplicates before returning.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.Core.Extensions
{
    public static class RootElementsExtensions
    {
        public static IEnumerable<LibraryElement> GetVariables(this LibraryElement elem, bool includeGlobalVariables, bool includeHwMappedVariables)
        {
            // Any other element kind, including null, falls through to an empty sequence.
            if (elem is Program)
                return (elem as Program).GetVariables(includeGlobalVariables, includeHwMappedVariables);
            else if (elem is FunctionBlockType)
                return (elem as FunctionBlockType).GetVariables(includeGlobalVariables, includeHwMappedVariables);
            else
                return Enumerable.Empty<LibraryElement>();
        }

        public static IEnumerable<LibraryElement> GetVariables(this Program prog, bool includeGlobalVariables, bool includeHwMappedVariables)
        {
            // A null program still gets the hardware-mapped part when that flag is set;
            // GetGlobalVariables(null) returns empty because null is neither a Program nor a
            // FunctionBlockType.
            IEnumerable<LibraryElement> vars = (prog != null) ? prog.Variables : Enumerable.Empty<Variable>();

            if (includeGlobalVariables)
                vars = vars.Concat(GetGlobalVariables(prog));

            if (includeHwMappedVariables)
                vars = vars.Concat(GetHwMappedGlobalVariables());

            // Distinct uses the elements' default equality, so a variable found both locally and
            // through a global or mapped lookup appears once.
            return vars.Distinct();
        }

        public static IEnumerable<LibraryElement> GetVariables(this FunctionBlockType fb, bool includeGlobalVariables, bool includeHwMappedVariables)

        {
            // Same null handling as the Program overload: only the requested lookup parts remain.
            IEnumerable<LibraryElement> vars = (fb != null) ? fb.Variables : Enumerable.Empty<Variable>();

            if (includeGlobalVariables)
                vars = vars.Concat(GetGlobalVariables(fb));

            if (includeHwMappedVariables)
                vars = vars.Concat(GetHwMappedGlobalVariables());

            return vars.Distinct();
        }

        /// <summary>
        /// Each data point whose role is Data contributes two name sequences, its forward and its
        /// reverse mapping definition. A name is a sequence of segments that is resolved against
        /// the parser's library elements. Unresolved names are dropped silently.
        /// </summary>
        public static IEnumerable<LibraryElement> GetHwMappedGlobalVariables()
        {
            // Obtener los Data Points de tipo general (las variables mapeadas)
            IEnumerable<object> datapoints = GlobalContext.LookupManager
                .GlobalLookup["solution_items"]
                .WhereIsItem<object>("datapoint")
                .Where(datapoint => DataPointProperties.RoleProperty.Get(datapoint) == DataPointRole.Data);

            // Obtener el nombre de las variables de cada Data Point, ya sea en variable o como un nombre simple con puntos
            IEnumerable<IEnumerable<string>> variables = datapoints.Select(dp => DataPointProperties.MappingDefinition.Get(dp)).Concat(datapoints.Select(dp => DataPointProperties.RevMappingDefinition.Get(dp)));

            // Dado que hay algunas esclavas cuyas variables pueden ser null
            variables = variables.Where(varname => varname != null && varname.Any());

            // Convertir los nombres en LibraryElementReferences del parser
            IEnumerable<LibraryElementReference> references = variables.Select(varname =>
            {
                // The "as" cast leaves identifier null when AsIdentifier returns something other
                // than a compound identifier.
                ICompoundIdentifier identifier =
                    varname.AsIdentifier() // crea un CompoundIdentifier
                        as ICompoundIdentifier;

                return LibraryElementReference.Create(identifier, string.Empty);
            });

            // Dejar solo las referencias resueltas
            references = references.Where(variableref => variableref.IsResolved);

            // Eliminar las referencias repetidas
            references = references.Distinct();

            // Tomar las variables a las que se refiere cada referencia
            IEnumerable<LibraryElement> variableElements = references.Select(variableref => variableref.Element);

            // Dejar LibraryElements no nulos
            variableElements = variableElements.Where(variable => variable != null);

            // ToArray runs the lookup query once, at call time, instead of again on every
            // enumeration by the caller.
            return variableElements.ToArray();
        }

        /// <summary>
        /// Finds the first code unit in the solution whose declaration reference equals this
        /// element's reference. If that unit's document is an FBD graph, it returns the Global-kind
        /// variables referenced by its nodes. One variable used by several nodes appears once per
        /// node here; the GetVariables overloads remove those duplicates.
        /// </summary>
        public static IEnumerable<LibraryElement> GetGlobalVariables(LibraryElement elem)
        {
            if (elem is Program || elem is FunctionBlockType)
            {
                LibraryElementReference elemRef = elem.GetRef();

                object codeUnitDataObject = GlobalContext.LookupManager.GlobalLookup["solution_items"]
                    .Where(item => item.IsItem<object>("codeunit"))
                    .FirstOrDefault(de => CodeUnitProperties.DeclarationReference.Get(de) == elemRef);

                if (codeUnitDataObject != null)
                {
                    // A code unit whose document is not an FbdGraph gives null from the cast and
                    // ends in the empty result.
                    FbdGraph fbdGraph = RALROVO.SharkPLC.IDE.Definitions.ItemProperties.DocumentProperty.Get(codeUnitDataObject) as FbdGraph;

                    if (fbdGraph != null)
                    {
                        return fbdGraph.Nodes
                            .Where(node => node.VariableRef != null)
                            .Select(node => node.VariableRef.Element)
                            .OfType<Variable>()
                            .Where(variable => variable.VarKind == Variable.Kind.Global)
                            .ToArray();
                    }
                }
            }

            return System.Linq.Enumerable.Empty<LibraryElement>();
        }
    }
}
