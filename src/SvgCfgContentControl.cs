/*
 * Shows one SVG configuration element on a VisuDataCanvas and handles selecting, editing, deleting
 * and moving it there. The constructor and a successful edit both run CreateMyContentControl,
 * which sets the element as Content and places the control on the canvas from the element's
 * bounding box. The mouse overrides forward to public virtual OnCC* methods; MoveThumb calls the
 * same methods on its DataContext, so both paths share one set of logic. MoveDragDelta and
 * MoveDragCompleted share the m_bMoveDragActive flag with the left-button-up and mouse-move
 * handlers, and the selected items live in designer.Selection, keyed by the element's GUID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.DataBase;
using System.Windows.Forms;

using SL_SvgObjectLib;

using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Cursors = System.Windows.Input.Cursors;

namespace ObsaNor
{
    public class SvgCfgContentControl : ContentControl
    {
        #region Data-Member

        /// <summary>
        /// Registered without metadata, so both start at 0.0. MoveDragDelta writes the moved
        /// control's Canvas.Left/Top into them; nothing shown here reads them.
        /// </summary>
        public static readonly DependencyProperty XPosProperty = DependencyProperty.Register("XPos", typeof(double), typeof(SvgCfgContentControl));
        public static readonly DependencyProperty YPosProperty = DependencyProperty.Register("YPos", typeof(double), typeof(SvgCfgContentControl));

        /// <summary>
        /// Set on every MoveDragDelta call and cleared at the end of MoveDragCompleted. While it is
        /// true, a left button up leaves the selection as it is and the cursor shows ScrollAll.
        /// This keeps the button release that ends a drag from also toggling selection.
        /// </summary>
        private bool m_bMoveDragActive = false;
        #endregion

        #region Konstruktor

        /// <summary>
        /// style may be null, which keeps the default style. The control does not take keyboard
        /// focus itself; the mouse handlers give focus to the parent canvas instead.
        /// </summary>
        public SvgCfgContentControl(SvgConfigurationElement svgCfgElement, Style style)
        {
            this.CreateMyContentControl(svgCfgElement, style);
            this.Focusable = false;
        }

        #endregion

        #region Eigenschaften

        /// <summary>
        /// Casts Content back to the element type. It returns null while Content is null and throws
        /// if Content holds any other type.
        /// </summary>
        public SvgConfigurationElement ConfigurationElement
        {  
            get { 
                return (SvgConfigurationElement)this.Content;
            }
        }

        /// <summary>
        ///     A plain .NET property accessor for the X dependency property.
        /// </summary>
        public double XPos
        {
            get { return (double)GetValue(XPosProperty); }
            set { SetValue(XPosProperty, value); }
        }


        /// <summary>
        ///     A plain .NET property accessor for the Y dependency property.
        /// </summary>
        public double YPos
        {
            get { return (double)GetValue(YPosProperty); }
            set { SetValue(YPosProperty, value); }
        }

        #endregion

        #region Ereignishandler

        /// <summary>
        /// Parent is the logical parent. Focus only moves when the control sits directly on a
        /// VisuDataCanvas, and any other parent is ignored.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            VisuDataCanvas designer = this.Parent as VisuDataCanvas;
            if(designer != null)
                designer.Focus();

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Only drag when user clicked on the thumb (the DragHandle)
        /// </summary>
        /// <param name="e"></param>
#pragma warning disable 1591, 0672
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The work is done in the virtual OnCC method so that subclasses and MoveThumb run the
            // same code. After that, the base class still raises its own handling.
            this.OnCCMouseLeftButtonDown(e);
            base.OnMouseLeftButtonDown(e);
        }
#pragma warning restore 1591, 0672

        /// <summary>
        /// Determines if a selection is made or a element is dragged
        /// </summary>
        /// <param name="e"></param>
#pragma warning disable 1591, 0672
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            this.OnCCMouseLeftButtonUp(e);
            base.OnMouseLeftButtonUp(e);
        }
#pragma warning restore 1591, 0672

        /// <summary>
        /// Runs on every mouse move over the control, so the cursor always matches the current drag
        /// state.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            this.OnCCMouseMove(e);
            base.OnMouseMove(e);
        }

#pragma warning disable 1591, 0672
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            this.OnCCMouseRightButtonDown(e);
            base.OnMouseRightButtonDown(e);
        }
#pragma warning restore 1591, 0672

#pragma warning disable 1591, 0672
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            this.OnCCMouseRightButtonUp(e);
            base.OnMouseRightButtonUp(e);
        }
#pragma warning restore 1591, 0672

#pragma warning disable 1591, 0672
        /// <summary>
        /// A double click opens the property dialog through OnCCMouseDoubleClick and then marks the
        /// event handled.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            this.OnCCMouseDoubleClick(e);
            base.OnMouseDoubleClick(e);
        }
#pragma warning restore 1591, 0672

        ///<summary>Event handler when user selects properties of this designer item</summary>
        ///<param name="sender">MenuItem object that sent the event</param>
        ///<param name="e">Event arguments</param>
        protected void EditPropertiesCfgElement(Object sender, EventArgs e)
        {
            this.EditCfgElement();
        }

        ///<summary>Event handler when user selects properties of this designer item</summary>
        ///<param name="sender">MenuItem object that sent the event</param>
        ///<param name="e">Event arguments</param>
        protected void ShowHelp(Object sender, EventArgs e) 
        {
            System.Windows.MessageBox.Show("nicht implementiert", "GrafPro-Hilfe");
        }

        ///<summary>Event handler when user selects delete the selected designer items</summary>
        ///<param name="sender">MenuItem object that sent the event</param>
        ///<param name="e">Event arguments</param>
        protected void DeleteCfgElement(Object sender, EventArgs e)
        {
        // Acts on the canvas's whole selection, not only on this control, and does nothing if the
        // parent is not a VisuDataCanvas.
        VisuDataCanvas designer = this.Parent as VisuDataCanvas;
        if (designer != null)
            designer.DeleteSelectedObjects();
        }

        #endregion

        #region Methoden

        protected void CreateMyContentControl(SvgConfigurationElement svgCfgElement, Style style)
        {
            // The control is placed at the bounding box origin, so the element's own translation
            // is moved by that origin and the drawing renders relative to the control's top-left
            // corner. Example: an offset of (120,80) with a box at (100,50) becomes (20,30), and
            // Left/Top become 100/50.
            Rect boundingBox = svgCfgElement.ElementXml.BoundingBox;
            Transform tfmAlt = svgCfgElement.RenderTransform;
            if (!tfmAlt.Value.IsIdentity)
            {
                // The scale, rotation and skew terms M11, M12, M21 and M22 are copied unchanged;
                // only OffsetX and OffsetY change. The element gets a new MatrixTransform in place
                // of its old transform. An identity transform skips this step.
                MatrixTransform mtxNew = new MatrixTransform();

                Matrix mtx = new Matrix();
                mtx.M11 = tfmAlt.Value.M11;
                mtx.M12 = tfmAlt.Value.M12;
                mtx.M21 = tfmAlt.Value.M21;
                mtx.M22 = tfmAlt.Value.M22;
                mtx.OffsetX = tfmAlt.Value.OffsetX - boundingBox.X;
                mtx.OffsetY = tfmAlt.Value.OffsetY - boundingBox.Y;
                mtxNew.Matrix = mtx;

                svgCfgElement.RenderTransform = mtxNew;
            }

            // Content is replaced each time this runs. When an edit calls it again, it swaps the
            // displayed element and moves the control.
            this.Content = svgCfgElement;
            if (style != null)
                this.Style = style;

            // The padding adds 6 in each direction, and the size adds 10 to the box. Example: a
            // box of 40x20 gives a control of 50x30.
            this.Padding = new Thickness(1, 1, 5, 5);
            this.SetValue(Canvas.LeftProperty, boundingBox.X);
            this.SetValue(Canvas.TopProperty, boundingBox.Y);
            this.SetValue(FrameworkElement.WidthProperty, boundingBox.Width + 10);
            this.SetValue(FrameworkElement.HeightProperty, boundingBox.Height + 10);
        }

        /// <summary>
        /// The dialog works on a new SvgCfgElementXml built from the current XElem. The control is
        /// rebuilt only when the dialog returns OK. The outer catch silently swallows every
        /// failure, including the project lookup by AnlageName.
        /// </summary>
        protected void EditCfgElement()
        {
            VisuDataCanvas designer = this.Parent as VisuDataCanvas;
            if (designer != null)
            {
                try
                {
                    Anlage aktAnlage = Daten.GetProjekt(designer.GetUpdateInterface().AnlageName);
                    SvgCfgElementXml xmlElem = ConfigurationElement.ElementXml;
                    SvgCfgElementXml xmlElemEdit = new SvgCfgElementXml(xmlElem.XElem, true);

                    // Erzeuge ein Dialog
                    DlgFrmPropCfgItem dlg = new DlgFrmPropCfgItem(xmlElemEdit, aktAnlage);

                    // gebe den Dialog aus
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // Erfogt wenn der Anwender im Dialog OK geklickt hat
                        SvgCfgElementXml xmlElemNew = dlg.ElemXML;

                        // Bringe das SVG in die Zielform
                        System.Text.StringBuilder sb = new StringBuilder();
                        // Wraps the edited element in an svg root with these namespace
                        // declarations, so that XDocument.Parse and SvgGraphicContainerObject
                        // receive a complete SVG document.
                        sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?>");
                        sb.AppendLine("<svg");
                        sb.AppendLine("xmlns:ixririo=\"http://www.grafpro.example/2010/grafpro-0.dtd\"");
                        sb.AppendLine("xmlns:dc=\"http://purl.org/dc/elements/1.1/\"");
                        sb.AppendLine("xmlns:cc=\"http://creativecommons.org/ns#\"");
                        sb.AppendLine("xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"");
                        sb.AppendLine("xmlns:svg=\"http://www.w3.org/2000/svg\"");
                        sb.AppendLine("xmlns=\"http://www.w3.org/2000/svg\"");
                        sb.AppendLine("version=\"1.1\">");
                        sb.AppendLine(xmlElemNew.XElem.ToString());
                        sb.AppendLine("</svg>");

                        try
                        {
                            SvgGraphicContainerObject svgGraphicContainerObject = new SvgGraphicContainerObject(XDocument.Parse(sb.ToString()), 96, 96);

                            // Erzeuge die zugehoerigen Controls
                            List<SvgConfigurationElement> cfgElemente = svgGraphicContainerObject.ConvertToSvgConfigurationElemente();
                            // Each converted element goes through CreateMyContentControl on this
                            // same control. If there is more than one, the last one stays as
                            // Content and sets the final position and size.
                            foreach (var cfgElem in cfgElemente)
                            {
                                string key = cfgElem.ElementXml.GUID;
                                cfgElem.ElementXml.DoUpdate = true;

                                // Bestimme die Ausdehnung der Grafik
                                Rect br = cfgElem.GetBoundingBox();

                                // Bestimme das umschliessende Rechteck
                                Rect newRect = cfgElem.ElementXml.BoundingBox;
                                // The box keeps its origin, but its size becomes the graphic's
                                // extent measured from zero to its far edge. Example: br with X=5
                                // and Width=30 gives a width of 35.
                                cfgElem.ElementXml.BoundingBox = new Rect(newRect.X, newRect.Y, br.Width + br.X, br.Height + br.Y);

                                // Passing null keeps the current Style.
                                this.CreateMyContentControl(cfgElem, null);
                            }

                            // Aktualisiere noch einmal die komplette Darstellung
                            designer.DoUpdate();
                        }
                        catch (Exception ex)
                        {
                            string msg = "ERROR EditCfgElement (Recreate Svg Image): " + ex.Message;
                            System.Windows.MessageBox.Show(msg, "ObsaNor.dll", MessageBoxButton.OK);
                        }
                    }
                }
                catch (Exception) { }
            }
        }
        #endregion

        #region protected public virtual
        ///<summary> Event handler for mouse left button down </summary>
        ///<param name="e">Mouse button event</param>
        public virtual void OnCCMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // On a left press, the canvas takes focus so it can receive keyboard input.
            VisuDataCanvas designer = this.Parent as VisuDataCanvas;
            if(designer != null)
                designer.Focus();
        }

        ///<summary> Event handler for mouse left button up. </summary>
        ///<param name="e">Event arguments</param>
        public virtual void OnCCMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Only runs the selection logic when the parent is a VisuDataCanvas and no move drag
            // is active. Without Shift, designer.RemoveSelection(null) runs before this item is
            // toggled. With Shift, the existing selection is kept and this item's membership
            // flips.
            VisuDataCanvas designer = this.Parent as VisuDataCanvas;
            if (designer != null)
            {
                if (!m_bMoveDragActive)
                {
                    // This WinForms static reads the keyboard modifier state at the moment the
                    // handler runs, not from the WPF event.
                    Keys ctrlKeyPressed = System.Windows.Forms.Control.ModifierKeys;
                    bool shiftDetected = ((ctrlKeyPressed & Keys.Shift) > 0);
                    if (!shiftDetected)
                    {
                        designer.RemoveSelection(null);
                    }

                    // The GUID is the key, so this acts as a toggle. An absent item is added and
                    // marked selected, and a present item is removed and unmarked.
                    if (!designer.Selection.ContainsKey(this.ConfigurationElement.ElementXml.GUID))
                    {
                        designer.Selection.Add(ConfigurationElement.ElementXml.GUID, this);
                        Selector.SetIsSelected(this, true);
                    }
                    else
                    {
                        designer.Selection.Remove(ConfigurationElement.ElementXml.GUID);
                        Selector.SetIsSelected(this, false);
                    }
                    e.Handled = true;
                }
            }
        }

        ///<summary> Event handler for mouse move</summary>
        ///<param name="e">Mouse event data</param>
        public virtual void OnCCMouseMove(MouseEventArgs e)
        {
            // ScrollAll is shown while a move drag is active and Cross otherwise. Marking the
            // event handled stops it from bubbling further.
            if (m_bMoveDragActive)
                this.Cursor = Cursors.ScrollAll;
            else
                this.Cursor = Cursors.Cross;
            e.Handled = true;
        }

        ///<summary> Event handler for mouse right button down </summary>
        ///<param name="e">Mouse event data</param>
        public virtual void OnCCMouseRightButtonDown(MouseEventArgs e)
        {
            VisuDataCanvas designer = this.Parent as VisuDataCanvas;
            if (designer != null)
                designer.Focus();
        }

        ///<summary> Event handler for mouse right button up</summary>
        ///<param name="e">Mouse event data</param>
        public virtual void OnCCMouseRightButtonUp(MouseEventArgs e)
        {
            VisuDataCanvas designer = this.Parent as VisuDataCanvas;
            if (designer != null)
            {
                // A new WinForms menu is built on every right button up. Its items are properties,
                // delete, help, and a last item with no click handler, which only dismisses the
                // menu.
                ContextMenuStrip dscContextMenu = new ContextMenuStrip();

                ToolStripMenuItem dscPropMenuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.BtnEinstellungen"],
                                                                        ImageLib.GetInstanceImage("16_layout_center.png"),
                                                                        new System.EventHandler(EditPropertiesCfgElement));
                ToolStripSeparator scrSeparator1 = new ToolStripSeparator();
                ToolStripMenuItem dscDelMenuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.BtnDelete"],
                                                                       ImageLib.GetInstanceImage("16_delete2.png"),
                                                                       new System.EventHandler(DeleteCfgElement));
                // Delete is shown only when the canvas has at least one selected item, because it
                // acts on the whole selection.
                dscDelMenuItem.Visible = designer.Selection.Count > 0 ? true : false;

                ToolStripMenuItem dscHelpMenuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.BtnHilfe"],
                                                                       ImageLib.GetInstanceImage("16_help.png"),
                                                                       new System.EventHandler(ShowHelp));
                ToolStripSeparator scrSeparator2 = new ToolStripSeparator();
                ToolStripMenuItem dscAbortMenuItem = new ToolStripMenuItem(LangUtils.Manager["m_ctrlAbortButton"]);
                dscContextMenu.Items.AddRange(new ToolStripItem[] 
                {
                    dscPropMenuItem,
                    scrSeparator1,
                    dscDelMenuItem,
                    dscHelpMenuItem,
                    scrSeparator2,
                    dscAbortMenuItem
                });

                // Converts the click to screen coordinates for the WinForms menu. The cast to int
                // drops the fractional part, so (300.7, 120.4) becomes (300, 120).
                Point clickPoint = this.PointToScreen(e.GetPosition(this));
                dscContextMenu.Show((int)clickPoint.X, (int)clickPoint.Y);
                e.Handled = true;
            }
        }

        ///<summary> Event handler for mouse double click on a ccm element </summary>
        ///<param name="e">Mouse event data</param>
        public virtual void OnCCMouseDoubleClick(MouseEventArgs e)
        {
            // Opens the property dialog and marks the click handled so it does not bubble further.
            this.EditCfgElement();
            e.Handled = true;
        }

        /// <summary>
        /// Determines when the drag on this item starts
        /// </summary>
        public virtual void MoveDragStarted()
        {
        }

        ///<summary>
        /// Determines what to do when a drag occurs (aka mouse move) for a selected element
        ///</summary>
        ///<param name="dragDelta">The point of the drag</param>
        ///<param name="moveElem">The content control the thumb is acting on</param>
        public virtual void MoveDragDelta(Point dragDelta, ContentControl moveElem)
        {
            // MoveThumb has already moved this control by dragDelta. Here the other selected items
            // are shifted by the same delta, and the moved item is skipped by comparing GUIDs.
            // Example: delta (4,-2) moves another item from (100,50) to (104,48). Dragging an
            // unselected item calls RemoveSelection instead.
            VisuDataCanvas designer = this.Parent as VisuDataCanvas;
            if (designer != null)
            {
                m_bMoveDragActive = true;
                // Records the position after the thumb has applied this delta.
                this.XPos = (double)Canvas.GetLeft(moveElem);
                this.YPos = (double)Canvas.GetTop(moveElem);

                if (designer.Selection.ContainsKey(this.ConfigurationElement.ElementXml.GUID))
                {
                    IDictionaryEnumerator i = designer.Selection.GetEnumerator();
                    while (i.MoveNext())
                    {
                        SvgCfgContentControl designerItem = i.Value as SvgCfgContentControl;
                        if (designerItem != null && designerItem.ConfigurationElement.ElementXml.GUID != this.ConfigurationElement.ElementXml.GUID)
                        {
                            Canvas.SetLeft(designerItem, (double)Canvas.GetLeft(designerItem) + dragDelta.X);
                            Canvas.SetTop(designerItem, (double)Canvas.GetTop(designerItem) + dragDelta.Y);
                        }
                    }
                }
                else
                {
                    designer.RemoveSelection(null);
                }
            }
        }

        /// <summary>
        /// Determines what to do when the drag of an element is completed
        /// </summary>
        /// <param name="moveElem">the content control the thumb is acting on</param>
        public virtual void MoveDragCompleted(ContentControl moveElem)
        {
            // moveElem must be an SvgCfgContentControl; otherwise the method returns at once.
            SvgCfgContentControl scElem = moveElem as SvgCfgContentControl;
            if (scElem == null)
                return;

            VisuDataCanvas designer = this.Parent as VisuDataCanvas;
            if (designer != null)
            {
                // Snapping rounds the top-left corner, Canvas.Left/Top, to the nearest raster
                // point from CalcNearestRasterPoint, not the centre.
                bool snapToRaster = designer.SnapToGrid();
                double left, top;
                if (snapToRaster)
                {
                    // Den aktuellen Mittelpunkt des Elements bestimmen
                    double xPos = (double)moveElem.GetValue(Canvas.LeftProperty);
                    double yPos = (double)moveElem.GetValue(Canvas.TopProperty);
                    Point newPos = designer.CalcNearestRasterPoint(xPos, yPos);

                    // Aktualisiere die neu Position in der Grafik
                    Canvas.SetLeft(moveElem, newPos.X);
                    Canvas.SetTop(moveElem, newPos.Y);
                }
                // Reads the final position after any snapping. The bounding box origin is then set
                // to it, and its size is left unchanged.
                left = (double)moveElem.GetValue(Canvas.LeftProperty);
                top = (double)moveElem.GetValue(Canvas.TopProperty);

                // The stored bounding box now matches the canvas position, so a later
                // CreateMyContentControl places the control at the same spot.
                Rect br = scElem.ConfigurationElement.ElementXml.BoundingBox;
                scElem.ConfigurationElement.ElementXml.BoundingBox = new Rect(left, top, br.Width, br.Height);

                // Es gibt Multiselection ??? dann muss der Drag auf alle Controls angewendet werden
                if (designer.Selection.ContainsKey(this.ConfigurationElement.ElementXml.GUID))
                {
                    // Every other selected item is snapped on its own and then gets its final
                    // Left/Top written into its bounding box, keeping the same width and height.
                    IDictionaryEnumerator i = designer.Selection.GetEnumerator();
                    while (i.MoveNext())
                    {
                        SvgCfgContentControl designerItem = i.Value as SvgCfgContentControl;
                        if (designerItem != null && designerItem.ConfigurationElement.ElementXml.GUID != this.ConfigurationElement.ElementXml.GUID)
                        {
                            if (snapToRaster)
                            {
                                // Den aktuellen Mittelpunkt des Elements bestimmen
                                double xPos = (double)designerItem.GetValue(Canvas.LeftProperty);
                                double yPos = (double)designerItem.GetValue(Canvas.TopProperty);
                                Point newPos = designer.CalcNearestRasterPoint(xPos, yPos);

                                // Aktualisiere die neu Position in der Grafik
                                Canvas.SetLeft(designerItem, newPos.X);
                                Canvas.SetTop(designerItem, newPos.Y);
                            }

                            left = (double)Canvas.GetLeft(designerItem);
                            top = (double)Canvas.GetTop(designerItem);

                            Rect br2 = designerItem.ConfigurationElement.ElementXml.BoundingBox;
                            Rect brNew = new Rect(left, top, br2.Width, br2.Height);

                            designerItem.ConfigurationElement.ElementXml.BoundingBox = new Rect(left, top, br2.Width, br2.Height);
                        }
                    }
                }
            }
            // Cleared after the positions are stored, so the next left button up toggles selection
            // again.
            m_bMoveDragActive = false;
        }

        #endregion

    }
}
