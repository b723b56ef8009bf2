using System;
using Xunit;

namespace BrareRio.Tests
{
    /// <summary>
    /// A test of a class of the add-in that names WPF types: it runs where the class loads, that is
    /// where PresentationFramework does; elsewhere (under Mono) it is skipped.
    /// </summary>
    public class LoadsFactAttribute : FactAttribute
    {
        public LoadsFactAttribute(string typeName)
        {
            try
            {
                var type = typeof(BrareRio.Application).Assembly.GetType(typeName, true);
                System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            }
            catch (Exception)
            {
                Skip = typeName + " names WPF types, and PresentationFramework does not load here.";
            }
        }
    }
}
