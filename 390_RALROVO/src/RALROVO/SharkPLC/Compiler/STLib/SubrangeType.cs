/*
 * Represents a subrange type as an elementary base type with decimal low and high bounds; it
 * cannot hold children.
 */
using System;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    /// <summary>
    /// Subrange Type
    /// </summary>
    public class SubrangeType : Type
    {
        #region API

        public ElementaryType IntegralType { get; set; }
        public decimal LowBound { get; set; }
        public decimal HighBound { get; set; }

        protected override bool CanHoldChildren => false;

        #endregion
    }
}
