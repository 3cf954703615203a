/*
 * Holds the saved settings of an enum type, which are an underlying type reference and a list of
 * named members, and turns them into a composed enum definition. ComposeType first resolves the
 * underlying reference to a numeric type through the builder. If that fails, it reports one error
 * and returns a placeholder. Otherwise each member is checked for a repeated name, a value outside
 * the numeric type's range and a value already taken. Only members that pass all three checks
 * reach the EnumType. ReadFrom and WriteTo use the same "UnderlyingType" and "Members"/"Member"
 * names, so the two must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.Core.Extensions;

using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using CasePreservingIdentifier = RALROVO.SharkPLC.Compiler.Utilities.CasePreservingIdentifier;
using static RALROVO.Core.Gettext.GT;
using static RALROVO.Core.Gettext.SH;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

[SerializationGuid("8CDC9ABA-5B62-4D0A-A3F7-C9FE4BE03F00")]
public sealed class EnumTypeParameters : TypeParametersBase
{
    public override TypeKind Kind => TypeKind.Enum;

    public override string DefaultName => SharkIdeSchema.EnumTypeNode;

    public TypeReference UnderlyingType { get; set; }

    public Member[] Members { get; set; }

    public override RALROVO.SharkPLC.ImageParser.TypeModel.ITypeDefinition ComposeType<TBuilder>(TypeNode owner, TBuilder builder)
    {
        var id                         = CasePreservingIdentifier.Create(owner.Name);
        var diagnostic                 = DiagnosticTarget.Type(owner.Name);
        var hasErrors                  = false;
        var message                    = _("Unable to resolve underlying numeric type");
        RALROVO.SharkPLC.ImageParser.TypeModel.INumericType numericType;
        if (!builder.TryResolveSpecificType<RALROVO.SharkPLC.ImageParser.TypeModel.INumericType>(UnderlyingType, out numericType))
        {
            builder.Error(diagnostic, message);
            // This is a new placeholder carrying the type's own name, while StructTypeParameters
            // returns the shared UnresolvedTypeDefinition.Instance.
            return new UnresolvedTypeDefinition(id);
        }

        // Member names are checked with the default string comparer, which is case-sensitive, so
        // "Run" and "run" do not clash.
        var names                      = new HashSet<string>();
        var members                    = new List<(decimal value, string name)>(Members.Length);
        // Maps each value to the first member that claimed it, so a later clash can name the
        // earlier member. With A=1 and B=1, A is stored, and B is reported as reusing '1' from 'A'
        // and is dropped.
        var assigned                   = new Dictionary<decimal, string>();
        // A single validator is reused for every member, with its Input reset each time before it
        // is dispatched by ref.
        var validator                  = new NumericTypeRangeValidator();
        
        for (var i = 0; i < Members.Length; i++)
        {
            var member = Members[i];
            var error  = false;
            if (!names.Add(member.Name))
            {
                builder.Error(
                    DiagnosticTarget.Member( owner.Name, member.Name),
                    RALROVO.Core.Gettext.SH.Format(_("Enum member name '{0}' is already defined in '{1}'."), member.Name, owner.Name)
                );
                error = true;
            }

            validator.Input = member.Value;
            // The numeric type dispatches to the validator, which returns whether the value fits
            // that type's range and a message if it does not.
            var range = numericType.DispatchTo<NumericTypeRangeValidator, NumericTypeRangeValidator.Result>(ref validator);
            if (!range.IsValid)
            {
                var target = DiagnosticTarget.Member(owner.Name, member.Name);
                builder.Error(target, RALROVO.Core.Gettext.SH.Format(_("{0}: {1}"), target.Describe(), range.Message));
                error = true;
            }
            
            // The else branch runs even when this member already failed the name or range check. A
            // rejected member can therefore still claim a value, and a later valid member with the
            // same value is then dropped.
            if (assigned.TryGetValue(member.Value, out var usedBy))
            {
                builder.Error(
                    DiagnosticTarget.Member(owner.Name, member.Name),
                    RALROVO.Core.Gettext.SH.Format(_("Enum member '{0}' reuses value '{1}', already assigned to member '{2}'."), member.Name, member.Value, usedBy)
                    );
                error = true;
            }
            else
            {
                assigned[member.Value] = member.Name;
            }

            // A failing member is left out but does not stop composition; its errors stay with the
            // builder.
            if (!error)
            {
                members.Add((member.Value, member.Name));
            }
            
        }

        // The enum is built even when some members were rejected, so it may hold fewer members
        // than Members.
        return  new EnumType(CasePreservingIdentifier.Create(owner.Name), numericType, members);
    }

    public override void ReadFrom(IReader reader)
    {
        UnderlyingType = reader.ReadObject<TypeReference>(SharkIdeSchema.Effective, "UnderlyingType");
        Members        = reader.ReadListOfObjects<Member>(SharkIdeSchema.Effective, "Members", "Member").ToArray();
    }

    public override void WriteTo(IWriter writer)
    {
        writer.WriteObject(SharkIdeSchema.Effective, "UnderlyingType", UnderlyingType);
        writer.WriteListOfObjects(SharkIdeSchema.Effective, "Members", "Member", Members);
    }
}
