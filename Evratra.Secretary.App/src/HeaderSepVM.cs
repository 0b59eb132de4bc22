/*
 * Holds a header string. Its enabled, expanded and tree flags always read false and discard any
 * value written to them.
 */
namespace Evratra.Secretary.App
{
	internal class HeaderSepVM
	{

		public HeaderSepVM(string header)
		{
			Header = header;
		}

		public string Header
		{
			get; set;
		}

		public bool IsEnabled
		{
			get
			{
				return false;
			}
			set
			{

			}
		}

		public bool IsExpanded
		{
			get
			{
				return false;
			}
			set
			{

			}
		}

		public bool IsTreeExpanded
		{
			get
			{
				return false;
			}
			set
			{

			}
		}

		public bool IsTreeSelected
		{
			get
			{
				return false;
			}
			set
			{

			}
		}

	}
}
