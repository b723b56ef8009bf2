// Stand-in for the Revit API: how a transaction's failures are handled; it holds the preprocessor.
namespace Autodesk.Revit.DB
{
    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor m_preprocessor;

        internal FailureHandlingOptions Clone() => (FailureHandlingOptions)MemberwiseClone();

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
        {
            m_preprocessor = preprocessor;
            return this;
        }
    }
}
