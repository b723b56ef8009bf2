/*
 * Lets the user pick curve elements and assigns them to the girder-reference subcategory of
 * Generic Model, also setting their visibility. select gathers the curves, preprocess creates the
 * CategoryManager, and run obtains or creates the subcategory and applies its projection graphics
 * style to each curve. run fails if preprocess has not made the manager. The derived command does
 * the same but marks the curves hidden.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using BrareRio.DBUtils;
using static BrareRio.ExternalCommandBase;

using BrareRio.Revit;
using BrareRio.Revit.ExtensionMethods;

namespace BrareRio.Revit.Infra
{
  /// <summary>
  /// Command to add parameter to curves used as reference for girder path.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  [HelpResource("https://docs.example/documentation/2020/en/bridge_modeler/cmdref/family_editor/girder_reference.html", "en", true, ExternalCommandBase.HelpResourceAttribute.HelpResourceType.FamilyCommand)]
  [HelpResource("https://docs.example/documentation/2020/de/bridge_modeler/cmdref/family_editor/girder_reference.html", "de", false, ExternalCommandBase.HelpResourceAttribute.HelpResourceType.FamilyCommand)]
  public class GirderReferenceMarker : InfraExtraCommand
  {
    /// <summary>
    /// Curves picked in select and changed in run.
    /// </summary>
    protected List<Element> m_elementSet;
    protected CategoryManager m_catMngr;

    protected override Result select(ref string message)
    {
      m_elementSet = selectCurves();
      // A cancelled or empty pick fails the command before anything is changed.
      if (m_elementSet == null || !m_elementSet.Any())
        return Result.Failed;

      return Result.Succeeded;
    }

    protected override Result preprocess(ref string message) 
    {
      m_catMngr = new CategoryManager(m_revitDocument);
      return Result.Succeeded;
    }

    protected override Result run(ref string message)
    {
      if (m_catMngr == null)
        return Result.Failed;

      Category cat = m_catMngr.GetOrCreateCategory(FamilyComponentPart.GirderReference);
      if (cat == null)
      {
        message += InfraResources.Instance.Provider.GetString("SIX_GIRDER_REFERENCE_ERROR_CANNOT_CREATE_CATEGORY");
        return Result.Failed;
      }

      // Each picked curve is assigned this projection style of the subcategory.
      GraphicsStyle gs = cat.GetGraphicsStyle(GraphicsStyleType.Projection);
      foreach (Element element in m_elementSet)
      {
        setVisibilityOptions(element, gs, IsVisibleStyle());
      }
      return Result.Succeeded;
    }

    protected virtual bool IsVisibleStyle()
    {
      return true;
    }

    /// <summary>
    /// In a family the style goes into the element's subcategory parameter, in a project into its
    /// line style parameter; visibility is stored as 1 or 0.
    /// </summary>
    protected void setVisibilityOptions(Element element, GraphicsStyle gs, bool visible)
    {
      BuiltInParameter paramId = m_revitDocument.IsFamilyDocument ? BuiltInParameter.FAMILY_ELEM_SUBCATEGORY : BuiltInParameter.BUILDING_CURVE_GSTYLE;
      Parameters.setParameter(element, paramId, gs.Id);

      int visibleVal = visible ? 1 : 0;
      Parameters.setParameter(element, BuiltInParameter.IS_VISIBLE_PARAM, visibleVal);
    }

    private List<Element> selectCurves()
    {
      IList<Reference> selectedRefs;
      // Any exception from picking, a user cancel included, yields null, which select treats as
      // failure.
      try
      {
        using (SelectionAssistant sa = new SelectionAssistant(m_UIDocument))
        {
          ISelectionFilter filter = new Curve4GirderReferenceSelectionFilter(m_revitDocument);
          selectedRefs = sa.PickObjects(ObjectType.Element, filter, InfraResources.Instance.Provider.GetString("SIX_SELECT_CURVE_GIRDER_REFERENCE"), true);
        }
      }
      catch (System.Exception)
      {
        return null;
      }

      List<Element> selected = new List<Element>();
      // References whose element cannot be resolved are dropped from the result.
      foreach (Reference r in selectedRefs)
      {
        Element el = m_revitDocument.getElement(r);
        if (el != null)
          selected.Add(el);
      }

      return selected;
    }

    #region Private classes
    private class Curve4GirderReferenceSelectionFilter : ISelectionFilter
    {
      private static readonly LogicalOrFilter m_validationFilter = new LogicalOrFilter(new List<ElementFilter>()
      {
        new ElementCategoryFilter(BuiltInCategory.OST_Lines),
        new ElementCategoryFilter(BuiltInCategory.OST_GenericModel),
      });

      private Document m_revitDocument;

      public Curve4GirderReferenceSelectionFilter(Document doc)
      {
        m_revitDocument = doc;
      }

      /// <summary>
      /// Only curve elements can be picked; any reference on an allowed element is accepted.
      /// </summary>
      public bool AllowElement(Element elem)
      {
        if (elem == null)
          return false;

        return elem is CurveElement;
      }

      public bool AllowReference(Reference r, XYZ p)
      {
        return true;
      }


    }

    #endregion
  }

  [Transaction(TransactionMode.Manual)]
  public class GirderReferenceInvisibleMarker : GirderReferenceMarker
  {
    /// <summary>
    /// Same marking as the base command, but the curves are set hidden.
    /// </summary>
    protected override bool IsVisibleStyle()
    {
      return false;
    }
  }


}
