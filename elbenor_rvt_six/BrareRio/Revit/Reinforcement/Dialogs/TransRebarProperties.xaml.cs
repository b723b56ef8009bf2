using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BrareRio.DBUtils;
using BrareRio.Revit;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Reinforcement;
using BrareRio.Utils;

namespace BrareRio.Revit.Reinforcement.Dialogs
{
   /// <summary>
   /// Dialog window for the properties of a 
   /// transverse rebar family.
   /// </summary>
   public partial class TransRebarProperties: UserControl
   {
      #region Variables
      /// <summary>
      /// The rebar host.
      /// </summary>
      private IRebarElement m_rebar;
      /// <summary>
      /// Line thickness of the preview.
      /// </summary>
      private static readonly double m_thickness = 2.0;
      /// <summary>
      /// Preview size in pixels; m_v can shrink in initializeDrawingImage to fit a flat shape, and
      /// later previews keep that smaller height.
      /// </summary>
      private int m_u = 300;
      private int m_v = 300;
      /// <summary>
      /// An action invoked to hide the parent window.
      /// </summary>
      private System.Action m_hideParent;
      /// <summary>
      /// The current Revit document.
      /// </summary>
      private Document m_revitDocument;
      /// <summary>
      /// The current Revit UI-document.
      /// </summary>
      private UIDocument m_UIDocument;
      /// <summary>
      /// The dialog data.
      /// </summary>
      private TransRebarPropertiesItem m_data = null;
      #endregion
      #region Structs and Classes
      /// <summary>
      /// A class representing all the transverse reinforcements properties
      /// supported by the revit plugin. Used to store the configuration of
      /// a reinforcement.
      /// </summary>
      public class TransRebarPropertiesItem
      {
         /// <summary>
         /// rebar layout properties
         /// </summary>
         public RebarLayoutProperties.RebarLayoutItem Layout { get; set; }
         /// <summary>
         /// transverse rebar segments
         /// </summary>
         public Dictionary<int, Curve> TransSegmentsIdx { get; set; }
         /// <summary>
         /// basic rebar properties
         /// </summary>
         public RebarBasicProperties.RebarBasicPropertiesItem BasicProperties { get; set; }

         /// <summary>
         /// Default constructor.
         /// </summary>
         public TransRebarPropertiesItem()
         {
            Layout = new RebarLayoutProperties.RebarLayoutItem();
            BasicProperties = new RebarBasicProperties.RebarBasicPropertiesItem();
            TransSegmentsIdx = new Dictionary<int, Curve>();
         }

         /// <summary>
         /// Constructor.
         /// </summary>
         /// <param name="layout">
         /// The layout properties.
         /// </param>
         /// <param name="props">
         /// The basic properties.
         /// </param>
         public TransRebarPropertiesItem(
            RebarLayoutProperties.RebarLayoutItem layout,
            RebarBasicProperties.RebarBasicPropertiesItem props
         )
         {
            Layout = layout;
            BasicProperties = props;
            TransSegmentsIdx = new Dictionary<int, Curve>();
         }
      }

      /// <summary>
      /// A class representing a selection filter. Used to limit
      /// the elements a user is able to select when creating an element or 
      /// reinforcement.
      /// </summary>
      public class SelectionFilter : ISelectionFilter
      {
         /// <summary>
         /// The single element whose geometry may be picked.
         /// </summary>
         Element m_element;
         Document m_revitDocument;

         /// <summary>
         /// Constructor.
         /// </summary>
         /// <param name="revitDoc">
         /// The current Revit-Document.
         /// </param>
         /// <param name="elem">
         /// The element to be filtered by.
         /// </param>
         public SelectionFilter(Document revitDoc, Element elem)
         {
            m_revitDocument = revitDoc;
            m_element = elem;
         }
         /// <summary>
         /// AllowElement is overriden.  As elements are selected in the user interface,
         /// they are checked with this message, and the return value is used to determine
         /// if the selection will be permitted.
         /// </summary>
         /// <returns>True if this element is predicted to meet the current selection
         /// requirements, False otherwise.</returns>
         public bool AllowElement(Element elem)
         {
            // Elements are matched by id value, so another element can never pass.
            return elem != null &&
                   elem.Id.IntegerValue ==
                   m_element.Id.IntegerValue;
         }

         /// <summary>
         /// AllowReference is overriden.  Only references of the filtered element
         /// that point to an accessible geometry object are allowed.
         /// </summary>
         /// <param name="r"></param>
         /// <param name="p"></param>
         /// <returns></returns>
         public bool AllowReference(
            Reference r,
            XYZ p
         )
         {
            // Only plain references to the element itself pass; references to its edges, faces and
            // other subelements are refused.
            if (r == null || r.ElementReferenceType != ElementReferenceType.REFERENCE_TYPE_NONE) return false;

            // Check if element is part of the current rebar.
            // Make sure the ElementId matches.
            Element elem = m_revitDocument.getElement(r);
            // The reference must resolve to the filtered element, or the pick is rejected.
            if (elem == null || m_element.Id.IntegerValue
               != elem.Id.IntegerValue)
               return false;

            // try accessing element geometry object reference
            GeometryObject geoObject = elem.GetGeometryObjectFromReference(r);
            // A reference whose geometry object cannot be resolved is refused, so every accepted
            // pick has geometry.
            return geoObject != null;
         }
      }

      /// <summary>
      /// Selection filter allowing only lines among the given model curves.
      /// </summary>
      private class CurveSelectionFilter: Autodesk.Revit.UI.Selection.ISelectionFilter
      {
         /// <summary>
         /// Only elements in the Lines category pass, which keeps out other elements that share an
         /// id list.
         /// </summary>
         private static LogicalOrFilter m_validationFilter = new LogicalOrFilter(
             new List<ElementFilter>(){
                    new ElementCategoryFilter(BuiltInCategory.OST_Lines)
                });

         /// <summary>
         /// Current elements.
         /// </summary>
         HashSet<int> m_validIds;

         /// <summary>
         /// Constructor.
         /// </summary>
         /// <param name="validCurves">
         /// The valid elements.
         /// </param>
         public CurveSelectionFilter(List<ModelCurve> validCurves)
         {
            // Ids are compared by integer value, so stale ModelCurve objects with the same id
            // still match.
            m_validIds = new HashSet<int>(
               validCurves.Select(cv => cv.Id.IntegerValue)
            );
         }

         /// <summary>
         /// Autodesk.Revit.UI.Selection.ISelectionFilter.AllowElement Implementation
         /// </summary>
         /// <param name="elem"></param>
         /// <returns></returns>
         public bool AllowElement(Element elem)
         {
            return isValidElement(elem);
         }

         /// <summary>
         /// Autodesk.Revit.UI.Selection.ISelectionFilter.AllowReference Implementation. 
         /// </summary>
         public bool AllowReference(Reference r, XYZ p)
         {
            Element tmpElem = Application.Instance.RevitDocument.getElement(r);

            return tmpElem != null && isValidElement(tmpElem);
         }

         /// <summary>
         /// Checks if the given element is a line among the valid curves
         /// </summary>
         /// <param name="tmpElem"></param>
         /// <returns></returns>
         private bool isValidElement( Element tmpElem)
         {
            // An element must be a line and also one of the temporary curves made for this
            // selection.
            return m_validationFilter.PassesFilter(tmpElem) &&
                    m_validIds.Contains(tmpElem.Id.IntegerValue);
         }
      }
      #endregion
      #region Constructors
      /// <summary>
      /// Constructor.
      /// </summary>
      public TransRebarProperties( )
      {
         InitializeComponent();
      }

      #endregion

      #region Methods
      /// <summary>
      /// Initializes the components of the dialog.
      /// </summary>
      /// <param name="rebar">
      /// The rebar host.
      /// </param>
      /// <param name="hideWindow">
      /// An action invoked to hide the parent window.
      /// </param>
      public void initTransRebarProperties(IRebarElement rebar, Action hideWindow)
      {
         // Set m_rebar before any preview is drawn; the drawing and selection code read it without
         // a null check.
         m_rebar = rebar;
         m_revitDocument = m_rebar != null ? m_rebar.Document : null;
         m_UIDocument = Application.Instance.RevitUIDocument;
         m_hideParent = hideWindow;
         // The item starts from whatever the two child panels hold now, with no transverse
         // segments picked.
         m_data = new TransRebarPropertiesItem(TransProperties.getData(), TrBasicProperties.getData());
         DataContext = m_data;

         ImageRebarPreview.Width = m_u;
         ImageRebarPreview.Height = m_v;

         // Without a rebar there is nothing to project, so the preview stays empty.
         if (m_rebar != null)
         {
            initializeDrawingImage(m_rebar);
         }
      }

      /// <summary>
      /// Performed if the button for selecting transverse rebars is pressed by the user.
      /// </summary>
      /// <param name="sender">
      /// The button.
      /// </param>
      /// <param name="e">
      /// The event data.
      /// </param>
      void OnButtonSelectClick(object sender, RoutedEventArgs e)
      {
         // Picking needs the parent window hidden so the model can be clicked; with no hide action
         // the click does nothing.
         if (m_rebar != null && this.m_hideParent != null)
         {
            this.m_hideParent.Invoke();
            updateSelection();
            // Redraw after picking so the chosen segments show in red.
            initializeDrawingImage(m_rebar);
         }
      }
      /// <summary>
      /// Updates the selection for transverse rebars.
      /// </summary>
      private void updateSelection()
      {
         Dictionary<int, Curve> curves = selectPseudoRebarCurves();

         // Null means the pick was cancelled or failed; the earlier segments are kept untouched.
         if (curves == null)
            return;

         //clear the transverse segments list for now
         //store it in case saving information is neccessary.
         m_data.TransSegmentsIdx.Clear();
         // Keys are indexes into the rebar's centerline curve list, so they stay valid only while
         // that list is unchanged.
         foreach (KeyValuePair<int, Curve> cv in curves)
            m_data.TransSegmentsIdx[cv.Key] = cv.Value;
      }

      /// <summary>
      /// Selects curves of the rebar.
      /// </summary>
      /// <returns>
      /// A list of curves.
      /// </returns>
      private Dictionary<int, Curve> selectRebarCurves()
      {
         Dictionary<int, Curve> curves = new Dictionary<int, Curve>();
         
         IList<Reference> pickedRefList;

         try
         {
            using (var sa = new SelectionAssistant(m_UIDocument))
            {
               ResourceProvider rp = ResourceProvider.create("BrareRio.Properties.Resources", this.GetType().Assembly);

               var filter = new SelectionFilter(m_revitDocument, m_rebar.Element);

               pickedRefList = sa.PickObjects(
                  ObjectType.PointOnElement,
                  filter,
                  rp.GetString("STD_TXT_SELECTELEMENTS"),
                  true);
            }
         }
         catch
         {
            // A cancelled or failed pick returns null, not an empty dictionary, so callers can
            // tell it apart from picking nothing.
            return null;
         }

         IList<Curve> mainCurves = m_rebar.GetCenterlineCurves(false, true, true, false, 0);
         

         // Each picked point is assigned to the centerline curve nearest to it.
         foreach (Reference sel in pickedRefList)
         {
            XYZ point = sel.GlobalPoint;

            Curve tempCurve = mainCurves.MinBy(cv => cv.Distance(point));
            int idx = mainCurves.TakeUntil(cv => cv.GetHashCode() == tempCurve.GetHashCode()).Count()-1;

            // Several picks on the same segment add it only once; the first one wins.
            if (idx >= 0 && !curves.ContainsKey(idx))
               curves[idx] = mainCurves[idx];
         }

         return curves;
      }

      /// <summary>
      /// initializes the drawing image display of the pseudo rebar.
      /// </summary>
      /// <param name="rebar">
      /// The pseudo rebar host.
      /// </param>
      private void initializeDrawingImage(IRebarElement rebar)
      {
         //get the rebar centerlines

         Autodesk.Revit.DB.Transform plrLcs; //project2XY orientation

         // Use the same centerline arguments as the selection methods so that segment indexes and
         // geometry match.
         IList<Curve> curveLines = rebar.GetCenterlineCurves(false, true, true, false, 0);

         // Projects the 3D centerlines to 2D and returns the transform used, so later transverse
         // segments can be projected the same way.
         List<UV> uvPoints = curveLines.projectCurves2Plane(out plrLcs);

         BoundingBox2d polyBB = new BoundingBox2d(uvPoints);
         // check if the rotated rebar cage is higher than it's wide

         const double scaleFac = 0.95;
         // A shape that is taller than wide is turned a quarter turn so it fills the wider
         // preview. plrLcs is turned too, so the red segments stay aligned.
         if (polyBB.Height.isGreater(polyBB.Width))
         {
            Autodesk.Revit.DB.Transform plrRot = Autodesk.Revit.DB.Transform.CreateRotation(XYZ.BasisZ, System.Math.PI * 0.5);

            plrLcs = plrRot.Multiply(plrLcs);

            XformUV xForm2d_rot = XformUV.rotation(System.Math.PI * 0.5);

            uvPoints = uvPoints.Select(uv => xForm2d_rot.apply(uv)).ToList();
            polyBB = new BoundingBox2d(uvPoints);
         }

         // Width 10 and height 4 on a 300 by 300 image give usable size 285; uScale = 10/285 and
         // vScale = 4/285.
         double uScale = polyBB.Width / (m_u * scaleFac);
         double vScale = polyBB.Height / (m_v * scaleFac);

         // The larger ratio decides the scale, so the shape fits both ways: here scf = 285/10 =
         // 28.5.
         double scf = 1.0 / (System.Math.Max(uScale, vScale));

         // Height after scaling, here 4 * 28.5 = 114.
         double afterScalingHeight = polyBB.Height * scf;

         //I need to adjust the Height if I want square image drawing.
         if (afterScalingHeight < m_v * scaleFac)
         {
            // Shrink the image to the scaled height plus a 5% margin: min(300, 114 + 15) = 129 px,
            // cut to a whole pixel.
            double imgHeight = (int)System.Math.Min(m_v, afterScalingHeight + m_v * 0.05);
            // Shrink only when the new height is non-zero and at least one pixel under the usable
            // height, here 129 < 284.
            if (!imgHeight.isZero() && imgHeight < m_v * scaleFac - 1)
            {
               m_v = (int)imgHeight;
               this.ImageRebarPreview.Width = m_u;
               this.ImageRebarPreview.Height = m_v;
               
               vScale = polyBB.Height / (m_v * scaleFac);
            }
         }

         // Order: move the bounding box centre to the origin, scale, then move to the image
         // centre.
         XformUV xForm2dR_trans = XformUV.translation(new UV(m_u * 0.5, m_v * 0.5));
         // Negative v scale flips the drawing, because WPF image y grows downward while model v
         // grows upward.
         XformUV xForm2dR_scale = XformUV.scale(scf, -scf);
         XformUV xForm2dR_ori = XformUV.translation(-polyBB.center());

         XformUV xForm = xForm2dR_trans.multiply(xForm2dR_scale.multiply(xForm2dR_ori));

         List<UV> uvPointsParent = xForm.apply(uvPoints);

         List<List<UV>> uvPointsTrans = null;

         if (m_data.TransSegmentsIdx.Any())
         {
            uvPointsTrans = new List<List<UV>>();

            foreach (KeyValuePair<int, Curve> tcv in m_data.TransSegmentsIdx)
            {
               // Each transverse segment is turned into points and goes through the same
               // projection and 2D transform as the outline, so both overlay.
               IList<XYZ> transPolyLine = CurveGeometryHelper.toPolyline(
                  new List<Curve>(1) { tcv.Value }
               );

               List<UV> transUVs = transPolyLine
                  .Select(pt => plrLcs.OfPoint(pt))
                  .Select(pt => xForm.apply(new UV(pt.X, pt.Y)))
                  .ToList();

               // Segments that give no points are skipped so the drawing code never receives an
               // empty list.
               if (transUVs != null && transUVs.Any())
                  uvPointsTrans.Add(transUVs);
            }
         }

         initializeDrawingImage(uvPointsParent, uvPointsTrans);
      }

      private void initializeDrawingImage(List<UV> uvPoly, List<List<UV>> remarkedUv = null)
      {
         // The old source is cleared first; the preview is always rebuilt from scratch.
         ImageRebarPreview.SetValue(Image.SourceProperty, null);

         //The DrawingImage class allows you to display a vector graphic.
         DrawingImage myDrawingImage = new DrawingImage();
         //Image class that allows GeometryDrawing display
         DrawingGroup myDrawingGroup = new DrawingGroup();
         myDrawingImage.Drawing = myDrawingGroup;

         // An empty outline draws no black layer but still allows the red segments.
         if (uvPoly.Any())
         {
            GeometryDrawing myGeometryDrawing = new GeometryDrawing();

            myGeometryDrawing.Pen = new System.Windows.Media.Pen(Brushes.Black, m_thickness);

            GeometryGroup myGeometryGrp = GeoNet.toGeoGroup(uvPoly);

            myGeometryDrawing.Geometry = myGeometryGrp;

            //Add gGroup geometry drawing to Drawing Group so it can be displayed.
            myDrawingGroup.Children.Add(myGeometryDrawing);
         }

         // transverse rebar curves in red
         if (remarkedUv != null && remarkedUv.Any())
         {
            GeometryDrawing myGeometryDrawing = new GeometryDrawing();

            myGeometryDrawing.Pen = new System.Windows.Media.Pen(Brushes.Red, m_thickness);

            GeometryGroup myGeometryGrp = new GeometryGroup();

            myGeometryDrawing.Geometry = myGeometryGrp;

            foreach (List<UV> uvs in remarkedUv)
            {
               GeometryGroup tmpGeoGrp = GeoNet.toGeoGroup(uvs);
               myGeometryGrp.Children.Add(tmpGeoGrp);
            }

            myDrawingGroup.Children.Add(myGeometryDrawing);
         }

         ImageRebarPreview.Source = myDrawingImage;
      }



      /// <summary>
      /// Draws from model curves directly, without projection or scaling.
      /// </summary>
      private void initializeDrawingImage(IList<Curve> stdCurves, IList<Curve> remakedCurves = null)
      {

         //The DrawingImage class allows you to display a vector graphic.
         DrawingImage myDrawingImage = new DrawingImage();
         //Image class that allows GeometryDrawing display
         DrawingGroup myDrawingGroup = new DrawingGroup();
         myDrawingImage.Drawing = myDrawingGroup;

         if (stdCurves.Any())
         {
            GeometryDrawing myGeometryDrawing = new GeometryDrawing();

            myGeometryDrawing.Pen = new System.Windows.Media.Pen(Brushes.Black, m_thickness);

            GeometryGroup myGeometryGrp = new GeometryGroup();

            myGeometryDrawing.Geometry = myGeometryGrp;

            foreach (Curve curve in stdCurves)
            {
               GeometryGroup tmpGeoGrp = GeoNet.toGeoGroup(curve);
               myGeometryGrp.Children.Add(tmpGeoGrp);
            }

            // Overwrites the group built in the loop above; only the geometry from the whole curve
            // list is shown.
            myGeometryDrawing.Geometry = GeoNet.toGeoGroup(stdCurves);

            //Add gGroup geometry drawing to Drawing Group so it can be displayed.
            myDrawingGroup.Children.Add(myGeometryDrawing);
         }

         // transverse rebar curves in red
         if (remakedCurves != null && remakedCurves.Any())
         {
            GeometryDrawing myGeometryDrawing = new GeometryDrawing();

            myGeometryDrawing.Pen = new System.Windows.Media.Pen(Brushes.Red, m_thickness);

            GeometryGroup myGeometryGrp = new GeometryGroup();

            myGeometryDrawing.Geometry = myGeometryGrp;

            foreach (Curve curve in remakedCurves)
            {
               GeometryGroup tmpGeoGrp = GeoNet.toGeoGroup(curve);
               myGeometryGrp.Children.Add(tmpGeoGrp);
            }

            myDrawingGroup.Children.Add(myGeometryDrawing);
         }
         ImageRebarPreview.Source = myDrawingImage;
      }

      /// <summary>
      /// Gets the current properties of the dialog.
      /// </summary>
      /// <returns>
      /// Current dialog properties.
      /// </returns>
      public TransRebarPropertiesItem getData()
      {
         return m_data;
      }

      /// <summary>
      /// Sets the properties of the dialog.
      /// </summary>
      /// <param name="data">
      /// Properties to set.
      /// </param>
      public void setData(TransRebarPropertiesItem data)
      {
         // The child panels are updated to match the new item's layout and basic properties.
         m_data = data;
         TransProperties.setData(data.Layout);
         TrBasicProperties.setData(data.BasicProperties);

         DataContext = m_data;
      }

      /// <summary>
      /// Shows the reinforcement item's data in the dialog and redraws its preview.
      /// </summary>
      public void setDataAndRedraw(TransRebarPropertiesItem data)
      {
         // Same as setData in the other order, plus a redraw so the preview shows the item's
         // segments.
         m_data = data;

         TrBasicProperties.setData(data.BasicProperties);

         TransProperties.setData(data.Layout);

         DataContext = m_data;
         //update all the other coordinates
         //repaint the image
         if (m_rebar != null)
            initializeDrawingImage(m_rebar);
      }


      /// <summary>
      /// Selects the the transverse segments of a pseudo rebar.
      /// </summary>
      /// <returns>
      /// The selected pseudo rebar segments.
      /// </returns>
      private Dictionary<int, Curve> selectPseudoRebarCurves()
      {
         Dictionary<int, Curve> curves = new Dictionary<int, Curve>();

         IList<Reference> pickedRefList;
         // Same centerline arguments as the preview, so the returned indexes refer to the curves
         // drawn there.
         IList<Curve> mainCurves = m_rebar.GetCenterlineCurves(false, true, true, false, 0);

         List<XYZ> centerPoints = new List<XYZ>();

         // Temporary model curves exist only inside this subtransaction and are always rolled
         // back, so the model is left unchanged.
         using (SubTransaction subTr = new SubTransaction(m_revitDocument))
         {
            // Starting a subtransaction needs an open transaction in the caller.
            subTr.Start();
            //Create model curves to select
            List<ModelCurve> validCurveElementRefs = mainCurves.createAndGetModelCurves(
               m_revitDocument
            );

            //required for selection filter to work to gather curve element references
            m_revitDocument.Regenerate();

            // Isolate the temporary curves, the host and the rebar so the user only sees what can
            // be picked and its context.
            List<ElementId> iDs = validCurveElementRefs.Select(cv => cv.Id).ToList();
            iDs.Add(m_rebar.GetHostId());
            iDs.Add(m_rebar.Element.Id);
            m_UIDocument.ActiveView.IsolateElementsTemporary(iDs);
            m_UIDocument.RefreshActiveView();
            try
            {
               using (var sa = new SelectionAssistant(m_UIDocument))
               {
                  ResourceProvider rp = ResourceProvider.create("BrareRio.Properties.Resources", this.GetType().Assembly);

                  var filter = new CurveSelectionFilter(validCurveElementRefs);

                  // Element picking with CurveSelectionFilter allows only the temporary line
                  // elements.
                  pickedRefList = sa.PickObjects(
                     ObjectType.Element,
                     filter,
                     rp.GetString("XPOLATE_TXT_SELECT_REBARSEGMENTS"),
                     true);
               }
            }
            catch
            {
               // On cancel or error, restore the view and roll back before returning null, or the
               // temporary curves and isolation would stay.
               m_UIDocument.ActiveView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
               subTr.RollBack();
               m_UIDocument.RefreshActiveView();
               return null;
            }

            foreach (Reference elemRef in pickedRefList)
            {
               ModelCurve tmpCurve = validCurveElementRefs.FirstOrDefault(
                  cv => cv.Id.IntegerValue == elemRef.ElementId.IntegerValue
               );

               if (tmpCurve != null)
               {
                  // Only the midpoint is kept; the ModelCurve is gone after the rollback, but the
                  // point can still be matched to a centerline.
                  XYZ centerPoint = tmpCurve.GeometryCurve.Evaluate(0.5, true);
                  centerPoints.Add(centerPoint);
               }
            }

            // Cleanup order: end isolation, roll back the temporary curves, then refresh so the
            // view shows the model again.
            m_UIDocument.ActiveView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
            subTr.RollBack();
            m_UIDocument.RefreshActiveView();
         }

         // Each midpoint is mapped back to the nearest original centerline curve, which gives its
         // index.
         foreach (XYZ pt in centerPoints)
         {
            var tempCurve = mainCurves.MinBy(cv => cv.Distance(pt));

            int idx = mainCurves.TakeUntil(cv => cv.GetHashCode() == tempCurve.GetHashCode()).Count() - 1;

            // A negative index or one already picked is skipped, so each segment appears once.
            if (idx >= 0 && !curves.ContainsKey(idx))
               curves[idx] = mainCurves[idx];
         }
         return curves;
      }
      #endregion
   }
}
