/*
 * Draws the background grid of the visualization canvas and keeps its settings: cell size, line
 * opacity, whether lines are drawn, and the snap flag. The constructor sizes the grid from SVG
 * length strings, then applies a stored property string, so stored values override the defaults
 * set just before. Settings round-trip through Eigenschaften as a property string with the keys
 * CellSize, OpacityGrid, RasterOn and SnapToGrid. Setters that affect drawing invalidate the
 * visual, so OnRender redraws with the new values.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IXRIRIO.GrafPro.BACnet;
using SL_SvgObjectLib;

namespace ObsaNor
{
    class VisuGrid : Canvas
    {
        private readonly Pen p = new Pen(Brushes.Black, 1);

        /// <summary>
        /// Grid spacing in pixels; CalcNearestRasterPoint and OnRender both need it to be positive.
        /// </summary>
        public int m_iCellSize = 10;
        public double m_dbOpacityGrid = 0.2f;
        public Boolean m_bRasterOn = true;
        public Boolean m_bSnapToGrid = true;

        /// <summary>
        /// Width and height are converted at 96 dpi. Eigenschaften is assigned last, so its values
        /// replace the defaults above, and keys missing from the string keep those defaults.
        /// </summary>
        public VisuGrid(int iCellSize, string strWidth, string strHeight, string strEigenschaften)
	    {
            m_iCellSize     = iCellSize;
            this.Width      = SvgXDocument.ConvertSvgLengthToPixel(strWidth, 96, 12);
            this.Height     = SvgXDocument.ConvertSvgLengthToPixel(strHeight, 96, 12);

            this.BackgroundGrid = Brushes.White;
            this.Opacity    = 1.0;
            m_dbOpacityGrid = 0.2f;

            m_bRasterOn     = true;
            m_bSnapToGrid   = true;
            
            Eigenschaften = strEigenschaften;
	    }

        /// <summary>
        /// Rounds to whole pixels, then picks the lower or upper grid line per axis, going up only
        /// if the next line is closer than half a cell. With cell size 10, x = 17 has remainder 7,
        /// and 10 − 7 = 3 &lt; 5, so it snaps to 20. For x = 15 the remainder is 5, and 5 is not
        /// &lt; 5, so it snaps to 10: exact halves snap down. Negative inputs give a negative
        /// remainder and snap toward zero.
        /// </summary>
        public Point    CalcNearestRasterPoint(double x, double y)
        {
            int iNearestX;
            int iNearestY;

            int iXPos = Convert.ToInt32(Math.Round(x));
            int iYPos = Convert.ToInt32(Math.Round(y));

            int iXIndex = (iXPos / m_iCellSize);
            int iYIndex = (iYPos / m_iCellSize);
            
            // Nearest grit point
            int iXRemainder = (iXPos % m_iCellSize);
            int iYRemainder = (iYPos % m_iCellSize);

            int iHalfGridSize = m_iCellSize / 2;

            iNearestX = m_iCellSize * ((m_iCellSize - iXRemainder < iHalfGridSize) ? iXIndex + 1 : iXIndex);
            iNearestY = m_iCellSize * ((m_iCellSize - iYRemainder < iHalfGridSize) ? iYIndex + 1 : iYIndex);

            return new Point(Convert.ToDouble(iNearestX), Convert.ToDouble(iNearestY));
        }

        /// <summary>
        /// Draws only when Raster is on; the base class still paints the background. An outline
        /// covers the full size, and lines are spaced one cell apart from one cell out up to and
        /// including the edge, all grey at the grid opacity.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (m_bRasterOn)
            {
                SolidColorBrush brDash = new SolidColorBrush(Colors.Gray);
                brDash.Opacity = m_dbOpacityGrid;

                Pen pDash = new Pen(brDash, 1);

                // Draw Rect from the begin of the canvas.
                dc.DrawRectangle(null, pDash, new Rect(new Point(0, 0), new Point(this.Width, this.Height)));
                // Draw horizontal line depend on the row cell height
                double dbAdd = Convert.ToDouble(m_iCellSize);
                for (double i = dbAdd; i <= this.Height; i += dbAdd)
                    dc.DrawLine(pDash, new Point(0, i), new Point(this.Width, i));
                // Draw vertical line depend on the column cell height
                for (double i = dbAdd; i <= this.Width; i += dbAdd)
                    dc.DrawLine(pDash, new Point(i, 0), new Point(i, this.Height));
                
            }
        }

        /// <summary>
        /// Changing the size redraws the grid, and UpdateLayout forces a layout pass immediately.
        /// </summary>
        public int CellSizeGrid
        {
            get
            {
                return m_iCellSize;
            }
            set
            {
                m_iCellSize = value;
                this.InvalidateVisual();
                this.UpdateLayout();
            }
        }

        public double  OpacityGrid
        {
            get { return m_dbOpacityGrid; }
            set
            {
                m_dbOpacityGrid = value;
                this.InvalidateVisual();
                this.UpdateLayout();
            }
        }

        public Brush BackgroundGrid
        {
            get
            {
                return this.Background;
            }
            set
            {
                this.Background = value;
                this.InvalidateVisual();
                this.UpdateLayout();
            }
        }

        public Boolean Raster
        {
            get
            {
                return m_bRasterOn;
            }
            set
            {
                this.m_bRasterOn = value;
                this.InvalidateVisual();
                this.UpdateLayout();
            }
        }

        /// <summary>
        /// No redraw is needed, because OnRender does not use this flag.
        /// </summary>
        public Boolean SnapToGrid
        {
            get
            {
                return m_bSnapToGrid;
            }
            set
            {
                this.m_bSnapToGrid = value;
            }
        }

        /// <summary>
        /// The getter serializes the current values, writing RasterOn and SnapToGrid as 1 or 0. The
        /// setter reads only the keys present, leaves the others unchanged, then redraws.
        /// </summary>
        public string Eigenschaften
        {
            get
            {
                Ixririo_BACnetXmlAtt  snBACnetXmlAtt = new Ixririo_BACnetXmlAtt("");
 
                snBACnetXmlAtt.SetBACnetProp(m_iCellSize.ToString(), "CellSize");
                snBACnetXmlAtt.SetBACnetProp(m_dbOpacityGrid.ToString(), "OpacityGrid");
                snBACnetXmlAtt.SetBACnetProp(m_bRasterOn ? "1" : "0", "RasterOn");
                snBACnetXmlAtt.SetBACnetProp(m_bSnapToGrid ? "1" : "0", "SnapToGrid");

                return snBACnetXmlAtt.BuildPropertyString();
            }
            set
            {
                Ixririo_BACnetXmlAtt snBACnetXmlAtt = new Ixririo_BACnetXmlAtt(value);
                if (snBACnetXmlAtt.IsBACnetPropAvailable("CellSize")) m_iCellSize = IXRIRIO.E33_Utils.GpConvert.ToInt(snBACnetXmlAtt.GetBACnetProp("CellSize"));
                if (snBACnetXmlAtt.IsBACnetPropAvailable("OpacityGrid"))
                    m_dbOpacityGrid = IXRIRIO.E33_Utils.GpConvert.ToDouble(snBACnetXmlAtt.GetBACnetProp("OpacityGrid"));
                if (snBACnetXmlAtt.IsBACnetPropAvailable("RasterOn")) m_bRasterOn = IXRIRIO.E33_Utils.GpConvert.ToBool(snBACnetXmlAtt.GetBACnetProp("RasterOn"));
                if (snBACnetXmlAtt.IsBACnetPropAvailable("SnapToGrid")) m_bSnapToGrid = IXRIRIO.E33_Utils.GpConvert.ToBool(snBACnetXmlAtt.GetBACnetProp("SnapToGrid"));

                this.InvalidateVisual();
                this.UpdateLayout();
            }
        }

    }
}
