using System;
using Autodesk.Revit.DB;

using BrareRio.Geometry;
using BrareRio.Utils;
using brarerio.model.bridge;
using BrareRio.Revit.Infra;

namespace BrareRio.Revit.Infra {
	using SectionFunc = Func<BrareRio.Geometry.Point3d, ElevationSection>;

	public partial class StructuralComponent : TaskReporter {
	}
}
