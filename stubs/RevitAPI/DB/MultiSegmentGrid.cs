// Stand-in for the Revit API: a grid of several segments, one grid for each curve of its loop.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class MultiSegmentGrid : Element
    {
        private readonly List<ElementId> m_gridIds = new List<ElementId>();

        private MultiSegmentGrid() { }

        /// <summary>The grid's label.</summary>
        public string Text { get; set; } = "";

        public ICollection<ElementId> GetGridIds() => new List<ElementId>(m_gridIds);

        public static ElementId Create(Document document, ElementId typeId, CurveLoop curveLoop, ElementId sketchPlaneId)
        {
            var grid = document.add(new MultiSegmentGrid { m_typeId = typeId });
            grid.m_gridIds.AddRange(curveLoop.Select(c => Grid.create(document, c).Id));
            return grid.Id;
        }
    }
}
