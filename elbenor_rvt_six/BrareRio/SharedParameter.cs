using System;
using System.Collections.Generic;

namespace BrareRio
{
    /// <summary>
    /// The add-in's shared parameters; Revit knows each by its GUID.
    /// </summary>
    public class SharedParameter
    {
        public enum Parameter
        {
            /// <summary>The name of the analysis subsystem a 3D view is assigned to.</summary>
            SYS_NAME,
            /// <summary>The folder of that subsystem's database, relative to the main system's folder.</summary>
            SYS_PATH
        }

        private static readonly Dictionary<Parameter, Guid> s_guids = new Dictionary<Parameter, Guid>
        {
            [Parameter.SYS_NAME] = new Guid("6d9b0497-74f7-4403-83c1-e91434660069"),
            [Parameter.SYS_PATH] = new Guid("13676929-bfc1-4306-be40-ef87124fcb36"),
        };

        public static Guid getParameterGUID(Parameter parameter)
        {
            return s_guids[parameter];
        }
    }
}
