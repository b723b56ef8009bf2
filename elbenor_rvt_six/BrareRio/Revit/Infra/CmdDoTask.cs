/*
 * Revit command that runs under manual transaction mode. Its entry point stores the active
 * document and shows a modal dialog that hosts a preview of the active view. The other private
 * methods exercise geometry and expression helpers, either showing their results in a task dialog
 * or adding geometry to the document as DirectShape elements. Each of them reads the document from
 * the field the entry point fills, so that field must be set before any of them runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using BrareRio;
using BrareRio.DBUtils;
using BrareRio.Geometry;
using BrareRio.Revit.Geometry;
using BrareRio.Utils;
using BrareRio.Revit.Infra.Dialogs;
using brarerio.model.bridge;
using brarerio.model.geometry;
using Point3d = BrareRio.Geometry.Point3d;

namespace BrareRio.Revit.Infra
{
   [Transaction(TransactionMode.Manual)]
   public class CmdDoTask : NoLicCommand
   {
      /// <summary>
      /// Reads the topography surface with the fixed element id below, gathers its mesh geometry at
      /// fine detail and adds it as one solid in a generic-model DirectShape. A missing element, an
      /// empty mesh list or a failed solid conversion each end the method without creating
      /// anything.
      /// </summary>
      private void createMesh()
      {
         ElementId id = new ElementId(2060656);
         Options opt = new Options()
         {
            ComputeReferences = false,
            DetailLevel = ViewDetailLevel.Fine,
            IncludeNonVisibleObjects = false
         };

         TopographySurface ts = m_revitDocument.getElement<TopographySurface>(id);

         if (ts == null)
         {
            return;
         }

         GeometryElement geoElem = ts.get_Geometry(opt);
         List<Mesh> meshes = GeomFunc.collectMeshGeometry(geoElem);

         if (!meshes.Any())
         {
            return;
         }

         Solid newSolid = GeomFunc.toSolid(meshes);

         if (newSolid == null)
         {
            return;
         }

         GeomFunc.createAsDirectShape(new List<GeometryObject>(1) { newSolid }, m_revitDocument, BuiltInCategory.OST_GenericModel, "ApplicationId", "GeometryId");
      }

      private void composeVariable()
      {
         var stopWatch = new Stopwatch();
         stopWatch.Start();
         // The script text declares a helper Apply and ends with a call to it on #A and #B, the
         // names of the two variables built below.
         String operation = "double Apply(double x, double y) {\r\n          return Abs(x)+ y +Pow(#s, 2);\r\n          }\r\n          Apply(#A, #B)";

         // A goes from 2 at station 0 to 5 at station 5 with a parabolic progression, then back to
         // 2 at station 10, while B holds 5 from station 0 to station 10.
         Variable A = new Variable()
         {
            name = "A",
            points = new List<VariableProgression>()
            {
               new VariableProgression(){ station = 0, value = 2, progression = Progression.Constant},
               new VariableProgression(){ station = 5, value = 5, progression = Progression.Parabolic},
               new VariableProgression(){ station = 10, value = 2, progression = Progression.Constant},
            }
         };

         Variable B = new Variable()
         {
            name = "B",
            points = new List<VariableProgression>()
            {
               new VariableProgression(){ station = 0, value = 5, progression = Progression.Constant},
               new VariableProgression(){ station = 10, value = 5, progression = Progression.Constant},
            }
         };

         List<Variable> variables = new List<Variable>()
         {
            A, B
         };

         ComposedVariable ev = new ComposedVariable(variables);
         // A false result from Compose ends the method silently, with no dialog shown.
         bool res = ev.Compose(operation);

         if (!res)
         {
            return;
         }

         List<double> val = new List<double>();
         // Integer stations 0 to 9 give ten samples, so station 10, the last point of both
         // variables, is not sampled.
         for(int i = 0; i < 10; i++)
         {
            double v = ev.Evaluate(i);
            val.Add(v);
         }

         stopWatch.Stop();
         // The elapsed time covers both composing and evaluating, because the stopwatch started
         // before Compose.
         TaskDialog.Show("Evaluator", $"x = {string.Join("\n", val)} - t = {stopWatch.ElapsedMilliseconds}");
      }
      
      /// <summary>
      /// Compiles a one-variable expression once and then evaluates it for A = 0 to 9, reusing a
      /// single dictionary across the calls.
      /// </summary>
      private void evaluateVariable()
      {
         var stopWatch = new Stopwatch();
         stopWatch.Start();
         String operation = "Pow(1 + #A, 2)";
         var eval = new ScriptEvaluator<double, double>();
         // Importing System.Math lets the script call Pow without a class prefix.
         eval.SetImports(new [] {"System", "System.Math"});
         bool res = eval.SetScript(operation);

         if (!res)
         {
            return;
         }

         eval.Compile();

         var dict = new Dictionary<string, double>();
         List<double> val = new List<double>();
         for (int i = 0; i < 10; i++)
         {
            // The same key is overwritten on each pass, so the dictionary always holds exactly one
            // entry.
            dict["A"] = i;
            // If #A reads the dictionary entry A, then i = 3 gives Pow(4, 2) = 16.
            var (err, x) = eval.Evaluate(dict);
            // A failed evaluation skips that value, so the dialog can list fewer than ten numbers.
            if (err != CSharpEvaluator.EvaluatorError.NoError)
            {
               continue;
            }

            val.Add(x);
         }

         stopWatch.Stop();
         TaskDialog.Show("Evaluator", $"x = {string.Join("\n", val)} - t = {stopWatch.ElapsedMilliseconds}");
      }

      /// <summary>
      /// Builds an alignment from three straight plan segments and a three-point elevation profile,
      /// then adds the resulting 3D curve as a generic-model DirectShape.
      /// </summary>
      private void verticalCurveTest()
      {
         // Lengths and heights are written in metres and passed through m2ft before they are used.
         double l2 = BrareRio.Utils.Units.m2ft(30);
         double l3 = BrareRio.Utils.Units.m2ft(60);
         double l4 = BrareRio.Utils.Units.m2ft(90);
         double l5 = BrareRio.Utils.Units.m2ft(150);
         
         double h4 = BrareRio.Utils.Units.m2ft(10);

         // The plan segments of 30, 60 and 60 m sum to 150 m, which is the station of the last
         // elevation point, so the profile spans the whole plan. The alignment starts at the
         // origin heading along +x.
         var pv = new PlanView()
         {
            origin = new PlanViewOrigin()
            {
               direction = new Vector2(){ x = 1, y = 0},
               point = new Point2(){ x = 0, y = 0}
            },
            station = 0,
            curves = new List<PlanViewCurve>()
            {
               new PlanViewCurve(){ kind = PlanViewCurveKind.Straight, length = l2},
               new PlanViewCurve(){ kind = PlanViewCurveKind.Straight, length = l3},
               new PlanViewCurve(){ kind = PlanViewCurveKind.Straight, length = l3},
            }
         };

         // Heights run 0 m at station 0, 10 m at station 90 m and 0 m at station 150 m, and each
         // point has radius 0.
         var ev = new ElevationView()
         {
            start_elevation = 0,
            points = new List<ElevationViewPoint>()
            {
               new ElevationViewPoint(){ station = 0, height = 0, radius = 0},
               new ElevationViewPoint(){ station = l4, height = h4, radius = 0},
               new ElevationViewPoint(){ station = l5, height =  0, radius = 0}
            }
         };
            
         var curve = InfraCurveFactory.computeSofGeoCurve(pv, ev);

         var geoCurve = InfraCurveFactory.toGeoCurve(curve);

         GeomFunc.createModelAsDirectShape(geoCurve, m_revitDocument, BuiltInCategory.OST_GenericModel, "ApplicationId", "GeometryId");
      }

      /// <summary>
      /// Builds a plan alignment, rebuilds it backwards from its end point with its segments
      /// reversed, and also reverses the original curve in place. All three are added as
      /// DirectShapes in different categories, which keeps them apart in the model.
      /// </summary>
      private void reverseCurveTest()
      {
         // The segments are a 20 straight, a 30 arc whose radius goes from 0 to 60, then 50 at
         // radius 60. These values are used as given, with no metre conversion.
         var pvView = new PlanView()
         {
            origin = new PlanViewOrigin()
            {
               direction = new Vector2(){ x = 1, y = 0},
               point = new Point2(){ x = 0, y = 0}
            },
            station = 0,
            curves = new List<PlanViewCurve>()
            {
               new PlanViewCurve(){ kind = PlanViewCurveKind.Straight, length = 20},
               new PlanViewCurve(){ kind = PlanViewCurveKind.CircularArc, length = 30, start_radius = 0, end_radius = 60},
               new PlanViewCurve(){ kind = PlanViewCurveKind.WithRadius, length = 50, start_radius = 60 },
            }
         };
         
         var curve = InfraCurveFactory.computeSofGeoCurve(pvView);

         Point3d end = curve.endPoint();
         // The tangent at the maximum parameter is negated so that the rebuilt alignment starts at
         // the end point heading back toward the start.
         var tan = curve.getFirstDerivAtParam(curve.domain().maxVal()).reverse();
         
         var rView = new PlanView()
         {
            origin = new PlanViewOrigin()
            {
               direction = new Vector2(){ x = tan.x(), y = tan.y()},
               point = new Point2(){ x = end.x(), y = end.y()}
            },
            station = pvView.station,
            curves = new List<PlanViewCurve>() 
         };

         // Select yields a LINQ sequence, so Reverse here is the non-mutating Enumerable.Reverse
         // rather than List.Reverse, and pvView.curves keeps its order.
         pvView.curves.Select(cv => cv).Reverse().ForEach(cv =>
         {
            // Each segment's radii are negated and its start and end are swapped, while a
            // WithRadius segment keeps only a start radius. Traced through, the reversed list is
            // WithRadius 50 with start -60, then the arc 30 from -60 to -0, then the straight 20
            // with both radii null.
            rView.curves.Add(new PlanViewCurve()
            {
               length = cv.length,
               kind = cv.kind,
               start_radius = cv.kind == PlanViewCurveKind.WithRadius ? (cv.start_radius == null ? (double?)null : -cv.start_radius) : (cv.end_radius == null ? (double?)null : -cv.end_radius),
               end_radius = cv.kind == PlanViewCurveKind.WithRadius ? null : (cv.start_radius == null ? (double?)null : -cv.start_radius),
            });
         });

         var rCurve = InfraCurveFactory.computeSofGeoCurve(rView);
         
         // The original curve is converted before reverse() below changes it in place. Moving this
         // line after that call would output the reversed shape twice.
         var geoCurve = InfraCurveFactory.toGeoCurve(curve);
         var geoRCurve = InfraCurveFactory.toGeoCurve(rCurve);

         curve.reverse();
         var geoRevCurve = InfraCurveFactory.toGeoCurve(curve);

         // The categories tell the shapes apart: generic model for the original, lines for the
         // rebuilt reverse and rebar for the in-place reverse.
         GeomFunc.createModelAsDirectShape(geoCurve, m_revitDocument, BuiltInCategory.OST_GenericModel, "ApplicationId", "GeometryId");
         GeomFunc.createModelAsDirectShape(geoRCurve, m_revitDocument, BuiltInCategory.OST_Lines, "ApplicationId", "GeometryId");
         GeomFunc.createModelAsDirectShape(geoRevCurve, m_revitDocument, BuiltInCategory.OST_Rebar, "ApplicationId", "GeometryId");
      }

      /// <summary>
      /// Builds a dialog holding a combo box of substructure family symbols and hands the bound
      /// selection data back through the out parameter, so the caller can read the chosen family.
      /// First() throws when no symbols are found, so at least one substructure family must be
      /// present.
      /// </summary>
      private SimpleApp createApp(out FamilySelectionData data)
      {
         SimpleApp app = new SimpleApp();
         app.Title = "BrareRio Infrastructure Extension";
         var subFams = SubstructureManager.getSubstructureFamilies(m_revitDocument);
         var familiesSymbols = InfraExtension.getFamilySymbols(subFams, false);

         data = new FamilySelectionData()
         {
            FamiliesSource = new ObservableCollection<FamilySymbol>(familiesSymbols),
            FamilyLabel = InfraResources.Instance.Provider.GetString("SIX_SUBSTRUCTURE_FAMILY_LABEL"),
            SelectedFamily = familiesSymbols.First()
         };

         FamilySelectionComboBox cb = new FamilySelectionComboBox();
         app.ContentControl.Content = cb;
         cb.Data = data;

         return app;
      }

      /// <summary>
      /// Builds a dialog whose content is a grid hosting a preview control for the document's
      /// active view. The grid starts 600 wide and then follows the content control's size on each
      /// SizeChanged, with the event marked handled.
      /// </summary>
      private SimpleApp createpreviewApp()
      {
         SimpleApp app = new SimpleApp();
         app.Title = "BrareRio Infrastructure Extension";
         PreviewControl ctrl = new PreviewControl(m_revitDocument, m_revitDocument.ActiveView.Id);

         System.Windows.Controls.Grid grid = new System.Windows.Controls.Grid();
         grid.Width = 600;
         grid.Children.Add(ctrl);

         app.ContentControl.Content = grid;
         app.ContentControl.SizeChanged += (object a, SizeChangedEventArgs b) =>
         {
            b.Handled = true;
            if (b.WidthChanged)
            {
               grid.Width = b.NewSize.Width;
            }

            if (b.HeightChanged)
            {
               grid.Height = b.NewSize.Height;
            }
         };
         return app;
      }
      
      /// <summary>
      /// Filled by subExecute and read by every helper in this class.
      /// </summary>
      private Document m_revitDocument = null;

      protected override Result subExecute(ExternalCommandData cmdData, ref string message, ElementSet elements)
      {
         // The document must be stored first, because createpreviewApp reads its active view.
         m_revitDocument = cmdData.Application.ActiveUIDocument.Document;
         
         var app = createpreviewApp();
         // ShowDialog blocks until the window closes, after which the command reports success
         // whatever was done in the dialog.
         app.ShowDialog();

         return Result.Succeeded;
      }
   }
}
