/*
 * Picks the axis element to edit from the current selection. When exactly one element is selected
 * and the axis selection filter accepts it, that element becomes the target. Any other selection
 * falls back to the inherited target lookup.
 */
using System.Linq;
using BrareRio.DBUtils;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.Manual)]
    public class ContextualEditAxis : EditAxis
    {
        protected override Element getTargetElement()
        {
            var selection = m_UIDocument.Selection.GetElementIds();
            if (selection.Count == 1)
            {
                var filter = new AxisModeler.AxisSelectionFilter();
                var element = (Element)DocumentHelper.getElement(m_UIDocument.Document, selection.First());
                if (filter.AllowElement(element))
                {
                    return element;
                }
            }
            return base.getTargetElement();
        }
    }
}
