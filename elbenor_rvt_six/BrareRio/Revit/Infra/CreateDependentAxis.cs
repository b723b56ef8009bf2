/*
 * Builds a curve that follows an existing axis at an offset and adds it to the model as a
 * DirectShape. doSomething reads the axis data from the element held in m_element. getOffset then
 * shows a modal WPF dialog and returns the U and V offsets plus a checkbox flag. If the flag is
 * set and the axis has variables named U and V, those variables drive the offset; otherwise the
 * typed numbers do. A missing element or axis, a cancelled dialog, bad input or a null curve ends
 * the command before anything is created.
 */
using System;
using System.Linq;

using System.Windows;
using System.Drawing;


using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;

using static BrareRio.Application;
using BrareRio.Analysis;
using BrareRio.Revit;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Utils;
using BrareRio.DBUtils;

using BRIDGE = brarerio.model.bridge;
using Units = BrareRio.Utils.Units;



namespace BrareRio.Revit.Infra
{
    [Transaction( TransactionMode.Manual )]
    public class CreateDependentAxis : CurveCommand
    {
        /// <summary>
        /// Tells the base class to work with DirectShape elements, which is where doSomething reads
        /// the axis data from.
        /// </summary>
        protected override CurveCommand.CurveObject getCurveType()
        {
            return CurveObject.DirectShape;
        }
        /// <summary>
        /// Runs four steps in order. Each of the first three can end the command silently by
        /// returning, and only the last step writes to the document.
        /// </summary>
        protected override void doSomething( Curve curve )
        {
            if ( m_element == null )
                return;
            // 1. find the DS, read the axis data
            BRIDGE.Axis ax = AxisModeler.readAxisData( m_element );
            if ( ax == null )
                return;

            // 2. parse offset input
            Tuple<double,double,bool> inputData = getOffset();
            if ( inputData == null )
                return;

            // 3. create the curve
            IGeoCurve gc;
            string elementName;
            Autodesk.Revit.DB.DirectShape ds;

            // Item3 is the checkbox state. If it is ticked but the axis lacks either a U or a V
            // variable, the code falls back to the numeric offsets, so the typed values still
            // count.
            if ( inputData.Item3 )
            {
                // FirstOrDefault takes the first variable whose name matches exactly, so a later
                // duplicate is ignored and a lowercase name is not matched.
                BRIDGE.Variable VarU = ax.variables.FirstOrDefault( v => v.name == "U" );
                BRIDGE.Variable VarV = ax.variables.FirstOrDefault( v => v.name == "V" );

                if ( VarU != null && VarV != null )
                    gc = InfraCurveFactory.computeDependentCurve( ax, VarU, VarV );
                else
                    gc = InfraCurveFactory.computeDependentCurve( ax, inputData.Item1, inputData.Item2 );
            }
            else
                gc = InfraCurveFactory.computeDependentCurve( ax, inputData.Item1, inputData.Item2 );

            if ( gc == null )
                return;
            // 4. draw it into model
            elementName = ax.uid + "_dependent";
            ds = gc.createModelAsDirectShape( m_revitDocument, AxisFactory.AxisCategory, StructuralHelper.s_AppID, AxisFactory.GeoID, elementName );
        }


        /// <summary>
        /// Returns null if the dialog is cancelled or closed without a true result, or if either
        /// box does not parse as a double in the current culture. The caller treats null as a stop.
        /// </summary>
        private Tuple<double, double,bool> getOffset()
        {
            SimpleApp BasicApp = new SimpleApp();
            
            // create the main grid of the app
            System.Windows.Controls.Grid Grid = new System.Windows.Controls.Grid();
            // The grid has two columns: an auto-sized one for the icon and a star-sized one that
            // takes the remaining width. It has five auto-height rows for the U label, U box, V
            // label, V box and checkbox.
            BasicApp.ContentControl.Content = Grid;
            Grid.Margin = new System.Windows.Thickness( 15.0 );
            Grid.ColumnDefinitions.Add( new System.Windows.Controls.ColumnDefinition()
            {
                Width = System.Windows.GridLength.Auto
            });
            Grid.ColumnDefinitions.Add( new System.Windows.Controls.ColumnDefinition()
            {
                Width = new System.Windows.GridLength( 1, System.Windows.GridUnitType.Star )
            });
            Grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = System.Windows.GridLength.Auto });
            Grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = System.Windows.GridLength.Auto });
            Grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = System.Windows.GridLength.Auto });
            Grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = System.Windows.GridLength.Auto });
            Grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = System.Windows.GridLength.Auto });

            BasicApp.Title = s_appName;
            System.Windows.Controls.Image Img = new System.Windows.Controls.Image()
            {
                Margin = new System.Windows.Thickness( 10.0 ),
                Stretch = System.Windows.Media.Stretch.None,
                Source = SystemIcons.Question.toImageSource()
            };

            // the controls
            System.Windows.Controls.Label LblName = new System.Windows.Controls.Label()
            {
                Content = "Offset U [m]:"
            };
            // The default is formatted with the current culture, the same culture double.TryParse
            // reads it with.
            System.Windows.Controls.TextBox TxtBxParameter = new System.Windows.Controls.TextBox()
            {
                MinWidth = 200,
                Text = (10.0).ToString( "F1", System.Globalization.CultureInfo.CurrentCulture )
            };


            System.Windows.Controls.Label LblDesc = new System.Windows.Controls.Label()
            {
                Content = "Offset V [m]:",
            };
            System.Windows.Controls.TextBox TxtBxDescription = new System.Windows.Controls.TextBox()
            {
                MinWidth = 200,
                Text = "0,0"
            };

            System.Windows.Controls.CheckBox CheckUV = new System.Windows.Controls.CheckBox()
            {
                Content = "Use Axis Variables (U,V)",
                IsChecked = false,
                Margin = new Thickness(0,5,0,0)
            };

            Grid.Children.Add(Img);
            Grid.Children.Add(LblName);
            Grid.Children.Add(TxtBxParameter);
            Grid.Children.Add(LblDesc);
            Grid.Children.Add(TxtBxDescription);
            Grid.Children.Add(CheckUV);


            // The icon spans all five rows of column 0. LblName gets no SetRow call, so it stays
            // in the default row 0.
            System.Windows.Controls.Grid.SetRowSpan(Img, 5);
            System.Windows.Controls.Grid.SetRow(Img, 0);
            System.Windows.Controls.Grid.SetColumn(Img, 0);
            System.Windows.Controls.Grid.SetColumn(LblName, 1);
            System.Windows.Controls.Grid.SetRow(TxtBxParameter, 1);
            System.Windows.Controls.Grid.SetColumn(TxtBxParameter, 1);
            System.Windows.Controls.Grid.SetColumn(LblDesc, 1);
            System.Windows.Controls.Grid.SetRow(LblDesc, 2);
            System.Windows.Controls.Grid.SetRow(TxtBxDescription, 3);
            System.Windows.Controls.Grid.SetColumn(TxtBxDescription, 1);
            System.Windows.Controls.Grid.SetColumn( CheckUV, 1);
            System.Windows.Controls.Grid.SetRow( CheckUV, 4 );

            // ShowDialog blocks until the window closes and returns a nullable bool, so a missing
            // value is treated the same as false.
            bool? ok = BasicApp.ShowDialog();
            double outU, outV;
            if ( !ok.HasValue || !ok.Value )
                return null;
            if (!double.TryParse(TxtBxParameter.Text, out outU))
                return null;
            if (!double.TryParse(TxtBxDescription.Text, out outV))
                return null;

            // Both offsets are entered in metres and passed through Units.m2ft before they are
            // returned; for example, the default U text "10.0" becomes Units.m2ft(10.0). A null
            // checkbox state counts as unchecked.
            return Tuple.Create( Units.m2ft( outU ), Units.m2ft( outV ), CheckUV.IsChecked.HasValue ?  CheckUV.IsChecked.Value : false );
        }
    }
}
