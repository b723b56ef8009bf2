using System.Collections.Generic;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// The values a script of ScriptEvaluator reads as V["name"]. Public and not nested, so the
    /// script can be compiled against it.
    /// </summary>
    public class ScriptGlobals<T>
    {
        public Dictionary<string, T> V;
    }
}
