/*
 * Holds the search-result filter state and turns it into criteria for the current search query.
 * Each filter text or date setter raises its change notice and then queues a rebuild on the
 * application dispatcher at background priority. The rebuild clears the criteria set and adds
 * criteria for the active filter type only while ShowFilter is true. It then pushes the search
 * type and criteria set onto Domain.Model.LSearch.SearchQuery. ChangeFilter switches the filter
 * type or toggles ShowFilter, records a usage stat and sets which fields are shown for that type.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Evratra.Secretary.Common;
using Evratra.Secretary.Common.Utils;
using Evratra.Secretary.BlackBox;
using Evratra.Secretary.Search;
using Evratra.Secretary.TreeListView.Tree;
using Evratra.Secretary.UTMod;
using System.Windows.Threading;

namespace Evratra.Secretary.App
{
    internal class FilterVM : INotifyPropertyChanged
    {
        /// <summary>
        /// A parameterless delegate type, so anonymous methods can be passed to
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void ADelegate();

        /// <summary>
        /// Filled from FileUtils.GetAllRegisteredFileExtensions at construction and replaceable
        /// through Extensions; no change notice is raised for it.
        /// </summary>
        List<string> extensions;

        /// <summary>
        /// Gates the whole rebuild: while it is false, SetFilters leaves the criteria set empty but
        /// still updates the search type.
        /// </summary>
        bool showFilter;

        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Both branches queue the delegate with BeginInvoke, so the work always runs later on the
        /// application dispatcher at the given priority, even when called from the UI thread.
        /// </summary>
        void RunImmd(ADelegate d, DispatcherPriority priority)
        {
            Dispatcher uiDisp = Application.Current.Dispatcher;
            if (uiDisp.CheckAccess()) uiDisp.BeginInvoke(priority, d);
            else uiDisp.BeginInvoke(priority, d);
        }

        public FilterVM()
        {
            this.extensions = FileUtils.GetAllRegisteredFileExtensions();
        }

        public List<string> Extensions
        {
            get { return this.extensions; }
            set { this.extensions = value; }
        }

        /// <summary>
        /// ChangeFilter toggles this when the current filter type is chosen again. The setter
        /// itself queues no rebuild; ChangeFilter queues one after toggling.
        /// </summary>
        public bool ShowFilter
        {
            get { return this.showFilter; }
            set
            {
                this.showFilter = value;
                this.OnPropertyChanged("ShowFilter");
                App.DoEvents();
            }
        }

        /// <summary>
        /// The Show* flags other than ShowFilter only raise change notices and never refilter.
        /// ChangeFilter sets all eight of them together for each filter type.
        /// </summary>
        private bool showFilename = true;
        public bool ShowFilename
        {
            get { return this.showFilename; }
            set
            {
                this.showFilename = value;
                this.OnPropertyChanged("ShowFilename");
            }
        }

        bool showSubject;
        public bool ShowSubject
        {
            get { return this.showSubject; }
            set
            {
                this.showSubject = value;
                this.OnPropertyChanged("ShowSubject");
            }
        }
        bool showFoldername;
        public bool ShowFoldername
        {
            get { return this.showFoldername; }
            set
            {
                this.showFoldername = value;
                this.OnPropertyChanged("ShowFoldername");
            }
        }

        private bool showFiletype = true;
        public bool ShowFiletype
        {
            get { return this.showFiletype; }
            set
            {
                this.showFiletype = value;
                this.OnPropertyChanged("ShowFiletype");
            }
        }
        bool showFrom;
        public bool ShowFrom
        {
            get { return this.showFrom; }
            set
            {
                this.showFrom = value;
                this.OnPropertyChanged("ShowFrom");
            }
        }

        private bool showDate = true;
        public bool ShowDate
        {
            get { return this.showDate; }
            set
            {
                this.showDate = value;
                this.OnPropertyChanged("ShowDate");
            }
        }

        private bool showSize = true;
        public bool ShowSize
        {
            get { return this.showSize; }
            set
            {
                this.showSize = value;
                this.OnPropertyChanged("ShowSize");
            }
        }

        bool showTo;
        public bool ShowTo
        {
            get { return this.showTo; }
            set
            {
                this.showTo = value;
                this.OnPropertyChanged("ShowTo");
            }
        }

        /// <summary>
        /// Starts as document, which matches the initial flag defaults: filename, filetype, date
        /// and size shown, the rest hidden.
        /// </summary>
        string filterType = "document";
        public string FilterType
        {
            get { return this.filterType; }
            set
            {
                this.filterType = value;
                this.OnPropertyChanged("FilterType");
            }
        }

        /// <summary>
        /// Every rebuild clears and refills this set, then assigns it to the search query's
        /// ResultsFilter.
        /// </summary>
        protected FilteringCriteriaSet criteriaSet = new FilteringCriteriaSet();
        public FilteringCriteriaSet CriteriaSet
        {
            get { return this.criteriaSet; }
        }

        /// <summary>
        /// Each text setter stores the raw value, raises its notice, then queues a rebuild; the
        /// text is trimmed only when its criterion is built.
        /// </summary>
        string filename = "";
        public string Filename
        {
            get
            {
                return this.filename;
            }
            set
            {
                this.filename = value;
                this.OnPropertyChanged("Filename");
                this.SetFilters();
            }
        }

        string subject = "";
        public string Subject
        {
            get
            {
                return this.subject;
            }
            set
            {
                this.subject = value;
                this.OnPropertyChanged("Subject");
                this.SetFilters();
            }
        }

        string foldername = "";
        public string Foldername
        {
            get
            {
                return this.foldername;
            }
            set
            {
                this.foldername = value;
                this.OnPropertyChanged("Foldername");
                this.SetFilters();
            }
        }

        string filetype = "";
        public string Filetype
        {
            get
            {
                return this.filetype;
            }
            set
            {
                this.filetype = value;
                this.OnPropertyChanged("Filetype");
                this.SetFilters();
            }
        }

        string from = "";
        public string From
        {
            get
            {
                return this.from;
            }
            set
            {
                this.from = value;
                this.OnPropertyChanged("From");
                this.SetFilters();
            }
        }

        /// <summary>
        /// The default DateTime means no start date. The getter then returns the default's short
        /// date string rather than an empty one.
        /// </summary>
        System.DateTime dateStart;
        public string DateStart
        {
            get
            {
                return this.dateStart.ToShortDateString();
            }
            set
            {
                // Empty text clears the date, but it notifies and refilters only if a date was
                // set, so clearing twice has no further effect.
                if (value == "")
                {
                    if (!this.dateStart.Equals(new System.DateTime()))
                    {
                        this.dateStart = new System.DateTime();
                        this.OnPropertyChanged("DateStart");
                        this.SetFilters();
                    }
                    return;
                }
                // TryParse writes the default value into the field on failure, so unparsable text
                // also clears the date, and then raises change and refilters if a date was set.
                System.DateTime old = this.dateStart;
                if (System.DateTime.TryParse(value, out this.dateStart) || !this.dateStart.Equals(old))
                {
                    this.OnPropertyChanged("DateStart");
                    this.SetFilters();
                }                
            }
        }

        System.DateTime dateEnd;
        public string DateEnd
        {
            get
            {
                return this.dateEnd.ToShortDateString();
            }
            set
            {
                if (value == "")
                {
                    if (!this.dateEnd.Equals(new System.DateTime()))
                    {
                        this.dateEnd = new System.DateTime();
                        this.OnPropertyChanged("DateEnd");
                        this.SetFilters();
                    }
                    return;
                }
                System.DateTime old = this.dateEnd;
                // Example: entering abc over a set end date makes TryParse fail and store the
                // default. That differs from old, so listeners hear the change and the rebuild
                // drops the end criterion. Entering abc when no end date was set changes nothing
                // and stays silent.
                if (System.DateTime.TryParse(value, out this.dateEnd) || !this.dateEnd.Equals(old))
                {
                    this.OnPropertyChanged("DateEnd");
                    this.SetFilters();
                }                
            }
        }

        /// <summary>
        /// Any means no size criterion; other values are matched exactly against the labels in
        /// SetFileSize.
        /// </summary>
        string size = "Any";
        public string Size
        {
            get
            {
                return this.size;
            }
            set
            {
                this.size = value;
                this.OnPropertyChanged("Size");
                this.SetFilters();
            }
        }


        string to = "";
        public string To
        {
            get
            {
                return this.to;
            }
            set
            {
                this.to = value;
                this.OnPropertyChanged("To");
                this.SetFilters();
            }
        }


        

        /// <summary>
        /// Raises PropertyChanged when anyone is subscribed; with no subscribers it does nothing.
        /// </summary>
        public void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Every field is cleared through its setter, so each raises its change notice and
        /// refilters on its own.
        /// </summary>
        public void Clear()
        {
            this.Filename = "";
            this.Subject = "";
            this.Foldername = "";
            this.Filetype = "";
            this.From = "";
            // Up to nine rebuilds may be queued here. Each one starts by emptying the criteria set
            // and reads the field values when it runs, so later runs replace earlier results.
            this.DateStart = "";
            this.DateEnd = "";
            this.Size = "Any";
            this.To = "";
        }

        /// <summary>
        /// Choosing the current filter type again toggles ShowFilter; choosing another type
        /// switches FilterType and leaves ShowFilter as it is. In both cases the usage stat, the
        /// visibility preset and a rebuild follow.
        /// </summary>
        public void ChangeFilter(string filter)
        {
            if (this.filterType.Equals(filter))
                this.ShowFilter = !this.showFilter;
            else
                this.FilterType = filter;

            // Each of these names records one usage stat; folder and unknown names record none.
            if (filter == "all")
                UsageTracker.AddStat(LSStats.searchFilterTypeAll);
            if (filter == "document")
                UsageTracker.AddStat(LSStats.searchFilterTypeDocuments);
            if (filter == "email")
                UsageTracker.AddStat(LSStats.searchFilterTypeEmails);
            if (filter == "picture")
                UsageTracker.AddStat(LSStats.searchFilterTypePictures);
            if (filter == "music")
                UsageTracker.AddStat(LSStats.searchFilterTypeMusic);
            if (filter == "video")
                UsageTracker.AddStat(LSStats.searchFilterTypeVideos);
            if (filter == "other")
                UsageTracker.AddStat(LSStats.searchFilterTypeUnclassified);

            // Every file-based type shares one preset, with filename, filetype, date and size
            // shown. An unknown name matches no preset and leaves the flags unchanged.
            if (filter == "all" ||
               filter == "document" ||
               filter == "picture" ||
               filter == "music" ||
               filter == "video" ||
               filter == "other")
            {
                this.ShowFilename = true;
                this.ShowFoldername = false;
                this.ShowFiletype = true;
                this.ShowSubject = false;
                this.ShowFrom = false;
                this.ShowDate = true;
                this.ShowSize = true;
                this.ShowTo = false;
            }
            if (filter == "email")
            {
                this.ShowFilename = false;
                this.ShowFoldername = false;
                this.ShowFiletype = false;
                this.ShowSubject = true;
                this.ShowFrom = true;
                this.ShowDate = true;
                this.ShowSize = false;
                this.ShowTo = true;
            }
            if (filter == "folder")
            {
                this.ShowFilename = false;
                this.ShowFoldername = true;
                this.ShowFiletype = false;
                this.ShowSubject = false;
                this.ShowFrom = false;
                this.ShowDate = true;
                this.ShowSize = false;
                this.ShowTo = false;
            }

            // Queues the rebuild for the new filter type or ShowFilter state.
            this.SetFilters();


        }

        /// <summary>
        /// Maps the lowercase filter name to the query's search type, for example picture to
        /// Pictures; an unknown name maps to the empty string. The query is written only when its
        /// current value differs.
        /// </summary>
        public void SetDocument(string filter)
        {
            string searchType = "";
            if (filter == "all")
                searchType = "All";
            if (filter == "document")
                searchType = "Documents";
            if (filter == "email")
                searchType = "Email";
            if (filter == "picture")
                searchType = "Pictures";
            if (filter == "music")
                searchType = "Music";
            if (filter == "video")
                searchType = "Videos";
            if (filter == "folder")
                searchType = "Folders";
            if (filter == "other")
                searchType = "Unclassified";
            if (!Domain.Model.LSearch.SearchQuery.SearchType.Equals(searchType))
                Domain.Model.LSearch.SearchQuery.SearchType = searchType;
        }

        /// <summary>
        /// The delegate runs on the dispatcher at Background priority after the calling setter
        /// returns. Exceptions inside it are logged and swallowed; if one is thrown before the
        /// final assignment, ResultsFilter is not reassigned in that run.
        /// </summary>
        private void SetFilters()
        {
            RunImmd(delegate()
            {
                try
                {
                    // Starting from an empty set makes each rebuild a full replacement, so
                    // criteria from an earlier filter type never survive.
                    this.ResetCriterias();
                    if (this.ShowFilter)
                    {
                        // Only the fields that belong to the active type contribute. A From value
                        // typed while on document is kept in its field but ignored until email is
                        // chosen.
                        if (this.filterType == "all" ||
                           this.filterType == "document" ||
                           this.filterType == "picture" ||
                           this.filterType == "music" ||
                           this.filterType == "video" ||
                           this.filterType == "other")
                        {
                            this.SetFileName();
                            this.SetFileType();
                            this.SetFileSize();
                            this.SetDate();
                        }

                        if (this.filterType == "email")
                        {
                            this.SetDate();
                            this.SetSubject();
                            this.SetTo();
                            this.SetFrom();
                        }
                        if (this.filterType == "folder")
                        {
                            this.SetFoldername();
                            this.SetDate();
                        }
                    }
                    // The search type and criteria are pushed even while ShowFilter is false, and
                    // in that case the criteria set is empty.
                    this.SetDocument(this.filterType);
                    Domain.Model.LSearch.SearchQuery.ResultsFilter = this.criteriaSet;
                }
                catch (System.Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);
                }
            }, DispatcherPriority.Background);
        }

        private void SetFileName()
        {
            if (this.Filename != "")
                this.CriteriaSet.Add(
                    DetailedFilterCriteriaFactory.CreateFileName(this.Filename.Trim())
                    );
        }
        private void SetFileType()
        {
            if (this.Filetype != "")
                this.CriteriaSet.Add(
                    DetailedFilterCriteriaFactory.CreateFileType(this.Filetype.Trim())
                    );
        }

        /// <summary>
        /// Sizes are byte counts, with 1 KB as 1024 and 1 MB as 1048576. Example: Small (1KB to
        /// 1MB) adds a lower bound of 1024 and an upper bound of 1048576; Others (&gt;500MB) gives
        /// from 524288000 and to -1.
        /// </summary>
        private void SetFileSize()
        {
            if (this.size != "Any")
            {
                int from = 0;
                int to = 0;
                int kb = 1024;
                int mb = 1048576;
                switch (this.size)
                {
                    case "Very Small (<1KB)":
                        from = 0;
                        to = kb;
                        break;
                    case "Small (1KB to 1MB)":
                        from = kb;
                        to = mb;
                        break;
                    case "Standard (1MB to 10 MB)":
                        from = mb;
                        to = mb * 10;
                        break;
                    case "Large (10 - 100MB)":
                        from = mb * 10;
                        to = mb * 100;
                        break;
                    case "Very Large (100MB - 500MB)":
                        from = mb * 100;
                        to = mb * 500;
                        break;
                    case "Others (>500MB)":
                        from = mb * 500;
                        // -1 marks no upper bound, so only the lower-bound criterion is added.
                        to = -1;
                        break;
                    default:
                        break;
                }
                if (from != -1)
                    this.CriteriaSet.Add(
                        DetailedFilterCriteriaFactory.CreateFileSizeFrom(from)
                        );
                if (to != -1)
                    this.CriteriaSet.Add(
                        DetailedFilterCriteriaFactory.CreateFileSizeTo(to)
                        );
            }
        }
        /// <summary>
        /// Each bound is formatted as dd-mm-yyyy and then checked. An unset date is DateTime's
        /// default, which formats as 01-01-1, fails the year check and adds no criterion.
        /// </summary>
        private void SetDate()
        {
            if (this.IsValidDateTime(this.StringFromDateTime(this.dateStart)))
                this.CriteriaSet.Add(
                    DetailedFilterCriteriaFactory.CreateFileDateFrom(
                    this.StringFromDateTime(this.dateStart))
                    );

            if (this.IsValidDateTime(this.StringFromDateTime(this.dateEnd)))
                this.CriteriaSet.Add(
                    DetailedFilterCriteriaFactory.CreateFileDateTo(
                this.StringFromDateTime(this.dateEnd))
                    );
        }

        private void SetFoldername()
        {
            if (this.Foldername != "")
                this.CriteriaSet.Add(
                    DetailedFilterCriteriaFactory.CreateFileName(this.Foldername.Trim())
                    );
        }

        private void SetSubject()
        {
            if (this.Subject != "")
                this.CriteriaSet.Add(
                    DetailedFilterCriteriaFactory.CreateMailSubject(this.Subject.Trim())
                    );
        }

        private void SetTo()
        {
            if (this.To != "")
                this.CriteriaSet.Add(
                    DetailedFilterCriteriaFactory.CreateMailTo(this.To.Trim())
                    );
        }

        private void SetFrom()
        {
            if (this.From != "")
                this.CriteriaSet.Add(
                    DetailedFilterCriteriaFactory.CreateMailFrom(this.From.Trim())
                    );
        }

        /// <summary>
        /// Expects dd-mm-yyyy. A missing part, a non-number or an impossible day or month throws
        /// inside the try and yields false; years below 1000 are rejected explicitly.
        /// </summary>
        private bool IsValidDateTime(string ddmmyyyy)
        {
            try
            {
                string[] sd = ddmmyyyy.Split('-');
                int dd = int.Parse(sd[0]);
                int mm = int.Parse(sd[1]);
                int yyyy = int.Parse(sd[2]);
                if (yyyy < 1000)
                    return false;
                // Constructing the DateTime is itself the validity check; the constructed value is
                // not used.
                System.DateTime checkedDate = new System.DateTime(yyyy, mm, dd);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Pads the day and month to two digits but not the year: 5 March of year 7 gives 05-03-7.
        /// </summary>
        private string StringFromDateTime(System.DateTime dateTime)
        {
            string dd = dateTime.Day.ToString();
            if (dd.Length == 1)
                dd = "0" + dd;
            string mm = dateTime.Month.ToString();
            if (mm.Length == 1)
                mm = "0" + mm;
            string yyyy = dateTime.Year.ToString();
            return string.Format("{0}-{1}-{2}", dd, mm, yyyy);
        }

        /// <summary>
        /// Numbers the weekdays from Sunday as 0 to Saturday as 6 by matching the English enum name
        /// of DayOfWeek.
        /// </summary>
        private int IntDayOfWeek(System.DateTime date)
        {
            switch (date.DayOfWeek.ToString())
            {
                case "Sunday": return 0;

                case "Monday": return 1;

                case "Tuesday": return 2;

                case "Wednesday": return 3;

                case "Thursday": return 4;

                case "Friday": return 5;

                case "Saturday": return 6;

                default: return 0;
            }
        }

        private void ResetCriterias()
        {
            this.CriteriaSet.Clear();
        }
    }
}
