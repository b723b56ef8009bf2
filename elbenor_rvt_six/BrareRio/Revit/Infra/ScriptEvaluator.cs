/*
 * Evaluates C# scripts where #name is rewritten to V["name"], so values are read from a
 * ScriptGlobals dictionary. SetScript rewrites the text and checks its syntax. Compile builds a
 * Roslyn script and caches its delegate in m_runner. Evaluate runs that delegate and compiles
 * first when nothing is cached. SetImports and SetScript both clear the cache, so the next
 * Evaluate recompiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using static BrareRio.Revit.Infra.CSharpEvaluator;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Evaluates a C# script in which #name stands for the value given under that name, e.g.
    /// "Pow(1 + #A, 2)" with A = 2 gives 9.
    /// </summary>
    public class ScriptEvaluator<TValue, TResult>
    {
        /// <summary>
        /// A name must start with a letter or underscore. For example, "#A + #b1" becomes V["A"] +
        /// V["b1"], while "#2" is left as it is.
        /// </summary>
        internal static readonly Regex s_reference = new Regex(@"#([A-Za-z_]\w*)");

        /// <summary>
        /// The assembly of ScriptGlobals is referenced so the compiled script can resolve its
        /// globals type.
        /// </summary>
        private ScriptOptions m_options = ScriptOptions.Default.WithReferences(typeof(ScriptGlobals<TValue>).Assembly);
        private string m_script;
        private ScriptRunner<TResult> m_runner;

        public void SetImports(IEnumerable<string> imports)
        {
            m_options = m_options.WithImports(imports);
            // Only the runner is cleared; the script is kept and recompiled with the new imports.
            m_runner = null;
        }

        /// <summary>
        /// Takes the script if it is not empty and parses without syntax errors.
        /// </summary>
        public bool SetScript(string script)
        {
            // Both are cleared first, so after a rejected script Compile returns CompileError.
            m_runner = null;
            m_script = null;
            if (string.IsNullOrWhiteSpace(script))
                return false;

            var code = s_reference.Replace(script, m => $"V[\"{m.Groups[1].Value}\"]");
            var tree = SyntaxFactory.ParseSyntaxTree(code, CSharpParseOptions.Default.WithKind(SourceCodeKind.Script));
            // Only syntax is checked here; unknown names or type errors show up in Compile.
            if (tree.GetDiagnostics().Any(d => d.Severity == DiagnosticSeverity.Error))
                return false;

            m_script = code;
            return true;
        }

        public EvaluatorError Compile()
        {
            m_runner = null;
            if (m_script == null)
                return EvaluatorError.CompileError;

            var script = CSharpScript.Create<TResult>(m_script, m_options, typeof(ScriptGlobals<TValue>));
            if (script.Compile().Any(d => d.Severity == DiagnosticSeverity.Error))
                return EvaluatorError.CompileError;

            m_runner = script.CreateDelegate();
            return EvaluatorError.NoError;
        }

        /// <summary>
        /// Runs the script with the given values; compiles it first if needed.
        /// </summary>
        public (EvaluatorError, TResult) Evaluate(Dictionary<string, TValue> values)
        {
            // A compile failure is reported as CompileError with the default result.
            if (m_runner == null && Compile() != EvaluatorError.NoError)
                return (EvaluatorError.CompileError, default(TResult));

            try
            {
                // Any exception during the run, such as a name missing from values, gives
                // RuntimeError with the default result.
                return (EvaluatorError.NoError, m_runner(new ScriptGlobals<TValue> { V = values }).Result);
            }
            catch (Exception)
            {
                return (EvaluatorError.RuntimeError, default(TResult));
            }
        }
    }
}
