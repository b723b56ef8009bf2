// Stand-in for the Revit API: a tag of an element in a view.
namespace Autodesk.Revit.DB
{
    public class IndependentTag : Element
    {
        private IndependentTag() { }

        public ElementId OwnerViewId { get; private set; }

        public Reference TaggedReference { get; private set; }

        public bool HasLeader { get; set; }

        public TagOrientation TagOrientation { get; set; }

        public XYZ TagHeadPosition { get; set; }

        public LeaderEndCondition LeaderEndCondition { get; set; } = LeaderEndCondition.Attached;

        public XYZ LeaderEnd { get; set; }

        /// <summary>The name of the tagged element.</summary>
        public string TagText => Document.GetElement(TaggedReference)?.Name ?? "";

        public static IndependentTag Create(Document document, ElementId ownerViewId, Reference referenceToTag, bool addLeader,
            TagMode tagMode, TagOrientation tagOrientation, XYZ point) =>
            document.add(new IndependentTag
            {
                OwnerViewId = ownerViewId,
                TaggedReference = referenceToTag,
                HasLeader = addLeader,
                TagOrientation = tagOrientation,
                TagHeadPosition = point,
                LeaderEnd = point
            });
    }
}
