using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// The failures the add-in reports to the host as warnings on a document.
    /// </summary>
    public sealed class InfraFailureHandler
    {
        public enum FailureCode
        {
            LandXmlAccuracyMessage,
            LandXmlUnsupportedVerticalCurve
        }

        private static InfraFailureHandler s_instance;

        private readonly Dictionary<FailureCode, FailureDefinitionId> m_definitions = new Dictionary<FailureCode, FailureDefinitionId>();
        private readonly List<FailureCode> m_messages = new List<FailureCode>();

        public static InfraFailureHandler Instance => s_instance ?? (s_instance = new InfraFailureHandler());

        private InfraFailureHandler() { }

        /// <summary>
        /// Registers one definition for each failure code; the host takes them only while it starts.
        /// </summary>
        public void CreateAndRegisterFailureDefinitions()
        {
            register(FailureCode.LandXmlAccuracyMessage, new Guid("5b0e3a52-7c8f-4d0a-9a43-1f0b6f6a2c01"), "SIX_ERROR_LANDXML_IMPORT_ACCURACY_WARNING");
            register(FailureCode.LandXmlUnsupportedVerticalCurve, new Guid("5b0e3a52-7c8f-4d0a-9a43-1f0b6f6a2c02"), "SIX_ERROR_LANDXML_IMPORT_UNSUPPORTED_VERTICAL_CURVE");
        }

        /// <summary>
        /// Collects a failure of the running command; it reaches the document with PostMessages.
        /// </summary>
        public void AddMessage(FailureCode code)
        {
            if (!m_messages.Contains(code))
                m_messages.Add(code);
        }

        public void ClearMessages()
        {
            m_messages.Clear();
        }

        /// <summary>
        /// Posts the collected failures with a registered definition to the document and clears them.
        /// </summary>
        public void PostMessages(Document document)
        {
            foreach (var code in m_messages)
            {
                if (m_definitions.TryGetValue(code, out var id))
                    document.PostFailure(new FailureMessage(id));
            }
            m_messages.Clear();
        }

        private void register(FailureCode code, Guid guid, string messageKey)
        {
            if (m_definitions.ContainsKey(code))
                return;
            var id = new FailureDefinitionId(guid);
            FailureDefinition.CreateFailureDefinition(id, FailureSeverity.Warning, InfraResources.Instance.Provider.GetString(messageKey));
            m_definitions.Add(code, id);
        }
    }
}
