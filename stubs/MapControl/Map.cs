// Stand-in for the Bing Maps WPF control (Microsoft.Maps.MapControl.WPF), which the package registry does not serve.
// It shows no map: it draws a plain box with its centre and zoom level, so that the designer can place, size, select, save and load a map item.
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Microsoft.Maps.MapControl.WPF.Core;

namespace Microsoft.Maps.MapControl.WPF
{
    public class Map : FrameworkElement
    {
        private Location center = new Location(0, 0);
        private double zoomLevel = 1;

        public Location Center
        {
            get { return center; }
            set { center = value; InvalidateVisual(); }
        }

        public double ZoomLevel
        {
            get { return zoomLevel; }
            set { zoomLevel = value; InvalidateVisual(); }
        }

        public Visibility ScaleVisibility { get; set; }

        public ApplicationIdCredentialsProvider CredentialsProvider { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.LightGray, new Pen(Brushes.Gray, 1), new Rect(0, 0, ActualWidth, ActualHeight));
            string text = string.Format(CultureInfo.InvariantCulture, "Map {0}, {1}\nZoom {2}", center.Latitude, center.Longitude, zoomLevel);
            drawingContext.DrawText(new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 14, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip), new Point(8, 8));
        }
    }

    public class ApplicationIdCredentialsProvider
    {
        public ApplicationIdCredentialsProvider(string applicationId)
        {
        }
    }
}

namespace Microsoft.Maps.MapControl.WPF.Core
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }

        public double Longitude { get; private set; }
    }
}
