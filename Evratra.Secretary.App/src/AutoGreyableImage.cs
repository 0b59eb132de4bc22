/*
 * Image that greys itself out when disabled and restores its picture when re-enabled, driven by a
 * callback registered on the IsEnabled metadata for this type.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;


namespace Evratra.Secretary.App
{
    public class AutoGreyableImage : Image
    {
        static AutoGreyableImage()
        {
            IsEnabledProperty.OverrideMetadata(typeof(AutoGreyableImage),
            new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnAutoGreyScaleImageIsEnabledPropertyChanged)));
        }

        private static void OnAutoGreyScaleImageIsEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            AutoGreyableImage autoGreyscaleImg = source as AutoGreyableImage;
            bool isEnabled = Convert.ToBoolean(args.NewValue);

            if (autoGreyscaleImg != null)
            {
                // Reloads the bitmap from Source's URI and shows it converted to Gray32Float,
                // using the original as opacity mask so its transparent areas stay transparent;
                // 0.35 opacity dims it further.
                if (false == isEnabled)
                {
                    
                    BitmapImage orgBitmap = new BitmapImage(new Uri(autoGreyscaleImg.Source.ToString()));
                    autoGreyscaleImg.Source = new FormatConvertedBitmap(orgBitmap, PixelFormats.Gray32Float, null, 0);
                    autoGreyscaleImg.OpacityMask = new ImageBrush(orgBitmap);
                    autoGreyscaleImg.Opacity = 0.35;
                }
                else
                {
                    // Unwraps the converted bitmap set by the disabled branch, so Source must be
                    // that FormatConvertedBitmap when this runs.
                    autoGreyscaleImg.Source = ((FormatConvertedBitmap)autoGreyscaleImg.Source).Source;
                    autoGreyscaleImg.OpacityMask = null;
                    autoGreyscaleImg.Opacity = 1;
                }
            }
        }
    }
}
