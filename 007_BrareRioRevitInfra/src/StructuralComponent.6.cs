using System;
using Autodesk.Revit.DB;

using BrareRio.Geometry;
using BrareRio.Persistence;
using BrareRio.Utils;
using brarerio.model.bridge;
using BrareRio.Revit.Infra;
using brarerio.model.bridge.Meshing;

namespace BrareRio.Revit.Infra {
	using SectionFunc = Func<BrareRio.Geometry.Point3d, ElevationSection>;

	public partial class StructuralComponent : TaskReporter {
	}
}
