using System;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis.CSharp.Scripting;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Evaluates the C# expressions of formulas through Roslyn scripting.
    /// </summary>
    public static class CSharpEvaluator
    {
        /// <summary>
        /// Outcome of compiling or evaluating a formula; OK is another name of NoError.
        /// </summary>
        public enum EvaluatorError
        {
            NoError = 0,
            OK = NoError,
            CompileError,
            RuntimeError
        }

        /// <summary>
        /// Compiles and runs a first expression in the background, so that the compiler is loaded
        /// before the first formula needs it.
        /// </summary>
        public static void Initialize()
        {
            Task.Run(async () =>
            {
                try
                {
                    await CSharpScript.EvaluateAsync<double>("System.Math.Pow(1 + 1, 2)");
                }
                catch (Exception error)
                {
                    Application.Instance.logError("Cannot initialize the C# evaluator: " + error.Message);
                }
            });
        }
    }
}
