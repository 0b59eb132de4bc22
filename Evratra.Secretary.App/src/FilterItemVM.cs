namespace Evratra.Secretary.App
{
    /// <summary>
    /// One of the Search pane's type buttons: its label, its image and the filter type it picks.
    /// </summary>
    internal class FilterItemVM
    {
        public FilterItemVM(string text, string imageUri, string filterType, FilterVM vm)
        {
            Text = text;
            Image = imageUri;
            FilterType = filterType;
            Filter = vm;
        }

        public string Text { get; private set; }

        /// <summary>
        /// The pack URI of the button's image.
        /// </summary>
        public string Image { get; private set; }

        public string FilterType { get; private set; }

        public FilterVM Filter { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
