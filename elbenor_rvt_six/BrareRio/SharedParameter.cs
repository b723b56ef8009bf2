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
            SYS_PATH,
            /// <summary>How many times a reinforcement element counts.</summary>
            rcad_reibar_multiplier,
            /// <summary>The layer a reinforcement element lies in.</summary>
            p_layer,
            /// <summary>The id of the coupler at the start of a bar.</summary>
            CouplerStartId,
            /// <summary>The id of the coupler at the end of a bar.</summary>
            CouplerEndId
        }

        private static readonly Dictionary<Parameter, Guid> s_guids = new Dictionary<Parameter, Guid>
        {
            [Parameter.SYS_NAME] = new Guid("6d9b0497-74f7-4403-83c1-e91434660069"),
            [Parameter.SYS_PATH] = new Guid("13676929-bfc1-4306-be40-ef87124fcb36"),
            [Parameter.rcad_reibar_multiplier] = new Guid("4f0c6a2e-8d31-4b7a-9e52-1a6c3d8f7b20"),
            [Parameter.p_layer] = new Guid("b83e1d47-2f6a-4c95-a0d8-5e7b9c1f2a34"),
            [Parameter.CouplerStartId] = new Guid("0d7a5c93-6e1b-4f28-b4c6-9a2e8f3d1c57"),
            [Parameter.CouplerEndId] = new Guid("e6294b1f-a85d-4c3e-97f0-2b4d6a8c5e19"),
        };

        private readonly Parameter m_parameter;

        public SharedParameter(Autodesk.Revit.DB.Document document, Parameter parameter)
        {
            m_parameter = parameter;
        }

        public static Guid getParameterGUID(Parameter parameter)
        {
            return s_guids[parameter];
        }

        /// <summary>
        /// The element's instance of this parameter.
        /// </summary>
        public Autodesk.Revit.DB.Parameter getElementParameter(Autodesk.Revit.DB.Element element)
        {
            return element.get_Parameter(getParameterGUID(m_parameter));
        }
    }
}
