/*
 * Builds one rebar container in a host element from queued bar definitions and existing Rebar
 * elements, then records the distribution curve and spacing rule on it. Callers queue definitions
 * with the add overloads and may set the curve before calling createDistributionInHost. That call
 * turns existing bars into definitions, creates every definition in a new container, deletes the
 * container if it stays empty, and stores the layout data. The container type is fetched or
 * created by name once per instance, in the constructor.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Revit.Reinforcement
{
  using System.Collections.Generic;
  using Autodesk.Revit.DB;
  using Autodesk.Revit.DB.Structure;
  using BrareRio.Revit.Geometry;
  using BrareRio.DBUtils;
  using System.Linq;


  public class RebarDistribution
  {
    private Document m_revitDocument;
    private Element m_host;
    ElementId m_rebarContainerType = null;
    private const string c_containerTypeName = "BrareRio_General";
    private List<RevitRebar> m_bars;
    private List<Rebar> m_existing;
    private IGeoCurve m_dCurve;
    private RebarDistributionRule m_dRule;

    //--------------------------------------------------------------
    public RebarDistribution(Document revitDoc, Element host, IGeoCurve distCurve = null, RebarDistributionRule rule = null)
    {
      m_revitDocument = revitDoc;
      m_host = host;
      m_rebarContainerType = RebarContainerType.GetOrCreateRebarContainerType(m_revitDocument, c_containerTypeName);
      m_bars = new List<RevitRebar>();
      m_existing = new List<Rebar>();
      m_dCurve = distCurve;
      m_dRule = rule;
    }

    public bool HasDefinitions { get { return m_bars.Any(); } }
    public void add(RevitRebar def)
    {
      m_bars.Add(def);
    }
    //--------------------------------------------------------------
    public void add(Rebar bar)
    {
      m_existing.Add(bar);
    }


    public void add(IList<RevitRebar> def)
    {
      m_bars.AddRange(def);
    }
    public void setDistributionCurve(IGeoCurve distCurve)
    { m_dCurve = distCurve; }

    public RebarContainer createDistributionInHost()
    {
      RebarContainer rc = RebarContainer.Create(m_revitDocument, m_host, m_rebarContainerType);
      if (null == rc)
        return null;

      // Trying to adjust the rebars already contained in the container
      if (m_existing.Count == 1 || m_existing.Count == 2) {
        // With one or two existing bars, the first is inserted at the front and the second
        // appended at the end. Each is flagged reversed when its shape normal points against the
        // distribution curve's tangent at parameter 0 (first bar) or 1 (second bar). Without a
        // curve, the bar's normal is compared with itself.
        var tan = (null != m_dCurve) ? m_dCurve.computeDerivatives(0).BasisX.Normalize() : m_existing.First().GetShapeDrivenAccessor().Normal;
        var curveNormal = m_existing.First().GetShapeDrivenAccessor().Normal;
        var reverse = !curveNormal.hasSameSense(tan);
        m_bars.Insert(0, new RevitRebar(m_existing.First(), reverse));
        if (m_existing.Count == 2) {
          tan = (null != m_dCurve) ? m_dCurve.computeDerivatives(1).BasisX.Normalize() : m_existing.Last().GetShapeDrivenAccessor().Normal;
          curveNormal = m_existing.Last().GetShapeDrivenAccessor().Normal;
          reverse = !curveNormal.hasSameSense(tan);
          m_bars.Add(new RevitRebar(m_existing.Last(), reverse));
        }
      } else if (m_existing.Count > 2) {
        // Three or more existing bars are appended after the queued definitions, none reversed and
        // with no front or end placement.
        foreach (var existing in m_existing) {
          m_bars.Add(new RevitRebar(existing, false));
        }
      }

      foreach (var def in m_bars) {
        var rci = def.createInContainer(rc, null);
      }
      // If no definition produced an item, the new container is deleted and null returned, so no
      // empty container is left in the document.
      if (rc.ItemsCount == 0) {
        Application.Instance.logError("Error creating DistributionInHost");
        m_revitDocument.Delete(rc.Id);
        return null;
      }

      if (null != m_dCurve) {
        // The tessellated distribution curve is serialized into the container's element dictionary
        // under RebarCurveKey.
        var rbdCurve = new RebarContainerCurve(m_dCurve.tessellate().ToList(), rc);
        var editor = new ElementDictionaryAccess(rc);
        editor.serializeToDictionary(RebarContainerCurve.RebarCurveKey, rbdCurve);
        if (null != m_dRule) {
          RCD_Utils_Base.setContainerParameter(rc, BuiltInParameter.REBAR_SYSTEM_LAYOUT_RULE, m_dRule.LayoutRule.toRebarLayoutRule());
          // The array number is the container's actual item count, not the rule's NumberOfItems.
          RCD_Utils_Base.setContainerParameter(rc, BuiltInParameter.REBAR_SYSTEM_ARRAY_NUMBER, rc.ItemsCount);
          if (m_dRule.LayoutRule == SpacingRuleLayout.MaximumSpacing) {
            // For maximum spacing the value is the curve length divided by the rule's item count,
            // e.g. length 6.0 with 4 items gives 1.5; other layouts use the rule's Spacing
            // directly.
            RCD_Utils_Base.setContainerParameter(rc, BuiltInParameter.REBAR_SYSTEM_ARRAY_MAXIMUM_SPACING, (m_dCurve.length() / m_dRule.NumberOfItems));
          } else {
            RCD_Utils_Base.setContainerParameter(rc, BuiltInParameter.REBAR_SYSTEM_ARRAY_MAXIMUM_SPACING, m_dRule.Spacing);
          }
        }
      }
      return rc;
    }
  }
}
