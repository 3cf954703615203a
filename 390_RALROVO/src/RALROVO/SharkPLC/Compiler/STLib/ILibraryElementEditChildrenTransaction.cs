using System;
using System.Collections.Generic;
using RALROVO.Core.DataStructures.Lockable;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    /// <summary>
    /// Represents an interface for transaction that improves editing current children of library element.
    /// </summary>
    public interface ILibraryElementEditChildrenTransaction : IList<LibraryElement>, IDisposable
    {
        /// <summary>
        /// Adds every element of the sequence to the transaction's list of children.
        /// </summary>
        void AddRange(IEnumerable<LibraryElement> toAdd);
        /// <summary>
        /// Reset transaction to clear state.
        /// </summary>
        void Reset();
    }
}
