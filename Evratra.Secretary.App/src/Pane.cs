using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Evratra.Secretary.App
{
	/// <summary>
	/// A pane that has a border and a title etc.<br/>
	/// <b>Xaml</b> : &lt;Pane <b>Title</b> <b>Width</b>="150" <b>Height</b>="150" <b>HorizontalAlignment</b>="Stretch|Left|Center|Right" <b>VerticalAlignment</b>="Stretch|Top|Center|Bottom"&gt;&lt;/Pane&gt;
	/// </summary>	
	[ContentProperty("InnerContent")]
	public class Pane : BasePane
	{
		/// <summary>
		/// Layout is a grid with the surface below and the content on top; the content's
		/// transparent background lets the surface show through.
		/// </summary>
		public FunctionSurface surface;
		public Pane()
			: base()
		{
			// layout, content and panefocus are declared in BasePane.
			layout = new Grid();

			surface = new FunctionSurface();

			content = new ContentControl();
			
			// No part of the pane takes focus itself; focus is handled through PaneFocus.
			layout.Focusable = false;
			surface.Focusable = false;
			content.Focusable = false;
			
			surface.HorizontalAlignment = HorizontalAlignment.Stretch;
			surface.VerticalAlignment = VerticalAlignment.Stretch;
			content.HorizontalAlignment = HorizontalAlignment.Stretch;
			content.VerticalAlignment = VerticalAlignment.Stretch;

			// A transparent background, unlike none, still takes mouse hits over the whole content
			// area.
			content.Background = Brushes.Transparent;

			layout.Children.Add(surface);
			layout.Children.Add(content);


			this.Content = layout;
		}

		/// <summary>
		/// Places a FunctionPane surface where normal translucent pane surface may be 
		/// with visual effects enable for function Activated, Secondary and Green
		/// </summary>
		public void InitFunctionPane()
		{
			AddVisualEffect(FunctionSurface.ActivatedEvent, 1.0, 150, "Opacity");
			AddVisualEffect(FunctionSurface.DeActivatedEvent, 0.4, 150, "Opacity");

			AddVisualEffect(FunctionSurface.SecondaryEvent, 1.0, 150, "Opacity");
			AddVisualEffect(FunctionSurface.DeSecondaryEvent, 0.4, 150, "Opacity");

			AddVisualEffect(FunctionSurface.GreenEvent, 1.0, 150, "Opacity");
			AddVisualEffect(FunctionSurface.DeGreenEvent, 0.4, 150, "Opacity");

		}

		/// <summary>
		/// Places a FunctionPane surface where normal translucent pane surface may be 
		/// with visual effects enable for function Activated, Secondary and Green but fixed on (must click down pin to hide)
		/// </summary>
		public void InitFixedFunctionPane()
		{
			AddVisualEffect(FunctionSurface.ActivatedEvent, 1.0, 150, "Opacity");

			AddVisualEffect(FunctionSurface.SecondaryEvent, 1.0, 150, "Opacity");

			AddVisualEffect(FunctionSurface.GreenEvent, 1.0, 150, "Opacity");
		}
		/// <summary>  
		/// Places a FunctionPane surface where normal translucent pane surface may be 
		/// with visual effects enable for function Activated, Secondary and Fixed
		/// </summary>
		public void InitFixedPane()
		{
			AddVisualEffect(FunctionSurface.ActivatedEvent, 1.0, 150, "Opacity");
			AddVisualEffect(FunctionSurface.SecondaryEvent, 1.0, 150, "Opacity");
		}

		/// <summary>
		/// Place a FunctionPane surface where normal translucent pane surface may be 
		/// with visual effects enable for function Activated and Secondary 
		/// but the pane is fixed so fixedActiveFrame is activated. (focus should not change) 
		/// useful for when focus is not part of ApplicationData.PaneFocusChain but pane ks focusable
		/// or when focus is changed programmatically..
		/// </summary>
		public void InitFixedFocusedPane()
		{
			AddVisualEffect(FunctionSurface.ActivatedEvent, 1.0, 150, "Opacity");
			AddVisualEffect(FunctionSurface.SecondaryEvent, 1.0, 150, "Opacity");
			surface.FixedActiveFrame.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Call after the Init method of your choice; it passes the surface to PaneFocus.
		/// </summary>
		public void CreatePaneFocus(string focusName)
		{
			panefocus=PaneFocus.CreateFocus(focusName, this, surface);
		}

		


		
		/// <summary>
		/// Sets the text on the title area of the pane
		/// </summary>
		public string Title
		{
			set { surface.Title = value; }
			get { return surface.Title; }
		}
		/// <summary>
		/// Sets the FunctionSurface.FixedFocus
		/// </summary>
		public bool FixedFocus
		{
			set { surface.FixedFocus = value; }
			get { return surface.FixedFocus; }
		}
	}
	
}
