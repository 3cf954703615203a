/*
 * Collects the type helpers the compiler backend uses for IEC 61131-3 style types, plus one shared
 * label counter. A literal constant gets its type from its prefix in ConstantGetExplicitType or
 * from its value in ConstantGetImplicitType, and ConstantValueFit checks the value against that
 * type. ConstantGetInitval_ combines these with IsImplicitlyConvertible and a cast to build a
 * SimpleInitialvalue. Convertibility rests on three things: a fixed table of elementary kind pairs
 * filled by the static constructor, walks over function block and interface hierarchies, and
 * structural equality for enums, arrays, pointers, references and strings. Generic families map
 * concrete types to their group and back, and GetCommonType and GetGenericNearest choose a target
 * type for mixed operands.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;


namespace RALROVO.SharkPLC.Compiler.Backend
{
  /// <summary>
  /// Every member is static and works on the compiler's type and syntax objects passed in. The only
  /// shared state is the label counter and the compatibility table; the static constructor fills
  /// the table and the shown code afterwards only reads it.
  /// </summary>
  public static class BackendHelpers
  {

    /// <summary>
    /// Process-wide counter behind GenerateRandomLabel. It starts at zero and only moves by atomic
    /// increments, so the first label handed out is numbered 1.
    /// </summary>
    private static long m_LabelCounter;

    /// <summary>
    /// Builds a unique identifier from a fresh GUID. The N format gives 32 hex digits with no
    /// hyphens, and the leading X makes the result start with a letter rather than a digit.
    /// </summary>
    public static string GenerateRandomId()
    {
      return "X" + Guid.NewGuid().ToString("N");
    }

    public static string GenerateRandomLabel()
    {
      // Labels come from a counter, not from chance. Interlocked.Increment lets concurrent callers
      // share the counter without two of them receiving the same number, and the counter is never
      // reset, so labels stay unique for the whole process.
      long l_LabelCounter = Interlocked.Increment(ref m_LabelCounter);
      // The invariant culture keeps the digits free of culture-specific formatting, so the third
      // label is always i_3.
      string l_RandLabel = "i_" + l_LabelCounter.ToString(CultureInfo.InvariantCulture);
      return l_RandLabel;
    }


    /// <summary>
    /// Compares two prototypes member by member: the same number of parameters, pairwise equal
    /// variables in the same order, the same return flag, and the same dynamic argument count
    /// limits. The return types and dynamic argument types must each be both null or equal by
    /// IsEqual on types. Because parameters are compared in order, prototypes that differ only in
    /// parameter order compare unequal.
    /// </summary>
    public static bool IsEqual(this FunctionPrototype ft1, FunctionPrototype ft2)
    {
      bool l_equal = true;
      // A count mismatch fails at once. Otherwise the loop stops at the first unequal parameter;
      // the later checks are still ANDed in but cannot turn the result back to true.
      if(ft1.Variables.Count == ft2.Variables.Count)
      {
        for(int i=0;i<ft1.Variables.Count;i++)
        {
          if(!IsEqual(ft1.Variables[i] , ft2.Variables[i]))
          {
            l_equal = false;
            break;
          }
        }
      }
      else
        l_equal = false;

      l_equal &= ft2.HasReturnValue == ft1.HasReturnValue;
      l_equal &= ft2.MaxDynamicCount == ft1.MaxDynamicCount;
      l_equal &= ft2.MinDynamicCount == ft1.MinDynamicCount;
      // Null-aware type comparison: two null types count as equal, exactly one null counts as
      // unequal, and only when both are set is the structural IsEqual consulted.
      l_equal &= ((ft2.ReturnType == null && ft1.ReturnType == null) || 
        (ft2.ReturnType != null && ft1.ReturnType != null && IsEqual(ft2.ReturnType, ft1.ReturnType)));
      l_equal &= ((ft2.DynamicVariablesType == null && ft1.DynamicVariablesType == null) || 
        (ft2.DynamicVariablesType != null && ft1.DynamicVariablesType != null && IsEqual(ft2.DynamicVariablesType, ft1.DynamicVariablesType)));
      return l_equal;
    }

    /// <summary>
    /// Two variables are equal when name, type, access modifiers, kind and modifiers all agree. The
    /// type check goes through IsEqual on types, so a derived alias and its base type count as the
    /// same type.
    /// </summary>
    public static bool IsEqual(this Variable v1, Variable v2)
    {
      bool l_equal = true;
      l_equal &= v1.NameIdentifier.Equals((IIdentifier)v2.NameIdentifier);
      l_equal &= IsEqual(v1.Type , v2.Type);
      l_equal &= v1.VarAccessModifiers == v2.VarAccessModifiers;
      l_equal &= v1.VarKind == v2.VarKind;
      l_equal &= v1.VarModifiers == v2.VarModifiers;
      return l_equal;
    }


    /// <summary>
    /// Follows SuperBlock links upward until it reaches a block with no super block, and returns
    /// that block. A block without a super block is its own root. The loop relies on the chain
    /// ending in a block whose SuperBlock is null.
    /// </summary>
    public static FunctionBlockType GetRootSuper(FunctionBlockType type)
    {
      while(type.SuperBlock != null)
        type = type.SuperBlock;

      return type;
    }

    /// <summary>
    /// Lazily yields the ancestors only, nearest first, and leaves out type itself. A block without
    /// a super block yields nothing, and because this is an iterator, nothing is walked until the
    /// caller enumerates.
    /// </summary>
    public static IEnumerable<FunctionBlockType> GetSuperChain(this FunctionBlockType type)
    {
      while(type.SuperBlock != null)
      {
        yield return type.SuperBlock;
        type = type.SuperBlock;
      }
    }

    /// <summary>
    /// Same walk as GetSuperChain, but type is yielded first, so for A extends B extends C the
    /// sequence is A, B, C.
    /// </summary>
    public static IEnumerable<FunctionBlockType> GetSelfAndSuperChain(this FunctionBlockType type)
    {
      yield return type;
      while(type.SuperBlock != null)
      {
        yield return type.SuperBlock;
        type = type.SuperBlock;
      }
    }

    /// <summary>
    /// Tests by reference identity, not by IsEqual, whether elem is the block itself or one of its
    /// ancestors. A structurally equal but distinct object does not match.
    /// </summary>
    public static bool IsSelfOrSuper(FunctionBlockType type, LibraryElement elem)
    {
      foreach(var l_type in GetSelfAndSuperChain(type))
      { 
        if(ReferenceEquals(l_type, elem))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Yields the block's own Variable children first, then those of each ancestor up the chain,
    /// each level in Children order. Members of other kinds are skipped, and same-named variables
    /// from different levels are all returned.
    /// </summary>
    public static IEnumerable<Variable> GetSelfAndSuperVariables(this FunctionBlockType type)
    {
      foreach(var l_type in GetSelfAndSuperChain(type))
      {
        foreach(LibraryElement l_elem in l_type.Children)
        {
          if(l_elem is Variable)
            yield return (Variable)l_elem;
        }
      }
    }

    /// <summary>
    /// Yields the interface itself, then every interface reachable through Extends, the ancestors
    /// deduplicated by GetSuperSet.
    /// </summary>
    public static IEnumerable<InterfaceType> GetSelfAndSuperSet(this InterfaceType type)
    {
      yield return type;

      foreach(var base_if in GetSuperSet(type))
        yield return base_if;

    }


    /// <summary>
    /// Collects the whole transitive extends closure into a HashSet before yielding anything. An
    /// interface reached along several paths, as in a diamond where two parents share a base, is
    /// therefore returned once. Results come out in the set's enumeration order, not in declaration
    /// order.
    /// </summary>
    public static IEnumerable<InterfaceType> GetSuperSet(this InterfaceType type)
    {
      HashSet<InterfaceType> l_ifs = new HashSet<InterfaceType>();
      foreach(var map in GetSuperSet_internal(type))
        l_ifs.Add(map);

      foreach(var res in l_ifs)
        yield return res;
    }

    /// <summary>
    /// Depth-first walk: for each directly extended interface it yields that interface and then,
    /// through GetSelfAndSuperSet, everything above it. This recursion runs through GetSuperSet,
    /// and duplicates at this level are removed only by the HashSet there.
    /// </summary>
    public static IEnumerable<InterfaceType> GetSuperSet_internal(InterfaceType type)
    {

      foreach(InterfaceType cif in type.Extends)
      {
        foreach(InterfaceType map in GetSelfAndSuperSet(cif))
          yield return map;
      }
    }

    /// <summary>
    /// Concrete members of ANY and ANY_ELEMENTARY handed out by GetGenericRepresentants: every
    /// elementary kind plus the default string type. The arrays are shared static instances, so
    /// whatever a caller writes into a returned array is seen by every later call.
    /// </summary>
    static Type[] m_Any = new Type[]
    {
      ElementaryType.Sint,ElementaryType.Dint , ElementaryType.Int, ElementaryType.Lint,
      ElementaryType.Usint,ElementaryType.Uint, ElementaryType.Udint, ElementaryType.Ulint,
      ElementaryType.Bool, ElementaryType.Byte,ElementaryType.Word, ElementaryType.Dword, ElementaryType.Lword , 
      ElementaryType.Real, ElementaryType.Lreal, 
      ElementaryType.Time, ElementaryType.Date, ElementaryType.Tod, ElementaryType.Dt,
      ElementaryType.Ltime, ElementaryType.Ldate, ElementaryType.Ltod, ElementaryType.Ldt,
      StringType.DefaultStringType
    };

    /// <summary>
    /// Holds the same members as m_Any.
    /// </summary>
    static Type[] m_AnyElementary = new Type[]
    {
      ElementaryType.Sint,ElementaryType.Dint , ElementaryType.Int, ElementaryType.Lint,
      ElementaryType.Usint,ElementaryType.Uint, ElementaryType.Udint, ElementaryType.Ulint,
      ElementaryType.Bool, ElementaryType.Byte,ElementaryType.Word, ElementaryType.Dword, ElementaryType.Lword, 
      ElementaryType.Real, ElementaryType.Lreal, 
      ElementaryType.Time, ElementaryType.Date, ElementaryType.Tod, ElementaryType.Dt,
      ElementaryType.Ltime, ElementaryType.Ldate, ElementaryType.Ltod, ElementaryType.Ldt,
      StringType.DefaultStringType
    };


    /// <summary>
    /// ANY_MAGNITUDE members: the integer and real types plus the two durations TIME and LTIME,
    /// with no bit, date or string types.
    /// </summary>
    static Type[] m_AnyMagnitude = new Type[]
    {
      ElementaryType.Sint,ElementaryType.Dint , ElementaryType.Int, ElementaryType.Lint,
      ElementaryType.Usint,ElementaryType.Uint, ElementaryType.Udint, ElementaryType.Ulint,
      ElementaryType.Real, ElementaryType.Lreal, 
      ElementaryType.Time, ElementaryType.Ltime 
    };

    /// <summary>
    /// ANY_NUM members: the eight integer kinds and the two real kinds.
    /// </summary>
    static Type[] m_AnyNum = new Type[]
    {
      ElementaryType.Sint,ElementaryType.Dint , ElementaryType.Int, ElementaryType.Lint,
      ElementaryType.Usint,ElementaryType.Uint, ElementaryType.Udint, ElementaryType.Ulint,
      ElementaryType.Real, ElementaryType.Lreal
    };

    static Type[] m_AnyReal = new Type[]
    {
      ElementaryType.Real, ElementaryType.Lreal
    };

    static Type[] m_AnyInt = new Type[]
    {
      ElementaryType.Sint,ElementaryType.Dint , ElementaryType.Int, ElementaryType.Lint,
      ElementaryType.Usint,ElementaryType.Uint, ElementaryType.Udint, ElementaryType.Ulint
    };

    /// <summary>
    /// ANY_BIT members, BOOL included as the one-bit string.
    /// </summary>
    static Type[] m_AnyBit = new Type[]
    {
      ElementaryType.Bool, ElementaryType.Byte,ElementaryType.Word, ElementaryType.Dword, ElementaryType.Lword
    };

    static Type[] m_AnyString = new Type[]
    {
      StringType.DefaultStringType
    };

    /// <summary>
    /// ANY_DATE members: date, time of day and date-and-time, each in normal and long form. The
    /// durations are kept separately in m_AnyDuration.
    /// </summary>
    static Type[] m_AnyDate = new Type[]
    {
      ElementaryType.Date, ElementaryType.Tod, ElementaryType.Dt,
      ElementaryType.Ldate, ElementaryType.Ltod, ElementaryType.Ldt
    };

    static Type[] m_AnyDuration = new Type[]
    {
      ElementaryType.Time, ElementaryType.Ltime
    };

    /// <summary>
    /// Returned for ANY_DERIVED and for every generic kind without a concrete list, such as
    /// ANY_POINTER and ANY_REF, so callers get an empty array instead of null.
    /// </summary>
    static Type[] m_Emptytypeset = new Type[]
    {
    };

    /// <summary>
    /// Reports whether a constant is a valid integer. The type comes from its prefix, or failing
    /// that from its value, and the value must fit that type. Example: an unprefixed 7 becomes
    /// DINT, whose family is AnyInt, so the result is true. 7.5 becomes REAL and gives false, and a
    /// BOOL-prefixed 1 gives false because BOOL belongs to AnyBit.
    /// </summary>
    public static bool ConstantIsIntegral(this ConstantNode node)
    {
      bool l_error = false;
      // No library or scope stack is passed, so any prefix other than the built-in type names
      // counts as an error here. The implicit step gets no enumeration scope either, so an
      // unprefixed enum value cannot get a type.
      Type l_type = ConstantGetExplicitType(node, null, null, out l_error);
      if(l_type == null && !l_error)
        l_type = ConstantGetImplicitType(node, null, null, null, out l_error);
      else if(l_type != null)
        l_error = !ConstantValueFit(node, l_type);

      // The family is compared by reference with the shared GenericType.AnyInt instance that
      // GetTypeGenericType returns.
      return !l_error && l_type != null && ReferenceEquals(GetTypeGenericType(l_type), GenericType.AnyInt);
    }

    /// <summary>
    /// Narrows the decimal integer value to a 32-bit int. A value outside int range, for example
    /// 3000000000, makes the cast throw OverflowException; that becomes a compiler error, and 0 is
    /// returned. The node must carry an integer value, since reading Value of an empty nullable
    /// throws InvalidOperationException.
    /// </summary>
    public static int ConstantGetInt(ConstantNode node, CompilationResults results)
    {
      int l_val = 0;
      try
      {
        l_val = (int)node.IntegerValue.Value;
      }
      catch(OverflowException)
      {
        SemanticMessage.EmitError(node, CompilerMessageCode.ConstantValueOverflow, GT._("constant '{0}' doesn't fit the 32 bit extents"), node.Text);
      }
      return l_val;
    }

    /// <summary>
    /// Returns the integer value as a decimal. It throws ApplicationException when the node holds
    /// no integer value, as with a floating or string constant.
    /// </summary>
    public static decimal ConstantGetDecimal(this ConstantNode node, CompilationResults results)
    {
      decimal l_val = 0;
      if(node.IntegerValue.HasValue)
        l_val = node.IntegerValue.Value;
      else
        throw new ApplicationException();
      return l_val;
    }

    /// <summary>
    /// An integer value takes priority over a floating value, and either is narrowed to float, so
    /// the result has single precision. A node with neither value throws ApplicationException.
    /// </summary>
    public static float ConstantGetFloat(ConstantNode node)
    {
      float l_val = 0f;
      if(node.IntegerValue.HasValue)
        l_val = (float)node.IntegerValue.Value;
      else if(node.FPValue.HasValue)
        l_val = (float)node.FPValue.Value;
      else
        throw new ApplicationException();
      return l_val;
    }

    /// <summary>
    /// Like ConstantGetFloat but keeps double precision. An integer value goes from decimal to
    /// double, which rounds integers beyond 2^53.
    /// </summary>
    public static double ConstantGetDouble(ConstantNode node)
    {
      double l_val = 0d;
      if(node.IntegerValue.HasValue)
        l_val = (double)node.IntegerValue.Value;
      else if(node.FPValue.HasValue)
        l_val = node.FPValue.Value;
      else
        throw new ApplicationException();
      return l_val;
    }

    /// <summary>
    /// Maps the first element of the constant's type prefix to a type. The built-in names are
    /// matched by case-sensitive string comparison, so the prefix must already be lower case to hit
    /// them. A constant without a prefix returns null with error false, which callers take as a
    /// request for implicit typing. A prefix that is neither built in nor found returns null with
    /// error true.
    /// </summary>
    public static Type ConstantGetExplicitType(ConstantNode node, CompoundTable lib, IEnumerable<LibraryElement> nmcpcStack, out bool error)
    {
      Type l_resultType = null;
      error = false;
      if(node.ConstantType != null)
      {
        switch(node.ConstantType[0])
        {
          case "bool":
            l_resultType = ElementaryType.Bool;
            break;
          case "time":
            l_resultType = ElementaryType.Time;
            break;
          case "tod":
            l_resultType = ElementaryType.Tod;
            break;
          case "date":
            l_resultType = ElementaryType.Date;
            break;
          case "dt":
            l_resultType = ElementaryType.Dt;
            break;
          case "ltime":
            l_resultType = ElementaryType.Ltime;
            break;
          case "ltod":
            l_resultType = ElementaryType.Ltod;
            break;
          case "ldate":
            l_resultType = ElementaryType.Ldate;
            break;
          case "ldt":
            l_resultType = ElementaryType.Ldt;
            break;
          case "lreal":
            l_resultType = ElementaryType.Lreal;
            break;
          case "byte":
            l_resultType = ElementaryType.Byte;
            break;
          case "word":
            l_resultType = ElementaryType.Word;
            break;
          case "dword":
            l_resultType = ElementaryType.Dword;
            break;
          case "lword":
            l_resultType = ElementaryType.Lword;
            break;
          case "sint":
            l_resultType = ElementaryType.Sint;
            break;
          case "int":
            l_resultType = ElementaryType.Int;
            break;
          case "dint":
            l_resultType = ElementaryType.Dint;
            break;
          case "lint":
            l_resultType = ElementaryType.Lint;
            break;
          case "usint":
            l_resultType = ElementaryType.Usint;
            break;
          case "uint":
            l_resultType = ElementaryType.Uint;
            break;
          case "udint":
            l_resultType = ElementaryType.Udint;
            break;
          case "ulint":
            l_resultType = ElementaryType.Ulint;
            break;
          case "real":
            l_resultType = ElementaryType.Real;
            break;
          case "string":
            l_resultType = StringType.DefaultStringType;
            break;
          default:
            // Other prefixes are looked up only when both a library and a scope stack are given.
            // The lookup uses the whole prefix as a compound name, not just its first element.
            if(lib != null && nmcpcStack != null)
            {
              //unknown constant prefix
              LibraryElement l_elem = lib.FindAny(
                nmcpcStack, CanonicalCompoundIdentifier.Create(node.ConstantType, false));
              
              // Only enumerated and elementary types may serve as a prefix. Anything else found
              // under that name, or nothing at all, sets the error flag and leaves the result
              // null.
              if(l_elem is EnumeratedType || l_elem is ElementaryType)
                l_resultType = l_elem as Type;
              else
                error = true;
            }
            else
              error = true;

            break;
        }
      }
      return l_resultType;
    }


    /// <summary>
    /// Checks whether the constant's value can be stored in type t once derived aliases are
    /// stripped. Elementary types test which kind of value is present and its range, enums test
    /// that the value names one of their members, strings need a string value, and subranges test
    /// both the integral type and the bounds. Structures, arrays, pointers and the other types
    /// flagged below never accept a constant, while a type matching no branch leaves the error flag
    /// unset and is accepted.
    /// </summary>
    public static bool ConstantValueFit(this ConstantNode node, Type t)
    {
      // The signed limits are widened into int and long locals and promoted in the decimal
      // comparisons below. For SINT, 128 fails because it exceeds 127.
      int l_sintMin = sbyte.MinValue;
      int l_sintMax = sbyte.MaxValue;

      int l_intMin = short.MinValue;
      int l_intMax = short.MaxValue;

      int l_dintMin = int.MinValue;
      int l_dintMax = int.MaxValue;

      long l_lintMin = long.MinValue;
      long l_lintMax = long.MaxValue;

      bool l_error = false;

      t = BackendHelpers.GetTypeBaseType(t);
      if(t is ElementaryType)
      {
        // Elementary kinds are told apart by comparing the type's name with each kind's canonical
        // name. Date and time kinds need an integer value of any size, and LREAL takes an integer
        // or a floating value. BOOL takes only 0 or 1, bit and unsigned kinds need 0 up to their
        // maximum (WORD and UINT take 0 to 65535), and signed kinds need their two's complement
        // range. A floating value fails every kind but REAL and LREAL.
        if(t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.TIME)) ||
          t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.TOD)) ||
          t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.DATE)) ||
          t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.DT)) ||
          t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.LTIME)) ||
          t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.LTOD)) ||
          t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.LDATE)) ||
          t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.LDT))
          )
          l_error = node.IntegerValue == null;
        else if(t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.LREAL)))
          l_error = node.IntegerValue == null && node.FPValue == null;
        else if(t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.BOOL)))
          l_error = node.IntegerValue == null || node.IntegerValue.Value < 0 || node.IntegerValue.Value > 1;
        else if(t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.BYTE)))
          l_error = node.IntegerValue == null || node.IntegerValue.Value < 0 || node.IntegerValue.Value > 255;
        else if(t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.WORD)))
          l_error = node.IntegerValue == null || node.IntegerValue.Value < 0 || node.IntegerValue.Value > 65535;
        else if(t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.DWORD)))
          l_error = node.IntegerValue == null || node.IntegerValue.Value < 0 || node.IntegerValue.Value > uint.MaxValue;
        else if(t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.LWORD)))
          l_error = node.IntegerValue == null || node.IntegerValue.Value < 0 || node.IntegerValue.Value > ulong.MaxValue;
        else if(t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.SINT)))
          l_error = node.IntegerValue == null || node.IntegerValue.Value < l_sintMin || node.IntegerValue.Value > l_sintMax;
        else if(t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.INT)))
          l_error = node.IntegerValue == null || node.IntegerValue.Value < l_intMin || node.IntegerValue.Value > l_intMax;
        else if(t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.DINT)))
          l_error = node.IntegerValue == null || node.IntegerValue.Value < l_dintMin || node.IntegerValue.Value > l_dintMax;
        else if(t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.LINT)))
          l_error = node.IntegerValue == null || node.IntegerValue.Value < l_lintMin || node.IntegerValue.Value > l_lintMax;
        else if(t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.USINT)))
          l_error = node.IntegerValue == null || node.IntegerValue.Value < 0 || node.IntegerValue.Value > 255;
        else if(t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.UINT)))
          l_error = node.IntegerValue == null || node.IntegerValue.Value < 0 || node.IntegerValue.Value > 65535;
        else if(t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.UDINT)))
          l_error = node.IntegerValue == null || node.IntegerValue.Value < 0 || node.IntegerValue.Value > uint.MaxValue;
        else if(t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.ULINT)))
          l_error = node.IntegerValue == null || node.IntegerValue.Value < 0 || node.IntegerValue.Value > ulong.MaxValue;
        else if(t.NameIdentifier.Equals((IIdentifier)ElementaryType.GetTypename(ElementaryType.Kind.REAL)))
        {
          // A floating value whose magnitude exceeds float.MaxValue fails REAL but still fits
          // LREAL, so a value beyond about 3.4e38 is typed LREAL.
          try
          {
            // A floating value fails only on magnitude, so 1e39 fails while 3e38 passes. An
            // integer value is cast only so that an overflow would reach the catch below; the cast
            // result is discarded.
            if(node.FPValue.HasValue)
              l_error = Math.Abs(node.FPValue.Value) > float.MaxValue;
            else if(node.IntegerValue.HasValue)
              _ = (float)node.IntegerValue.Value;
            else
              l_error = true;
          }
          catch(OverflowException)
          {
            l_error = true;
          }
        }
      }
      else if(t is EnumeratedType)
      {
        EnumeratedType et = (EnumeratedType)t;
        // Membership is tested with a case-preserving identifier built from the value text, so the
        // constant must name one of the type's declared values.
        l_error = node.EnumValue == null || !et.Values.Contains(CasePreservingIdentifier.Create(node.EnumValue));
      }
      else if(t is StringType)
      {
        l_error = node.StringValue == null;
      }
      else if(t is SubrangeType)
      {
        SubrangeType st = (SubrangeType)t;
        // The bound checks run only after the integral type has accepted the value. For an integer
        // integral type that first check already fails on a missing integer value, so Value is not
        // read from an empty nullable. Example: for a subrange 1..10 over INT, 11 fits INT but
        // exceeds HighBound and fails.
        l_error = (!ConstantValueFit(node, st.IntegralType) || 
          node.IntegerValue.Value < st.LowBound || node.IntegerValue.Value > st.HighBound);
      }
      else if(t is UnresolvedType)
      {
        l_error = true;
      } 
      else if(t is InvalidType)
      {
        l_error = true;
      }
      else if(t is StructureType)
      {
        l_error = true;
      }
      else if(t is ArrayType)
      {
        l_error = true;
      }
      else if(t is PointerType)
      {
        l_error = true;
      }
      else if(t is ReferenceType)
      {
        l_error = true;
      }
      else if(t is DerivedType)
      {
        l_error = true;
      }
      else if(t is FunctionBlockType)
      {
        l_error = true;
      }
      else if(t is InterfaceType)
      {
        l_error = true;
      }
      return (!l_error);
    }

    /// <summary>
    /// Derives a type from the value alone. An integer takes the first of DINT, UDINT, LINT and
    /// ULINT whose range holds it, and a floating value takes REAL when ConstantValueFit accepts it
    /// and LREAL otherwise. An enum value must be listed by typeScope, and a string value takes the
    /// default string type. A constant with none of these values returns null with error false.
    /// </summary>
    public static Type ConstantGetImplicitType(ConstantNode node, CompoundTable lib, EnumeratedType typeScope, IEnumerable<LibraryElement> nmcpcStack, out bool error)
    {
      Type l_resultType = null;
      error = false;

      if(node.IntegerValue.HasValue)
      {
        decimal l_val = node.IntegerValue.Value;
        // Example: 100 becomes DINT, and 3000000000 exceeds int.MaxValue but fits uint, so it
        // becomes UDINT. -3000000000 becomes LINT, and anything above ulong.MaxValue or below
        // long.MinValue sets error.
        if(l_val >= int.MinValue && l_val <= int.MaxValue)
          l_resultType = ElementaryType.Dint;
        else if(l_val >= 0 && l_val <= uint.MaxValue)
          l_resultType = ElementaryType.Udint;
        else if(l_val >= long.MinValue && l_val <= long.MaxValue)
          l_resultType = ElementaryType.Lint;
        else if(l_val >= 0 && l_val <= ulong.MaxValue)
          l_resultType = ElementaryType.Ulint;
        else
          error = true;
      }
      else if(node.FPValue.HasValue)
      {
        // Floating constants never set error here; a value too large for REAL still gets LREAL.
        error = false;
        
        if(ConstantValueFit(node,ElementaryType.Real))
          l_resultType = ElementaryType.Real;
        else
          l_resultType = ElementaryType.Lreal;
      }
      else if(node.EnumValue != null)
      {
        // Without an enumeration context an unprefixed enum value cannot get a type here, and it
        // is not looked up anywhere else.
        if(typeScope == null)
          error = true;
        else
        {
          error = !typeScope.Values.Contains(CasePreservingIdentifier.Create(node.EnumValue));
          if (!error)
            l_resultType = typeScope;
        }
      }
      else if(node.StringValue != null)
      {
        // The default string type is returned whatever the string's length.
        l_resultType = StringType.DefaultStringType;
      }
      return l_resultType;
    }

    /// <summary>
    /// Like ConstantGetImplicitType, but picks the smallest integer type that holds the value.
    /// prefersigned decides whether the signed or the unsigned type of each width is tried first.
    /// Constants without an integer value go to ConstantGetImplicitType unchanged.
    /// </summary>
    public static Type ConstantGetImplicitTightType(ConstantNode node, CompoundTable lib, EnumeratedType typeScope, IEnumerable<LibraryElement> nmcpcStack, bool prefersigned, out bool error)
    {
      Type l_resultType = null;
      error = false;

      if(node.IntegerValue.HasValue)
      {
        decimal l_val = node.IntegerValue.Value;
        if(!prefersigned)
        {
          // Unsigned first: any value from 0 to ulong.MaxValue lands in an unsigned type, so only
          // negative values reach a signed one. Example: 200 gives USINT, -5 gives SINT, 40000
          // gives UINT, and -40000 gives DINT.
          if(l_val >= 0 && l_val <= 255)
            l_resultType = ElementaryType.Usint;
          else if(l_val >= -128 && l_val <= 127)
            l_resultType = ElementaryType.Sint;
          else if(l_val >= 0 && l_val <= 65535)
            l_resultType = ElementaryType.Uint;
          else if(l_val >= -32768 && l_val <= 32767)
            l_resultType = ElementaryType.Int;
          else if(l_val >= 0 && l_val <= uint.MaxValue)
            l_resultType = ElementaryType.Udint;
          else if(l_val >= int.MinValue && l_val <= int.MaxValue)
            l_resultType = ElementaryType.Dint;
          else if(l_val >= 0 && l_val <= ulong.MaxValue)
            l_resultType = ElementaryType.Ulint;
          else if(l_val >= long.MinValue && l_val <= long.MaxValue)
            l_resultType = ElementaryType.Lint;
          else
          {
            error = true;
          }
        }
        else
        {
          // Signed first: a value goes to an unsigned type only when it is too large for the
          // signed type of the same width. Example: 100 gives SINT, 200 skips SINT and gives
          // USINT, 40000 gives UINT, and 3000000000 gives UDINT.
          if(l_val >= -128 && l_val <= 127)
            l_resultType = ElementaryType.Sint;
          else if(l_val >= 0 && l_val <= 255)
            l_resultType = ElementaryType.Usint;
          else if(l_val >= -32768 && l_val <= 32767)
            l_resultType = ElementaryType.Int;
          else if(l_val >= 0 && l_val <= 65535)
            l_resultType = ElementaryType.Uint;
          else if(l_val >= int.MinValue && l_val <= int.MaxValue)
            l_resultType = ElementaryType.Dint;
          else if(l_val >= 0 && l_val <= uint.MaxValue)
            l_resultType = ElementaryType.Udint;
          else if(l_val >= long.MinValue && l_val <= long.MaxValue)
            l_resultType = ElementaryType.Lint;
          else if(l_val >= 0 && l_val <= ulong.MaxValue)
            l_resultType = ElementaryType.Ulint;
          else
          {
            error = true;
          }
        }
      }
      else
      {
        l_resultType = ConstantGetImplicitType(node, lib, typeScope, nmcpcStack, out error);
      }
      return l_resultType;
    }

    /// <summary>
    /// Convenience overload with no compilation results, no library, no enumeration scope, and the
    /// default scopes as lookup stack. With a null library, every prefix outside the built-in names
    /// is an error, and unprefixed enum values cannot get a type.
    /// </summary>
    public static Type ConstantGetTypeAndValidate(ConstantNode node, CompoundTable lib, out bool error, out bool stronglyTyped)
    {
      return ConstantGetTypeAndValidate(node, null, lib, null, SymbolTable.DefaultScopes, out error, out stronglyTyped);
    }

    /// <summary>
    /// Types a constant and validates it in one step; on failure it emits a semantic error and
    /// returns null. stronglyTyped is true when the type came from an explicit prefix and false
    /// when it was inferred from the value. ConstantGetInitval_ uses that flag to choose between a
    /// convertibility check and a value-fit check.
    /// </summary>
    public static Type ConstantGetTypeAndValidate(ConstantNode node, CompilationResults results, CompoundTable lib, EnumeratedType typeScope, IEnumerable<LibraryElement> nmcpcStack, out bool error, out bool stronglyTyped)
    {
      error = false;
      stronglyTyped = true;
      // Explicit typing runs first, so a prefix always wins over what the value alone would
      // suggest. Only a constant without a prefix falls through to inference.
      Type l_explicitType = BackendHelpers.ConstantGetExplicitType(node, lib, nmcpcStack, out error);
      if(l_explicitType == null && !error)
      {
        l_explicitType = ConstantGetImplicitType(node, lib, typeScope, nmcpcStack, out error);
        stronglyTyped = false;
      }
      else if(l_explicitType != null)
      {
        // A prefixed constant must also fit its own type, so a SINT prefix on 300 is rejected
        // here, before any target type is considered.
        error = !BackendHelpers.ConstantValueFit(node, l_explicitType);
      }

      // Errors are reported in order of precedence: no type at all, then a value that does not
      // name a member of its enumerated type, then a value outside its declared type's range.
      if (l_explicitType == null)
      {
        SemanticMessage.EmitError(node, CompilerMessageCode.ConstantTypeInferenceFailed, GT._("can't resolve the type of the constant '{0}'"), node.Text);
        return null;
      }
      else if(error && l_explicitType is EnumeratedType)
      {
        SemanticMessage.EmitError(node, CompilerMessageCode.ConstantValueOverflow, GT._("constant's value '{0}' doesn't represent enumerated type '{1:p}'"), node.Text, l_explicitType);
        return null;
      }
      else if(error)
      {
        SemanticMessage.EmitError(node, CompilerMessageCode.ConstantValueOverflow, GT._("constant's value '{0}' doesn't fit its declared type '{1:p}'"), node.Text, l_explicitType);
        return null;
      }

      return l_explicitType;
    }



    /// <summary>
    /// Turns a constant into a SimpleInitialvalue for a variable of targetType. The constant is
    /// typed with the target as enumeration scope and then checked. Elementary targets need
    /// convertibility for prefixed constants or a fitting value for unprefixed ones, subranges need
    /// both, and other targets need convertibility. A passing constant is cast when its type
    /// differs and is stored under the field for the target kind; a failure, or a target kind with
    /// no case below, yields null.
    /// </summary>
    public static SimpleInitialvalue ConstantGetInitval_(
      this ConstantNode node, Type targetType, CompilationResults results, CompoundTable lib, IEnumerable<LibraryElement> nmcpcStack)
    {

      SimpleInitialvalue l_iv = null;
      // Derived aliases are stripped first, so every later test sees the underlying type and an
      // enumerated base type can act as scope for unprefixed enum values.
      targetType = BackendHelpers.GetTypeBaseType(targetType);

      bool l_error, l_strongly;
      Type t = ConstantGetTypeAndValidate(node, results, lib, targetType as EnumeratedType, nmcpcStack, out l_error, out l_strongly);
      if (l_error)
        return null;

      if(targetType is ElementaryType)
      {
        // Example: an unprefixed 300 is typed DINT and, for a USINT target, fails the value-fit
        // test with an overflow error. A constant with an INT prefix holding 5 is rejected for a
        // SINT target even though 5 would fit, because INT to SINT is not in the compatibility
        // table.
        if(l_strongly)
        {
          if(!IsImplicitlyConvertible(t, targetType))
          {
            SemanticMessage.EmitError(node, CompilerMessageCode.InitializerTypecastNotFound, GT._("can't implicitly cast from the strongly typed constant's type '{0:p}' to '{1:p}'"), t, targetType);
            l_error = true;
          }
        }
        else if(!ConstantValueFit(node, targetType))
        {
          SemanticMessage.EmitError(node, CompilerMessageCode.ConstantValueOverflow, GT._("constant '{0}' doesn't fit the target type '{1:p}'"), node.Text, targetType);
          l_error = true;
        }
      }
      else if(targetType is SubrangeType)
      {
        if(l_strongly && !IsImplicitlyConvertible(t, targetType))
        {
          SemanticMessage.EmitError(node, CompilerMessageCode.InitializerTypecastNotFound, GT._("can't implicitly cast from the strongly typed constant's type '{0:p}' to '{1:p}'"), t, targetType);
          l_error = true;
        }
        // The range check runs only when the cast test passed, so a constant gets at most one
        // error message for a subrange target.
        if(!l_error && !ConstantValueFit(node, targetType))
        {
          SemanticMessage.EmitError(node, CompilerMessageCode.ConstantValueOverflow, GT._("constant's value '{0}' doesn't fit the subrange type '{1:p}'. Either the subrange's base type is not convertible or the constant's value lies out of the range allowed for the subrange type"), node.Text, targetType);
          l_error = true;
        }
      }
      else if(!IsImplicitlyConvertible(t, targetType))
      {
        SemanticMessage.EmitError(node, CompilerMessageCode.InitializerTypecastNotFound, GT._("can't implicitly cast from the strongly typed constant's type '{0:p}' to '{1:p}'"), t, targetType);
        l_error = true;
      }

      if(!l_error)
      {
        // When the constant's type differs from the target, _ConstantEvalHelpers.Cast converts it.
        // A null result keeps the original node, and the value is then stored as written.
        if(!IsEqual(t, targetType))
          node = _ConstantEvalHelpers.Cast(t, targetType, node) ?? node;
        
        if(targetType is ElementaryType)
        {
          switch(((ElementaryType)targetType).Type)
          {
            case ElementaryType.Kind.SINT:
            case ElementaryType.Kind.INT:
            case ElementaryType.Kind.DINT:
            case ElementaryType.Kind.LINT:
            case ElementaryType.Kind.USINT:
            case ElementaryType.Kind.UINT:
            case ElementaryType.Kind.UDINT:
            case ElementaryType.Kind.ULINT:
            case ElementaryType.Kind.BOOL:
            case ElementaryType.Kind.BYTE:
            case ElementaryType.Kind.WORD:
            case ElementaryType.Kind.DWORD:
            case ElementaryType.Kind.LWORD:
              // Integer, BOOL and bit kinds store the exact decimal integer value; a node without
              // one throws ApplicationException.
              if(node.IntegerValue != null)
                l_iv = new SimpleInitialvalue() { NumericValue = node.IntegerValue };
              else
                throw new ApplicationException();
              break;
            case ElementaryType.Kind.REAL:
              // REAL values pass through float before being widened to double, so they are stored
              // at single precision: 0.1 is stored as about 0.10000000149.
              l_iv = new SimpleInitialvalue() { RealValue = (double)ConstantGetFloat(node) };
              break;
            case ElementaryType.Kind.LREAL:
              l_iv = new SimpleInitialvalue() { RealValue = ConstantGetDouble(node) };
              break;
            case ElementaryType.Kind.TIME:
            case ElementaryType.Kind.DATE:
            case ElementaryType.Kind.TOD:
            case ElementaryType.Kind.DT:
            case ElementaryType.Kind.LTIME:
            case ElementaryType.Kind.LDATE:
            case ElementaryType.Kind.LTOD:
            case ElementaryType.Kind.LDT:
              // Date and time kinds also store the raw integer value; this method does no unit
              // conversion.
              if(node.IntegerValue != null)
                l_iv = new SimpleInitialvalue() { NumericValue = node.IntegerValue };
              else
                throw new ApplicationException();
              break;
          }
        }
        else if(targetType is EnumeratedType)
        {
          // The stored enum value is the identifier that the target type's GetIdentifier returns
          // for the constant's text.
          l_iv = new SimpleInitialvalue() { EnumValue = ((EnumeratedType)targetType).GetIdentifier(node.EnumValue) };
        }
        else if(targetType is StringType)
        {
          l_iv = new SimpleInitialvalue() { StringValue = node.StringValue };
        }
        else if(targetType is SubrangeType)
        {
          // Subranges store the integer value directly. The checks above have already confirmed
          // that it lies within LowBound and HighBound.
          l_iv = new SimpleInitialvalue() { NumericValue = node.IntegerValue };
        }
      }
      return l_iv;
    }


    /// <summary>
    /// Fills the one-way table of implicit elementary conversions: a pair allows From to To only,
    /// and the reverse needs its own entry. Equal kinds need no entry, because
    /// IsImplicitlyConvertible accepts equal types before it consults the table. C# runs the field
    /// initializer of m_ImplicitCompatSet before this body, even though the field is declared
    /// further down.
    /// </summary>
    static BackendHelpers()
    {
      // Every integer, bit and BOOL kind converts to a real kind. Sources up to 32 bits go to REAL
      // as well as LREAL, while LINT, ULINT and LWORD go only to LREAL.
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.USINT, To = ElementaryType.Kind.REAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.UINT, To = ElementaryType.Kind.REAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.UDINT, To = ElementaryType.Kind.REAL });

      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.USINT, To = ElementaryType.Kind.LREAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.UINT, To = ElementaryType.Kind.LREAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.UDINT, To = ElementaryType.Kind.LREAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.ULINT, To = ElementaryType.Kind.LREAL });

      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.SINT, To = ElementaryType.Kind.REAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.INT, To = ElementaryType.Kind.REAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.DINT, To = ElementaryType.Kind.REAL });

      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.SINT, To = ElementaryType.Kind.LREAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.INT, To = ElementaryType.Kind.LREAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.DINT, To = ElementaryType.Kind.LREAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.LINT, To = ElementaryType.Kind.LREAL });

      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.WORD, To = ElementaryType.Kind.REAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.DWORD, To = ElementaryType.Kind.REAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BYTE, To = ElementaryType.Kind.REAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BOOL, To = ElementaryType.Kind.REAL });

      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.LWORD, To = ElementaryType.Kind.LREAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.WORD, To = ElementaryType.Kind.LREAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.DWORD, To = ElementaryType.Kind.LREAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BYTE, To = ElementaryType.Kind.LREAL });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BOOL, To = ElementaryType.Kind.LREAL });

      // Each bit string widens to every wider bit string, and BOOL to all of them.
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BOOL, To = ElementaryType.Kind.BYTE });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BOOL, To = ElementaryType.Kind.WORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BOOL, To = ElementaryType.Kind.DWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BOOL, To = ElementaryType.Kind.LWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BYTE, To = ElementaryType.Kind.WORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BYTE, To = ElementaryType.Kind.DWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BYTE, To = ElementaryType.Kind.LWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.WORD, To = ElementaryType.Kind.DWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.WORD, To = ElementaryType.Kind.LWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.DWORD, To = ElementaryType.Kind.LWORD });

      // Bit strings convert to integer kinds at least as wide as themselves, signed or unsigned,
      // so BYTE goes to SINT as well as USINT, and LWORD to both LINT and ULINT.
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BOOL, To = ElementaryType.Kind.USINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BOOL, To = ElementaryType.Kind.SINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BOOL, To = ElementaryType.Kind.UINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BOOL, To = ElementaryType.Kind.INT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BOOL, To = ElementaryType.Kind.UDINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BOOL, To = ElementaryType.Kind.DINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BOOL, To = ElementaryType.Kind.ULINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BOOL, To = ElementaryType.Kind.LINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BYTE, To = ElementaryType.Kind.USINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BYTE, To = ElementaryType.Kind.SINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BYTE, To = ElementaryType.Kind.UINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BYTE, To = ElementaryType.Kind.INT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BYTE, To = ElementaryType.Kind.UDINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BYTE, To = ElementaryType.Kind.DINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BYTE, To = ElementaryType.Kind.ULINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.BYTE, To = ElementaryType.Kind.LINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.WORD, To = ElementaryType.Kind.UINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.WORD, To = ElementaryType.Kind.INT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.WORD, To = ElementaryType.Kind.UDINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.WORD, To = ElementaryType.Kind.DINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.WORD, To = ElementaryType.Kind.ULINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.WORD, To = ElementaryType.Kind.LINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.DWORD, To = ElementaryType.Kind.UDINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.DWORD, To = ElementaryType.Kind.DINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.DWORD, To = ElementaryType.Kind.ULINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.DWORD, To = ElementaryType.Kind.LINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.LWORD, To = ElementaryType.Kind.ULINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.LWORD, To = ElementaryType.Kind.LINT });

      // Integer kinds convert to bit strings at least as wide as themselves. Together with the
      // previous group, same-width pairs such as SINT and BYTE, INT and WORD, or DINT and DWORD
      // convert both ways.
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.SINT, To = ElementaryType.Kind.BYTE });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.SINT, To = ElementaryType.Kind.WORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.SINT, To = ElementaryType.Kind.DWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.SINT, To = ElementaryType.Kind.LWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.USINT, To = ElementaryType.Kind.BYTE });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.USINT, To = ElementaryType.Kind.WORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.USINT, To = ElementaryType.Kind.DWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.USINT, To = ElementaryType.Kind.LWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.INT, To = ElementaryType.Kind.WORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.INT, To = ElementaryType.Kind.DWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.INT, To = ElementaryType.Kind.LWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.UINT, To = ElementaryType.Kind.WORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.UINT, To = ElementaryType.Kind.DWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.UINT, To = ElementaryType.Kind.LWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.DINT, To = ElementaryType.Kind.DWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.DINT, To = ElementaryType.Kind.LWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.UDINT, To = ElementaryType.Kind.DWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.UDINT, To = ElementaryType.Kind.LWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.LINT, To = ElementaryType.Kind.LWORD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.ULINT, To = ElementaryType.Kind.LWORD });

      // Integer widening: signed to wider signed, unsigned to wider unsigned, and unsigned to any
      // strictly wider signed kind, so UDINT goes to LINT but not to DINT. No signed kind converts
      // to an unsigned one, so INT to UDINT is not allowed.
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.SINT, To = ElementaryType.Kind.INT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.SINT, To = ElementaryType.Kind.DINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.SINT, To = ElementaryType.Kind.LINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.INT, To = ElementaryType.Kind.DINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.INT, To = ElementaryType.Kind.LINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.DINT, To = ElementaryType.Kind.LINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.USINT, To = ElementaryType.Kind.INT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.USINT, To = ElementaryType.Kind.DINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.USINT, To = ElementaryType.Kind.LINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.USINT, To = ElementaryType.Kind.USINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.USINT, To = ElementaryType.Kind.UINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.USINT, To = ElementaryType.Kind.UDINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.USINT, To = ElementaryType.Kind.ULINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.UINT, To = ElementaryType.Kind.DINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.UINT, To = ElementaryType.Kind.LINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.UINT, To = ElementaryType.Kind.UDINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.UINT, To = ElementaryType.Kind.ULINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.UDINT, To = ElementaryType.Kind.LINT });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.UDINT, To = ElementaryType.Kind.ULINT });

      // REAL widens to LREAL only; no integer kind can be reached from a real kind.
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.REAL, To = ElementaryType.Kind.LREAL });

      // Each short time or date kind widens to its long form. Nothing converts between durations
      // and dates, or between time kinds and numbers.
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.TIME, To = ElementaryType.Kind.LTIME });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.TOD, To = ElementaryType.Kind.LTOD });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.DATE, To = ElementaryType.Kind.LDATE });
      m_ImplicitCompatSet.Add(new ImplicitCompatPair() { From = ElementaryType.Kind.DT, To = ElementaryType.Kind.LDT });
    }

    /// <summary>
    /// Set of allowed From and To kind pairs. The static constructor fills it once, and afterwards
    /// IsImplicitlyConvertible only reads it.
    /// </summary>
    private static HashSet<ImplicitCompatPair> m_ImplicitCompatSet = new HashSet<ImplicitCompatPair>();

    /// <summary>
    /// Key type of the compatibility table. Equals and GetHashCode compare both kinds, so a freshly
    /// built pair finds the stored one. The XOR hash puts A to B and B to A in the same bucket, and
    /// Equals tells them apart.
    /// </summary>
    private struct ImplicitCompatPair
    {
      public ElementaryType.Kind From;
      public ElementaryType.Kind To;
      public override bool Equals(object obj)
      {
        if (obj == null || GetType() != obj.GetType())
          return false;

        ImplicitCompatPair another = (ImplicitCompatPair)obj;
        return another.From == this.From && another.To == this.To;
      }

      public override int GetHashCode()
      {
        return From.GetHashCode() ^ To.GetHashCode();
      }

    }

    /// <summary>
    /// Returns the width in bits: 8 to 64 for integer and bit kinds, 1 for BOOL, 32 for REAL, 64
    /// for LREAL, and 64 for every date and time kind, short forms included. A kind not listed
    /// gives -1. GetCommonType uses these widths to decide which operand is the bigger one.
    /// </summary>
    public static int GetTypeSize(this ElementaryType type)
    {
      int l_size = -1;
      switch(type.Type)
      {
        case ElementaryType.Kind.SINT:
          l_size = sizeof(sbyte) * 8;
          break;
        case ElementaryType.Kind.INT:
          l_size = sizeof(short) * 8;
          break;
        case ElementaryType.Kind.DINT:
          l_size = sizeof(int) * 8;
          break;
        case ElementaryType.Kind.LINT:
          l_size = sizeof(long) * 8;
          break;
        case ElementaryType.Kind.USINT:
          l_size = sizeof(byte) * 8;
          break;
        case ElementaryType.Kind.UINT:
          l_size = sizeof(ushort) * 8;
          break;
        case ElementaryType.Kind.UDINT:
          l_size = sizeof(uint) * 8;
          break;
        case ElementaryType.Kind.ULINT:
          l_size = sizeof(ulong) * 8;
          break;
        case ElementaryType.Kind.BOOL:
          l_size = 1;
          break;
        case ElementaryType.Kind.BYTE:
          l_size = sizeof(byte) * 8;
          break;
        case ElementaryType.Kind.WORD:
          l_size = sizeof(ushort) * 8;
          break;
        case ElementaryType.Kind.DWORD:
          l_size = sizeof(uint) * 8;
          break;
        case ElementaryType.Kind.LWORD:
          l_size = sizeof(ulong) * 8;
          break;
        case ElementaryType.Kind.REAL:
          l_size = sizeof(float) * 8;
          break;
        case ElementaryType.Kind.LREAL:
          l_size = sizeof(double) * 8;
          break;
        case ElementaryType.Kind.TIME:
        case ElementaryType.Kind.DATE:
        case ElementaryType.Kind.TOD:
        case ElementaryType.Kind.DT:
        case ElementaryType.Kind.LTIME:
        case ElementaryType.Kind.LDATE:
        case ElementaryType.Kind.LTOD:
        case ElementaryType.Kind.LDT:
          l_size = sizeof(ulong) * 8;
          break;
      }
      return l_size;
    }

    public static bool IsReal(this ElementaryType type)
    {
      return type.Type == ElementaryType.Kind.LREAL || type.Type == ElementaryType.Kind.REAL;
    }

    /// <summary>
    /// Long forms only: LTIME, LDATE, LDT and LTOD. The short forms are covered by
    /// IsDurationOrTime.
    /// </summary>
    public static bool IsLongDurationOrTime(this ElementaryType type)
    {
      return type.Type == ElementaryType.Kind.LTIME || type.Type == ElementaryType.Kind.LDATE || type.Type == ElementaryType.Kind.LDT || type.Type == ElementaryType.Kind.LTOD;
    }

    public static bool IsDurationOrTime(this ElementaryType type)
    {
      return type.Type == ElementaryType.Kind.TIME || type.Type == ElementaryType.Kind.DATE || type.Type == ElementaryType.Kind.DT || type.Type == ElementaryType.Kind.TOD;
    }

    /// <summary>
    /// Strips derived aliases first, so an alias of LREAL counts as real. Subranges and other
    /// non-elementary types give false.
    /// </summary>
    public static bool IsReal(this Type type)
    {
      type = BackendHelpers.GetTypeBaseType(type);
      return type is ElementaryType && IsReal((ElementaryType)type);
    }

    /// <summary>
    /// Signed here means the signed integer kinds, both real kinds, and all date and time kinds.
    /// Unsigned integers, BOOL and bit strings are unsigned.
    /// </summary>
    public static bool IsTypeSigned(this ElementaryType type)
    {
      bool l_signed = false;
      switch(type.Type)
      {
        case ElementaryType.Kind.SINT:
        case ElementaryType.Kind.INT:
        case ElementaryType.Kind.DINT:
        case ElementaryType.Kind.LINT:
        case ElementaryType.Kind.REAL:
        case ElementaryType.Kind.LREAL:
        case ElementaryType.Kind.TIME:
        case ElementaryType.Kind.DATE:
        case ElementaryType.Kind.TOD:
        case ElementaryType.Kind.DT:
        case ElementaryType.Kind.LTIME:
        case ElementaryType.Kind.LDATE:
        case ElementaryType.Kind.LTOD:
        case ElementaryType.Kind.LDT:
          l_signed = true;
          break;
      }
      return l_signed;
    }

    /// <summary>
    /// Works on the underlying type. A subrange is signed when its integral type is, and every
    /// other non-elementary type, enumerations included, reports unsigned.
    /// </summary>
    public static bool IsTypeSigned(this Type type)
    {
      type = BackendHelpers.GetTypeBaseType(type);
      bool l_signed = false;
      if(type is ElementaryType)
      {
        l_signed = IsTypeSigned((ElementaryType)type);
      }
      else if(type is SubrangeType)
      {
        // Requires the subrange's IntegralType to be an ElementaryType; the cast throws otherwise.
        type = ((SubrangeType)type).IntegralType;
        l_signed = IsTypeSigned((ElementaryType)type);
      }
      return l_signed;
    }

    /// <summary>
    /// Follows DerivedType links down to the first type that is not derived, so an alias of an
    /// alias of INT returns INT. A null type returns null, because the is-test fails for null.
    /// </summary>
    public static Type GetTypeBaseType(this Type t)
    {
      Type l_baseType = t;
      while(l_baseType is DerivedType)
        l_baseType = ((DerivedType)l_baseType).BaseType;
      return l_baseType;
    }

    /// <summary>
    /// Maps a type to its most specific generic family once derived aliases are stripped.
    /// Elementary types go by kind, strings to AnyString, and pointers and references to their own
    /// families. Everything else, including enumerations, subranges, structures, arrays and
    /// function blocks, goes to AnyDerived.
    /// </summary>
    public static GenericType GetTypeGenericType(this Type t)
    {
      GenericType l_res = GenericType.Any;
      t = GetTypeBaseType(t);
      if(t is ElementaryType)
        l_res = GetTypeGenericType((ElementaryType)t);
      else if(t is StringType)
        l_res = GenericType.AnyString;
      else if(t is PointerType)
        l_res = GenericType.AnyPointer;
      else if(t is ReferenceType)
        l_res = GenericType.AnyRef;
      else
        l_res = GenericType.AnyDerived;
      
      return l_res;
    }

    /// <summary>
    /// Integer kinds give AnyInt, bit kinds and BOOL give AnyBit, reals give AnyReal, TIME and
    /// LTIME give AnyDuration, and the date and time-of-day kinds give AnyDate. Only these leaf
    /// families come back, never an intermediate one such as AnyNum or AnyMagnitude.
    /// </summary>
    public static GenericType GetTypeGenericType(this ElementaryType et)
    {
      switch(et.Type)
      {
        case ElementaryType.Kind.SINT:
          return GenericType.AnyInt;
        case ElementaryType.Kind.INT:
          return GenericType.AnyInt;
        case ElementaryType.Kind.DINT:
          return GenericType.AnyInt;
        case ElementaryType.Kind.LINT:
          return GenericType.AnyInt;
        case ElementaryType.Kind.USINT:
          return GenericType.AnyInt;
        case ElementaryType.Kind.UINT:
          return GenericType.AnyInt;
        case ElementaryType.Kind.UDINT:
          return GenericType.AnyInt;
        case ElementaryType.Kind.ULINT:
          return GenericType.AnyInt;
        case ElementaryType.Kind.BOOL:
          return GenericType.AnyBit;
        case ElementaryType.Kind.BYTE:
          return GenericType.AnyBit;
        case ElementaryType.Kind.WORD:
          return GenericType.AnyBit;
        case ElementaryType.Kind.DWORD:
          return GenericType.AnyBit;
        case ElementaryType.Kind.LWORD:
          return GenericType.AnyBit;
        case ElementaryType.Kind.REAL:
          return GenericType.AnyReal;
        case ElementaryType.Kind.LREAL:
          return GenericType.AnyReal;
        case ElementaryType.Kind.TIME:
          return GenericType.AnyDuration;
        case ElementaryType.Kind.DATE:
          return GenericType.AnyDate;
        case ElementaryType.Kind.TOD:
          return GenericType.AnyDate;
        case ElementaryType.Kind.DT:
          return GenericType.AnyDate;
        case ElementaryType.Kind.LTIME:
          return GenericType.AnyDuration;
        case ElementaryType.Kind.LDATE:
          return GenericType.AnyDate;
        case ElementaryType.Kind.LTOD:
          return GenericType.AnyDate;
        case ElementaryType.Kind.LDT:
          return GenericType.AnyDate;
      }
      // A kind missing from the switch falls back to Any.
      return GenericType.Any;
    }

    /// <summary>
    /// Answers whether type belongs to the generic family parent, by finding the type's own family
    /// and testing it against the family tree below. Example: DINT has family ANY_INT, which lies
    /// under ANY_NUM, ANY_MAGNITUDE, ANY_ELEMENTARY and ANY, so each of those returns true, while
    /// ANY_BIT returns false.
    /// </summary>
    public static bool IsGenericParent(Type type, GenericType parent)
    {
      return IsGenericParent(GetTypeGenericType(type).Type, parent.Type);
    }

    /// <summary>
    /// Each parent kind has a predicate listing the child families it contains. ANY accepts all of
    /// them, the leaf families accept only themselves, and a parent kind with no case here gives
    /// false.
    /// </summary>
    private static bool IsGenericParent(GenericType.Kind child, GenericType.Kind parent)
    {
      bool l_res = false;

      switch(parent)
      {
        case GenericType.Kind.ANY:
          l_res = IsAny(child);
          break;
        case GenericType.Kind.ANY_DERIVED:
          l_res = IsAnyDerived(child);
          break;
        case GenericType.Kind.ANY_ELEMENTARY:
          l_res = IsAnyElementary(child);
          break;
        case GenericType.Kind.ANY_MAGNITUDE:
          l_res = IsAnyMagnitude(child);
          break;
        case GenericType.Kind.ANY_DURATION:
          l_res = IsAnyDuration(child);
          break;
        case GenericType.Kind.ANY_NUM:
          l_res = IsAnyNum(child);
          break;
        case GenericType.Kind.ANY_REAL:
          l_res = IsAnyReal(child);
          break;
        case GenericType.Kind.ANY_INT:
          l_res = IsAnyInt(child);
          break;
        case GenericType.Kind.ANY_BIT:
          l_res = IsAnyBit(child);
          break;
        case GenericType.Kind.ANY_STRING:
          l_res = IsAnyString(child);
          break;
        case GenericType.Kind.ANY_DATE:
          l_res = IsAnyDate(child);
          break;
        case GenericType.Kind.ANY_POINTER:
          l_res = IsAnyPointer(child);
          break;
        case GenericType.Kind.ANY_REF:
          l_res = IsAnyRef(child);
          break;
      }

      return l_res;
    }


    /// <summary>
    /// Returns the concrete types a generic family stands for; for example, ANY_REAL gives REAL and
    /// LREAL. ANY_ELEMENTARY shares the ANY list, while ANY_DERIVED and unlisted kinds such as
    /// ANY_POINTER and ANY_REF get the empty array.
    /// </summary>
    public static Type[] GetGenericRepresentants(GenericType child)
    {
      switch(child.Type)
      {
        case GenericType.Kind.ANY:
          {
            return m_Any;
          }
        case GenericType.Kind.ANY_DERIVED:
          {
            return m_Emptytypeset;
          }
        case GenericType.Kind.ANY_ELEMENTARY:
          {
            return m_Any;
          }
        case GenericType.Kind.ANY_MAGNITUDE:
          {
            return m_AnyMagnitude;
          }
        case GenericType.Kind.ANY_NUM:
          {
            return m_AnyNum;
          }
        case GenericType.Kind.ANY_REAL:
          {
            return m_AnyReal;
          }
        case GenericType.Kind.ANY_INT:
          {
            return m_AnyInt;
          }
        case GenericType.Kind.ANY_BIT:
          {
            return m_AnyBit;
          }
        case GenericType.Kind.ANY_STRING:
          {
            return m_AnyString;
          }
        case GenericType.Kind.ANY_DATE:
          {
            return m_AnyDate;
          }
        case GenericType.Kind.ANY_DURATION:
          {
            return m_AnyDuration;
          }
      }
      return m_Emptytypeset;
    }

    /// <summary>
    /// Every family, derived, pointer and reference ones included, belongs to ANY.
    /// </summary>
    private static bool IsAny(GenericType.Kind type)
    {
      return true;
    }
    private static bool IsAnyDerived(GenericType.Kind type)
    {
      return type == GenericType.Kind.ANY_DERIVED;
    }
    private static bool IsAnyPointer(GenericType.Kind type)
    {
      return type == GenericType.Kind.ANY_POINTER;
    }
    private static bool IsAnyRef(GenericType.Kind type)
    {
      return type == GenericType.Kind.ANY_REF;
    }


    /// <summary>
    /// Pointer and reference families count as elementary here, along with bit, string, date and
    /// every magnitude family. Only ANY_DERIVED and ANY itself fall outside.
    /// </summary>
    private static bool IsAnyElementary(GenericType.Kind type)
    {
      return 
        type == GenericType.Kind.ANY_ELEMENTARY ||
        IsAnyRef(type) ||
        IsAnyPointer(type) ||
        IsAnyBit(type) ||
        IsAnyMagnitude(type) ||
        IsAnyString(type) ||
        IsAnyDate(type);
    }

    private static bool IsAnyBit(GenericType.Kind type)
    {
      return type == GenericType.Kind.ANY_BIT;
    }

    private static bool IsAnyString(GenericType.Kind type)
    {
      return type == GenericType.Kind.ANY_STRING;
    }

    /// <summary>
    /// Magnitudes cover the numeric families and durations, but not dates.
    /// </summary>
    private static bool IsAnyMagnitude(GenericType.Kind type)
    {
      return 
        type == GenericType.Kind.ANY_MAGNITUDE ||
        IsAnyNum(type) ||
        IsAnyDuration(type);
    }

    private static bool IsAnyDuration(GenericType.Kind type)
    {
      return type == GenericType.Kind.ANY_DURATION;
    }

    private static bool IsAnyDate(GenericType.Kind type)
    {
      return type == GenericType.Kind.ANY_DATE;
    }

    /// <summary>
    /// A number is ANY_NUM itself or one of its two sub-families, ANY_REAL and ANY_INT.
    /// </summary>
    private static bool IsAnyNum(GenericType.Kind type)
    {
      return type == GenericType.Kind.ANY_NUM || type == GenericType.Kind.ANY_REAL || type == GenericType.Kind.ANY_INT;
    }

    private static bool IsAnyReal(GenericType.Kind type)
    {
      return type == GenericType.Kind.ANY_REAL;
    }
    private static bool IsAnyInt(GenericType.Kind type)
    {
      return type == GenericType.Kind.ANY_INT;
    }

    public static bool IsString(Type type)
    {
      type = BackendHelpers.GetTypeBaseType(type);
      return type is StringType;
    }

    /// <summary>
    /// Structured means function block, structure, interface or array once aliases are stripped.
    /// Strings, pointers, references and enumerations are not structured.
    /// </summary>
    public static bool IsStructured(this Type type)
    {
      type = BackendHelpers.GetTypeBaseType(type);
      return type is FunctionBlockType || type is StructureType || type is InterfaceType || type is ArrayType;
    }

    /// <summary>
    /// Decides whether a value of one structured type may be used where another is expected. A
    /// function block converts to itself, to any ancestor, and to any interface that it or an
    /// ancestor implements, directly or through extends. An interface converts to itself or to any
    /// interface it extends, searched recursively. Structures and all other combinations give
    /// false.
    /// </summary>
    private static bool IsStructConvertible(Type from, Type to)
    {
      bool l_res = false;

      from = BackendHelpers.GetTypeBaseType(from);
      to = BackendHelpers.GetTypeBaseType(to);

      // Ancestors are compared with IsEqual. For function blocks that comes down to reference
      // identity, since IsStructEqual has no function block case.
      if(from is FunctionBlockType && to is FunctionBlockType)
      {
        foreach(FunctionBlockType l_current in BackendHelpers.GetSelfAndSuperChain((FunctionBlockType)from))
        {
          if(BackendHelpers.IsEqual(l_current, to))
          {
            l_res = true;
            break;
          }
        }
      }
      else if(from is FunctionBlockType && to is InterfaceType)
      {
        // Every level of the inheritance chain is searched, so an interface implemented by a
        // grandparent block still counts. The recursive call handles interfaces reached through
        // extends.
        foreach(FunctionBlockType l_current in BackendHelpers.GetSelfAndSuperChain((FunctionBlockType)from))
        {
          foreach(InterfaceType l_currentInterface in l_current.Implements)
          {
            if(IsStructConvertible(l_currentInterface, to))
            {
              l_res = true;
              break;
            }
          }
          if(l_res)
            break;
        }
      }
      else if(from is InterfaceType && to is InterfaceType)
      {
        // Equal interfaces match at once. Otherwise each extended interface is tried recursively,
        // depth first, stopping at the first match.
        if(BackendHelpers.IsEqual(from, to))
          l_res = true;
        else
        {
          foreach(var leif in ((InterfaceType)from).Extends)
          {
            if(IsStructConvertible(leif, to))
            {
              l_res = true;
              break;
            }
          }
        }
      }
      else if(from is StructureType)
        return false;

      return l_res;
    }

    /// <summary>
    /// Structural equality for types that may be distinct objects. Enumerations need the same
    /// values in the same order, and arrays need equal element types and the same
    /// OverallElementCount, whatever their bounds. Pointers and references need equal target types,
    /// and any two strings are equal whatever their length. Every other pair gives false, leaving
    /// identity to the caller.
    /// </summary>
    private static bool IsStructEqual(Type from, Type to)
    {
      bool ret = false;

      if(from is EnumeratedType && to is EnumeratedType)
      {
        EnumeratedType etFrom = (EnumeratedType)from;
        EnumeratedType etTo = (EnumeratedType)to;
        if(etFrom.Values.Length == etTo.Values.Length)
        {
          bool l_res = true;
          // Values are compared pairwise with object.Equals, so the same names in another order
          // make the enumerations unequal.
          for(int i = 0; i < etFrom.Values.Length && l_res; i++)
          {
            l_res &= Equals(etFrom.Values[i], etTo.Values[i]);
          }
          ret = l_res;
        }
      }
      else if(from is ArrayType && to is ArrayType)
      {
        ArrayType fromArray = (ArrayType)from;
        ArrayType toArray = (ArrayType)to;
        ret = BackendHelpers.IsEqual(fromArray.ElementType, toArray.ElementType) && fromArray.OverallElementCount == toArray.OverallElementCount;
      }
      else if(from is PointerType && to is PointerType)
      {
        PointerType fromPt = (PointerType)from;
        PointerType toPt = (PointerType)to;
        ret = BackendHelpers.IsEqual(fromPt.TargetType, toPt.TargetType);
      }
      else if(from is ReferenceType && to is ReferenceType)
      {
        ReferenceType fromPt = (ReferenceType)from;
        ReferenceType toPt = (ReferenceType)to;
        ret = BackendHelpers.IsEqual(fromPt.TargetType, toPt.TargetType);
      }
      else if(from is StringType && to is StringType)
      {
        ret = true;
      }

      return ret;
    }

    /// <summary>
    /// Core convertibility test, run on the underlying types of both sides, where equal types
    /// always convert. Between two non-elementary types, subranges compare their integral types,
    /// references and pointers need equal or struct-convertible targets, and the rest goes to
    /// IsStructConvertible. When only one side is elementary, a subrange is replaced by its
    /// integral type and an enumeration is treated as INT. Two elementary types are looked up in
    /// the compatibility table.
    /// </summary>
    public static bool IsImplicitlyConvertible(Type from, Type to)
    {
      bool ret = false;
      to = BackendHelpers.GetTypeBaseType(to);
      from = BackendHelpers.GetTypeBaseType(from);

      // Equal types, including an alias and its base, convert without consulting the table.
      if(IsEqual(to, from))
      {
        ret = true;
      }
      else
      {
        // As further checking is slightly more complicated 
        ElementaryType l_toElementary = to as ElementaryType;
        ElementaryType l_fromElementary = from as ElementaryType;

        if(l_toElementary == null && l_fromElementary == null)
        {
          // From and To are not ElementaryTypes.
          if(to is SubrangeType && from is SubrangeType)
            ret = IsImplicitlyConvertible(((SubrangeType)from).IntegralType, ((SubrangeType)to).IntegralType);
          else if(to is ReferenceType && from is ReferenceType)
          {
            ReferenceType l_refTo = (ReferenceType)to;
            ReferenceType l_refFrom = (ReferenceType)from;
            ret =
              (IsEqual(l_refTo.TargetType, l_refFrom.TargetType))
              || IsStructConvertible(l_refFrom.TargetType, l_refTo.TargetType);
          }
          else if(to is PointerType && from is PointerType)
          {
            PointerType l_refTo = (PointerType)to;
            PointerType l_refFrom = (PointerType)from;
            ret =
              IsEqual(l_refTo.TargetType, l_refFrom.TargetType) ||
              IsStructConvertible(l_refFrom.TargetType, l_refTo.TargetType);
          }
          else
          {
            ret = IsStructConvertible(from, to);
          }
        }
        else if(l_toElementary == null || l_fromElementary == null)
        {
          // One of the operands is not ElementaryType.
          if(to is SubrangeType)
          {
            // Example: INT converts to a subrange over DINT because INT converts to DINT. The
            // subrange's bounds are not checked here.
            ret = IsImplicitlyConvertible(from, ((SubrangeType)to).IntegralType);
          }
          else if(from is SubrangeType)
          {
            ret = IsImplicitlyConvertible(((SubrangeType)from).IntegralType, to);
          }
          else if(from is EnumeratedType)
          {
            // Enumerations convert like INT, so an enum value may go to DINT or REAL. Nothing
            // converts from an elementary type into an enumeration, because no branch covers an
            // enumerated target.
            ret = IsImplicitlyConvertible(ElementaryType.Int, to);
          }
        }
        else
        {
          // Example: INT to DINT is in the table and succeeds; DINT to INT is not, and fails.
          ret = m_ImplicitCompatSet.Contains(new ImplicitCompatPair() { From = l_fromElementary.Type, To = l_toElementary.Type });
        }
      }

      return ret;
    }

    /// <summary>
    /// True only for types that convert in both directions. For distinct elementary kinds this
    /// holds for same-width bit and integer pairs such as BYTE and SINT or WORD and UINT, whose two
    /// directions are both in the table. INT and DINT are not implicitly equal.
    /// </summary>
    public static bool IsImplicitlyEqual(Type typeA, Type typeB)
    {
      // Commutativity still holds
      return IsImplicitlyConvertible(typeA, typeB) && IsImplicitlyConvertible(typeB, typeA);
    }
    /// <summary>
    /// Two types are equal when their underlying types are the same object or are structurally
    /// equal by IsStructEqual. So an alias and its base compare equal, and any two string types
    /// compare equal.
    /// </summary>
    public static bool IsEqual(this Type typeA, Type typeB)
    {
      typeA = BackendHelpers.GetTypeBaseType(typeA);
      typeB = BackendHelpers.GetTypeBaseType(typeB);
      bool isEqual = ReferenceEquals(typeA, typeB);
      isEqual |= IsStructEqual(typeA, typeB);
      return isEqual;
    }


    /// <summary>
    /// Finds the type that a value of from should become to belong to the generic family to; a type
    /// already in the family is returned as is. Otherwise bit kinds map to the unsigned integer of
    /// the same width for ANY_NUM, and integers map to REAL or LREAL for ANY_REAL and to the
    /// same-width bit string for ANY_BIT. Subranges go through their integral type and enumerations
    /// through INT. Any other combination returns null.
    /// </summary>
    public static Type GetGenericNearest(Type from, GenericType to)
    {
      Type l_nearest = null;

      from = BackendHelpers.GetTypeBaseType(from);


      // Subranges and enumerations reach the recursive branches below because their own family is
      // AnyDerived. Example: a subrange over INT asked for ANY_INT recurses with INT, which is
      // already in the family, so INT is returned.
      if(!IsGenericParent(from, to))
      {
        if(from is ElementaryType)
        {
          // The kinds listed here have no mapping, and ANY_INT, ANY_POINTER and ANY_REF have no
          // case at all, so all of them leave the result null.
          switch(to.Type)
          {
            case GenericType.Kind.ANY_ELEMENTARY:
            case GenericType.Kind.ANY_DATE:
            case GenericType.Kind.ANY_DURATION:
            case GenericType.Kind.ANY_MAGNITUDE:
            case GenericType.Kind.ANY_STRING:
            case GenericType.Kind.ANY:
            case GenericType.Kind.ANY_DERIVED:
              break;
            case GenericType.Kind.ANY_NUM:
              // Example: WORD for ANY_NUM gives UINT. Integers, reals and date or time kinds have
              // no case here and give null.
              switch(((ElementaryType)from).Type)
              {
                case ElementaryType.Kind.BOOL:
                  l_nearest = ElementaryType.Usint;
                  break;
                case ElementaryType.Kind.BYTE:
                  l_nearest = ElementaryType.Usint;
                  break;
                case ElementaryType.Kind.WORD:
                  l_nearest = ElementaryType.Uint;
                  break;
                case ElementaryType.Kind.DWORD:
                  l_nearest = ElementaryType.Udint;
                  break;
                case ElementaryType.Kind.LWORD:
                  l_nearest = ElementaryType.Ulint;
                  break;
              }
              break;
            case GenericType.Kind.ANY_REAL:
              // Integers up to 32 bits map to REAL and 64-bit ones to LREAL, so DINT gives REAL
              // and ULINT gives LREAL. Bit kinds have no real counterpart and give null.
              switch(((ElementaryType)from).Type)
              {
                case ElementaryType.Kind.BOOL:
                case ElementaryType.Kind.BYTE:
                case ElementaryType.Kind.WORD:
                case ElementaryType.Kind.DWORD:
                case ElementaryType.Kind.LWORD:
                  break;
                case ElementaryType.Kind.SINT:
                case ElementaryType.Kind.USINT:
                  l_nearest = ElementaryType.Real;
                  break;
                case ElementaryType.Kind.INT:
                case ElementaryType.Kind.UINT:
                  l_nearest = ElementaryType.Real;
                  break;
                case ElementaryType.Kind.DINT:
                case ElementaryType.Kind.UDINT:
                  l_nearest = ElementaryType.Real;
                  break;
                case ElementaryType.Kind.LINT:
                case ElementaryType.Kind.ULINT:
                  l_nearest = ElementaryType.Lreal;
                  break;
              }
              break;
            case GenericType.Kind.ANY_BIT:
              // Integers map to the bit string of equal width, signed or not, so INT and UINT both
              // give WORD.
              switch(((ElementaryType)from).Type)
              {
                case ElementaryType.Kind.SINT:
                case ElementaryType.Kind.USINT:
                  l_nearest = ElementaryType.Byte;
                  break;
                case ElementaryType.Kind.INT:
                case ElementaryType.Kind.UINT:
                  l_nearest = ElementaryType.Word;
                  break;
                case ElementaryType.Kind.DINT:
                case ElementaryType.Kind.UDINT:
                  l_nearest = ElementaryType.Dword;
                  break;
                case ElementaryType.Kind.LINT:
                case ElementaryType.Kind.ULINT:
                  l_nearest = ElementaryType.Lword;
                  break;
              }
              break;
          }
        }
        else if(from is SubrangeType)
        {
          l_nearest = GetGenericNearest(((SubrangeType)from).IntegralType, to);
        }
        else if(from is EnumeratedType)
        {
          l_nearest = GetGenericNearest(ElementaryType.Int, to);
        }
      }
      else
        l_nearest = from;


      return l_nearest;
    }

    /// <summary>
    /// Picks a type that both operands can be converted to. If A converts to B the result is B,
    /// else if B converts to A it is A, so the order of these checks decides when both convert. Two
    /// elementary types that convert neither way are then widened: a signed and an unsigned integer
    /// get a signed type wide enough for both. Any other pair, including two non-elementary types,
    /// returns null.
    /// </summary>
    public static Type GetCommonType(Type typeA, Type typeB)
    {
      typeA = BackendHelpers.GetTypeBaseType(typeA);
      typeB = BackendHelpers.GetTypeBaseType(typeB);

      Type l_retType = null;

      // Example: INT and DINT give DINT through the first test, and DINT and INT give DINT through
      // the second.
      if(IsImplicitlyConvertible(typeA, typeB))
      {
        l_retType = typeB;
      }
      else if(IsImplicitlyConvertible(typeB, typeA))
      {
        l_retType = typeA;
      }
      else
      {
        //Both are primitive and generally nonconvertible(excluding longs).
        ElementaryType bigger = typeA as ElementaryType;
        ElementaryType smaller = typeB as ElementaryType;

        if(bigger != null && smaller != null)
        {
          ElementaryType old = bigger;
          // Orders the pair by bit width, and on equal widths typeA becomes bigger and typeB
          // smaller. Example: SINT and USINT are both 8 bits, so bigger is SINT and smaller is
          // USINT, which yields INT below.
          bigger = GetTypeSize(old) >= GetTypeSize(smaller) ? old : smaller;
          smaller = GetTypeSize(old) < GetTypeSize(smaller) ? old : smaller;
          // Bit, real and date or time kinds as the bigger operand give null. Example: INT and
          // UDINT make UDINT the bigger and INT the smaller, giving LINT, and DINT with UDINT
          // gives LINT as well.
          switch(bigger.Type)
          {
            case ElementaryType.Kind.BOOL:
            case ElementaryType.Kind.BYTE:
            case ElementaryType.Kind.WORD:
            case ElementaryType.Kind.DWORD:
            case ElementaryType.Kind.LWORD:
            case ElementaryType.Kind.REAL:
            case ElementaryType.Kind.LREAL:
            case ElementaryType.Kind.TIME:
            case ElementaryType.Kind.DATE:
            case ElementaryType.Kind.TOD:
            case ElementaryType.Kind.DT:
            case ElementaryType.Kind.LTIME:
            case ElementaryType.Kind.LDATE:
            case ElementaryType.Kind.LTOD:
            case ElementaryType.Kind.LDT:
              break;
            case ElementaryType.Kind.SINT:
              switch(smaller.Type)
              {
                case ElementaryType.Kind.USINT:
                  l_retType = ElementaryType.Int;
                  break;
              }
              break;
            case ElementaryType.Kind.INT:
              switch(smaller.Type)
              {
                case ElementaryType.Kind.USINT:
                case ElementaryType.Kind.UINT:
                  l_retType = ElementaryType.Dint;
                  break;
              }
              break;
            case ElementaryType.Kind.DINT:
              switch(smaller.Type)
              {
                case ElementaryType.Kind.USINT:
                case ElementaryType.Kind.UINT:
                case ElementaryType.Kind.UDINT:
                  l_retType = ElementaryType.Lint;
                  break;
              }
              break;
            case ElementaryType.Kind.LINT:
              switch(smaller.Type)
              {
                case ElementaryType.Kind.USINT:
                case ElementaryType.Kind.UINT:
                case ElementaryType.Kind.UDINT:
                case ElementaryType.Kind.ULINT:
                  // No integer kind is wider than 64 bits, so a 64-bit integer paired with an
                  // integer of the opposite signedness has no common type.
                  l_retType = null;
                  break;
              }
              break;
            case ElementaryType.Kind.USINT:
              switch(smaller.Type)
              {
                case ElementaryType.Kind.SINT:
                  l_retType = ElementaryType.Int;
                  break;
              }
              break;
            case ElementaryType.Kind.UINT:
              switch(smaller.Type)
              {
                case ElementaryType.Kind.SINT:
                case ElementaryType.Kind.INT:
                  l_retType = ElementaryType.Dint;
                  break;
              }
              break;
            case ElementaryType.Kind.UDINT:
              switch(smaller.Type)
              {
                case ElementaryType.Kind.SINT:
                case ElementaryType.Kind.INT:
                case ElementaryType.Kind.DINT:
                  l_retType = ElementaryType.Lint;
                  break;
              }
              break;
            case ElementaryType.Kind.ULINT:
              switch(smaller.Type)
              {
                case ElementaryType.Kind.SINT:
                case ElementaryType.Kind.INT:
                case ElementaryType.Kind.DINT:
                case ElementaryType.Kind.LINT:
                  l_retType = null;
                  break;
              }
              break;
          }
        }
      }
      // Null means the operands have no common type.
      return l_retType;
    }
  }
}
