/*
 * Revit command that lets the user pick a reference point and then an axis or curve, and turns the
 * point so its X axis follows the curve tangent near the point. The picked element is turned into
 * a curve in one of several ways, the parameter closest to the point is found, and the derivative
 * frame there gives the direction. The orientation is applied inside a single transaction. An
 * abandoned or unresolvable pick returns Cancelled without opening the transaction.
 */
using System.Collections.Generic;
using System.Linq;
using BrareRio;
using BrareRio.DBUtils;
using BrareRio.Geometry;
using BrareRio.Revit;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Utils;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using brarerio.model.bridge;
using brarerio.model.geometry;

namespace BrareRio.Revit.Infra
{
   [Transaction(TransactionMode.Manual)]
   public class OrientReferencePointCmd : NoLicCommand
   {
      /// <summary>
      /// Both fields are set at the start of subExecute, before select reads them.
      /// </summary>
      private Document m_revitDocument = null;
      private UIDocument m_UIDocument = null;


      protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
      {
         m_UIDocument = cmdData.Application.ActiveUIDocument;
         m_revitDocument = cmdData.Application.ActiveUIDocument.Document;

         // Both values are null when any selection step fails, and that skips the transaction.
         var (pt, dir) = select();

         if (pt == null || dir == null)
         {
            return Result.Cancelled;
         }

         using (var tx = new InfraImportTransaction(m_revitDocument, "OrientReferencePointCmd"))
         {
            tx.Start();
            OrientReferencePoint(pt, dir);
            tx.Commit();
         }

         return Result.Succeeded;
      }

      /// <summary>
      /// Builds an orthonormal frame from the tangent and moves its origin onto the point's current
      /// position, so only the point's orientation changes and its location stays put.
      /// </summary>
      private void OrientReferencePoint(ReferencePoint pt, XYZ dir)
      {
         var basis = GeomFunc.createOrthoNormalAxisBasis(dir, 0.000001);
         basis.Origin = pt.Position;
         pt.SetCoordinateSystem(basis);
      }

      private (ReferencePoint, XYZ) select()
      {
         ReferencePoint pt = InfraExtension.SelectElement<ReferencePoint>(m_UIDocument, "Select Reference Pont");
         if (pt == null)
         {
            return (null, null);
         }

         // The second pick returns the chosen element and the reference used, which
         // extractCurveGeometry needs for edges or curves picked inside elements.
         var (src, rfElem) = CreateUnfoldedViewOnAxis.selectAxisCurve(m_UIDocument);
         if (src == null || rfElem == null)
         {
            return (null, null);
         }

         var geo = extractGeometry(src, rfElem);
         if (geo == null)
         {
            return (null, null);
         }
         
         double param = 0;
         double res = 0;
         // When the nearest-point search fails or the point lies more than 0.001 from the curve,
         // the parameter falls back to 0. For example, a point 0.5 off the curve gets the frame at
         // parameter 0.
         if (!geo.nearest(pt.Position.ToPoint(), out param, out res) || !res.isEqual(0, 0.001))
         {
            param = 0;
         }

         Transform tr = InfraCurveFactory.getDerivativesAtStation(geo, param, false);
         
         
         // BasisX of the derivative frame serves as the tangent and is normalized before the basis
         // is built from it.
         return (pt, tr.BasisX.Normalize());
      }
      
      /// <summary>
      /// Axis DirectShapes are recognised by their application data id; every other element goes to
      /// the curve path.
      /// </summary>
      private Curve3d extractGeometry(Element source, Reference rfElem)
      {
         // select a structure (curve) relative to an axis
         if (source is DirectShape && (source as DirectShape).ApplicationDataId == AxisFactory.GeoID)
         {
            return extractAxisGeometry(source as DirectShape);
         }

         // select one of the axis and related curves
         return extractCurveGeometry(source, rfElem);
      }

      private Curve3d extractCurveGeometry(Element source, Reference rfElem)
      {
         if (source is DirectShape dshape && dshape.ApplicationDataId == AxisFactory.DependentAxisGeoID)
         {
            var dependentAxis = AxisModeler.readDependentAxisData(source);
            if (dependentAxis == null)
            {
               return null;
            }

            // The stored parent-axis copy is replaced by the current one when the related axis is
            // still found; otherwise the stored data is used.
            var axis = AxisModeler.getRelatedAxis(dependentAxis.AxisId, m_revitDocument);
            if (axis != null)
            {
               dependentAxis.Axis = axis.Item2;
            }

            // Makes a copy of the parent axis that keeps its plan view, curve and placements but
            // drops its elevation view.
            var tmpAxis = new Axis()
            {
               geometry = new AxisGeometry()
               {
                  plan_view = dependentAxis.Axis.geometry.plan_view,
                  elevation_view = null,
                  curve = dependentAxis.Axis.geometry.curve
               },
               placements = dependentAxis.Axis.placements
            };

            // The U offset is applied with an empty Variable, and the curve uses uniform
            // parametrization.
            Curve3d dependentGeo = InfraCurveFactory.computeSofDependentCurve(
               tmpAxis,
               dependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.U],
               new Variable() { points = new List<VariableProgression>() },
               null,
               ParametrizationMode.UniformDistribution);

            return dependentGeo;
         }

         // A Curve or Edge under the picked reference becomes the curve. Any other non-null object
         // type leaves rvtGeo null, so the method returns null.
         GeometryObject tmp = source.GetGeometryObjectFromReference(rfElem);
         RvtCurve rvtGeo = null;
         if (tmp != null)
         {
            if (tmp is Curve || tmp is Edge)
            {
               rvtGeo = tmp is Curve ? RvtCurve.create(tmp as Curve) : RvtCurve.create((tmp as Edge).AsCurve());
               // For a family instance, the total transform is applied so the curve lands in model
               // coordinates.
               rvtGeo = source is FamilyInstance ? (RvtCurve) rvtGeo.createTransformed((source as FamilyInstance).GetTotalTransform()) : rvtGeo;
            }
         }
         else if (source is CurveElement)
         {
            // When the reference yields no geometry object and the element is a curve element, its
            // own geometry curve is used.
            var tmpCurve = source as CurveElement;
            rvtGeo = RvtCurve.create(tmpCurve.GeometryCurve);
         }
         else
         {
            // Otherwise, every curve in the element's fine geometry is collected in instance
            // coordinates, and exactly one is required; zero or several curves return null.
            var _collector = new CurveCollector(false);
            _collector.setConvertFromSymbolToInstanceCoordinates(true);
            var opEl = new Options { ComputeReferences = false, DetailLevel = ViewDetailLevel.Fine };
            var crv = _collector.collectGeometryObjects(source.get_Geometry(opEl)).Select(it => it as Curve).ToList();
            if (crv.Count != 1)
            {
               return null;
            }

            rvtGeo = RvtCurve.create(crv.First());
         }

         if (rvtGeo == null)
         {
            return null;
         }

         Curve3d geo = InfraCurveFactory.CreateAsGeoCurve(rvtGeo, ParametrizationMode.UniformDistribution);
         return geo;
      }

      /// <summary>
      /// Reads the axis data stored on the DirectShape and applies the shape's location to it
      /// before computing the curve. Missing data returns null.
      /// </summary>
      private Curve3d extractAxisGeometry(DirectShape source)
      {
         var axis = AxisModeler.readAxisData(source);
         if (axis == null)
         {
            return null;
         }

         AxisModeler.setLocation(axis, source);
         Curve3d geo = InfraCurveFactory.computeSofGeoCurve(axis.geometry);
         return geo;
      }
   }
}
