using System.Xml.Linq;

namespace ASMS2.BO
{
    /// <summary>
    /// A grid's stored layout (XML), with whether the grid shows its search panel and its auto filter row,
    /// as the layout's ShowSearchPanel and ShowAutoFilterRow say.
    /// </summary>
    public class GridSetting
    {
        public GridSetting(string layout)
        {
            Layout = layout;
            XElement root = XElement.Parse(layout);
            ShowSearch = (bool?)root.Attribute("ShowSearchPanel") ?? false;
            ShowFilter = (bool?)root.Attribute("ShowAutoFilterRow") ?? false;
        }

        public string Layout { get; }

        public bool ShowSearch { get; }

        public bool ShowFilter { get; }
    }
}
