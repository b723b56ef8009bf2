using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using BrareRio.Revit;
using Tp = System.Tuple<string, string>;

namespace BrareRio.Revit.Infra
{
  /// <summary>
  /// Base for components built from one adaptive profile repeated at every section where a guide
  /// curve crosses the deck outline. defineAdaptiveGeometry must run before createFamily, since
  /// createFamily returns false when no locations were found.
  /// </summary>
  public abstract class AdaptiveComponentOnCurve<AcomponentLocation> where AcomponentLocation : AdaptiveComponentLocation
  {
    /// <summary>
    ///   Constructor.
    /// </summary>
    /// <param name="curve">The curve on which the adaptive component will be placed.</param>
    /// <param name="profilePath">The family and the symbol representing the profile.</param>
    /// <param name="sections">The sections of the model.</param>
    /// <param name="nPt">Number of base points in the adaptive profile.</param>
    /// <param name="other">The family and symbol representing the auxiliary geometry (i.e, the component's former location).</param>
    public AdaptiveComponentOnCurve(BrareRio.Revit.Geometry.IGeoCurve curve, Tp profilePath, List<BrareRio.Analysis.AxisSection> sections, int nPt = 0,
      Tp other = null)
    {
      m_curve = curve;
      m_profileFamily = profilePath.Item1;
      m_profileSymbol = profilePath.Item2;
      m_auxFamily = other?.Item1;
      m_auxSymbolName = other?.Item2;
      m_sections = sections;
      m_locations = new List<AcomponentLocation>();
      m_adaptiveFamily = null;
      // Only a starting value: createFamily overwrites it with the placement point count read from
      // the loaded profile family.
      m_nPoints = nPt;
    }

    // layout
    protected BrareRio.Revit.Geometry.IGeoCurve m_curve;
    protected String m_profileFamily;
    protected String m_profileSymbol;
    protected String m_auxFamily;
    protected String m_auxSymbolName;
    protected Family m_adaptiveFamily;
    protected List<BrareRio.Analysis.AxisSection> m_sections;
    protected List<AcomponentLocation> m_locations;
    protected int m_nPoints;

    /// <summary>
    /// c_tol compares curve parameters and endpoint coordinates when matching intersections;
    /// c_tolProjection is kept for projection checks.
    /// </summary>
    protected const double c_tol = 0.0001;
    protected const double c_tolProjection = 0.01;

    /// <summary>
    ///   Iterates on the intersection of the curve and sections and defines the locations of the main profile.
    /// </summary>
    /// <param name="sections">The sections of the model.</param>
    /// <returns>The geometrical locations where the main profile will be placed.</returns>
    protected abstract List<AcomponentLocation> defineLocation(List<BrareRio.Analysis.AxisSection> sections);

    /// <summary>
    ///   Place the adaptive component in a template family document
    /// </summary>
    /// <param name="fDoc">A document referring to a family</param>
    /// <param name="symbol">FamilySymbol representing the main profile</param>
    /// <param name="locations">Information on the location of the main profiles along the master curve</param>
    /// <returns>The created family instances from the adaptive components</returns>
    protected abstract List<FamilyInstance> placeAdaptiveComponent(Document fDoc, FamilySymbol symbol,
      List<AcomponentLocation> locations, FamilySymbol secondary = null);

    public bool defineAdaptiveGeometry()
    {
      m_locations = defineLocation(m_sections);
      // A null or empty location list both count as failure, so callers can skip createFamily.
      return m_locations != null && m_locations.Any();
    }

    /// <summary>
    ///   Creates the final Adaptive Component in a family document
    /// </summary>
    /// <param name="app">The application</param>
    /// <param name="rvtDoc">The topmost document associated to the application</param>
    /// <param name="hostName">Name of host structure</param>
    /// <returns>A boolean indicating success or failure</returns>
    public bool createFamily(Autodesk.Revit.ApplicationServices.Application app, Document rvtDoc, String hostName)
    {
      // Nothing to place means no family document is created and nothing needs closing.
      if (!m_locations.Any()) return false;

      Document fDoc = null;

      try
      {
        hostName = hostName.makeValidFileName("-");
        String name = $"{hostName}_Component_{System.IO.Path.GetFileNameWithoutExtension( m_profileFamily)}";
        // Family names must be unique in the target document, so the candidate gets a suffix when
        // a family of that name already exists.
        name = makeUniqueName(rvtDoc, name);

        // When the active document is itself a family, geometry is built in place; otherwise a new
        // adaptive family is created from the template and closed in the finally block.
        fDoc = rvtDoc.IsFamilyDocument ? rvtDoc : app.createAdaptiveFamily(name, InfraExtension.getFamilyTemplateName());
        if (fDoc == null) return false;

        using (InfraImportTransaction tr = new InfraImportTransaction(fDoc, "Create Adaptive Component in family Document"))
        {
          // Logs the message after undoing every change made inside this transaction, so a
          // half-built family is not left behind.
          Action<String> rollback = delegate (String msg) {
            tr.RollBack();
            BrareRio.Application.Instance.logError(msg);
          };

          tr.Start();

          FamilyDocumentManager fManager = new FamilyDocumentManager();

          // Load the profile family for the bottom edge on the parapet

          Family profileFamily = fManager.loadIntoDocument(fDoc, m_profileFamily);
          if (profileFamily == null)
          {
            BrareRio.Application.Instance.logError("Cannot load family in document.");
            return false;
          }

          // The profile family decides how many reference curves are drawn later; each placed
          // instance must expose at least this many points.
          m_nPoints = AdaptiveComponentFamilyUtils.GetNumberOfPlacementPoints(profileFamily);

          FamilySymbol symbol = profileFamily.getFamilySymbol(m_profileSymbol, true);
          if (symbol == null) return false;

          FamilySymbol auxSymbol = null;
          if (!String.IsNullOrEmpty(m_auxFamily))
          {
            Family auxFamily = fManager.loadIntoDocument(fDoc, m_auxFamily);
            if (auxFamily == null)
            {
              BrareRio.Application.Instance.logError("Cannot load family in document.");
              return false;
            }

            auxSymbol = auxFamily.getFamilySymbol(m_auxSymbolName, true);
            if (auxSymbol == null) return false;
          }

          var instances = placeAdaptiveComponent(fDoc, symbol, m_locations, auxSymbol);
          // Null here means no profile could be placed at any location.
          if (instances == null)
          {
            rollback(InfraResources.Instance.Provider.GetString("SIX_ERROR_CREATE_COMPONENT_LOAD_FAMILY"));
            return false;
          }

          if (!createGeometry(fDoc, instances, true))
          {
            rollback("Cannot generate parapet geometry in family Document"); 
            return false;
          }

          tr.Commit();
        }

        // Loading happens after the commit, because the family document has to hold the finished
        // geometry before it can be loaded into the project.
        if (!rvtDoc.IsFamilyDocument)
        {
          FamilyDocumentManager manager = new FamilyDocumentManager();
          Family family = manager.loadIntoDocument(rvtDoc, fDoc);
          if (family == null)
          {
            BrareRio.Application.Instance.logError("Cannot load family in document.");
            return false;
          }

          m_adaptiveFamily = family;
        }
      }
      catch (Exception e)
      {
        BrareRio.Application.Instance.logError(
          $"Cannot create Adaptive Component in model. {e.Message}\n{e.StackTrace.ToString()}");
        return false;
      }
      finally
      {
        // Only a family document created here is closed, without saving; the user's own family
        // document stays open.
        if (fDoc != null && !rvtDoc.IsFamilyDocument)
        {
          String pathName = fDoc.PathName;
          fDoc.Close(false);
        }
      }

      return true;
    }

    /// <summary>
    ///   Places a FamilyInstance from the adaptive family geometry saved in a rfa file
    /// </summary>
    /// <returns>A boolean indicating success or failure</returns>
    public bool createModel()
    {
      // Nothing was loaded into a project (the geometry was built in an open family document), so
      // there is no instance to place and this still counts as success.
      if (m_adaptiveFamily == null) return true;

      var symbol = m_adaptiveFamily.getFamilySymbol(true);
      if (symbol == null) return false;

      FamilyInstance instance = m_adaptiveFamily.Document.IsFamilyDocument
        ? m_adaptiveFamily.Document.FamilyCreate.NewFamilyInstance(XYZ.Zero, symbol, Autodesk.Revit.DB.Structure.StructuralType.UnknownFraming)
        : m_adaptiveFamily.Document.Create.NewFamilyInstance(XYZ.Zero, symbol, Autodesk.Revit.DB.Structure.StructuralType.UnknownFraming);

      // Placed at the origin because the family geometry already uses model coordinates taken from
      // the sections.
      if (instance != null) (instance.Location as LocationPoint).Point = XYZ.Zero;
      processModel(instance);

      return instance != null;
    }

    protected String makeUniqueName(Document revitDoc, String candidate)
    {
      var fams = revitDoc.collectElements<Family>();
      // The suffix is the count of families in the document, e.g. "Deck_Component_X" becomes
      // "Deck_Component_X_12" with 12 families. The result is not checked again for a clash.
      if (fams.Any(gr => gr.Name == candidate)) candidate = $"{candidate}_{fams.Count}";

      return candidate;
    }

    /// <summary>
    ///   Creates a Parapet element with a Loft/Sweep with a profile taken from a list of instances of the adaptive component
    /// </summary>
    /// <param name="fDoc">Document where to place the parapet</param>
    /// <param name="instances">A list of instances of the adaptive component</param>
    /// <param name="isSolid">Boolean indicating if the resulting Form is Solid or not Solid</param>
    /// <param name="bySegments">A boolean indicating if the form is generated by 'segments' or by 'loft'</param>
    /// <returns>A boolean indicating success or failure</returns>
    protected virtual Boolean createGeometry(Document fDoc, List<FamilyInstance> instances, Boolean isSolid, Boolean bySegments = false)
    {
      return true;
    }

    /// <summary>
    ///   Processes a previously created family instance
    /// </summary>
    /// <param name="instance">A family instance based on a component family</param>
    /// <returns>A boolean indicating success or failure</returns>
    protected virtual Boolean processModel(FamilyInstance instance)
    {
      return true;
    }
  }
}
