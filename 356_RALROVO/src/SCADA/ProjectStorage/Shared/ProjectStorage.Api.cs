/*
 * Request and response messages for project storage updates and file vacuuming. Each message adds
 * its fields to scoped log output through AddLogScopeItems, and the outputs also compare member by
 * member. UpdateProjectInput validates a project message through per-type rules registered on the
 * validation context, and a virtual DomainNeeded hook decides whether owners must carry a domain.
 * VacuumParams is a value type holding retention limits, and it is logged and printed in a compact
 * form.
 */
using System;
using System.Text;
using RALROVO.Core.Logging;
using RALROVO.Core2.Rest.Validation;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class UpdateProjectInput : BaseInput, IRalrovoValidatable
    {
        public string Author { get; set; }
        /// <summary> Projekt. </summary>
        public ProjectMessage Project { get; set; }

        /// <summary>
        /// Hook read by the owner rule below; returning false here leaves Domain optional, and
        /// derived classes can override it to require one.
        /// </summary>
        protected virtual bool DomainNeeded()
        {
            return false;
        }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            // Base items are added first, so the common input fields come before Author and the
            // project's sub-items.
            base.AddLogScopeItems(level, logItems);
            logItems.Add("Author", Author);
            logItems.AddSubItems("Project", Project, level, true, true);
        }

        /// <summary>
        /// Only Project is validated at this level; the rules registered below cover its owner,
        /// rights and permissions.
        /// </summary>
        public override void Validate(RalrovoValidationContext ctx)
        {
            ctx.ValidateObject("project", Project, false);
        }

        public override void RegisterValidators(RalrovoValidationContext ctx)
        {
            ctx.RegisterValidator<ProjectMessage>((subctx, o) =>
            {
                // ProjectId must differ from Guid.Empty, and Name must contain a non-whitespace
                // character.
                subctx.ValidateValue("projectId", o.ProjectId == Guid.Empty, "Cannot be empty.");
                subctx.ValidateValue("name", string.IsNullOrWhiteSpace(o.Name), "Cannot be empty.");
                subctx.ValidateObject("owner", o.Owner);
                subctx.ValidateList("rights", o.Rights, true, false);
            });
            ctx.RegisterValidator<ProjectMessageOwner_Persistent>((subctx, o) =>
            {
                subctx.ValidateValue("type", !o.IsTypeOk, "Unknown type.");
                // Owner Name uses IsNullOrEmpty, so a whitespace-only owner name passes here while
                // a whitespace-only project name does not.
                subctx.ValidateValue("name", string.IsNullOrEmpty(o.Name), "Cannot be empty.");
                // DomainNeeded is called inside the rule, so an override takes effect whenever the
                // rule runs, and Domain is required only when it returns true.
                subctx.ValidateValue("domain", DomainNeeded() && string.IsNullOrEmpty(o.Domain), "Cannot be empty.");
            });
            ctx.RegisterValidator<ProjectMessageRights>((subctx, o) =>
            {
                subctx.ValidateObject("owner", o.Owner, false);
                subctx.ValidateList("permissions", o.Permissions, true, false);
            });
            ctx.RegisterValidator<ProjectMessagePermission>((subctx, o) =>
            {
                subctx.ValidateValue("name", string.IsNullOrWhiteSpace(o.Name), "Cannot be empty.");
            });
        }
    }

    public class UpdateProjectOutput : BaseOutput, IEquatable<UpdateProjectOutput>
    {
        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
        }

        public bool Equals(UpdateProjectOutput other)
        {
            return true;
        }
    }

    public class VacuumFilesInput : BaseInput
    {
        public FileKey KeyFilter { get; set; }
        /// <summary> Nepovinný řetězec pro Like (%) filtr <see cref="FileKey.Variation"/>. Null pro ingorace.. </summary>
        public string VariationFilter { get; set; }
        /// <summary> Nepovinný příznak. Má význam pouze pokud <see cref="KeyFilter"/> <seealso cref="FileKey.IsAnyParentNameNull"/>. True je shodný rodič poslední složky, false je shodný rodič bez ohledu na adresáře pod ním. </summary>
        public bool ExactParents { get; set; }
        public string Author { get; set; }
        public VacuumParams VacuumParams { get; set; }
        /// <summary> Volitelný textový identifikátor pro následný log. </summary>
        public string Comment { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("KeyFilter", KeyFilter);
            logItems.Add("VariationFilter", VariationFilter);
            // ExactParents is logged only when it is set, which keeps false out of the log.
            if (ExactParents) logItems.Add("ExactParents", ExactParents, true, true);
            logItems.Add("Author", Author);
            logItems.Add("VacuumParams", VacuumParams);
            logItems.Add("Comment", Comment);
        }
    }

    public class VacuumFilesOutput : BaseOutput, IEquatable<VacuumFilesOutput>
    {
        /// <summary> Počet nalezených souborů do vyčištění / vymazání. </summary>
        public int FoundAndVacuumedCount { get; set; }

        public override void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            base.AddLogScopeItems(level, logItems);
            logItems.Add("FoundAndVacuumedCount", FoundAndVacuumedCount, true, true);
        }

        public bool Equals(VacuumFilesOutput other)
        {
            if (other == null) return false;
            // Only the found count is compared; a null other is unequal.
            return Equals(FoundAndVacuumedCount, other.FoundAndVacuumedCount);
        }
    }

    public struct VacuumParams : ILogScopeItems, IEquatable<VacuumParams>
    {
        /// <summary> Určete nejvyšší počet poslední verzí pro zachování. </summary>
        /// <remarks>Pokud je KeepNumber==null, bude se ignorovat funce. </remarks>
        public int? KeepNumber { get; set; }
        /// <remarks> Pokud je KeepFromDate==null, bude se ignorovat tato funkce. </remarks>
        public DateTime? KeepFromDate { get; set; }
        /// <summary> True pro smazání záznamu, false pro jeho ponechání. </summary>
        public bool DropRecordOnDelete { get; set; }

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            // The drop or keep mode is written as a bare value, followed by the two optional
            // limits.
            logItems.Add(DropRecordOnDelete ? "Drop" : "Keep");
            logItems.Add("KeepNumber", KeepNumber);
            logItems.Add("KeepFromDate", KeepFromDate);
        }

        public bool Equals(VacuumParams other)
        {
            // Each nullable pair counts as equal when both are null or both hold the same value.
            return Equals(KeepNumber, other.KeepNumber) && Equals(KeepFromDate, other.KeepFromDate)
                && Equals(DropRecordOnDelete, other.DropRecordOnDelete);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            sb.Append(DropRecordOnDelete ? "Drop" : "Keep");
            // Because sb already holds "[", the separator is always a comma. For example, Drop
            // with KeepNumber 3 and no date prints "[Drop, KeepNumber=3]".
            if (KeepNumber != null) sb.AppendFormat("{0} KeepNumber={1}", (sb.Length > 0) ? "," : string.Empty, KeepNumber.Value);
            if (KeepFromDate != null) sb.AppendFormat("{0} KeepFromDate={1}", (sb.Length > 0) ? "," : string.Empty, KeepFromDate.Value);
            sb.Append("]");
            return sb.ToString();
        }
    }
}
