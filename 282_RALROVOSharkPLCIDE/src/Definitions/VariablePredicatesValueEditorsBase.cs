/*
 * Defines variable predicates that classify ST library types by their registered type descriptor,
 * each exported as a VariablePredicate under a string key. Every predicate returns false for a
 * null type, then asks StTypeDescriptorManager.Current for a descriptor of that type. The three
 * value-typed Tpg predicates also require the descriptor's ValueType to equal one CLR type. The
 * alarm predicate accepts either of two descriptor kinds.
 */
using System;
using System.ComponentModel.Composition;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions
{
   public static class VariablePredicatesValueEditorsBase
   {
      /// <summary>
      /// Keys are compile-time constants assembled with nameof, so BoolTpgTypeKey is
      /// "RALROVO.SharkPLC.IDE.Definitions.VariablePredicatesTpg.BoolTpgType". Renaming any
      /// referenced namespace or member changes the stored key string. IntTpgTypeKey ends in
      /// IntegerType, not IntTpgType.
      /// </summary>
      public const string BoolTpgTypeKey = $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(VariablePredicatesTpg)}.{nameof(VariablePredicatesTpg.BoolTpgType)}";
      public const string RealTpgTypeKey = $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(VariablePredicatesTpg)}.{nameof(VariablePredicatesTpg.RealTpgType)}";
      public const string IntTpgTypeKey = $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(VariablePredicatesTpg)}.{nameof(VariablePredicatesTpg.IntegerType)}";
      public const string AnyTpgTypeKey = $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(VariablePredicatesTpg)}.{nameof(VariablePredicatesTpg.AnyTpgType)}";
      public const string AlarmTypeKey = $"{nameof(RALROVO)}.{nameof(SharkPLC)}.{nameof(IDE)}.{nameof(Definitions)}.{nameof(VariablePredicatesAlarm)}.{nameof(VariablePredicatesAlarm.AlarmType)}";

      /// <summary>
      /// Matches any type that has an IStTypeTpgDescriptor, whatever its value type; the descriptor
      /// itself is discarded.
      /// </summary>
      [Export(typeof(VariablePredicate))]
      static private readonly VariableTypePredicate m_AnyTpgPredicate =
         new VariableTypePredicate(
                  AnyTpgTypeKey,
                  (Type type) => (type != null) && StTypeDescriptorManager.Current.TryGetDescriptor(type, out IStTypeTpgDescriptor _));

      [Export(typeof(VariablePredicate))]
      static private readonly VariableTypePredicate m_BoolTpgPredicate =
         new VariableTypePredicate(
                  BoolTpgTypeKey,
                  (Type type) => (type != null) && StTypeDescriptorManager.Current.TryGetDescriptor(type, out IStTypeTpgDescriptor tpgTypeDescriptor) && tpgTypeDescriptor.ValueType.Equals(typeof(bool)));

      /// <summary>
      /// Integer Tpg types are recognised only by a ValueType of ushort, so a descriptor whose
      /// ValueType is int or short does not match.
      /// </summary>
      [Export(typeof(VariablePredicate))]
      static private readonly VariableTypePredicate m_IntTpgPredicate =
         new VariableTypePredicate(
                  IntTpgTypeKey,
                  (Type type) => (type != null) && StTypeDescriptorManager.Current.TryGetDescriptor(type, out IStTypeTpgDescriptor tpgTypeDescriptor) && tpgTypeDescriptor.ValueType.Equals(typeof(ushort)));

      [Export(typeof(VariablePredicate))]
      static private readonly VariableTypePredicate m_RealTpgPredicate =
         new VariableTypePredicate(
                  RealTpgTypeKey,
                  (Type type) => (type != null) && StTypeDescriptorManager.Current.TryGetDescriptor(type, out IStTypeTpgDescriptor tpgTypeDescriptor) && tpgTypeDescriptor.ValueType.Equals(typeof(Single)));

      /// <summary>
      /// Accepts a type if an AlarmTypeDescriptor or an AlarmPointTypeDescriptor exists for it. The
      /// second lookup runs only when the first fails.
      /// </summary>
      [Export(typeof(VariablePredicate))]
      static private readonly VariableTypePredicate m_AlarmPredicate =
         new VariableTypePredicate(
                  AlarmTypeKey,
                  (Type type) => (type != null) && (StTypeDescriptorManager.Current.TryGetDescriptor(type, out AlarmTypeDescriptor _) ||
                                                    StTypeDescriptorManager.Current.TryGetDescriptor(type, out AlarmPointTypeDescriptor _)));
   }
}
