// Stand-in for the Revit API: the shape points of a slab.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class SlabShapeVertexArray : IEnumerable<SlabShapeVertex>
    {
        private readonly List<SlabShapeVertex> m_vertices = new List<SlabShapeVertex>();

        public int Size => m_vertices.Count;

        internal void add(SlabShapeVertex vertex) => m_vertices.Add(vertex);

        public IEnumerator<SlabShapeVertex> GetEnumerator() => m_vertices.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
