namespace BrareRio.Revit.Infra
{
	using System;
	using System.Linq;
	using System.Collections.Generic;

	using Autodesk.Revit.Attributes;
	using Autodesk.Revit.DB;
	using Autodesk.Revit.UI;
	using Autodesk.Revit.UI.Selection;

	using BrareRio.DBUtils;
	using BrareRio.Revit.Geometry;
	using BrareRio.Utils;

	[Transaction( TransactionMode.Manual )]
	public class CreateUnfoldedViewOnGrid : BrareRio.Revit.Infra.CreateUnfoldedView
	{
		protected override string getViewName()
		{
			string name = string.Format( "{0} {1}_{2}", InfraResources.Instance.Provider.GetString( "SIX_GEOMETRYPROJECTOR_VIEW_PREFIX" ), m_element.Name, m_element.Id.IntegerValue );
			// The name carries the element id so that grids sharing a name are told apart, and it
			// is then made unique among drafting views.
			name = InfraExtension.makeUniqueName< ViewDrafting >( m_revitDocument, baseName: name );
			return name;
		}

		protected override BoundingBoxXYZ getDatumPlaneBoundingBox()
		{
			// The bounding box is first tried without a view, then in a 3D view, and finally
			// rebuilt from the grid extents.
			BoundingBoxXYZ datumBox = m_element.get_BoundingBox(null);
			if(datumBox != null)
			{
				return datumBox;
			}

			// The active view is used if it is 3D, otherwise the first 3D view in the document.
			var view3d = m_revitDocument.ActiveView as View3D ?? ViewHelper.getFirstView<View3D>( m_revitDocument );
			datumBox = m_element.get_BoundingBox(view3d);

			if(datumBox != null)
			{
				return datumBox;
			}
			else
			{
				datumBox = new BoundingBoxXYZ();
				if(m_element is Grid)
				{
					var extents = (m_element as Grid).GetExtents();
					datumBox.Min = extents.MinimumPoint;
					datumBox.Max = extents.MaximumPoint;
				}
				else if(m_element is MultiSegmentGrid)
				{
					var msGrid = m_element as MultiSegmentGrid;
					var gridIds = msGrid.GetGridIds();
					Outline outline = null;
					foreach(var gridId in gridIds)
					{
						var grid = DocumentHelper.getElement<Grid>(m_revitDocument, gridId);
						if(grid != null)
						{
							var localOutline = grid.GetExtents();
							// The first segment's extents become the starting outline, and the
							// corners of every later segment widen it.
							if(outline == null)
							{
								outline = localOutline;
							}
							else
							{
								outline.AddPoint( localOutline.MaximumPoint );
								outline.AddPoint( localOutline.MinimumPoint );
							}
						}
					}
					// When none of the segments can be resolved there is no box to return.
					if(outline == null)
					{
						return null;
					}
					datumBox.Min = outline.MinimumPoint;
					datumBox.Max = outline.MaximumPoint;
				}
				return datumBox;
			}
		}

		protected override Tuple<IGeoCurve, List<Autodesk.Revit.DB.Face>> getBaseGeometry()
		{
			var element = selectGrid();
			if(element == null)
				return null;

			IGeoCurve baseCurve = null;
			List<Autodesk.Revit.DB.Face> faces = new List<Autodesk.Revit.DB.Face>();

			// The element is stored before faces are built, since getViewName and
			// getDatumPlaneBoundingBox read it later.
			m_element = element;

            // get Curves
            // - for Grid          - single grid curve
            // - for MultiSegmentGrid  - all single grid curves connected
			if(element is Grid)
			{
				var grid = element as Grid;
				baseCurve = RvtCurve.create( grid.Curve );

				var fCollector = new FaceCollector();
				fCollector.setConvertFromSymbolToInstanceCoordinates(true);

				GeometryElement geom = m_element.get_Geometry( new Options { ComputeReferences = true, DetailLevel = ViewDetailLevel.Fine, IncludeNonVisibleObjects = true } );
				faces = buildFaceOnGrid(grid, createCutSolid:true);
			}   // i.e. a single segment "normal" grid
			else if(element is MultiSegmentGrid)
			{
				var msGrid = element as MultiSegmentGrid;

				ICollection<ElementId> gridIds = msGrid.GetGridIds();

				List<Curve> curves = new List<Curve>();

				var fCollector = new FaceCollector();
				fCollector.setConvertFromSymbolToInstanceCoordinates(true);

				foreach(ElementId eid in gridIds)
				{
					Grid grid = DocumentHelper.getElement<Grid>(m_revitDocument, eid);
					if(grid != null)
					{
						curves.Add(grid.Curve);
					}
				}

				faces.AddRange(buildFaceOnGrid(msGrid, createCutSolid:true));
				// The polycurve is built from the segments made contiguous, as for the faces.
				baseCurve = PolyCurve.create( CurveGeometryHelper.makeContiguous(curves)?.ToList() ?? curves );
			}

			// Returning null when no surface face could be built makes the caller treat it the
			// same as a cancelled selection.
			if(!faces.Any())
				return null;

			return new Tuple<IGeoCurve, List< Autodesk.Revit.DB.Face>>(baseCurve, faces);
		}

		List< Autodesk.Revit.DB.Face> buildFaceOnGrid( Grid grid, bool createCutSolid = false )
		{
			var faces = new List< Autodesk.Revit.DB.Face>();

			// the grid curve placed at the lower and at the upper height of the grid extents
			var curves = getGridCurves(grid);
			var c0 = curves.Item1;   // grid curve at the lower height
			var c1 = curves.Item2;   // grid curve at the upper height

			List<CurveLoop> loops = new List<CurveLoop>();
			CurveLoop loop = new CurveLoop();
			loop.Append(c0);
			loops.Add(loop);

			loop = new CurveLoop();
			loop.Append(c1);
			loops.Add(loop);

			// Lofting the open curve at the two heights gives a vertical surface; only its first
			// face is used for a single grid.
			var geom = GeometryCreationUtilities.CreateLoftGeometry( loops, new SolidOptions( ElementId.InvalidElementId, ElementId.InvalidElementId ) );
			if(geom == null || geom.Faces.Size == 0)
				return faces;
			faces.Add(geom.Faces[ 0 ]);

			if(!createCutSolid)
				return faces;

			// Get the offset direction: perpendicular to the tangent at the start of the grid curve, in the X - Y plane, normalized

			var tanDir = c0.ComputeDerivatives( 0.0, true ).BasisX;
			// Crossing the tangent with Z gives a horizontal direction perpendicular to the grid
			// at its start; for a grid running along +X the cutting solid lies 100 units towards
			// -Y.
			var vert = tanDir.CrossProduct(XYZ.BasisZ).Normalize();

			// create a xform object that offsets 100 units sideways, and reverse the offset curve

			var xForm = Transform.CreateTranslation( vert * 100.0 );

			// Reversing the offset copy makes it run back towards the start, so c0, line1, this
			// curve and line2 chain end to start into one closed loop.
			var cCoReversed = c0.CreateTransformed(xForm).CreateReversed();


			// create the depth curves connecting the original and reversed curves

			var line1 = Line.CreateBound(c0.GetEndPoint(1), cCoReversed.GetEndPoint(0));
			var line2 = Line.CreateBound(cCoReversed.GetEndPoint(1), c0.GetEndPoint(0));

			// Create a closed loop string of curves from c0, line1, cCoReversed, line2

			var curveList = new List<Curve>{
				c0,
				line1,
				cCoReversed,
				line2,
			};

			// create a translation that moves from the lower to the upper grid curve

			var xtrans = Transform.CreateTranslation(c1.GetEndPoint(0) - c0.GetEndPoint(0));

			// map this translation to all curves in the curve list

			IEnumerable<Curve> curvesEnd = curveList.Select(cv => cv.CreateTransformed(xtrans));

			// Create a loft solid between the two closed loops

			loops = new List<CurveLoop>();
			loop = new CurveLoop();
			foreach(var cv in curveList)
			{
				loop.Append(cv);
			}
			loops.Add(loop);

			loop = new CurveLoop();
			foreach(var cv in curvesEnd)
			{
				loop.Append(cv);
			}
			loops.Add(loop);

			Solid geom2 = null;
			// A failed cutting solid is logged and skipped, so the surface faces are still
			// returned without a solid to subtract.
			try
			{
				geom2 = GeometryCreationUtilities.CreateLoftGeometry( loops, new SolidOptions( ElementId.InvalidElementId, ElementId.InvalidElementId ) );
			}
			catch(Exception ex)
			{
				Application.Instance.logWarning("GeometryProjector: cannot Solid from grid Geometry. " + ex.Message);
				geom2 = null;
			}
			if(geom2 == null || geom2.Faces.Size == 0)
				return faces;

			// The cutting solid is stored on the instance as a side effect; the returned list only
			// holds the surface faces.
			m_substract = geom2;

			return faces;
		}

		List< Autodesk.Revit.DB.Face> buildFaceOnGrid( MultiSegmentGrid msGrid, bool createCutSolid = false )
		{
			var faces = new List< Autodesk.Revit.DB.Face>();

			var curves0 = new List< Curve>();
			var curves1 = new List< Curve>();

			foreach(ElementId gid in msGrid.GetGridIds())
			{
				Grid grid = DocumentHelper.getElement<Grid>(m_revitDocument, gid);
				if(grid == null)
				{
					// A single segment that cannot be resolved stops the whole build, so a partial
					// multi-segment surface is never produced.
					return faces;
				}

				// the segment curve placed at the lower and at the upper height of the segment extents
				var curves = getGridCurves(grid);
				curves0.Add(curves.Item1);   // segment curve at the lower height
				curves1.Add(curves.Item2);   // segment curve at the upper height
			}

			// Lofting needs each loop to be one connected chain; if the segments cannot be made
			// contiguous, no face is built.
			curves0 = CurveGeometryHelper.makeContiguous(curves0)?.ToList();
			curves1 = CurveGeometryHelper.makeContiguous(curves1)?.ToList();
			if(curves0 == null || curves1 == null)
			{
				return faces;
			}

			List<CurveLoop> loops = new List<CurveLoop>();
			CurveLoop loop = new CurveLoop();
			foreach(var c in curves0)
			{
				loop.Append(c);
			}
			loops.Add(loop);

			loop = new CurveLoop();
			foreach(var c in curves1)
			{
				loop.Append(c);
			}
			loops.Add(loop);

			var geom = GeometryCreationUtilities.CreateLoftGeometry(loops, new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId));
			if(geom == null || geom.Faces.Size == 0)
				return faces;
			// For a multi-segment grid each segment gives its own face, so all faces of the lofted
			// surface are kept.
			for(int ii = 0; ii < geom.Faces.Size; ii++)
			{
				faces.Add(geom.Faces[ ii ]);
			}

			if(!createCutSolid)
				return faces;

			// Get the offset direction: perpendicular to the tangent at the start of the first segment, in the X - Y plane, normalized

			var tanDir = curves0.First().ComputeDerivatives( 0.0, true ).BasisX;
			var vert = tanDir.CrossProduct(XYZ.BasisZ).Normalize();

			// create a xform object that offsets 100 units sideways, and reverse the offset curves

			var xForm = Transform.CreateTranslation( vert * 100.0 );

			// Each offset segment is reversed and the sequence order is also reversed, so the copy
			// runs from the last segment's end back to the first segment's start and closes the
			// loop.
			var curves0Rev = curves0.Select((cv)=>{return cv.CreateTransformed(xForm).CreateReversed();}).Reverse();

			// create the depth curves connecting the original and reversed curves
			var line1 = Line.CreateBound(curves0.Last().GetEndPoint(1), curves0Rev.First().GetEndPoint(0));
			var line2 = Line.CreateBound(curves0Rev.Last().GetEndPoint(1), curves0.First().GetEndPoint(0));

			var curveList = new List<Curve>();
			curveList.AddRange(curves0);
			curveList.Add(line1);
			curveList.AddRange(curves0Rev);
			curveList.Add(line2);

			// One translation for the whole loop assumes every segment's upper curve sits the same
			// height above its lower curve as the first one does; segments with different extents
			// would give a top loop that is out of place.
			var xtrans = Transform.CreateTranslation(curves1.First().GetEndPoint(0) - curves0.First().GetEndPoint(0));

			IEnumerable<Curve> curvesEnd = curveList.Select(cv => cv.CreateTransformed(xtrans));
	

			// loft solid for our faces
			loops = new List<CurveLoop>();
			loop = new CurveLoop();
			foreach(var c in curveList)
			{
				loop.Append(c);
			}
			loops.Add(loop);

			loop = new CurveLoop();
			foreach(var c in curvesEnd)
			{
				loop.Append(c);
			}
			loops.Add(loop);

			Solid geom2 = null;
			try
			{
				geom2 = GeometryCreationUtilities.CreateLoftGeometry( loops, new SolidOptions( ElementId.InvalidElementId, ElementId.InvalidElementId ) );
			}
			catch(Exception ex)
			{
				Application.Instance.logWarning("GeometryProjector: cannot create Solid from grid Geometry. " + ex.Message);
				geom2 = null;
			}
			if(geom2 == null || geom2.Faces.Size == 0)
				return faces;

			m_substract = geom2;
			return faces;
		}


		// Extract the grid curve at the lower and upper height of the grid extents - these are used to form the lofted solid and face(s)

		Tuple< Curve, Curve > getGridCurves(Grid grid)
		{
			XYZ max = grid.GetExtents().MaximumPoint;
			XYZ min = grid.GetExtents().MinimumPoint;

			Curve gridCurve = grid.Curve;

			// the start point of the grid curve
			XYZ gridStart = gridCurve.GetEndPoint(0);

			// create two transforms - used to move the curve vertically (in Z) to the minimum and maximum height of the extents

			var xform0 = Transform.CreateTranslation( XYZ.BasisZ * ( min.Z - gridStart.Z ) );
			// Both shifts are measured from the curve's start point, so a curve whose start lies
			// at height 3 with extents from 0 to 10 moves down 3 and up 7.
			var xform1 = Transform.CreateTranslation( XYZ.BasisZ * ( max.Z - gridStart.Z ) );

			// Transform this grid curve with the two transforms

			var curves = Tuple.Create<Curve, Curve>(gridCurve.CreateTransformed( xform0 ), gridCurve.CreateTransformed( xform1 ));

			return curves;
		}

		Element selectGrid()
		{
			GridSelectionFilter filter = new GridSelectionFilter();

			Reference r = null;
			// PickObject throws when the user cancels the pick, and that is treated as no
			// selection.
			try
			{
				r = m_UIDocument.Selection.PickObject( Autodesk.Revit.UI.Selection.ObjectType.Element, filter, InfraResources.Instance.Provider.GetString( "SIX_GEOMETRYPROJECTOR_SELECT_GRID" ) );
			}
			catch(Exception)
			{
				r = null;
				return null;
			}

			Element elem = DocumentHelper.getElement(m_revitDocument, r);

			return elem;
		}


		/// <summary>
		/// Select Grid or MultiSegmentGrid
		/// </summary>
		private class GridSelectionFilter: ISelectionFilter
		{

			/// <summary>
			/// C'tor.
			/// </summary>
			public GridSelectionFilter()
			{
			}


			/// <summary>
			/// Only Grid and MultiSegmentGrid elements can be selected
			/// </summary>
			/// <param name="elem">  selected element </param>
			public bool AllowElement( Autodesk.Revit.DB.Element elem )
			{
				if( elem == null )
				{
					return false;
				}
				// Only plain grids and multi-segment grids can be picked; every other element is
				// refused.
				return ( elem is Grid || elem is MultiSegmentGrid );
			}

			/// <summary>
			/// Reference Selection is allowed
			/// </summary>
			public bool AllowReference( Reference r, Autodesk.Revit.DB.XYZ p )
			{
				// Any reference on an allowed element is accepted.
				return true;
			}
		}
	}
}
