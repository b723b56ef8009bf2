/*
 * Sorts Rebar elements into a fixed-depth tree so that bars sharing the same type id, shape id,
 * relative location, main direction and normal end up in the same leaf list. insert walks down
 * from the root, creating at each depth the child keyed by the next criterion, and stores the bar
 * once it reaches depth maxDepth - 1. The findParentNode and findAdjacents methods repeat the same
 * key path without creating nodes, and getRebarGroups collects the item lists of every node that
 * has items. Child lookup goes through a custom comparer that matches ints exactly, XYZ keys
 * through GeometryHelper.isParallel, and RelativeLocation keys with a flag-subset test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Utils;

namespace BrareRio.Revit.Reinforcement
{   //tree approach for Rebar ordering
    public class RebarTree
    {
        /// <summary>
        /// Null only on the root; Root and Depth climb this chain on every call, so both cost one
        /// step per level.
        /// </summary>
        private RebarTree m_parent;
        /// <summary>
        /// Children of this node, keyed by the criterion of level Depth + 1: an int type or shape
        /// id, a RelativeLocation, or an XYZ direction or normal.
        /// </summary>
        private Dictionary<object, RebarTree> m_nodes;
        /// <summary>
        /// Filled only by insert, and only on nodes at depth maxDepth - 1, so with a single shared
        /// maxDepth all items sit on one depth.
        /// </summary>
        private List<Rebar> m_items;
        /// <summary>
        /// Passed unchanged to every child, so the whole tree shares one leaf depth.
        /// </summary>
        private int m_maxDepth;
        private RebarTreeEqualityComparer m_eqComparer;

        /// <summary>
        /// A level's number is also the depth of the nodes keyed by that criterion: root children
        /// (depth 1) split by type, their children by shape, then relative location, main direction
        /// and normal.
        /// </summary>
        public enum DepthLevel
        {
            None = 0,
            RebarType = 1,
            RebarShape = 2,
            RelativeLocation = 3,
            MainDirection = 4,
            NormalDirection = 5,
            DepthLimit = 6,
        }

        private RebarTree(DepthLevel maxLevel, RebarTree parent = null)
        {
            m_items = new List<Rebar>();
            m_eqComparer = new RebarTreeEqualityComparer();
            m_nodes = new Dictionary<object, RebarTree>(m_eqComparer);
            if (parent != null) m_parent = parent;
            m_maxDepth = (int)maxLevel;
        }

        /// <summary>
        /// With the default DepthLimit (6), items land at depth 5 after all five keys;
        /// create(RebarShape) gives maxDepth 2, so bars stop at depth 1 and are grouped by type
        /// only.
        /// </summary>
        public static RebarTree create(DepthLevel level = DepthLevel.DepthLimit)
        {
            RebarTree result = new RebarTree(level);
            return result;
        }

        public bool HasNodes
        {
            get
            {
                return m_nodes.Count > 0;
            }
        }

        public bool HasItems
        {
            get
            {
                return m_items.Count > 0;
            }
        }

        public RebarTree Root
        {
            get
            {
                if (m_parent != null) return m_parent.Root;
                else return this;
            }
        }

        public RebarTree Parent
        {
            get
            {
                return m_parent;
            }
        }

        public int Depth
        {
            get
            {
                if (Parent != null) return Parent.Depth + 1;
                else return 0;
            }
        }

        public DepthLevel Level
        {
            get
            {
                return (DepthLevel)Depth;
            }
        }

        /// <summary>
        /// Longest chain of child links below this node; a node without children has height 0.
        /// </summary>
        public int Height
        {
            get
            {
                if (m_nodes.Count < 1) return 0;
                else return m_nodes.Max(n => n.Value.Height) + 1;
            }
        }

        /// <summary>
        /// Sums items recursively over all descendants plus this node's own items.
        /// </summary>
        public int Count
        {
            get
            {
                int result = 0;
                foreach (KeyValuePair<object, RebarTree> node in m_nodes) result += node.Value.Count;
                result += m_items.Count;
                return result;
            }
        }

        /// <summary>
        /// Finds the leaf the bar's keys lead to and compares element ids as integers, so a
        /// different Rebar object for the same element still counts.
        /// </summary>
        private bool contains(Rebar tBar)
        {
            RebarTree node = findParentNode(tBar);
            if (node == null) return false;
            return node.m_items.Select(it => it.Id.IntegerValue).Contains(tBar.Id.IntegerValue);
        }

        private List<Rebar> AllNodesItems
        {
            get
            {
                List<Rebar> result = new List<Rebar>();
                foreach (KeyValuePair<object, RebarTree> node in m_nodes) result.AddRange(node.Value.AllNodesItems);
                result.AddRange(m_items);
                return result;
            }
        }

        /// <summary>
        /// Example with maxDepth 6: root depth 0 fails 0 &gt;= 5, creates or reuses the type child
        /// and recurses; the depth-5 normal node passes 5 &gt;= 5 and keeps the bar. A maxDepth of
        /// 0 or 1 makes the root keep every bar. The result is true whenever no exception is
        /// thrown.
        /// </summary>
        public bool insert(Rebar item)
        {
            if (Depth >= m_maxDepth - 1)
            {
                m_items.Add(item);
                return true;
            }
            else
            {
                RebarTree node = createNode(item);
                return node.insert(item);
            }
        }

        /// <summary>
        /// Chooses the key by the numeric level of the child about to be made; insert stops before
        /// reaching DepthLimit, so the None and default branches are not taken from there.
        /// </summary>
        private RebarTree createNode(Rebar item)
        {
            DepthLevel newLevel = (DepthLevel)(Depth + 1);
            switch (newLevel)
            {
                case DepthLevel.None: return this;
                case DepthLevel.RebarType: return addNode_rebarType(item);
                case DepthLevel.RebarShape: return addNode_rebarShape(item);
                case DepthLevel.MainDirection: return addNode_mainDirection(item);
                case DepthLevel.NormalDirection: return addNode_normal(item);
                case DepthLevel.RelativeLocation: return addNode_relativeLocation(item);
                default: throw new NotImplementedException();
            }
        }

        private RebarTree addNode_rebarType(Rebar item)
        {
            int typeId = item.GetTypeId().IntegerValue;
            RebarTree node;

            if (!m_nodes.TryGetValue(typeId, out node))
            {
                // Existing children are reused, so bars with equal keys under the comparer share
                // one subtree.
                node = new RebarTree((DepthLevel)m_maxDepth, this);
                m_nodes[typeId] = node;
            }
            return node;
        }

        private RebarTree addNode_rebarShape(Rebar item)
        {
            int shapeId = item.GetShapeId().IntegerValue;
            RebarTree node;

            if (!m_nodes.TryGetValue(shapeId, out node))
            {
                node = new RebarTree((DepthLevel)m_maxDepth, this);
                m_nodes[shapeId] = node;
            }
            return node;
        }

        private RebarTree addNode_normal(Rebar item)
        {
            // Normal of the shape-driven accessor; the comparer treats two normals as one key when
            // isParallel accepts them.
            XYZ normal = item.GetShapeDrivenAccessor().Normal;
            RebarTree node;

            if (!m_nodes.TryGetValue(normal, out node))
            {
                node = new RebarTree((DepthLevel)m_maxDepth, this);
                m_nodes[normal] = node;
            }
            return node;
        }

        private RebarTree addNode_mainDirection(Rebar item)
        {
            // Centerline of the first bar position with hooks and bend radii suppressed, so a
            // hooked straight bar still yields one curve.
            IList<Curve> crvs = item.GetCenterlineCurves(adjustForSelfIntersection: false, suppressHooks: true,
                suppressBendRadius: true, multiplanarOption: MultiplanarOption.IncludeAllMultiplanarCurves, barPositionIndex: 0);
            XYZ infoDirection;
            if (crvs.Count == 1)
            {
                // Single curve: the first derivative at normalized parameter 0.5, i.e. the tangent
                // at mid-parameter, normalized to length 1.
                infoDirection = crvs.First().ComputeDerivatives(.5, true).BasisX.Normalize();
            }
            else
            {
                // Several segments: the direction of the set's distribution path is used instead
                // of the bar's own legs.
                var pth = item.GetShapeDrivenAccessor().GetDistributionPath() as Line;
                infoDirection = pth.Direction;
            }

            RebarTree node;

            if (!m_nodes.TryGetValue(infoDirection, out node))
            {
                node = new RebarTree((DepthLevel)m_maxDepth, this);
                m_nodes[infoDirection] = node;
            }
            return node;
        }

        private RebarTree addNode_relativeLocation(Rebar item)
        {
            ReinforcementHelper.RelativeLocation rl = ReinforcementHelper.defineRelativeLocation(item, false, null);
            RebarTree node;

            if (!m_nodes.TryGetValue(rl, out node))
            {
                node = new RebarTree((DepthLevel)m_maxDepth, this);
                m_nodes[rl] = node;
            }
            return node;
        }

        /// <summary>
        /// Same level-to-key mapping as createNode, but the getNode_ helpers return null for an
        /// unseen key instead of adding a child.
        /// </summary>
        private RebarTree getNode(Rebar item)
        {
            DepthLevel newLevel = (DepthLevel)(Depth + 1);
            switch (newLevel)
            {
                case DepthLevel.None: return this;
                case DepthLevel.RebarType: return getNode_rebarType(item);
                case DepthLevel.RebarShape: return getNode_rebarShape(item);
                case DepthLevel.MainDirection: return getNode_mainDirection(item);
                case DepthLevel.NormalDirection: return getNode_normal(item);
                case DepthLevel.RelativeLocation: return getNode_relativeLocation(item);
                default: throw new NotImplementedException();
            }
        }

        private RebarTree getNode_rebarType(Rebar item)
        {
            int typeId = item.GetTypeId().IntegerValue;
            RebarTree node;

            if (!m_nodes.TryGetValue(typeId, out node))
            {
                return null;
            }
            return node;
        }

        private RebarTree getNode_rebarShape(Rebar item)
        {
            int shapeId = item.GetShapeId().IntegerValue;
            RebarTree node;

            if (!m_nodes.TryGetValue(shapeId, out node))
            {
                return null;
            }
            return node;
        }

        private RebarTree getNode_normal(Rebar item)
        {
            XYZ normal = item.GetShapeDrivenAccessor().Normal;
            RebarTree node;

            if (!m_nodes.TryGetValue(normal, out node))
            {
                return null;
            }
            return node;
        }

        private RebarTree getNode_mainDirection(Rebar item)
        {
            IList<Curve> crvs = item.GetCenterlineCurves(adjustForSelfIntersection: false, suppressHooks: true,
                suppressBendRadius: true, multiplanarOption: MultiplanarOption.IncludeAllMultiplanarCurves, barPositionIndex: 0);
            XYZ infoDirection;
            if (crvs.Count == 1)
            {
                infoDirection = crvs.First().ComputeDerivatives(.5, true).BasisX.Normalize();
            }
            else
            {
                var pth = item.GetShapeDrivenAccessor().GetDistributionPath() as Line;
                infoDirection = pth.Direction;
            }
            RebarTree node;

            if (!m_nodes.TryGetValue(infoDirection, out node))
            {
                return null;
            }
            return node;
        }

        private RebarTree getNode_relativeLocation(Rebar item)
        {
            ReinforcementHelper.RelativeLocation rl = ReinforcementHelper.defineRelativeLocation(item, false, null);
            RebarTree node;

            if (!m_nodes.TryGetValue(rl, out node))
            {
                return null;
            }
            return node;
        }

        /// <summary>
        /// Gathers this node's items, then follows the bar's key path downward, adding the items of
        /// each node it passes. Because items live only at the leaf depth, the result is the tBar's
        /// leaf bucket (including tBar if inserted), or an empty list when any key on the path is
        /// missing.
        /// </summary>
        public List<Rebar> findAdjacents(Rebar tBar)
        {
            List<Rebar> found = new List<Rebar>();
            foreach (Rebar item in m_items) found.Add(item);

            // No more Nodes, then we are at the end -> Prepare for return
            if (!HasNodes) return found;  

            RebarTree node = getNode(tBar);
            if (node == null) return found;

            found.AddRange(node.findAdjacents(tBar));
            return found;
        }

        public RebarTree findParentNode(Rebar tBar)
        {   // findAdjacents need finding end of Tree
            // Same leaf test as insert, so the returned node is where insert would have stored
            // tBar.
            if (Depth >= m_maxDepth - 1) return this;
            if (!HasNodes) return null;
            RebarTree node = getNode(tBar);
            if (node == null) return null;
            return node.findParentNode(tBar);
        }

        /// <summary>
        /// Post-order: descendants are added before this node, so leaves come out in
        /// child-dictionary order.
        /// </summary>
        public List<RebarTree> getAllNodesWithItems()
        {
            List<RebarTree> set = new List<RebarTree>();
            foreach (KeyValuePair<object, RebarTree> node in m_nodes) set.AddRange(node.Value.getAllNodesWithItems());
            if (HasItems) set.Add(this);
            return set; 
        }

        public List<List<Rebar>> getRebarGroups()
        {
            List<RebarTree> list = getAllNodesWithItems();   // only groups with items considered
            List<List<Rebar>> set = new List<List<Rebar>>();
            // Adds each node's own m_items list, not a copy, so changes to a returned group change
            // the tree.
            list.ForEach(nd => set.Add(nd.m_items));
            return set;
        }

        /// <summary>
        /// Lets one dictionary hold keys of mixed runtime types, comparing each kind by its own
        /// rule; an unsupported type throws NotImplementedException.
        /// </summary>
        private class RebarTreeEqualityComparer : IEqualityComparer<object>
        {
            double m_tol;
            
            public RebarTreeEqualityComparer()
            {
                m_tol = 1e-8;
            }

            /// <summary>
            /// Keys of different runtime types never match, so an int id cannot collide with an XYZ
            /// key.
            /// </summary>
            public new bool Equals(object a, object b)
            {
                if (a == null && b == null) return true;
                if ((a == null && b != null) || (a != null && b == null)) return false;
                Type ta = a.GetType(); Type tb = b.GetType();
                if (ta != tb) return false;
                if (ta == typeof(int)) return Equals_int((int)a, (int)b);
                if (ta == typeof(XYZ)) return Equals_xyz((a as XYZ), (b as XYZ));
                if (ta == typeof(ReinforcementHelper.RelativeLocation)) return Equals_relativeLocation((ReinforcementHelper.RelativeLocation)a, (ReinforcementHelper.RelativeLocation)b);
                if (ta == typeof(double)) return Equals_double((double)a, (double)b);
                throw new NotImplementedException();
            }

            private bool Equals_int(Int32 a, Int32 b)
            {
                return a == b;
            }

            private bool Equals_relativeLocation(ReinforcementHelper.RelativeLocation a, ReinforcementHelper.RelativeLocation b)
            {
                // Subset test on the flags, not symmetric: for values 1 and 3, (1 & 3) == 1 holds,
                // while (3 & 1) == 3 fails. The Dictionary calls Equals only for keys whose hash
                // codes match.
                return (a & b) == a;
            }

            private bool Equals_double(double a, double b)
            {
                return Utils.Math.isAlmostEqualTo(a, b, m_tol);
            }

            private bool Equals_xyz(XYZ a, XYZ b)
            {
                // Direction keys match by GeometryHelper.isParallel rather than by coordinates.
                return DBUtils.GeometryHelper.isParallel(a, b);
            }

            /// <summary>
            /// Must give equal hashes for keys Equals accepts, or the dictionary will never compare
            /// them; null keys fail at it.GetType().
            /// </summary>
            public int GetHashCode(object it)
            {
                Type t_info = it.GetType();
                if (t_info == typeof(Int32)) return GetHashCode_int((Int32)it);
                if (t_info == typeof(XYZ)) return GetHashCode_xyz((it as XYZ));
                if (t_info == typeof(ReinforcementHelper.RelativeLocation)) return GetHashCode_relativeLocation((ReinforcementHelper.RelativeLocation)it);
                if (t_info == typeof(double)) return GetHashCode_double((double)it);
                throw new NotImplementedException();
            }

            private int GetHashCode_int(Int32 a)
            {
                return a.GetHashCode();
            }

            private int GetHashCode_double(double val) 
            {   // need identical HashCode for identical doubles
                // Rounds to four decimals so nearby values share a bucket, e.g. 0.123449 and
                // 0.12341 both hash as 0.1234.
                return System.Math.Round(val, 4).GetHashCode();
            }

            private int GetHashCode_xyz(XYZ a)
            {
                // Hashes only the rounded length, so a normalized tangent (length 1) and any other
                // unit vector share one bucket and are then separated by isParallel; a vector of
                // length 0.4 would hash as 0.
                return ((int)System.Math.Round(a.GetLength())).GetHashCode();
            }

            private int GetHashCode_relativeLocation(ReinforcementHelper.RelativeLocation a)
            {
                return a.GetHashCode();
            }
        }
    }
}
