using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Common;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// The window and pane layout and what the panes showed, kept from one run to the next in
    /// DataPath\State\AppState. The start loads it before the main window is built and saves it
    /// on exit.
    /// </summary>
    [Serializable]
    internal class AppState
    {
        public static AppState State { get; set; } = new AppState();

        // Each GridLength is kept as its value and unit.
        private double[] lengths = { 455, 1, 1, 1, 200, 200 };
        private GridUnitType[] units = { GridUnitType.Pixel, GridUnitType.Star, GridUnitType.Star, GridUnitType.Star, GridUnitType.Pixel, GridUnitType.Pixel };

        public GridLength Mainform_col0_width { get { return Get(0); } set { Set(0, value); } }
        public GridLength Mainform_col0_row0_height { get { return Get(1); } set { Set(1, value); } }
        public GridLength Mainform_col0_row1_height { get { return Get(2); } set { Set(2, value); } }
        public GridLength Mainform_col0_row2_height { get { return Get(3); } set { Set(3, value); } }
        public GridLength Browsepane_col0_width { get { return Get(4); } set { Set(4, value); } }
        public GridLength Searchpane_col0_width { get { return Get(5); } set { Set(5, value); } }

        public double Mainform_col0_row0_height_user { get; set; } = 1.0 / 3;
        public double Mainform_col0_row1_height_user { get; set; } = 1.0 / 3;
        public double Mainform_col0_row2_height_user { get; set; } = 1.0 / 3;
        public int Mainform_Sysmode { get; set; }
        public bool Mainform_fcc_shown { get; set; }
        public string FocusPane { get; set; } = "Organiser";

        public double Organiserpane_col0_width { get; set; } = 200;
        public int DisplayedOrgGroup { get; set; }

        public string DisplayedBrowsePath { get; set; } = "";
        public object BrowseDisplayContext { get; set; }
        public object BrowseSelectedObject { get; set; }

        public List<ViewTabInfo> DisplayedTabs { get; set; } = new List<ViewTabInfo>();
        public int InViewSelectedIndex { get; set; }
        public bool InView_Details_Shown { get; set; }

        public DisplayedSearchData DisplayedSearchData { get; set; }
        public object SearchSelectedObject { get; set; }

        /// <summary>
        /// Reads the saved state; defaults when there is none or it can't be read.
        /// </summary>
        public static void Load(string dataPath)
        {
            State = new AppState();
            try
            {
                string file = dataPath + @"State\AppState";
                if (File.Exists(file))
                {
                    State = (AppState)new Serializer().DeSerialize(file);
                }
            }
            catch (Exception e)
            {
                LLog.ErrorException(e.Message, e);
            }
        }

        public static void Save(string dataPath)
        {
            try
            {
                Directory.CreateDirectory(dataPath + "State");
                new Serializer().Serialize(dataPath + @"State\AppState", State);
            }
            catch (Exception e)
            {
                LLog.ErrorException(e.Message, e);
            }
        }

        private GridLength Get(int i)
        {
            return new GridLength(lengths[i], units[i]);
        }

        private void Set(int i, GridLength value)
        {
            lengths[i] = value.Value;
            units[i] = value.GridUnitType;
        }
    }

    /// <summary>
    /// One InView tab as saved: its document (LFile or LMail, null for an empty tab) and the
    /// context it was opened from.
    /// </summary>
    [Serializable]
    internal class ViewTabInfo
    {
        public object obj;
        public IDataDisplayContext context;
    }
}
