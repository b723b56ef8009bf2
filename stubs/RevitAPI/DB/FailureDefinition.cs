// Stand-in for the Revit API: a failure that an add-in registers while the host starts; the
// registry refuses an id given twice.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class FailureDefinition
    {
        private static readonly Dictionary<Guid, FailureDefinition> s_registry = new Dictionary<Guid, FailureDefinition>();

        private FailureDefinition(FailureDefinitionId id, FailureSeverity severity, string messageString)
        {
            Id = id;
            Severity = severity;
            MessageString = messageString;
        }

        public FailureDefinitionId Id { get; }

        public FailureSeverity Severity { get; }

        public string MessageString { get; }

        /// <summary>The message of a registered failure; empty for a failure of the host.</summary>
        internal static string messageOf(FailureDefinitionId id) => s_registry.TryGetValue(id.Guid, out var d) ? d.MessageString : "";

        public static FailureDefinition CreateFailureDefinition(FailureDefinitionId id, FailureSeverity severity, string messageString)
        {
            if (s_registry.ContainsKey(id.Guid))
                throw new ArgumentException("A failure definition with this id is registered already.", nameof(id));
            var definition = new FailureDefinition(id, severity, messageString);
            s_registry.Add(id.Guid, definition);
            return definition;
        }
    }
}
