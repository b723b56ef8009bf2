/*
 * Groups Revit rebars into candidate sets and turns each set into a rebar container in the
 * document. Bars arrive as groups, either appended directly or split by a RebarTree, and collect
 * in m_barSets. preprocessRebarGroups gives each bar an oriented bounding box grown by half the
 * maximal spacing and keeps only bars whose box touches another bar's box.
 * createCandidatesForRebarContainer then clusters the overlapping boxes into candidates, while
 * setAllGroupsAsCandidatesForRebarContainer takes the groups unchanged.
 * tryCreateRebarContainerFromCandidates hands each candidate to Diverses.createRebarContainer, and
 * IsPreprocessed is set by preprocessing and cleared once candidates are built.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Revit.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using SofPairElemBox = BrareRio.Revit.SofPair<Autodesk.Revit.DB.Structure.Rebar, Autodesk.Revit.DB.BoundingBoxXYZ>;

namespace BrareRio.Revit.Reinforcement
{
    public class RebarContainerManager
    {
        private Autodesk.Revit.DB.Document m_revitDocument;
        /// <summary>
        /// Groups waiting to be processed; every path that adds bars appends to this list, and it
        /// is never cleared.
        /// </summary>
        private List< IEnumerable<Rebar> >     m_barSets;
        private bool                    m_singleOnly;
        /// <summary>
        /// Per group, the bar/box pairs that passed the intersection test in preprocessBarSet; null
        /// until preprocessRebarGroups runs.
        /// </summary>
        private List<IEnumerable<SofPairElemBox>>  m_rebarBoxes;     
        /// <summary>
        /// Final groups handed to container creation; null until one of the two candidate methods
        /// runs.
        /// </summary>
        private List<IEnumerable<Rebar>> m_candidates;
        /// <summary>
        /// Bars rejected during preprocessing, either because they were alone in their group or
        /// because their box touched no other box.
        /// </summary>
        private List<Rebar> m_invalid;
        private RebarTree.DepthLevel m_treeDepth;
        public bool IsPreprocessed { get; private set; }
        /// <summary>
        /// Held in metres: setMaxSpacing stores its argument through Utils.Units.ft2m, and
        /// preprocessBarSet converts half of it back with m2ft.
        /// </summary>
        private double c_maxSpacing = 0.5;

        private RebarContainerManager() 
        {
            m_barSets = new List<IEnumerable<Rebar>>();
            m_singleOnly = true;
            IsPreprocessed = false;
            m_candidates = null;
            m_invalid = null;
            m_rebarBoxes = null;
            m_treeDepth = RebarTree.DepthLevel.DepthLimit;
        }

        /// <summary>
        /// Starts with no groups and keeps the default tree depth, so bars must be added later
        /// through appendGroup or filterAndAppendGroup.
        /// </summary>
        public static RebarContainerManager create(Autodesk.Revit.DB.Document revitDoc , bool singleBarsOnly = true)
        {
            RebarContainerManager manager = new RebarContainerManager();
            manager.m_revitDocument = revitDoc;
            manager.m_singleOnly = singleBarsOnly;

            return manager;
        }

        /// <summary>
        /// Create container with given source.
        /// </summary>
        /// <param name="source">container candidates</param>
        /// <param name="singleBarsOnly">algorithm works only with single bar => container with 1 rebar will be ignored</param>
        /// <returns>container manager</returns>
        public static RebarContainerManager create( IEnumerable<Rebar> source, 
                                                    bool singleBarsOnly = true, 
                                                    RebarTree.DepthLevel maxLevel = RebarTree.DepthLevel.DepthLimit)
        {
            RebarContainerManager manager = new RebarContainerManager();

            // The document is taken from the first bar, so source needs at least one element.
            manager.m_revitDocument = source.First().Document;
            manager.m_singleOnly    = singleBarsOnly;
            manager.m_treeDepth     = maxLevel;
            // When singleBarsOnly is set, only bars with the Single layout rule are passed on to
            // the tree.
            var bars                = singleBarsOnly ? source.Where(bar => bar.LayoutRule == RebarLayoutRule.Single) : source;
            manager.filterAndAppendGroup(bars, manager.m_treeDepth);

            return manager;
        }

        public void setTreeDepth(RebarTree.DepthLevel maxLevel)
        {
            m_treeDepth = maxLevel;
        }

        /// <summary>
        /// Set maximal distance between neighboring reinforcement
        /// </summary>
        /// <param name="spacing">distance in ft</param>
        public void setMaxSpacing(double spacing)
        {
            c_maxSpacing = Utils.Units.ft2m(spacing);
        }

        public IReadOnlyList< IEnumerable<Rebar> > RebarContainerCandidates
        {
            // Returns null, rather than an empty list, while no candidates have been built, which
            // lets callers tell "not run" from "nothing found".
            get{ return (m_candidates != null) ? m_candidates.AsReadOnly() : null; }
        }

        public bool HasCandidates
        {
            get { return m_candidates != null && m_candidates.Any(); }
        }

        public IReadOnlyList<Rebar> NonSuitableForRebarContainer
        {
            get { return (m_invalid != null) ? m_invalid.AsReadOnly() : null; }
        }

        public void appendGroup( IEnumerable< Rebar > bars )
        {
            if ( bars.Any() == false )
                return;

            // The filtered sequence is materialised with ToList and dropped when empty, while in
            // the other branch the caller's sequence is stored exactly as given.
            if (m_singleOnly)
            {
                var filtered = bars.Where(bar => bar.LayoutRule == RebarLayoutRule.Single);
                if (filtered.Any())
                    m_barSets.Add(filtered.ToList());
            }
            else
            {
                m_barSets.Add(bars);
            }
        }

        /// <summary>
        /// Unlike appendGroup, this method applies no layout-rule filter; the tree splits the bars
        /// into several groups, and each group becomes a separate entry in m_barSets.
        /// </summary>
        public void filterAndAppendGroup( IEnumerable<Rebar> bars, RebarTree.DepthLevel? deep = null)
        {
            if ( bars.Any() == false )
                return;
            List<List<Rebar>> rebarGroups = filterRebar( bars, deep);

            rebarGroups.ForEach( set => 
                {
                    m_barSets.Add(set) ;
                });
        }

        private List<List<Rebar>> filterRebar(IEnumerable<Rebar> validBars, RebarTree.DepthLevel? deep)
        {
            // A depth passed as an argument overrides the manager's configured depth for this call
            // only.
            RebarTree tree = RebarTree.create( deep != null ? deep.Value : m_treeDepth );

            // insert all rebars into the tree
            validBars.ForEach( bar => 
                {
                    tree.insert(bar);
                });

            // Grouping is left entirely to the tree: every bar is inserted first, and the
            // resulting groups are read only after that.
            var rebarGroups = tree.getRebarGroups();
            return rebarGroups;
        }

        public void preprocessRebarGroups()
        {
            var resBoxes = new List<IEnumerable<SofPairElemBox>>();     
            var invalid  = new List<Rebar>();

            // Each group yields exactly one entry in resBoxes, even when it is empty, so
            // m_rebarBoxes keeps the same order and count as m_barSets.
            foreach ( var set in m_barSets )
            {
                preprocessBarSet( set, out IEnumerable<SofPairElemBox> suitableBars, out IEnumerable<Rebar> invalidBars );
                resBoxes.Add( suitableBars );
                invalid.AddRange( invalidBars );
            }

            m_rebarBoxes = resBoxes;
            m_invalid    = invalid;
            IsPreprocessed = true;
        }

        private void preprocessBarSet( IEnumerable<Rebar> set, 
                                 out IEnumerable<SofPairElemBox>   suitableBars, 
                                 out IEnumerable<Rebar>      invalid  )
        {
            suitableBars = new List<SofPairElemBox>();
            // A group with a single bar cannot share a container with anything, so the whole group
            // is reported invalid without building a box.
            if ( set.Count() == 1 )
            {
                invalid = new List<Rebar>{ set.First() };
                return;
            }
            invalid = new List<Rebar>();

            // intersection condition implies that a bar box is expanded with half of the maximal spacing.
            double offset = Utils.Units.m2ft(c_maxSpacing * 0.5 );
            var temptBoxes = new List<BoundingBoxXYZ>();
            foreach ( var bar in set )
            {
                // The centreline curves feed both the box extent and, when there is only one
                // curve, the box orientation.
                var curves = bar.GetCenterlineCurves( false, true, true , MultiplanarOption.IncludeAllMultiplanarCurves, 0 );
                // define proper transformation for a rebar box. Z-orientation of a box corresponds to the normal of a bar body
                var tr     = Transform.Identity;
                // For a single curve, the X axis is the tangent at the curve's normalised midpoint
                // (parameter 0.5); otherwise it is the distribution direction crossed with the bar
                // normal.
                tr.BasisX  = curves.Count == 1 ? curves.First().ComputeDerivatives(0.5, true).BasisX.Normalize() : 
                    bar.GetShapeDrivenAccessor().GetDistributionPath().Direction.CrossProduct(
                        bar.GetShapeDrivenAccessor().Normal).Normalize(); // this line works only with rebars in xy-plane 
                tr.BasisZ  = bar.GetShapeDrivenAccessor().Normal;
                // Z is the bar normal, and Y = Z × X completes a right-handed frame for the
                // oriented box.
                tr.BasisY  = tr.BasisZ.CrossProduct( tr.BasisX ).Normalize();
                var tBox   = Geometry.GeomFunc.getOrientedBoundingBox( curves, tr);
                var offsetVec = new XYZ( offset, offset, offset );
                // These two inserts stretch the box outward by the offset on every side, so two
                // bars closer than the maximal spacing end up with touching boxes.
                tBox.insert( tBox.Max + offsetVec , true );
                tBox.insert( tBox.Min - offsetVec , true );
                temptBoxes.Add( tBox );
            }

            // Zip pairs bars with boxes by position, which relies on set enumerating in the same
            // order here as in the foreach above.
            var tmp = set.Zip(temptBoxes, ( bar, box ) => new SofPairElemBox( bar, box ) ).ToList();
            // check bar intersections; collect suitable ones
            var comparer  = new RebarElementEqualityComparer();
            var res = tmp.Where( it => 
                { 
                    // A bar is kept when its box intersects, with a 1e-6 tolerance, the box of at
                    // least one bar with a different Id. For example, if A and B overlap and C is
                    // far away, A and B are kept and C becomes invalid.
                    return tmp.Any( other => other.First.Id.IntegerValue != it.First.Id.IntegerValue && other.Second.intersects( it.Second , 1e-6) ); 
                });
            suitableBars = res.ToList();
            // The invalid bars are the set minus the kept ones, matched by element Id through the
            // comparer.
            invalid      = set.Except( res.Select( it => it.First ) , comparer ).ToList();
        }

        /// <summary>
        /// Try to create candidates for a rebar container. The preprocessRebarGroups() method should be called before.
        /// </summary>
        /// <returns>true if all given data is valid</returns>
        public bool createCandidatesForRebarContainer()
        {
            // Without a fresh preprocessRebarGroups call this returns false, because the flag is
            // cleared at the end of every successful run.
            if ( IsPreprocessed == false || m_rebarBoxes == null )
                return false;

            // An empty box list returns true while leaving m_candidates as it was, which may be
            // null.
            if ( m_rebarBoxes.Any() == false )
                return true;

            if( m_candidates == null )
                m_candidates = new List<IEnumerable<Rebar>> ();
            else
                m_candidates.Clear();

            foreach ( var set in m_rebarBoxes )
            {
                var grp = processBarSet(set);
                m_candidates.AddRange(grp);
            }
            IsPreprocessed = false;
            return true;
        }

        private IEnumerable<IEnumerable<Rebar>> processBarSet(IEnumerable<SofPairElemBox> set)
        {
            var res = new List<IEnumerable<Rebar>>();
            var comparer = new RebarPairEqualityComparer();

            // Each outer pass takes the first remaining pair as a seed and removes everything
            // connected to it, so the pass count equals the number of resulting groups.
            while (set.Any())
            {
                SofPairElemBox elemBoxPair = set.FirstOrDefault();
                if ( elemBoxPair == null || elemBoxPair.First == null )
                    break;

                // tBox refers to the seed's own box, so every insert below enlarges that stored
                // box in place.
                var tBox = elemBoxPair.Second;
                set      = set.Skip(1);
                var temp = new List<SofPairElemBox>();
                temp.Add(elemBoxPair);
                while (true)  // find all intersection elements
                { 
                    // Remaining boxes are tested against the growing union, which makes grouping
                    // transitive. If A touches B and B touches C but A misses C, seeding with A
                    // first absorbs B, and the enlarged box then picks up C.
                    var intersections = set.Where(it => it.First != null && (tBox.contains(it.Second) || tBox.intersects(it.Second))).ToList();

                    if (intersections.Any() == false)
                        break;
                    intersections.ForEach(it => { tBox.insert(it.Second); });
                    temp.AddRange(intersections);
                    // Removal matches by rebar Id, and ToList fixes the remaining set so the next
                    // pass filters a concrete list.
                    set = set.Except(intersections, comparer).ToList();
                }
                // collect all intersections in one group
                res.Add( temp.Select(it => it.First).ToList());
            }
            return res;
        }

        /// <summary>
        /// Try to create candidates for a rebar container by using all groups of reinforcements.
        /// </summary>
        /// <returns>true if given data is valid</returns>
        public bool setAllGroupsAsCandidatesForRebarContainer()
        {
            if ( m_barSets == null ) 
                return false;

            // Candidates are cleared before the empty check, so with no groups this leaves an
            // empty list rather than null.
            if( m_candidates == null )
                m_candidates = new List<IEnumerable<Rebar>> ();
            else
                m_candidates.Clear();

            if ( m_barSets.Any() == false )
                return true;

            foreach ( var set in m_barSets )
            {
                // Groups are taken as they are, with no box or intersection test, and they may
                // include single-bar groups.
                m_candidates.Add(set);
            }
            IsPreprocessed = false;
            return true;
        }

        /// <summary>
        /// Try to create (new) rebar container in revit model. A valid candidate creation should be done before the method call. (call beforehand methods createCandidatesForRebarContainer() or setAllGroupsAsCandidatesForRebarContainer())
        /// </summary>
        /// <returns>false if given data is invalid.</returns>
        public bool tryCreateRebarContainerFromCandidates(out string message, ref List<ElementId> createdRfc)
        {
            message = string.Empty;
            if ( checkAssembly() == false)
                return false;

            // A null list means neither candidate method has run, which counts as invalid input,
            // whereas an empty list counts as success with nothing to create.
            if ( m_candidates == null)
            {
                return false; 
            }

            if ( m_candidates.Any() == false )
                return true;

            var elemArrays = new List<Autodesk.Revit.DB.ElementArray>();
            foreach ( var set in m_candidates )
            {
                var elemArr = new ElementArray();
                set.ForEach( it => { elemArr.Append( it ); });
                elemArrays.Add(elemArr);
            }

            string error      = "";
            bool success      =  false;
            try
            {
                foreach ( var elemArr in elemArrays )
                {
                    // Each candidate becomes its own createRebarContainer call with a one-element
                    // list. error and createdRfc are shared across all the calls, and success
                    // holds the result of the last call made.
                    success = Diverses.createRebarContainer(m_revitDocument, new List<ElementArray>(1) { elemArr }, ref error, ref createdRfc);
                }
                message = error;
            }
            catch (Exception e)
            {
                Application.Instance.logError("Cannot create RebarContainer for given candidates: " + e.Message + "\n" + e.StackTrace);
                message = "Cannot create RebarContainer for given candidates: " + e.Message;
            }
            return success;
        }

        private bool checkAssembly() 
        {
            string assemblyName = this.GetType().Assembly.GetName().Name;
            // Creation is refused when this code runs inside the assembly with this name, and the
            // debug assertion reports it.
            if ( assemblyName == "melvoza_reinforcement_toolbox_ac" )
            {
                Debug.rvt_assert(false,"Please don't create rebarContainer using this method" );
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares rebars by element Id only, so Except matches the same element even when it
        /// comes from separate Rebar objects.
        /// </summary>
        private class RebarElementEqualityComparer : IEqualityComparer<Rebar>
        {
            public bool Equals(Rebar a , Rebar b )
            {
                return a.Id.IntegerValue == b.Id.IntegerValue;
            }
            public int GetHashCode( Rebar elem )
            {
                return elem.Id.IntegerValue.GetHashCode();
            }
        }

        /// <summary>
        /// Two pairs are equal when their rebars share an Id, whatever their boxes, which
        /// processBarSet relies on to remove absorbed pairs.
        /// </summary>
        private class RebarPairEqualityComparer : IEqualityComparer<SofPairElemBox>
        {
            public bool Equals(SofPairElemBox a, SofPairElemBox b)
            {
                return a.First.Id.IntegerValue == b.First.Id.IntegerValue;
            }
            public int GetHashCode(SofPairElemBox elem)
            {
                return elem.First.Id.IntegerValue.GetHashCode();
            }
        }
    }
}
