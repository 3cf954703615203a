/*
 * Works out the starting value of every type and variable. InitialValueResolver caches one default
 * value per Type. It dispatches on the kind of type: structures and function blocks become
 * field-by-field StructInitialvalue, arrays become run-length ArrayInitialvalue, derived types
 * reuse their base type, and all other types get a SimpleInitialvalue. Declared initializers are
 * then merged on top of these defaults. For structures the merge goes by field name, for arrays
 * the runs are cut or padded to the element count, and simple values are replaced outright. Merges
 * always work on clones, so cached defaults stay unchanged.
 */
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Common;
using RALROVO.SharkPLC.Compiler.Common.Errors;
using RALROVO.SharkPLC.Compiler.Utilities;
using static RALROVO.SharkPLC.Compiler.Utilities.Formatters;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using static RALROVO.SharkPLC.Compiler.STLib.InitialValueResolver;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    public class InitialValueResolver
    {
        /// <summary>
        /// Holds one computed default per type, filled lazily by GetInitialValue(Type). Nested
        /// fields and array elements reuse these entries instead of rebuilding them.
        /// </summary>
        Dictionary<Type, InitialValue> m_Type2Iv = new Dictionary<Type, InitialValue>();

        /// <summary>
        /// A variable whose parent is a Type is a field of a structure or function block. Its value
        /// comes from the parent type's merged StructInitialvalue, matched by field name, and
        /// ArgumentException is thrown if no entry matches. Any other variable gets its type's
        /// default merged with the variable's own initializer.
        /// </summary>
        public InitialValue GetInitialValue(Variable var)
        {
            if(var.ParentElement is Type)
            {
                foreach (var item in ((StructInitialvalue)GetInitialValue((Type)var.ParentElement)).Values)
                {
                    if (item.FieldName == var.NameIdentifier)
                        return item.Value;
                }
                throw new ArgumentException();
            }
            else
                return GetInitialValue(var.Type, var.InitialValue);

        }

        public InitialValue GetInitialValue(Type type)
        {
            InitialValue iv = null;
            // On a cache miss, the value is built by the kind-specific method and then stored.
            // Later calls for the same type return the same instance.
            if (!m_Type2Iv.TryGetValue(type, out iv))
            {
                if (type is StructureType)
                    iv = CreateInitialValue((StructureType)type);
                else if (type is ArrayType)
                    iv = CreateInitialValue((ArrayType)type);
                else if (type is DerivedType)
                    iv = GetInitialValue((DerivedType)type);
                else if(type is FunctionBlockType)
                    iv = CreateInitialValue((FunctionBlockType)type);
                else
                    iv = GetSimpleInitialValue(type);

                m_Type2Iv.Add(type, iv);
            }
            return iv;
        }

        /// <summary>
        /// Only the plain type default is cached. The merged result for an override is built anew
        /// on each call, starting from a clone of the cached default.
        /// </summary>
        public InitialValue GetInitialValue(Type type, InitialValue @override)
        {
            InitialValue retval = null;
            if (@override != null)
                retval = CreateInitialValue(GetInitialValue(type), @override);
            else
                retval = GetInitialValue(type);
            return retval;
        }

        /// <summary>
        /// Each field starts as its type's default merged with the field's own initializer. Then
        /// the structure type's initializer, if it has one, overrides fields by name. For example,
        /// a field declared with 1 and a type initializer giving it 2 ends at 2.
        /// </summary>
        private StructInitialvalue CreateInitialValue(StructureType type)
        {
            var retVal = new StructInitialvalue();
            foreach (var item in type.Fields)
            {
                var value = new StructInitialvalue.Initializator();
                value.FieldName = item.NameIdentifier;
                value.Value = GetInitialValue(item.Type, item.InitialValue);
                retVal.Values.Add(value);
            }
            retVal = CreateInitialValue(retVal, (StructInitialvalue)type.InitialValue);
            retVal.Type = type;
            return retVal;
        }
        /// <summary>
        /// The values of the parent block come first, then this block's own variables, so the entry
        /// order follows the inherited layout. Overrides from the block's own initializer are
        /// applied last, by name, across both groups.
        /// </summary>
        private StructInitialvalue CreateInitialValue(FunctionBlockType type)
        {
            var retVal = new StructInitialvalue();
            if(type.SuperBlockOrigType != null)
            {
                var si = (StructInitialvalue)GetInitialValue(type.SuperBlockOrigType);
                retVal.Values.AddRange(si.Values);
            }
            foreach (var item in type.Variables)
            {
                var value = new StructInitialvalue.Initializator();
                value.FieldName = item.NameIdentifier;
                value.Value = GetInitialValue(item.Type, item.InitialValue);
                retVal.Values.Add(value);
            }
            retVal = CreateInitialValue(retVal, (StructInitialvalue)type.InitialValue);
            retVal.Type = type;
            return retVal;
        }
        
        /// <summary>
        /// A null initializer takes the branch of the two-argument overload that builds a single
        /// run covering every element.
        /// </summary>
        private ArrayInitialvalue CreateInitialValue(ArrayType type)
        {
            return CreateInitialValue(type, (ArrayInitialvalue)type.InitialValue);
        }
        /// <summary>
        /// The base type's default is merged with the derived type's own initializer. The result is
        /// cached under the derived type and is never written back into the base type's entry.
        /// </summary>
        private InitialValue GetInitialValue(DerivedType type)
        {
            return GetInitialValue(type.BaseType, type.InitialValue);
        }
        /// <summary>
        /// A declared initial value is used as it is. Otherwise the value falls back to a default
        /// for the kind of type: the low bound of a subrange (a 5..10 subrange starts at 5), the
        /// first value of an enumeration, an empty string, 0 as a real for types under AnyReal, and
        /// 0 as a number for other elementary types. Any other type gets an empty value. Only the
        /// one matching slot is set.
        /// </summary>
        private SimpleInitialvalue GetSimpleInitialValue(Type type)
        {
            SimpleInitialvalue si;
            if (type.InitialValue != null)
                si = (SimpleInitialvalue)type.InitialValue;
            else
            {
                if (type is SubrangeType)
                {
                    si = new SimpleInitialvalue();
                    si.NumericValue = ((SubrangeType)type).LowBound;
                }
                else if (type is EnumeratedType)
                {
                    si = new SimpleInitialvalue();
                    // Reading Values[0] requires the enumeration to declare at least one value.
                    si.EnumValue = ((EnumeratedType)type).Values[0];
                }
                else if (type is StringType)
                {
                    si = new SimpleInitialvalue();
                    si.StringValue = string.Empty;
                }
                else if (type is ElementaryType)
                {
                    si = new SimpleInitialvalue();
                    if (BackendHelpers.IsGenericParent(type, GenericType.AnyReal))
                        si.RealValue = 0;
                    else
                        si.NumericValue = 0;
                }
                else
                    si = new SimpleInitialvalue();
                si.Type = type;
            }
            return si;
        }

        /// <summary>
        /// Clones the base so the cached default is never changed. Override entries are keyed by
        /// field name, and override names missing from the base are ignored. Each matched field is
        /// merged recursively, so a nested structure override replaces only the subfields it names.
        /// A field name that appears twice in the override makes Dictionary.Add throw.
        /// </summary>
        private StructInitialvalue CreateInitialValue(StructInitialvalue baseiv, StructInitialvalue overrideiv)
        {
            baseiv = (StructInitialvalue)baseiv.Clone();

            if (overrideiv != null)
            {
                var dic = new Dictionary<IIdentifier, InitialValue>();
                foreach (var item in overrideiv.Values)
                {
                    dic.Add(item.FieldName, item.Value);
                }

                for (int i = 0; i < baseiv.Values.Count; i++)
                {
                    InitialValue val;
                    if (dic.TryGetValue(baseiv.Values[i].FieldName, out val))
                    {
                        // Initializator is a struct, and the list indexer returns a copy, so the
                        // changed copy must be written back into the list.
                        var temp = baseiv.Values[i];
                        temp.Value = CreateInitialValue(temp.Value, val);
                        baseiv.Values[i] = temp;
                    }
                }
            }
            return baseiv;
        }

        /// <summary>
        /// Fits the override runs to exactly OverallElementCount elements, and merges each run's
        /// value with the element default. For an array of 5 elements with runs 2×a and 4×b, the
        /// running count goes 2, then 6 &gt; 5, so the second run shrinks to 3 and any later runs
        /// are dropped. With only 2×a, a run of 3 element defaults is appended.
        /// </summary>
        private ArrayInitialvalue CreateInitialValue(ArrayType elementiv, ArrayInitialvalue overrideiv)
        {
            if (overrideiv != null)
            {
                overrideiv = (ArrayInitialvalue)overrideiv.Clone();

                int count = 0;
                int maxcount = elementiv.OverallElementCount;

                for (int i = 0; i < overrideiv.Values.Count; i++)
                {
                    var temp = overrideiv.Values[i];
                    // Merging with the element default lets a partial structure element keep
                    // defaults for the fields it does not name.
                    temp.Value = CreateInitialValue(GetInitialValue(elementiv.ElementType), temp.Value);

                    count += temp.Arity;
                    if (count > maxcount)
                    {
                        temp.Arity -= count - maxcount;
                        overrideiv.Values[i] = temp;
                        // Entries after the cut are removed, as in the exact-count branch.
                        if (i < overrideiv.Values.Count - 1)
                            overrideiv.Values.RemoveRange(i + 1, (overrideiv.Values.Count - 1) - i);
                        break;
                    }
                    else if (count == maxcount)
                    {
                        overrideiv.Values[i] = temp;
                        if (i < overrideiv.Values.Count - 1)
                            overrideiv.Values.RemoveRange(i + 1, (overrideiv.Values.Count - 1) - i);
                        break;
                    }
                    else
                        overrideiv.Values[i] = temp;
                }
                // This can only be reached after the loop ran through every run without hitting
                // the limit, so the element defaults fill the remaining slots.
                if (count < maxcount)
                {
                    var ini = new ArrayInitialvalue.Initializator();
                    ini.Arity = maxcount - count;
                    ini.Value = GetInitialValue(elementiv.ElementType);
                    overrideiv.Values.Add(ini);
                }
                overrideiv.Type = elementiv;
            }
            else
            {
                // With no override, a single run repeats the element type's cached default for
                // every element.
                overrideiv = new ArrayInitialvalue();
                overrideiv.Type = elementiv;

                ArrayInitialvalue.Initializator ini = new ArrayInitialvalue.Initializator();
                ini.Value = GetInitialValue(elementiv.ElementType);
                ini.Arity = elementiv.OverallElementCount;
                overrideiv.Values.Add(ini);
            }
            return overrideiv;
        }
        /// <summary>
        /// Picks the merge by the shape of the base value and casts the override to that same
        /// shape. A simple override replaces the base. A null override returns the base itself,
        /// which may be the cached instance and is not cloned.
        /// </summary>
        private InitialValue CreateInitialValue(InitialValue baseiv, InitialValue overrideiv)
        {
            if (overrideiv != null)
            {
                if (baseiv is StructInitialvalue)
                    return CreateInitialValue((StructInitialvalue)baseiv, (StructInitialvalue)overrideiv);
                else if (baseiv is ArrayInitialvalue)
                    return CreateInitialValue((ArrayType)baseiv.Type, (ArrayInitialvalue)overrideiv);
                else
                    return overrideiv;
            }
            return baseiv;
        }

        /// <summary>
        /// Lists each cached type by its escaped full name and its value, one pair per line, with a
        /// tab-colon-tab between them.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in m_Type2Iv)
            {
                sb.Append(item.Key.FullNameIdentifier.OptEscapedValue);
                sb.Append("\t:\t");
                sb.AppendLine(item.Value.ToString());
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Holds a default for a scalar type in one of four slots. GetSimpleInitialValue fills at most
    /// one of them, and leaves the others null.
    /// </summary>
    public class SimpleInitialvalue : InitialValue
    {
        private decimal? m_NumericValue;
        public decimal? NumericValue { get { return m_NumericValue; } set { m_NumericValue = value; } }

        private double? m_RealValue;
        public double? RealValue { get { return m_RealValue; } set { m_RealValue = value; } }

        private string m_Stringvalue;
        public string StringValue { get { return m_Stringvalue; } set { m_Stringvalue = value; } }

        private IIdentifier m_Enumvalue;
        public IIdentifier EnumValue { get { return m_Enumvalue; } set { m_Enumvalue = value; } }

        public override object Clone()
        {
            // MemberwiseClone copies the four slots and Type. Both string and IIdentifier values
            // are shared with the original.
            return this.MemberwiseClone();
        }
    }

    public class ArrayInitialvalue : InitialValue
    {
        /// <summary>
        /// One run in the array value: Arity consecutive elements that all start with Value.
        /// </summary>
        public struct Initializator
        {
            public int Arity;
            public InitialValue Value;
        }

        public ArrayInitialvalue(List<Initializator> values)
        {
            m_Values = values;
        }

        public ArrayInitialvalue()
            : this(new List<Initializator>())
        {

        }

        private List<Initializator> m_Values;
        public List<Initializator> Values { get { return m_Values; } }

        /// <summary>
        /// Expands the runs into one value per element. For example, runs 2×a and 1×b yield a, a,
        /// b. A run whose Arity is zero or less yields nothing.
        /// </summary>
        public IEnumerable<InitialValue> GetPlainEnumerator()
        {
            foreach (var item in Values)
            {
                for (int i = 0; i < item.Arity; i++)
                {
                    yield return item.Value;
                }
            }
        }

        /// <summary>
        /// Copies each run into a new list, so the runs can be cut or replaced without touching the
        /// original. The InitialValue objects inside the runs stay shared.
        /// </summary>
        public override object Clone()
        {
            var arrayInitialvalue = new ArrayInitialvalue();
            foreach (var item in Values)
            {
                arrayInitialvalue.Values.Add(item);
            }
            arrayInitialvalue.Type = Type;
            return arrayInitialvalue;
        }
    }

    public class StructInitialvalue : InitialValue
    {
        /// <summary>
        /// One entry per field, paired with its value by field name.
        /// </summary>
        public struct Initializator
        {
            public IIdentifier FieldName;
            public InitialValue Value;
            public Flags Flags;
        }
        public StructInitialvalue(List<Initializator> values)
        {
            m_Values = values;
        }

        public StructInitialvalue()
            : this(new List<Initializator>())
        {

        }

        private List<Initializator> m_Values;
        public List<Initializator> Values { get { return m_Values; } }

        /// <summary>
        /// As with the array clone, the entry list is new but the field values are shared, so the
        /// merge code writes back new values instead of changing the old ones.
        /// </summary>
        public override object Clone()
        {
            var structInitialvalue = new StructInitialvalue();
            foreach (var item in Values)
            {
                structInitialvalue.Values.Add(item);
            }
            structInitialvalue.Type = Type;
            return structInitialvalue;
        }
    }

    public abstract class InitialValue : ICloneable, IFormattable
    {
        public abstract object Clone();

        /// <summary>
        /// Returns the runtime class name, such as StructInitialvalue, for example for use in
        /// formatting templates.
        /// </summary>
        public string ClrName { get { return this.GetType().Name; } }

        private Type m_Type;
        public Type Type { get { return m_Type; } set { m_Type = value; } }
        /// <summary>
        /// The parameterless overload passes a null format and provider to the template formatter.
        /// </summary>
        public override string ToString()
        {
            return this.ToString(null, null);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return Formatters.StringTemplateFormatter.Format(format, this, null);
        }
    }
}
