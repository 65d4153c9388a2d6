// Stand-in for the ASP.NET chart control (System.Web.DataVisualization.dll), which Mono lacks and
// NuGet does not serve here: no image is drawn. It renders, at the chart's width and height, a table
// with each point's legend text, label and value, so a chart's data shows. Only the members that
// QuickPoll calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace System.Web.UI.DataVisualization.Charting
{
    /// <summary>
    /// Image type, storage, palette, 3D style and legend settings are kept only as properties and
    /// change nothing in the output; nothing is drawn.
    /// </summary>
    public enum SeriesChartType { Point, Line, Bar, Column, Area, Pie, Doughnut, Pyramid, Funnel }
    public enum ChartImageType { Png, Jpeg, Bmp }
    public enum ImageStorageMode { UseHttpHandler, UseImageLocation }
    public enum RenderType { ImageTag, ImageMap, BinaryStreaming }
    public enum ChartColorPalette { None, Bright, Pastel }
    public enum Docking { Top, Right, Bottom, Left }
    public enum LegendStyle { Column, Row, Table }

    public class NamedCollection<T> : Collection<T> where T : class
    {
        readonly Func<string, T> create;
        readonly Func<T, string> nameOf;

        internal NamedCollection(Func<string, T> create, Func<T, string> nameOf)
        {
            this.create = create;
            this.nameOf = nameOf;
        }

        public T this[string name] { get { return this.First(item => nameOf(item) == name); } }

        public T Add(string name)
        {
            T item = create(name);
            Add(item);
            return item;
        }
    }

    public class Chart : WebControl
    {
        public Chart()
        {
            ChartAreas = new NamedCollection<ChartArea>(n => new ChartArea { Name = n }, a => a.Name);
            Series = new NamedCollection<Series>(n => new Series(n), s => s.Name);
            Legends = new NamedCollection<Legend>(n => new Legend { Name = n }, l => l.Name);
        }

        public ChartImageType ImageType { get; set; }
        public ImageStorageMode ImageStorageMode { get; set; }
        public RenderType RenderType { get; set; }
        public ChartColorPalette Palette { get; set; }
        public Color[] PaletteCustomColors { get; set; }
        public NamedCollection<ChartArea> ChartAreas { get; private set; }
        public NamedCollection<Series> Series { get; private set; }
        public NamedCollection<Legend> Legends { get; private set; }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "chart");
            base.AddAttributesToRender(writer);
        }

        /// <summary>
        /// Only each point's LegendText, Label and Y values reach the page; AxisLabel never shows.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (Series series in Series)
            {
                writer.Write("<table class='chart-" + series.ChartType + "' title='" + HttpUtility.HtmlAttributeEncode(series.Name) + "'>");
                foreach (DataPoint point in series.Points)
                {
                    writer.Write("<tr><td>" + HttpUtility.HtmlEncode(point.LegendText) + "</td><td>"
                        + HttpUtility.HtmlEncode(point.Label) + "</td><td>"
                        + string.Join(", ", point.YValues) + "</td></tr>");
                }
                writer.Write("</table>");
            }
        }
    }

    public class ChartArea
    {
        public ChartArea() { Area3DStyle = new ChartArea3DStyle(); }
        public string Name { get; set; }
        public ChartArea3DStyle Area3DStyle { get; private set; }
    }

    public class ChartArea3DStyle
    {
        public bool Enable3D { get; set; }
    }

    public class Legend
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public StringAlignment Alignment { get; set; }
        public Docking Docking { get; set; }
        public bool InterlacedRows { get; set; }
        public bool IsDockedInsideChartArea { get; set; }
        public LegendStyle LegendStyle { get; set; }
    }

    public class Series
    {
        public Series(string name)
        {
            Name = name;
            Points = new List<DataPoint>();
        }

        public string Name { get; private set; }
        public SeriesChartType ChartType { get; set; }
        public List<DataPoint> Points { get; private set; }
    }

    public class DataPoint
    {
        public DataPoint() { YValues = new double[0]; }
        public string LegendText { get; set; }
        public string AxisLabel { get; set; }
        public string Label { get; set; }
        public double[] YValues { get; private set; }

        public void SetValueY(params object[] yValue)
        {
            YValues = yValue.Select(v => Convert.ToDouble(v)).ToArray();
        }
    }
}
