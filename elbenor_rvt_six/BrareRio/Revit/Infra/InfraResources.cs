/*
 * Lazily creates one shared object that exposes a resource provider for this assembly's resources
 * and loads embedded PNG images from the same assembly.
 */
using System;
using System.Windows.Media;

namespace BrareRio.Revit.Infra
{
    public sealed class InfraResources
    {
        private static InfraResources s_instance;
        private ResourceProvider m_rm;

        public static InfraResources Instance
        {
            get
            {
                // Built on first access, so the provider below is created only when something
                // first reads Instance.
                if (s_instance == null) { s_instance = new InfraResources(); }
                return s_instance;
            }
        }

        /// <summary>
        /// Private, so every caller shares the single object from Instance.
        /// </summary>
        private InfraResources()
        {
            // The provider uses this class's assembly with the Structural add-in setting.
            m_rm = ResourceProvider.create("BrareRio.Revit.Infra.Properties.Resources", typeof(Revit.Infra.InfraResources).Assembly, ResourceProvider.RevitAddin.Structural);
        }

        public ResourceProvider Provider { get { return m_rm; } }

        public ImageSource getEmbeddedPng(String name)
        {
            // Lookup key is the Images namespace plus name, so "Open.png" finds
            // "BrareRio.Revit.Infra.Images.Open.png"; include the extension.
            return ResourceHelper.GetEmbeddedPng(this.GetType().Assembly, "BrareRio.Revit.Infra.Images." + name);
        }
    }
}
