using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using BrareRio.Geometry;
using brarerio.model.bridge;
using static BrareRio.Revit.Infra.CSharpEvaluator;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// A variable given by a formula over other variables of the axis: a C# expression in which #s
    /// stands for the station and #A for the value of variable A at that station, e.g.
    /// "Abs(#A) + #B + Pow(#s, 2)". Values enter the formula in the display unit of their variable
    /// and the result is read in the unit of the composition.
    /// </summary>
    public class ComposedVariable
    {
        private const string c_station = "s";
        private const double c_tol = 1.0e-4;

        private readonly List<Variable> m_variables;
        private readonly DisplayUnitType m_unit;
        private readonly double m_scale;
        private readonly ScriptEvaluator<double, double> m_evaluator;
        private Dictionary<string, SegmentalBezierFunction> m_functions;
        private HashSet<string> m_names;

        /// <summary>
        /// variables are the ones a formula may name; their values are scaled by scale.
        /// </summary>
        public ComposedVariable(List<Variable> variables, DisplayUnitType unit = DisplayUnitType.DUT_GENERAL, double scale = 1d)
        {
            m_variables = variables ?? new List<Variable>();
            m_unit = unit;
            m_scale = scale;
            m_evaluator = new ScriptEvaluator<double, double>();
            m_evaluator.SetImports(new[] { "System", "System.Math" });
            m_functions = new Dictionary<string, SegmentalBezierFunction>();
            m_names = new HashSet<string>();
        }

        /// <summary>
        /// A variable with a formula is a composition; its points are not used.
        /// </summary>
        public static bool isComposition(Variable variable)
        {
            return !string.IsNullOrWhiteSpace(variable?.formula);
        }

        /// <summary>
        /// The names of the variables a formula refers to, the station #s aside.
        /// </summary>
        public static HashSet<string> GetVariableNames(string formula)
        {
            var names = new HashSet<string>();
            if (string.IsNullOrEmpty(formula))
                return names;

            foreach (Match match in ScriptEvaluator<double, double>.s_reference.Matches(formula))
            {
                if (match.Groups[1].Value != c_station)
                    names.Add(match.Groups[1].Value);
            }
            return names;
        }

        /// <summary>
        /// Functions already computed for the variables, by name; the composition uses them instead
        /// of computing its own.
        /// </summary>
        public void SetFunctions(Dictionary<string, SegmentalBezierFunction> functions)
        {
            m_functions = functions ?? new Dictionary<string, SegmentalBezierFunction>();
        }

        public bool Compose(Variable variable)
        {
            return isComposition(variable) && Compose(variable.formula);
        }

        /// <summary>
        /// Compiles the formula; fails when it does not compile or names a variable that is unknown
        /// or itself a composition.
        /// </summary>
        public bool Compose(string formula)
        {
            if (!m_evaluator.SetScript(formula))
                return false;

            m_names = GetVariableNames(formula);
            if (m_names.Any(name => getFunction(name) == null))
                return false;

            return m_evaluator.Compile() == EvaluatorError.NoError;
        }

        public EvaluatorError CheckEvaluation(double station)
        {
            return evaluate(station).Item1;
        }

        /// <summary>
        /// The value at the station in internal units; throws when the formula cannot be evaluated.
        /// </summary>
        public double Evaluate(double station)
        {
            var (error, value) = evaluate(station);
            if (error != EvaluatorError.NoError)
                throw new InvalidOperationException($"Cannot evaluate the composed variable at {station}: {error}");
            return value;
        }

        private (EvaluatorError, double) evaluate(double station)
        {
            var values = new Dictionary<string, double> { [c_station] = station };
            foreach (var name in m_names)
            {
                var function = getFunction(name);
                if (function == null)
                    return (EvaluatorError.RuntimeError, 0d);

                // Stations beyond the variable's range take the value at its end.
                var range = function.x_range();
                var s = System.Math.Max(range.minVal(), System.Math.Min(station, range.maxVal() - c_tol));
                var unit = InfraExtension.getRevitUnits(m_variables.First(v => v.name == name).unit);
                values[name] = UnitUtils.ConvertFromInternalUnits(function.eval(s), unit);
            }

            var (error, result) = m_evaluator.Evaluate(values);
            if (error != EvaluatorError.NoError)
                return (error, 0d);
            return (error, UnitUtils.ConvertToInternalUnits(result, m_unit));
        }

        private SegmentalBezierFunction getFunction(string name)
        {
            var variable = m_variables.FirstOrDefault(v => v.name == name);
            if (variable == null || isComposition(variable))
                return null;

            if (!m_functions.TryGetValue(name, out var function))
            {
                function = InfraCurveFactory.computeSofGeoCurve(variable, m_scale);
                if (function != null)
                    m_functions[name] = function;
            }
            return function;
        }
    }
}
