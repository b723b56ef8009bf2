// Stand-in for the Revit API: the ids of the host's own failures that the add-in recognises.
using System;

namespace Autodesk.Revit.DB
{
    public static class BuiltInFailures
    {
        private static FailureDefinitionId newId() => new FailureDefinitionId(Guid.NewGuid());

        public static class ComponentRepeaterFailures
        {
            public static readonly FailureDefinitionId ComponentRepeater_ThereIsOnlyOneInstanceInThisRepeater = newId();
        }

        public static class CurveFailures
        {
            public static readonly FailureDefinitionId LineTooShortWarning = newId();
        }

        public static class DimensionFailures
        {
            public static readonly FailureDefinitionId RegenConstraintUnsatisfied = newId();
            public static readonly FailureDefinitionId RegenConstraintUnsatisfiedWarn = newId();
            public static readonly FailureDefinitionId UnstableConstraintInFamily = newId();
        }

        public static class GeneralFailures
        {
            public static readonly FailureDefinitionId DuplicateValue = newId();
        }

        public static class InaccurateFailures
        {
            public static readonly FailureDefinitionId InaccurateBeamOrBrace = newId();
            public static readonly FailureDefinitionId InaccurateCurveBasedFamily = newId();
            public static readonly FailureDefinitionId InaccurateGrid = newId();
            public static readonly FailureDefinitionId InaccurateLine = newId();
            public static readonly FailureDefinitionId InaccurateRefPlane = newId();
            public static readonly FailureDefinitionId InaccurateSketchLine = newId();
        }

        public static class JoinElementsFailures
        {
            public static readonly FailureDefinitionId ElementWillBeDetachedFromPlane = newId();
        }

        public static class OverlapFailures
        {
            public static readonly FailureDefinitionId DuplicateInstances = newId();
            public static readonly FailureDefinitionId DuplicatePoints = newId();
        }

        public static class RebarFailures
        {
            public static readonly FailureDefinitionId OutSideOfHost = newId();
            public static readonly FailureDefinitionId RebarArrayTooShort = newId();
            public static readonly FailureDefinitionId RebarShapeFailure = newId();
            public static readonly FailureDefinitionId RebarTooShortImperial = newId();
            public static readonly FailureDefinitionId RebarTooShortMetric = newId();
        }

        public static class RebarSystemFailures
        {
            public static readonly FailureDefinitionId AreaReinforcementOutSideOfHost = newId();
        }
    }
}
