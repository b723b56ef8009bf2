/*
 * Looks up, and on request creates, Generic Model subcategories for the girder-system,
 * girder-reference and hidden-lines parts. GetParentCategory picks the parent and
 * GetSubcategoryName maps the part to a name. GetCategory and GetOrCreateCategory then search the
 * parent's subcategories for that exact name, and only the create path adds a missing one and
 * colors it with GetSubcategoryColor.
 */
using Autodesk.Revit.DB;
using BrareRio.Revit.ExtensionMethods;

namespace BrareRio.Revit.Infra
{
  public class CategoryManager
  {
    /// <summary>
    /// Lookups compare names exactly, so renaming these leaves subcategories made under the old
    /// names unfound.
    /// </summary>
    internal const string s_Category_GirderReference = "BrareRio_Girder_Reference";
    internal const string s_Category_GirderSystem = "BrareRio-Girder-System";
    /// <summary>
    /// Fallback name for unmapped parts, and for hidden lines when no matching subcategory exists;
    /// it is then searched for like any other name.
    /// </summary>
    private const string s_Category_None = "None";

    private Document m_revitDocument;

    public CategoryManager(Document doc)
    {
      m_revitDocument = doc;
    }

    /// <summary>
    /// Returns null when the part has no parent, the parent cannot take subcategories, or no
    /// subcategory has the mapped name; it never creates anything.
    /// </summary>
    public Category GetCategory(FamilyComponentPart part)
    {
      Category cat = GetParentCategory(part);
      if (cat == null)
        return null;

      string subcatName = GetSubcategoryName(part);
      Category subcategory = null;
      if (cat.SubCategories != null)
      {
        foreach (Category subCat in cat.SubCategories)
        {
          if (subCat.Name == subcatName)
          {
            subcategory = subCat;
            break;
          }
        }
      }

      return subcategory;
    }

    /// <summary>
    /// Same search as GetCategory, but a missing subcategory is created, so the caller needs an
    /// open transaction. For GirderReference on a first run, a new subcategory is added under
    /// Generic Model and colored (255, 128, 0).
    /// </summary>
    public Category GetOrCreateCategory(FamilyComponentPart part)
    {
      Category cat = GetParentCategory(part);
      if (cat == null)
        return null;

      string subcatName = GetSubcategoryName(part);
      Category subcategory = null;
      if (cat.SubCategories != null)
      {
        foreach (Category subCat in cat.SubCategories)
        {
          if (subCat.Name == subcatName)
          {
            subcategory = subCat;
            break;
          }
        }
      }

      if (subcategory == null)
      {
        subcategory = m_revitDocument.Settings.Categories.NewSubcategory(cat, subcatName);
        if (subcategory == null)
          return null;
        // Parts other than the two girder parts get Color.InvalidColorValue here.
        subcategory.LineColor = GetSubcategoryColor(part);
      }

      return subcategory;
    }

    private Autodesk.Revit.DB.Color GetSubcategoryColor(FamilyComponentPart part)
    {
      switch (part)
      {
        case FamilyComponentPart.GirderSystem:
        case FamilyComponentPart.GirderReference:
          return new Autodesk.Revit.DB.Color(255, 128, 0);
      }
      return Autodesk.Revit.DB.Color.InvalidColorValue;
    }

    private string GetSubcategoryName(FamilyComponentPart part)
    {
      switch (part)
      {
        case FamilyComponentPart.GirderSystem:
          return s_Category_GirderSystem;
        case FamilyComponentPart.GirderReference:
          return s_Category_GirderReference;
        // Hidden lines have no fixed name: the first Generic Model subcategory whose projection
        // style belongs to the built-in Hidden Lines category supplies it.
        case FamilyComponentPart.HiddenLines:
          Category hiddenLines = Category.GetCategory(m_revitDocument, BuiltInCategory.OST_GenericModel);
          foreach (Category cat in hiddenLines.SubCategories)
          {
            GraphicsStyle gs = cat.GetGraphicsStyle(GraphicsStyleType.Projection);
            if (gs == null || gs.GraphicsStyleCategory == null) continue;

            if (gs.GraphicsStyleCategory.Id.IntegerValue == (int)BuiltInCategory.OST_HiddenLines)
              return cat.Name;
          }
          return s_Category_None;
      }

      return s_Category_None;
    }

    private Category GetParentCategory(FamilyComponentPart part)
    {
      BuiltInCategory parentCatId;
      switch (part)
      {
        case FamilyComponentPart.GirderSystem:
        case FamilyComponentPart.GirderReference:
        case FamilyComponentPart.HiddenLines:
          parentCatId = BuiltInCategory.OST_GenericModel;
          break;
        default:
          return null;
      }

      Category cat = Category.GetCategory(m_revitDocument, parentCatId);
      // Parents that refuse subcategories are handled like unmapped parts, so both public lookups
      // return null for them.
      if (cat == null || !cat.CanAddSubcategory) return null;

      return cat;
    }

  }

}
