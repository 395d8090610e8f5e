// Stand-in for TriLib's TriLibCore.IContextualizedError (package not available here).
using System;

namespace TriLibCore
{
    /// <summary>
    /// Why a model load failed.
    /// </summary>
    public interface IContextualizedError
    {
        Exception GetInnerException();
    }
}
