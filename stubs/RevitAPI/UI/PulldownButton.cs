// Stand-in for the Revit API: a pulldown button that records the push buttons added to it.
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    public class PulldownButton : RibbonButton
    {
        private readonly List<PushButton> m_items = new List<PushButton>();

        internal PulldownButton(PulldownButtonData data) : base(data) { }

        public IList<PushButton> GetItems() => m_items.AsReadOnly();

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            var button = new PushButton(buttonData);
            m_items.Add(button);
            return button;
        }
    }
}
