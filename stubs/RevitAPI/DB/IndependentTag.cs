// Stand-in for the Revit API: a tag of an element in a view.
namespace Autodesk.Revit.DB
{
    public class IndependentTag : Element
    {
        private IndependentTag() { }

        private Reference m_taggedReference;

        public TagOrientation TagOrientation { get; set; }

        public XYZ TagHeadPosition { get; set; }

        public LeaderEndCondition LeaderEndCondition { get; set; } = LeaderEndCondition.Attached;

        public XYZ LeaderEnd { get; set; }

        /// <summary>The name of the tagged element.</summary>
        public string TagText => Document.GetElement(m_taggedReference)?.Name ?? "";

        /// <summary>
        /// addLeader and tagMode are ignored here, while in Revit addLeader decides whether the tag
        /// is given a leader.
        /// </summary>
        public static IndependentTag Create(Document document, ElementId ownerViewId, Reference referenceToTag, bool addLeader,
            TagMode tagMode, TagOrientation tagOrientation, XYZ point) =>
            document.add(new IndependentTag
            {
                OwnerViewId = ownerViewId,
                m_taggedReference = referenceToTag,
                TagOrientation = tagOrientation,
                TagHeadPosition = point,
                LeaderEnd = point
            });
    }
}
