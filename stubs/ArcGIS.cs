// Stand-in for the ArcGIS map control (ESRI.ArcGIS.Client), which no registry serves. Only the
// members the flux rose view calls: the map holds its layers and where it was panned to, and draws
// nothing. WebMercator is the real spherical mercator projection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ESRI.ArcGIS.Client.Geometry;

namespace ESRI.ArcGIS.Client
{
    [ContentProperty("Layers")]
    public class Map : Control
    {
        private readonly LayerCollection _layers = new LayerCollection();

        public LayerCollection Layers
        {
            get { return _layers; }
        }

        public Envelope Extent { get; private set; }

        public void PanTo(Geometry.Geometry geometry)
        {
            Extent = geometry.Extent;
        }
    }

    public class Layer : DependencyObject
    {
        public string ID { get; set; }
    }

    public class LayerCollection : ObservableCollection<Layer>
    {
        public Layer this[string id]
        {
            get { return this.FirstOrDefault(l => l.ID == id); }
        }
    }

    /// <summary>
    /// A layer of elements, each placed on the map at its envelope.
    /// </summary>
    [ContentProperty("Children")]
    public class ElementLayer : Layer
    {
        public static readonly DependencyProperty EnvelopeProperty =
            DependencyProperty.RegisterAttached("Envelope", typeof(Envelope), typeof(ElementLayer), new PropertyMetadata(null));

        private readonly List<UIElement> _children = new List<UIElement>();

        public List<UIElement> Children
        {
            get { return _children; }
        }

        public static void SetEnvelope(UIElement element, Envelope envelope)
        {
            element.SetValue(EnvelopeProperty, envelope);
        }
    }
}

namespace ESRI.ArcGIS.Client.Geometry
{
    public abstract class Geometry
    {
        public abstract Envelope Extent { get; }
    }

    public class MapPoint : Geometry
    {
        public MapPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }
        public double Y { get; private set; }

        public override Envelope Extent
        {
            get { return new Envelope(X, Y, X, Y); }
        }
    }

    public class Envelope : Geometry
    {
        public Envelope(double xMin, double yMin, double xMax, double yMax)
        {
            XMin = xMin;
            YMin = yMin;
            XMax = xMax;
            YMax = yMax;
        }

        public double XMin { get; private set; }
        public double YMin { get; private set; }
        public double XMax { get; private set; }
        public double YMax { get; private set; }

        public override Envelope Extent
        {
            get { return this; }
        }
    }
}

namespace ESRI.ArcGIS.Client.Projection
{
    using ESRI.ArcGIS.Client.Geometry;

    public class WebMercator
    {
        private const double EarthRadius = 6378137.0;

        /// <summary>
        /// Longitude and latitude in degrees to web mercator metres.
        /// </summary>
        public Geometry FromGeographic(Geometry geographic)
        {
            MapPoint p = (MapPoint)geographic;
            double x = EarthRadius * p.X * Math.PI / 180.0;
            double y = EarthRadius * Math.Log(Math.Tan(Math.PI / 4.0 + p.Y * Math.PI / 360.0));
            return new MapPoint(x, y);
        }
    }
}
