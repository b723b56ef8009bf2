// Stand-in for the Revit API: a plan view of a level, with its view range.
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// ViewType is FloorPlan for every type here, where Revit gives ceiling and structural plans
    /// their own view types.
    /// </summary>
    public class ViewPlan : View
    {
        private PlanViewRange m_viewRange = new PlanViewRange();

        public ViewPlan() : base(ViewType.FloorPlan) { }

        public Level GenLevel { get; private set; }

        public UnderlayOrientation UnderlayOrientation { get; private set; } = UnderlayOrientation.LookingDown;

        public PlanViewRange GetViewRange() => m_viewRange.copy();

        public void SetViewRange(PlanViewRange newViewRange) => m_viewRange = newViewRange.copy();

        public void SetUnderlayOrientation(UnderlayOrientation underlayOrientation) => UnderlayOrientation = underlayOrientation;

        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId) =>
            document.add(new ViewPlan { m_typeId = viewFamilyTypeId, GenLevel = document.GetElement(levelId) as Level, LevelId = levelId });
    }
}
