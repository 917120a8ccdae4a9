namespace ObsaNor
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using SL_SvgObjectLib;
    using Point = System.Windows.Point;

    /// <summary>
    /// Adds dragging functionality
    /// </summary>
    public class MoveThumb : Thumb
    {
        //------------------------------------------------------------------
        // Konstruktor
        //------------------------------------------------------------------
        #region Konstruktor

        /// <summary>
        /// Initializes a new instance of the MoveThumb class
        /// </summary>
        public MoveThumb()
        {
            this.DragStarted += new DragStartedEventHandler(this.MoveThumb_DragStarted);
            this.DragDelta += new DragDeltaEventHandler(this.MoveThumb_DragDelta);
            this.DragCompleted += new DragCompletedEventHandler(this.MoveThumb_DragCompleted);
        }

        #endregion

        //------------------------------------------------------------------
        // Ereignishandler
        //------------------------------------------------------------------
        #region Ereignishandler

        /// <summary>
        /// Handles the DragStarted event of the Thumb control.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Event arguments</param>
        private void MoveThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // The target is captured once per drag. If the DataContext is not a ContentControl,
            // the drag deltas have no effect.
            this.designerItem = this.DataContext as ContentControl;

            if (this.designerItem != null)
            {
                // Only a RenderTransform that is exactly a RotateTransform is used; any other
                // transform leaves the deltas unrotated.
                this.rotateTransform = this.designerItem.RenderTransform as RotateTransform;
            }
            SvgCfgContentControl scElem = this.designerItem as SvgCfgContentControl;
            if (scElem != null)
                scElem.MoveDragStarted();

        }

        /// <summary>
        /// Handles the DragDelta event of the MoveThumb control.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Event arguments</param>
        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (this.designerItem != null)
            {
                Point dragDelta = new Point(e.HorizontalChange, e.VerticalChange);

                if (this.rotateTransform != null)
                {
                    // Turns the mouse change by the item's rotation. At 90 degrees, a change of
                    // (10, 0) becomes (0, 10).
                    dragDelta = this.rotateTransform.Transform(dragDelta);
                }
                Canvas.SetLeft(this.designerItem, Canvas.GetLeft(this.designerItem) + dragDelta.X);
                Canvas.SetTop(this.designerItem, Canvas.GetTop(this.designerItem) + dragDelta.Y);

                // The adorner is created on the first real movement, so a click without moving
                // adds none. The canvas is kept so the same layer can be found on completion.
                if (this.adorner == null)
                {
                    this.canvas = VisualTreeHelper.GetParent(this.designerItem) as Canvas;
                    if (this.canvas != null)
                    {
                        AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this.canvas);
                        if (adornerLayer != null)
                        {
                            this.adorner = new MoveAdorner(this.designerItem);
                            adornerLayer.Add(this.adorner);
                        }
                    }
                }
                // The thumb moves its own item first; MoveDragDelta then moves the other selected
                // items by the same delta.
                SvgCfgContentControl scElem = this.designerItem as SvgCfgContentControl;
                if (scElem != null)
                    scElem.MoveDragDelta(dragDelta, this.designerItem);
            }
            // Marked handled even when there is no target item.
            e.Handled = true;
        }

        /// <summary>
        /// Handles the DragCompleted event of the MoveThumb control.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Event arguments</param>
        private void MoveThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (this.adorner != null)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this.canvas);
                if (adornerLayer != null)
                {
                    adornerLayer.Remove(this.adorner);
                }
                this.adorner = null;
            }
            SvgCfgContentControl scElem = this.designerItem as SvgCfgContentControl;
            if (scElem != null)
            {
                // The bounding boxes are written back and snapped before the canvas refresh, so
                // DoUpdate sees the final positions.
                scElem.MoveDragCompleted(this.designerItem);

                VisuDataCanvas designer = this.designerItem.Parent as VisuDataCanvas;
                if (designer != null)
                    designer.DoUpdate();
            }
        }

        /// <summary>
        /// Only drag when user clicked on the thumb (the DragHandle)
        /// </summary>
        /// <param name="e"></param>
#pragma warning disable 1591, 0672
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Forwards the button to the item, so pressing on the thumb behaves like pressing on
            // the item itself.
            SvgCfgContentControl scElem = this.DataContext as SvgCfgContentControl;
            if (scElem != null)
                scElem.OnCCMouseLeftButtonDown(e);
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
            SvgCfgContentControl scElem = this.DataContext as SvgCfgContentControl;
            if (scElem != null)
                scElem.OnCCMouseLeftButtonUp(e);
            base.OnMouseLeftButtonUp(e);
        }
#pragma warning restore 1591, 0672

        /// <summary>
        /// Determines what should happen when the mouse moves when over an selected element in a selection
        /// </summary>
        /// <param name="e"></param>
#pragma warning disable 1591, 0672
        protected override void OnMouseMove(MouseEventArgs e)
        {
            SvgCfgContentControl scElem = this.DataContext as SvgCfgContentControl;
            if (scElem != null)
                scElem.OnCCMouseMove(e);
            base.OnMouseMove(e);
        }
#pragma warning restore 1591, 0672

        /// <summary>
        /// Only drag when user clicked on the thumb (the DragHandle)
        /// </summary>
        /// <param name="e"></param>
#pragma warning disable 1591, 0672
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            SvgCfgContentControl scElem = this.DataContext as SvgCfgContentControl;
            if (scElem != null)
                scElem.OnCCMouseRightButtonDown(e);
            base.OnMouseRightButtonUp(e);
        }
#pragma warning restore 1591, 0672

        /// <summary>
        /// Determines if a selection is made or a element is dragged
        /// </summary>
        /// <param name="e"></param>
#pragma warning disable 1591, 0672
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            SvgCfgContentControl scElem = this.DataContext as SvgCfgContentControl;
            if (scElem != null)
                scElem.OnCCMouseRightButtonUp(e);
            base.OnMouseRightButtonUp(e);
        }
#pragma warning restore 1591, 0672

        #endregion

        //------------------------------------------------------------------
        // Private Attribute
        //------------------------------------------------------------------
        #region Private Attribute

        private RotateTransform rotateTransform;

        private ContentControl designerItem;

        private Adorner adorner;

        private Canvas canvas;

        #endregion
    }
}
