/*
 * Disposable enumerator over command-line argument strings that moves both forward and backward
 * and exposes the current and next argument and whether the current one is last.
 */
using System;

namespace CommandLine
{
  internal interface IArgumentEnumerator : IDisposable
  {
    string GetRemainingFromNext();

    #region Properties

    string Next { get; }

    bool IsLast { get; }

    #endregion

    bool MoveNext();

    bool MovePrevious();

    #region IEnumerator Members

    string Current { get; }

    #endregion
  }
}
