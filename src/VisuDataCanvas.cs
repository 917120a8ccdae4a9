/*
 * Hosts an editable drawing surface for SVG configuration elements on top of a VisuGrid child.
 * Elements arrive by dragging an SVG file onto the canvas, which converts them into
 * SvgCfgContentControl children. They are selected by a rubber-band drag on the grid or by Ctrl+A,
 * then removed with Delete or from a context menu. The selection lives in one Hashtable keyed by
 * each element's GUID, and the visual flag set through Selector.SetIsSelected must be changed
 * together with it. Grid queries and grid settings go to the first VisuGrid child, and content or
 * grid changes end with DoUpdate, which notifies the optional update interface.
 */
using System;
using System.Collections;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.E33_Utils;
using PluginAnlageVisualization;
using SL_SvgObjectLib;
using ScrollViewer = System.Windows.Controls.ScrollViewer;
using MessageBox = System.Windows.MessageBox;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
namespace ObsaNor
{
    /// <summary>
    /// Grid-related members fall back to neutral results (unchanged point, false, empty string)
    /// when no VisuGrid child exists.
    /// </summary>
    public class VisuDataCanvas : System.Windows.Controls.Canvas
    {
        #region Fields

        /// <summary>
        /// Optional receiver of change notifications; while it is null, DoUpdate does nothing.
        /// </summary>
        IAnlageVisualizationUpdate m_iFUpdate = null;

        private SvgXDocument m_xmlDoc = null;

        /// <summary>
        /// Selection table: the key is ElementXml.GUID and the value is the SvgCfgContentControl.
        /// Keying by GUID keeps an element from being added twice when rubber-band selection and
        /// Ctrl+A overlap.
        /// </summary>
        private Hashtable m_tabSel = new Hashtable();

        /// <summary>
        /// Rubber-band rectangle. It is non-null only between the first mouse move of a drag and
        /// the button release, which removes it from Children again.
        /// </summary>
        private Rectangle m_rectSelection = null;

        /// <summary>
        /// Canvas-relative anchor of the current rubber-band drag, set when the left button goes
        /// down on the grid.
        /// </summary>
        private Point m_ptMouseSelectionDown;

        #endregion // Fields

        #region Constructor

        public VisuDataCanvas()
        {
            m_tabSel.Clear();
            // Without keyboard focus the canvas would not receive OnKeyDown, so Ctrl+A, Delete and
            // the arrow-key suppression depend on this.
            this.Focusable = true;
        }

        #endregion // Constructor

        #region public methods

        public void SetUpdateInterface(IAnlageVisualizationUpdate iFUpdate)
        {
            m_iFUpdate = iFUpdate;
        }

        public IAnlageVisualizationUpdate GetUpdateInterface()
        {
            return m_iFUpdate;
        }

        /// <summary>
        /// Called after deletion, drop and grid changes; forwards to the update interface if one
        /// was set.
        /// </summary>
        public void     DoUpdate()
        {
            if (m_iFUpdate != null)
                m_iFUpdate.DoUpdate();
        }

        /// <summary>
        /// Asks the user for confirmation, then deselects every selected SvgCfgContentControl,
        /// removes it from Children and returns how many were removed. Answering No, or having an
        /// empty selection, returns 0 and leaves the table untouched. The table is cleared and
        /// DoUpdate runs only when at least one element was removed.
        /// </summary>
        public int DeleteSelectedObjects()
        {
            int iNumDeleted = 0;

            if (Selection.Count > 0)
            {
                System.Windows.Forms.DialogResult res = System.Windows.Forms.MessageBox.Show("Alle selektierten Elemente löschen ?", "GrafProVisu", System.Windows.Forms.MessageBoxButtons.YesNo);
                if ( res == System.Windows.Forms.DialogResult.Yes)
                {
                    // Only Children is modified inside this loop, not the table, so enumerating
                    // the table stays valid; the table is cleared afterwards.
                    IDictionaryEnumerator en = Selection.GetEnumerator();
                    while (en.MoveNext())
                    {
                        SvgCfgContentControl elem = en.Value as SvgCfgContentControl;
                        if (elem != null)
                        {
                            // Clearing the selected flag before removal keeps the control from
                            // retaining its selected look.
                            Selector.SetIsSelected(elem, false);
                            this.Children.Remove(elem);
                            iNumDeleted++;
                        }
                    }
                } 
             }

            if (iNumDeleted > 0)
            {
                Selection.Clear();
                DoUpdate();
            }

            return iNumDeleted;
        }

        /// <summary>
        /// Passing null deselects and forgets every entry. Passing an element removes only that
        /// element, and does nothing if its GUID is not in the table.
        /// </summary>
        public void RemoveSelection(SvgCfgContentControl elem)
        {
            if (elem == null)
            {                
                IDictionaryEnumerator en = m_tabSel.GetEnumerator();
                while (en.MoveNext())
                {
                    SvgCfgContentControl elItem = en.Value as SvgCfgContentControl;
                    if (elItem != null)
                        Selector.SetIsSelected(elItem, false);
                }
                m_tabSel.Clear();
            }
            else
            {
                if (m_tabSel.ContainsKey(elem.ConfigurationElement.ElementXml.GUID))
                {
                    Selector.SetIsSelected(elem, false);
                    m_tabSel.Remove(elem.ConfigurationElement.ElementXml.GUID);
                }
            }
        }
        
        #endregion // public methods

        #region public properties

        public SvgXDocument XDoc
        {
            get { return m_xmlDoc; }
            set { m_xmlDoc = value; }
        }
        #endregion // public properties

        #region private methods

        /// <summary>
        /// Exposes the live table rather than a copy, so a caller that adds entries must also set
        /// the selected flag itself.
        /// </summary>
        public Hashtable Selection
        {
            get { return m_tabSel; }
        }

        /// <summary>
        /// Returns the first VisuGrid among Children in child order, or null when there is none.
        /// Every grid helper looks it up again on each call.
        /// </summary>
        private VisuGrid    Grid
        {
            get
            {
                VisuGrid grid = null;

                foreach (UIElement elem in this.Children)
                {
                    grid = elem as VisuGrid;
                    if (grid != null)
                        return grid;
                }
                return null;
            }
        }

        /// <summary>
        /// Delegates snapping to the grid; without a grid the input point comes back unchanged.
        /// SnapToGrid is not checked here, so callers decide whether to snap.
        /// </summary>
        public Point CalcNearestRasterPoint(double x, double y)
        {
            VisuGrid gr = Grid;
            if (gr != null)
            {
                Point ptNearest = gr.CalcNearestRasterPoint(x, y);
                return ptNearest;
            }
            return new Point(x,y);
        }

        public bool     Raster()
        {
            VisuGrid grid = Grid;
            if (grid != null)
                return grid.Raster;

            return false;
        }

        public bool SnapToGrid()
        {
            VisuGrid grid = Grid;
            if (grid != null)
                return grid.SnapToGrid;

            return false;
        }

        /// <summary>
        /// Returns the grid's serialized settings string, or an empty string when there is no grid.
        /// </summary>
        public string EigenschaftenGrid()
        {
            VisuGrid grid = Grid;
            if (grid != null)
                return grid.Eigenschaften;

            return "";
        }

        /// <summary>
        /// Offers Copy only when the data carries a DragDropItemVisuElem that can actually be read;
        /// any other drag gets the no-drop effect.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            if (e.Data != null)
            {
                if (e.Data.GetDataPresent(typeof(DragDropItemVisuElem)))
                {
                    object Data = e.Data.GetData(typeof(DragDropItemVisuElem));
                    if (Data != null)
                    {
                        DragDropItemVisuElem dragDropItem = (DragDropItemVisuElem)Data;
                        e.Effects = DragDropEffects.Copy;
                        return;
                    }
                }
            }
            e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Same test as OnDragEnter, so the feedback stays consistent while the pointer moves over
        /// the canvas.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            if (e.Data != null)
            {
                if (e.Data.GetDataPresent(typeof(DragDropItemVisuElem)))
                {
                    object Data = e.Data.GetData(typeof(DragDropItemVisuElem));
                    if (Data != null)
                    {
                        DragDropItemVisuElem dragDropItem = (DragDropItemVisuElem)Data;
                        e.Effects = DragDropEffects.Copy;
                        return;
                    }
                }
            }
            e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Loads the dragged file as SVG at 96 dpi and splits it into configuration elements. One
        /// SvgCfgContentControl per element is added at the drop position, then DoUpdate runs and
        /// the canvas takes focus. A load or conversion failure is caught and shown in a message
        /// box, and elements added before the failure stay on the canvas.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            if (e.Data != null && e.Data.GetDataPresent(typeof(DragDropItemVisuElem)))
            {
                object Data = e.Data.GetData(typeof(DragDropItemVisuElem));
                if (Data != null )
                {
                    DragDropItemVisuElem dragDropItem = (DragDropItemVisuElem)Data;
                    Point pt = e.GetPosition((UIElement)this);
                    try
                    {
                        SvgGraphicContainerObject svgGraphic = new SvgGraphicContainerObject(System.Xml.Linq.XDocument.Load(dragDropItem.FileName), 96, 96);
                        List<SvgConfigurationElement> lCfgElem = svgGraphic.ConvertToSvgConfigurationElemente();
                        foreach(SvgConfigurationElement cfgElem in lCfgElem)
                        {
                            // alle Elemente durch Kopieren bzw. Zuweisung neuer GUID's anzupassen
                            cfgElem.ElementXml.GUID = SvgConfigurationElement.NewSvgGUID();

                            Rect rectBB = cfgElem.GetBoundingBox();
                            // Moves the box origin to the drop point, and width and height each
                            // get the old offset added. For example, a box at (5, 8) sized 20×10
                            // dropped at (100, 50) becomes (100, 50) sized 25×18. Every element
                            // from one file gets the same origin.
                            cfgElem.ElementXml.BoundingBox = new Rect(pt.X, pt.Y, rectBB.Width+ rectBB.X, rectBB.Height + rectBB.Y);

                            // FindResource searches this canvas and its ancestors and throws if
                            // DesignerItemStyle is missing; the catch block below reports that.
                            SvgCfgContentControl contElem = new SvgCfgContentControl(cfgElem, FindResource("DesignerItemStyle") as Style);
                            contElem.Visibility = Visibility.Visible;
                            this.Children.Add(contElem);
                        } // foreach () convert svg-grahics
                        DoUpdate();
                        this.Focus();
                    }
                    catch (Exception ex)
                    {
                        string strMsg = "ERROR VisuDataCanvas (Drop Svg Image): " + ex.Message;
                        System.Windows.MessageBox.Show(strMsg, "ObsaNor.dll", System.Windows.MessageBoxButton.OK);
                    }
                }
            } // if Data.IsPresent
        }
        /// <summary>
        /// A press that lands directly on the grid, not on an element, clears the selection and
        /// starts a rubber-band drag. It does this by capturing the mouse and recording the anchor.
        /// Presses on elements pass through unchanged.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            this.Focus();
            if (e.OriginalSource != null && e.OriginalSource is VisuGrid)
            {
                RemoveSelection(null);
                // verify if mouse is still still not captured
                if (!this.IsMouseCaptured)
                {
                    // Capture keeps move and up events coming to the canvas even when the pointer
                    // leaves it; the move and up handlers test IsMouseCaptured.
                    this.CaptureMouse();
                    m_ptMouseSelectionDown = e.GetPosition(this);
                    e.Handled = true;
                }
            }
            base.OnMouseLeftButtonDown(e);
        }

        // manage Selection via rectangle        
        protected delegate void DG_SelectCfgElemente(Rect rectSel);

        /// <summary>
        /// While the mouse is captured, sizes the rubber band from the anchor to the pointer. Min
        /// and Abs let the drag go in any direction: anchor (50, 40) to pointer (20, 70) gives left
        /// 20, top 40, width 30, height 30.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                Point ptMouse = e.GetPosition(this);
                // The first move only creates and adds the rectangle; its size and position are
                // set from the next move on.
                if (m_rectSelection == null)
                {
                    m_rectSelection = new Rectangle();
                    m_rectSelection.Stroke = new SolidColorBrush(Colors.Red);
                    m_rectSelection.StrokeThickness = 2;
                    m_rectSelection.Opacity = 0.25;
                    m_rectSelection.RadiusX = m_rectSelection.RadiusY = 3;
                    double[] dashValues = { 1, 1 };
                    m_rectSelection.StrokeDashArray = new DoubleCollection(dashValues);
                    this.Children.Add(m_rectSelection);
                }
                else
                {
                    m_rectSelection.Width = Math.Abs(m_ptMouseSelectionDown.X - ptMouse.X);
                    m_rectSelection.Height = Math.Abs(m_ptMouseSelectionDown.Y - ptMouse.Y);

                    Canvas.SetLeft(m_rectSelection, Math.Min(m_ptMouseSelectionDown.X, ptMouse.X));
                    Canvas.SetTop(m_rectSelection, Math.Min(m_ptMouseSelectionDown.Y, ptMouse.Y));
                }
                e.Handled = true;
            }
            else
                base.OnMouseMove(e);
        }

        /// <summary>
        /// Ends a drag: releases capture, turns the rubber band into a canvas rectangle, removes it
        /// and queues the hit test. Without any move, rectSel stays Rect.Empty, whose
        /// negative-infinite size fails the size test. A plain click on the grid therefore only
        /// clears the selection.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                this.ReleaseMouseCapture();
                Rect rectSel = Rect.Empty;
                if (m_rectSelection != null)
                {
                    rectSel = new Rect(Canvas.GetLeft(m_rectSelection), Canvas.GetTop(m_rectSelection), m_rectSelection.Width, m_rectSelection.Height);
                    this.Children.Remove(m_rectSelection);
                    m_rectSelection = null;
                }

                this.InvalidateVisual();
                this.UpdateLayout();

                // BeginInvoke runs the hit test later on the dispatcher rather than inside this
                // input handler, after the rectangle removal and the layout pass above.
                Dispatcher.BeginInvoke( new DG_SelectCfgElemente(SelectCfgElementsInCanvas), rectSel);

                e.Handled = true;
            }
            else
                base.OnMouseLeftButtonUp(e);            
        }

        /// <summary>
        /// Selects every element whose stored BoundingBox intersects the dragged rectangle, adding
        /// it to the table once and marking it selected. Rectangles of 2 pixels or less in either
        /// direction are ignored. The test uses the XML bounding box, not the control's rendered
        /// position.
        /// </summary>
        private void SelectCfgElementsInCanvas(Rect rectSel)
        {
            if (rectSel.Width > 2 && rectSel.Height > 2)
            {
                foreach (var elem in this.Children)
                {
                    SvgCfgContentControl child = elem as SvgCfgContentControl;
                    if ( child != null)
                    {
                        SvgCfgElementXml xelem = child.ConfigurationElement.ElementXml;
                        if (xelem != null)
                        {
                            Rect rectBB = xelem.BoundingBox;
                            if (rectSel.IntersectsWith(rectBB))
                            {
                                if ( !Selection.ContainsKey(xelem.GUID))
                                    Selection.Add(xelem.GUID, child);
                                Selector.SetIsSelected((UIElement)child, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens a WinForms context menu at the pointer, and only when a grid exists. With nothing
        /// selected it offers the grid submenu; with a selection it offers one command that runs
        /// DeleteSelectedObjects. The abort entries have no handler, so choosing them just closes
        /// the menu.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            this.Focus();
 
            base.OnMouseRightButtonUp(e);
            VisuGrid grid = Grid;
            if ( grid != null )
            {
                ContextMenuStrip mm = new ContextMenuStrip();
    
                if (Selection.Count <= 0)
                {
                    System.Windows.Forms.ToolStripMenuItem miGrid = new System.Windows.Forms.ToolStripMenuItem("Gitter");

                    System.Windows.Forms.ToolStripMenuItem miRaster = new System.Windows.Forms.ToolStripMenuItem( "Raster", null, this.OnRaster);
                    miRaster.Checked = grid.Raster;

                    System.Windows.Forms.ToolStripMenuItem miSnapToGrid = new System.Windows.Forms.ToolStripMenuItem("SnapToGrid", null, this.OnSnapToGrid);
                    miSnapToGrid.Checked = grid.SnapToGrid;

                    System.Windows.Forms.ToolStripMenuItem miRasterSize = new System.Windows.Forms.ToolStripMenuItem( "Zellgröße in Pixel");
                    // Each size item carries its pixel value in Tag, which OnRasterSet reads back;
                    // the item equal to the current cell size is checked.
                    System.Windows.Forms.ToolStripMenuItem miRasterSize10 = new System.Windows.Forms.ToolStripMenuItem("10", null, this.OnRasterSet);
                    miRasterSize10.Tag = 10;
                    miRasterSize10.Checked = grid.CellSizeGrid == 10;
                    System.Windows.Forms.ToolStripMenuItem miRasterSize20 = new System.Windows.Forms.ToolStripMenuItem("20", null, this.OnRasterSet);
                    miRasterSize20.Tag = 20;
                    miRasterSize20.Checked = grid.CellSizeGrid == 20;
                    System.Windows.Forms.ToolStripMenuItem miRasterSize50 = new System.Windows.Forms.ToolStripMenuItem("50", null, this.OnRasterSet);
                    miRasterSize50.Tag = 50;
                    miRasterSize50.Checked = grid.CellSizeGrid == 50;
                    System.Windows.Forms.ToolStripMenuItem miRasterSize100 = new System.Windows.Forms.ToolStripMenuItem("100", null, this.OnRasterSet);
                    miRasterSize100.Tag = 100;
                    miRasterSize100.Checked = grid.CellSizeGrid == 100;
                    miRasterSize.DropDown.Items.Add(miRasterSize10);
                    miRasterSize.DropDown.Items.Add(miRasterSize20);
                    miRasterSize.DropDown.Items.Add(miRasterSize50);
                    miRasterSize.DropDown.Items.Add(miRasterSize100);

                    miGrid.DropDown.Items.Add(miRaster);
                    miGrid.DropDown.Items.Add(miSnapToGrid);
                    miGrid.DropDown.Items.Add(miRasterSize);

                    System.Windows.Forms.ToolStripSeparator tsSep = new System.Windows.Forms.ToolStripSeparator();

                    System.Windows.Forms.ToolStripMenuItem miAbort = new System.Windows.Forms.ToolStripMenuItem(IXRIRIO.E33_Utils.GrafPro.LangUtils.Manager["m_ctrlAbortButton"]);
                    
                    mm.Items.AddRange( new System.Windows.Forms.ToolStripItem[] { miGrid, tsSep, miAbort });
                }
                else // elements selected
                {
                    System.Windows.Forms.ToolStripMenuItem miCopySelObReportKomponten = new System.Windows.Forms.ToolStripMenuItem(IXRIRIO.E33_Utils.GrafPro.LangUtils.Manager["GrafPro.LoescheSelektierteObjekte"], ImageLib.GetInstanceImage("16_copy.png"), this.CopySelectedObjects_Command);
                    System.Windows.Forms.ToolStripSeparator tsSep = new System.Windows.Forms.ToolStripSeparator();
                    System.Windows.Forms.ToolStripMenuItem miAbort = new System.Windows.Forms.ToolStripMenuItem(IXRIRIO.E33_Utils.GrafPro.LangUtils.Manager["m_ctrlAbortButton"]);

                    mm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { miCopySelObReportKomponten, tsSep, miAbort });
                }
                // ContextMenuStrip.Show expects screen coordinates, hence the conversion from
                // canvas coordinates.
                Point pt = this.PointToScreen( e.GetPosition(this) );
    
                mm.Show((int)pt.X, (int)pt.Y);
            }
        }

        /// <summary>
        /// Arrow keys and Tab are marked handled so they do not move focus away from the canvas.
        /// Ctrl+A selects every element, Delete runs the confirmed delete, and other keys go to the
        /// base class.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                case Key.Left:
                case Key.Right:
                case Key.Tab:
                    {
                        e.Handled = true;
                        break;
                    }
                case Key.A:
                    // CTRL+A = all selected !
                    if ((((int)System.Windows.Forms.Control.ModifierKeys) & (int)System.Windows.Forms.Keys.Control) > 0)
                    {
                        // Follows the same add-once-per-GUID rule as SelectCfgElementsInCanvas.
                        // The Ctrl test above reads the live modifier state through WinForms, not
                        // from the WPF event.
                        foreach (var elem in this.Children)
                        {
                            SvgCfgContentControl child = elem as SvgCfgContentControl;
                            if (child != null)
                            {
                                SvgCfgElementXml xelem = child.ConfigurationElement.ElementXml;
                                if (xelem != null)
                                {
                                    if (!Selection.ContainsKey(xelem.GUID))
                                        Selection.Add(xelem.GUID, child);
                                    Selector.SetIsSelected((UIElement)child, true);
                                }
                            }
                        }
                        e.Handled = true;
                    }
                    else
                        base.OnKeyDown(e);
                    break;
                case Key.Delete:
                    {
                        DeleteSelectedObjects();
                        e.Handled = true;
                        base.OnKeyDown(e);
                        break;
                    }
                default:
                    base.OnKeyDown(e);
                    break;
            }
        }

        #region ContextMenuStrip - Handling

        /// <summary>
        /// Shows a modal property dialog and ignores its result; nothing on the grid is changed
        /// here.
        /// </summary>
        protected void EditPropertiesGrid(object sender, EventArgs e)
        {
            DlgFrmPropVisuHost dlgPropertyForm = new DlgFrmPropVisuHost();
            dlgPropertyForm.ShowDialog();
        }
        /// <summary>
        /// Toggles drawing of the grid lines and notifies; without a grid nothing happens.
        /// </summary>
        public void OnRaster(object sender, EventArgs e)
        {
            VisuGrid grid = Grid;
            if ( grid != null )
            {
                bool bOld = grid.Raster;
                grid.Raster = !bOld;
                DoUpdate();
            }
        }

        /// <summary>
        /// Toggles the snap flag only; grid drawing is unaffected.
        /// </summary>
        public void OnSnapToGrid(object sender, EventArgs e)
        {
            VisuGrid grid = Grid;
            if (grid != null)
            {
                bool bOld = grid.SnapToGrid;
                grid.SnapToGrid = !bOld;
                DoUpdate();
            }
        }

        /// <summary>
        /// Handler for the cell-size items: applies the int stored in the clicked item's Tag.
        /// Senders that are not menu items, or that carry no int, are ignored.
        /// </summary>
        public void OnRasterSet(object sender, EventArgs e)
        {
            System.Windows.Forms.ToolStripMenuItem tsItem = sender as System.Windows.Forms.ToolStripMenuItem;
            if (tsItem != null && tsItem.Tag != null && tsItem.Tag is int)
            {
                VisuGrid grid = Grid;
                if (grid != null)
                {
                    grid.CellSizeGrid = (int)tsItem.Tag;
                    DoUpdate();
                }
            }
        }



        /// <summary>
        /// Sets the grid-line opacity to 10 percent and notifies.
        /// </summary>
        public void OnTransparent10(object sender, EventArgs e)
        {
            VisuGrid grid = Grid;
            if (grid != null)
            {
                grid.OpacityGrid= 0.1;
                DoUpdate();
            }
        }

        /// <summary>
        /// Wired to the selection context menu; it runs DeleteSelectedObjects, so it asks for
        /// confirmation and removes the selected elements.
        /// </summary>
        public void CopySelectedObjects_Command(object sender, EventArgs e)
        {
            DeleteSelectedObjects();
        }

        #endregion // ContextMenuStrip - Handling

        #endregion // private methods
    }
}
