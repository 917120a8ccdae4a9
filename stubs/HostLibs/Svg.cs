// Stand-in for the host's SVG object library (SL_SvgObjectLib) and its SVG-to-script converter:
// configuration elements of an SVG plan (ixririo:guid/ident/size attributes, an ixririo:cfg child), the plan document,
// and a minimal converter that writes the SVG as script statements.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Linq;

namespace SL_SvgObjectLib
{
    /// <summary>An SVG element that carries a configuration: ixririo:guid, ixririo:ident, ixririo:size ("x y w h")
    /// and an ixririo:cfg child with the data point link (id, kommentar, formatUse, ...).</summary>
    public class SvgCfgElementXml
    {
        public SvgCfgElementXml(XElement elem, bool bCopy)
        {
            XElem = bCopy ? new XElement(elem) : elem;
        }

        public XElement XElem { get; }
        public bool DoUpdate { get; set; }

        public string GUID
        {
            get { return (string)XElem.Attribute(SvgXDocument.IXRIRIO_XNAME("guid")) ?? ""; }
            set { XElem.SetAttributeValue(SvgXDocument.IXRIRIO_XNAME("guid"), value); }
        }

        public string Ident { get { return (string)XElem.Attribute(SvgXDocument.IXRIRIO_XNAME("ident")) ?? ""; } }

        public XElement ConfigData { get { return XElem.Element(SvgXDocument.IXRIRIO_XNAME("cfg")); } }

        /// <summary>Position and size on the plan; without ixririo:size the extent of the drawn geometry.</summary>
        public Rect BoundingBox
        {
            get
            {
                string s = (string)XElem.Attribute(SvgXDocument.IXRIRIO_XNAME("size"));
                double[] v = SvgGeometry.Numbers(s);
                if (v.Length >= 4) return new Rect(v[0], v[1], Math.Max(0, v[2]), Math.Max(0, v[3]));
                return SvgGeometry.Extent(XElem, 96);
            }
            set
            {
                XElem.SetAttributeValue(SvgXDocument.IXRIRIO_XNAME("size"), string.Join(" ",
                    new[] { value.X, value.Y, value.Width, value.Height }.Select(d => d.ToString("R", CultureInfo.InvariantCulture))));
            }
        }

        /// <summary>The element (this one or a descendant) whose ixririo:eleNr is the given number.</summary>
        public XElement FindEleNr(string strNr)
        {
            return XElem.DescendantsAndSelf().FirstOrDefault(e => (string)e.Attribute(SvgXDocument.IXRIRIO_XNAME("eleNr")) == strNr);
        }
    }

    /// <summary>The drawable of one configuration element on the plan canvas (WPF).</summary>
    public class SvgConfigurationElement : FrameworkElement
    {
        private readonly double m_dpi;

        public SvgConfigurationElement(SvgCfgElementXml elementXml, double dpiX, double dpiY)
        {
            ElementXml = elementXml;
            m_dpi = dpiX;
            RenderTransform = new MatrixTransform(SvgGeometry.ParseTransform((string)elementXml.XElem.Attribute("transform")));
        }

        public SvgCfgElementXml ElementXml { get; }

        public static string NewSvgGUID() { return SvgXDocument.NewGuid(); }

        /// <summary>Extent of the drawn geometry in the element's own coordinates.</summary>
        public Rect GetBoundingBox() { return SvgGeometry.Extent(ElementXml.XElem, m_dpi); }

        protected override void OnRender(DrawingContext dc)
        {
            Rect r = GetBoundingBox();
            dc.DrawRectangle(null, new Pen(Brushes.DimGray, 1), r);
        }
    }

    /// <summary>An SVG document and its configuration elements (each gets a GUID if it has none).</summary>
    public class SvgGraphicContainerObject
    {
        private readonly double m_dpiX, m_dpiY;

        public SvgGraphicContainerObject(XDocument doc, double dpiX, double dpiY)
        {
            Doc = new XDocument(doc);
            m_dpiX = dpiX;
            m_dpiY = dpiY;
            foreach (XElement e in SvgXDocument.CfgElements(Doc))
                if (string.IsNullOrEmpty((string)e.Attribute(SvgXDocument.IXRIRIO_XNAME("guid"))))
                    e.SetAttributeValue(SvgXDocument.IXRIRIO_XNAME("guid"), SvgXDocument.NewGuid());
        }

        public XDocument Doc { get; }

        /// <summary>One canvas element per configuration element, each on its own copy of the XML.</summary>
        public List<SvgConfigurationElement> ConvertToSvgConfigurationElemente()
        {
            return SvgXDocument.CfgElements(Doc).Select(e => new SvgConfigurationElement(new SvgCfgElementXml(e, true), m_dpiX, m_dpiY)).ToList();
        }
    }

    /// <summary>An SVG plan document with access to its configuration elements by GUID.</summary>
    public class SvgXDocument : XDocument
    {
        public static readonly XNamespace IxririoNs = "http://www.grafpro.example/2010/grafpro-0.dtd";

        public SvgXDocument(XDocument doc) : base(doc) { }

        public static XName IXRIRIO_XNAME(string strName) { return IxririoNs + strName; }

        internal static string NewGuid() { return Guid.NewGuid().ToString("D").ToUpperInvariant(); }

        /// <summary>Outermost elements with an ixririo:guid or an ixririo:cfg child.</summary>
        internal static IEnumerable<XElement> CfgElements(XDocument doc)
        {
            if (doc.Root == null) yield break;
            var stack = new Stack<XElement>(doc.Root.Elements().Reverse());
            while (stack.Count > 0)
            {
                XElement e = stack.Pop();
                if (e.Attribute(IXRIRIO_XNAME("guid")) != null || e.Element(IXRIRIO_XNAME("cfg")) != null)
                    yield return e;
                else
                    foreach (XElement c in e.Elements().Reverse()) stack.Push(c);
            }
        }

        public Dictionary<string, SvgCfgElementXml> EnumSvgCfgInDoc()
        {
            var tab = new Dictionary<string, SvgCfgElementXml>();
            foreach (XElement e in CfgElements(this))
            {
                var x = new SvgCfgElementXml(e, false);
                if (x.GUID.Length > 0 && !tab.ContainsKey(x.GUID)) tab.Add(x.GUID, x);
            }
            return tab;
        }

        public void DeleteSvgCfgObject(string strGuid)
        {
            foreach (XElement e in CfgElements(this).Where(e => (string)e.Attribute(IXRIRIO_XNAME("guid")) == strGuid).ToList())
                e.Remove();
        }

        public void AddSvgCfgObject(SvgCfgElementXml elem)
        {
            Root.Add(new XElement(elem.XElem));
        }

        public void GetSvgDocInfo(out string strID, out string strVersion, out string strWidth, out string strHeight)
        {
            XElement r = Root;
            strID = (string)r?.Attribute("id") ?? "";
            strVersion = (string)r?.Attribute("version") ?? "";
            strWidth = (string)r?.Attribute("width") ?? "";
            strHeight = (string)r?.Attribute("height") ?? "";
        }

        /// <summary>An SVG length ("12", "10mm", "2in", "1.5em", ...) in pixels.</summary>
        public static double ConvertSvgLengthToPixel(string strLength, double dpi, double fontSize)
        {
            Match m = Regex.Match(strLength ?? "", @"^\s*([-+]?[0-9]*\.?[0-9]+(?:[eE][-+]?[0-9]+)?)\s*([a-zA-Z%]*)\s*$");
            if (!m.Success) return 0;
            double v = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            switch (m.Groups[2].Value.ToLowerInvariant())
            {
                case "pt": return v * dpi / 72.0;
                case "pc": return v * dpi / 6.0;
                case "in": return v * dpi;
                case "cm": return v * dpi / 2.54;
                case "mm": return v * dpi / 25.4;
                case "em": return v * fontSize;
                case "ex": return v * fontSize / 2.0;
                default: return v;
            }
        }
    }

    /// <summary>Drag payload: a symbol file (SVG) dragged onto the plan.</summary>
    [Serializable]
    public class DragDropItemVisuElem
    {
        public DragDropItemVisuElem(string strFileName) { FileName = strFileName; }
        public string FileName { get; set; }
    }

    /// <summary>Dashed frame shown around an item while it is moved.</summary>
    public class MoveAdorner : Adorner
    {
        public MoveAdorner(UIElement adornedElement) : base(adornedElement) { IsHitTestVisible = false; }

        protected override void OnRender(DrawingContext dc)
        {
            var pen = new Pen(Brushes.Blue, 1) { DashStyle = DashStyles.Dash };
            dc.DrawRectangle(null, pen, new Rect(AdornedElement.RenderSize));
        }
    }

    /// <summary>Geometry helpers: extent of simple SVG shapes and the transform attribute.</summary>
    internal static class SvgGeometry
    {
        internal static double[] Numbers(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return new double[0];
            return Regex.Matches(s, @"[-+]?[0-9]*\.?[0-9]+(?:[eE][-+]?[0-9]+)?").Cast<Match>()
                .Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
        }

        private static double L(XElement e, string att, double dpi)
        {
            return SvgXDocument.ConvertSvgLengthToPixel((string)e.Attribute(att), dpi, 12);
        }

        /// <summary>Union of the boxes of rect/image/use/circle/ellipse/line/text/polyline/polygon below e.</summary>
        internal static Rect Extent(XElement e, double dpi)
        {
            double x0 = double.MaxValue, y0 = double.MaxValue, x1 = double.MinValue, y1 = double.MinValue;
            void Add(double x, double y, double w, double h)
            {
                x0 = Math.Min(x0, Math.Min(x, x + w)); y0 = Math.Min(y0, Math.Min(y, y + h));
                x1 = Math.Max(x1, Math.Max(x, x + w)); y1 = Math.Max(y1, Math.Max(y, y + h));
            }
            foreach (XElement x in e.DescendantsAndSelf())
            {
                switch (x.Name.LocalName)
                {
                    case "rect": case "image": case "use":
                        Add(L(x, "x", dpi), L(x, "y", dpi), Math.Max(0, L(x, "width", dpi)), Math.Max(0, L(x, "height", dpi)));
                        break;
                    case "circle":
                        double rr = L(x, "r", dpi);
                        Add(L(x, "cx", dpi) - rr, L(x, "cy", dpi) - rr, 2 * rr, 2 * rr);
                        break;
                    case "ellipse":
                        double rx = L(x, "rx", dpi), ry = L(x, "ry", dpi);
                        Add(L(x, "cx", dpi) - rx, L(x, "cy", dpi) - ry, 2 * rx, 2 * ry);
                        break;
                    case "line":
                        double lx = L(x, "x1", dpi), ly = L(x, "y1", dpi);
                        Add(lx, ly, L(x, "x2", dpi) - lx, L(x, "y2", dpi) - ly);
                        break;
                    case "text":
                        Add(L(x, "x", dpi), L(x, "y", dpi) - 12, x.Value.Length * 7, 12);
                        break;
                    case "polyline": case "polygon":
                        double[] p = Numbers((string)x.Attribute("points"));
                        for (int i = 0; i + 1 < p.Length; i += 2) Add(p[i], p[i + 1], 0, 0);
                        break;
                }
            }
            return x0 > x1 ? new Rect() : new Rect(x0, y0, x1 - x0, y1 - y0);
        }

        /// <summary>The SVG transform list (matrix, translate, scale, rotate) as one matrix.</summary>
        internal static Matrix ParseTransform(string s)
        {
            Matrix result = Matrix.Identity;
            if (string.IsNullOrWhiteSpace(s)) return result;
            foreach (Match m in Regex.Matches(s, @"(\w+)\s*\(([^)]*)\)"))
            {
                double[] a = Numbers(m.Groups[2].Value);
                Matrix t = Matrix.Identity;
                switch (m.Groups[1].Value)
                {
                    case "matrix": if (a.Length == 6) t = new Matrix(a[0], a[1], a[2], a[3], a[4], a[5]); break;
                    case "translate": if (a.Length >= 1) t.Translate(a[0], a.Length > 1 ? a[1] : 0); break;
                    case "scale": if (a.Length >= 1) t.Scale(a[0], a.Length > 1 ? a[1] : a[0]); break;
                    case "rotate":
                        if (a.Length >= 3) t.RotateAt(a[0], a[1], a[2]);
                        else if (a.Length >= 1) t.Rotate(a[0]);
                        break;
                }
                result = Matrix.Multiply(t, result);
            }
            return result;
        }
    }
}

namespace SL_SvgObjectLib.Bindings
{
    /// <summary>Turns an SVG element tree into script text.</summary>
    public abstract class SvgConverter
    {
        public StringBuilder JavaScript { get; } = new StringBuilder();

        public abstract void Convert(XElement svgRoot);
    }
}

namespace SvgNet
{
    public static class SvgFactory
    {
        /// <summary>The SVG element of the document (or the given element).</summary>
        public static SvgElements.SvgSvgElement LoadFromXML(XDocument doc, XElement elem)
        {
            return new SvgElements.SvgSvgElement(elem ?? doc.Root);
        }
    }
}

namespace SvgNet.SvgElements
{
    public class SvgSvgElement
    {
        private readonly XElement m_elem;

        public SvgSvgElement(XElement elem) { m_elem = elem; }

        public Dictionary<string, XElement> TabDefs { get; } = new Dictionary<string, XElement>();

        /// <summary>Collects the elements inside &lt;defs&gt; by their id.</summary>
        public void CreateDefsTab()
        {
            foreach (XElement d in m_elem.Descendants().Where(x => x.Name.LocalName == "defs"))
                foreach (XElement x in d.Elements())
                {
                    string id = (string)x.Attribute("id");
                    if (id != null && !TabDefs.ContainsKey(id)) TabDefs.Add(id, x);
                }
        }

        public void ConvertSvgTo(SL_SvgObjectLib.Bindings.SvgConverter converter) { converter.Convert(m_elem); }
    }
}

namespace SvgNet.SvgConvert
{
    /// <summary>Writes script statements ($(...) calls) that build the SVG elements; ixririo attributes appear as "GP_name",
    /// and names listed in IgnoredGPAtt are left out. A &lt;use&gt; is replaced by the referenced definition.</summary>
    public class SvgJQueryConverter : SL_SvgObjectLib.Bindings.SvgConverter
    {
        private readonly Dictionary<string, XElement> m_tabDefs;
        private int m_nr;

        public SvgJQueryConverter(Dictionary<string, XElement> tabDefs) { m_tabDefs = tabDefs; }

        public Dictionary<string, object> IgnoredGPAtt { get; } = new Dictionary<string, object>();

        private string MapName(XName name)
        {
            if (name.Namespace == SL_SvgObjectLib.SvgXDocument.IxririoNs) return "GP_" + name.LocalName;
            return name.LocalName;
        }

        private static string Js(string s) { return "'" + s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "").Replace("\n", "\\n") + "'"; }

        public override void Convert(XElement svgRoot) { Emit(svgRoot, "svgRoot"); }

        private void Emit(XElement e, string parent)
        {
            if (IgnoredGPAtt.ContainsKey(MapName(e.Name)) || e.Name.LocalName == "defs") return;
            if (e.Name.LocalName == "use")
            {
                string href = (string)e.Attributes().FirstOrDefault(a => a.Name.LocalName == "href");
                if (href != null && m_tabDefs.TryGetValue(href.TrimStart('#'), out XElement def)) { Emit(def, parent); return; }
            }
            string v = "e" + (++m_nr);
            var atts = e.Attributes().Where(a => !a.IsNamespaceDeclaration && !IgnoredGPAtt.ContainsKey(MapName(a.Name)))
                .Select(a => Js(MapName(a.Name)) + ":" + Js(a.Value));
            JavaScript.AppendLine("var " + v + " = $(document.createElementNS('http://www.w3.org/2000/svg', " + Js(e.Name.LocalName) + "))"
                + ".attr({" + string.Join(",", atts) + "}).appendTo(" + parent + ");");
            if (!e.HasElements && e.Value.Length > 0) JavaScript.AppendLine(v + ".text(" + Js(e.Value) + ");");
            foreach (XElement c in e.Elements()) Emit(c, v);
        }
    }
}
