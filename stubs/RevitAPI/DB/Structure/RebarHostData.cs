// Stand-in for the Revit API: the rebar data of a host element: the reinforcement it holds, its
// faces and their cover. An element whose geometry holds a solid can host rebar.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public class RebarHostData
    {
        private readonly Element m_host;

        private RebarHostData(Element host) { m_host = host; }

        public static bool IsValidHost(Element element) => solids(element).Any();

        public static RebarHostData GetRebarHostData(Element element) => IsValidHost(element) ? new RebarHostData(element) : null;

        private static IEnumerable<Solid> solids(Element element)
        {
            var geometry = element?.get_Geometry(new Options());
            if (geometry == null)
            {
                return Enumerable.Empty<Solid>();
            }
            return geometry.SelectMany(o => o is GeometryInstance gi ? gi.GetInstanceGeometry() : (IEnumerable<GeometryObject>)new[] { o })
                .OfType<Solid>().Where(s => s.faces.Any());
        }

        private IList<T> inHost<T>(System.Func<T, ElementId> hostId) where T : Element =>
            m_host.Document.elements.OfType<T>().Where(e => hostId(e).Equals(m_host.Id)).ToList();

        public IList<Rebar> GetRebarsInHost() => inHost<Rebar>(e => e.GetHostId());

        public IList<RebarContainer> GetRebarContainersInHost() => inHost<RebarContainer>(e => e.GetHostId());

        public IList<AreaReinforcement> GetAreaReinforcementsInHost() => inHost<AreaReinforcement>(e => e.GetHostId());

        public IList<PathReinforcement> GetPathReinforcementsInHost() => inHost<PathReinforcement>(e => e.GetHostId());

        public IList<FabricArea> GetFabricAreasInHost() => inHost<FabricArea>(e => e.HostId);

        /// <summary>The references of the host's faces.</summary>
        public IList<Reference> GetExposedFaces() =>
            solids(m_host).SelectMany(s => s.faces).Select(f => f.Reference).Where(r => r != null).ToList();

        /// <summary>No cover type is set on the stand-in's hosts.</summary>
        public RebarCoverType GetCommonCoverType() => null;

        public RebarCoverType GetCoverType(Reference face) => null;
    }
}
