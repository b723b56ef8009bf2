// Stand-in for the Revit API: a ribbon panel that records the items added to it.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Records items in the order they are added and accepts duplicate names, where Revit throws
    /// when an item's name is already used on the panel.
    /// </summary>
    public class RibbonPanel
    {
        private readonly List<RibbonItem> m_items = new List<RibbonItem>();

        public RibbonPanel(string title) { Name = Title = title; }

        public string Name { get; set; }

        public string Title { get; }

        public bool Visible { get; set; } = true;

        public IList<RibbonItem> GetItems() => m_items.AsReadOnly();

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            var item = itemData.createItem();
            m_items.Add(item);
            return item;
        }

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2) => addStacked(item1, item2);

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3) => addStacked(item1, item2, item3);

        public void AddSeparator() => m_items.Add(new RibbonItem("-", "separator"));

        public void AddSlideOut() => m_items.Add(new RibbonItem("-", "slide-out"));

        private IList<RibbonItem> addStacked(params RibbonItemData[] data)
        {
            var items = new List<RibbonItem>();
            foreach (var itemData in data)
                items.Add(AddItem(itemData));
            return items;
        }
    }
}
