// Stand-in for the Revit API: a triangulated solid or shell made of shell components.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class TriangulatedSolidOrShell
    {
        private readonly List<TriangulatedShellComponent> m_components;

        internal TriangulatedSolidOrShell(List<TriangulatedShellComponent> components) { m_components = components; }

        public int ShellComponentCount => m_components.Count;

        public TriangulatedShellComponent GetShellComponent(int index) => m_components[index];
    }
}
