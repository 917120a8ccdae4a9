/*
 * Extends DefaultCollectionVC to paint drop-position markers during drag and drop and, when
 * ShowDetails is on, a gray dashed box behind child collections. MeasureEdges and
 * AdjustBeforeDrawing add the 10 px margin that box needs. Draw works only in the pre-draw pass on
 * a TreeViewVisuPMHierarchie: it paints the box first, then the one marker selected by that
 * control's DrawPlaceHolder.Typ, and then hands on to base.Draw. The margin and box apply only to
 * non-root collections that have a ParentNode.
 */
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Common;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ObsaNor
{
    public class CustomCollectionVC : DefaultCollectionVC
    {
        /// <summary>
        /// Off by default and changed through ShowDetails. MeasureEdges, AdjustBeforeDrawing and
        /// Draw all read it, so the 10 px margin has to stay the same in all three.
        /// </summary>
        protected bool m_bShowDetails = false;

        public CustomCollectionVC()
            : base()
        {
        }

        /// <summary>
        /// Paints a 2 px black bar along NodeOver's top edge, with a filled triangle at each end,
        /// to mark an insert-before position. The bar starts left of the node by its image width
        /// plus 8 so it also spans the icon. For example, bounds left 40 and an image 16 wide give
        /// left = 40 - 24 = 16.
        /// </summary>
        private void DrawLeafTopPlaceholders(Graphics g, TreeControl tc, Node NodeOver)
        {
            int nOffset = NodeOver.Image.Size.Width + (1 * 8);

            int left    = NodeOver.Bounds.Left - nOffset;
            // The right end stops 4 px inside the control's width, so the right triangle, whose
            // tip points 4 px back to the left, stays within the control.
            int space   = tc.Width - 4;

            // Left triangle: a vertical edge at x = left running from Top-5 to Top+4, with its tip
            // at left+4 covering Top-1 to Top, so the tip lines up with the 2 px bar.
            Point[] pts1 = new Point[5]
            {
                  new Point(left, NodeOver.Bounds.Top - 4),
                  new Point(left, NodeOver.Bounds.Top + 4),
                  new Point(left + 4, NodeOver.Bounds.Y),
                  new Point(left + 4, NodeOver.Bounds.Top-1),
                  new Point(left, NodeOver.Bounds.Top - 5)
            };
            // Mirror image of pts1 at the right end, with the tip pointing left.
            Point[] pts2 = new Point[5]
             {
                  new Point(space, NodeOver.Bounds.Top - 4),
                  new Point(space, NodeOver.Bounds.Top + 4),
                  new Point(space-4, NodeOver.Bounds.Y),
                  new Point(space-4, NodeOver.Bounds.Top-1),
                  new Point(space, NodeOver.Bounds.Top - 5)
             };
            g.FillPolygon(Brushes.Black, pts1);
            g.FillPolygon(Brushes.Black, pts2);
            g.DrawLine(new Pen(Color.Black, 2), new Point(left, NodeOver.Bounds.Top), new Point(space, NodeOver.Bounds.Top));
        }

        /// <summary>
        /// Same marker as DrawLeafTopPlaceholders, but drawn along NodeOver's bottom edge to mark
        /// an insert-after position.
        /// </summary>
        private void DrawLeafBottomPlaceholders(Graphics g, TreeControl tc, Node NodeOver, Node ParentDragDrop)
        {
            int nOffset = NodeOver.Image.Size.Width + (1 * 8);
            int left = 0;
            // When a ParentDragDrop is given, the bar's left end is measured from that node's
            // indent instead of NodeOver's. For example, parent left 20 with a 16 px image gives
            // left = 20 - 24 = -4.
            if (ParentDragDrop == null)
            {
                left = NodeOver.Bounds.Left - nOffset;
            }
            else
            {
                left = ParentDragDrop.Bounds.Left - (ParentDragDrop.Image.Size.Width + (1 * 8));
            }

            int space = tc.Width - 4;
            Point[] pts1 = new Point[5]
            {
                  new Point(left, NodeOver.Bounds.Bottom - 4),
                  new Point(left, NodeOver.Bounds.Bottom + 4),
                  new Point(left + 4, NodeOver.Bounds.Bottom),
                  new Point(left + 4, NodeOver.Bounds.Bottom-1),
                  new Point(left, NodeOver.Bounds.Bottom - 5)
            };
            Point[] pts2 = new Point[5]
             {
                  new Point(space, NodeOver.Bounds.Bottom - 4),
                  new Point(space, NodeOver.Bounds.Bottom + 4),
                  new Point(space-4, NodeOver.Bounds.Bottom),
                  new Point(space-4, NodeOver.Bounds.Bottom-1),
                  new Point(space, NodeOver.Bounds.Bottom - 5)
             };
            g.FillPolygon(Brushes.Black, pts1);
            g.FillPolygon(Brushes.Black, pts2);
            g.DrawLine(new Pen(Color.Black, 2), new Point(left, NodeOver.Bounds.Bottom), new Point(space, NodeOver.Bounds.Bottom));
        }

        /// <summary>
        /// Same geometry as DrawLeafTopPlaceholders; Draw calls it for the folder-top case.
        /// </summary>
        private void DrawFolderTopPlaceholders(Graphics g, TreeControl tc, Node NodeOver)
        {
            int nOffset = NodeOver.Image.Size.Width + (1 * 8);
            int left = NodeOver.Bounds.Left - nOffset;
            int space = tc.Width - 4;
            Point[] pts1 = new Point[5]
             {
                  new Point(left, NodeOver.Bounds.Top - 4),
                  new Point(left, NodeOver.Bounds.Top + 4),
                  new Point(left + 4, NodeOver.Bounds.Y),
                  new Point(left + 4, NodeOver.Bounds.Top-1),
                  new Point(left, NodeOver.Bounds.Top - 5)
             };
            Point[] pts2 = new Point[5]
             {
                  new Point(space, NodeOver.Bounds.Top - 4),
                  new Point(space, NodeOver.Bounds.Top + 4),
                  new Point(space-4, NodeOver.Bounds.Y),
                  new Point(space-4, NodeOver.Bounds.Top-1),
                  new Point(space, NodeOver.Bounds.Top - 5)
             };
            g.FillPolygon(Brushes.Black, pts1);
            g.FillPolygon(Brushes.Black, pts2);
            g.DrawLine(new Pen(Color.Black, 2), new Point(left, NodeOver.Bounds.Top), new Point(space, NodeOver.Bounds.Top));
        }

        /// <summary>
        /// Draws one small triangle just right of NodeOver, centred vertically, to mark a drop into
        /// the node. For example, with Y 100 and height 20 the centre is 110: the tip sits at x =
        /// Right+2 from 109 to 110, and the base at x = Right+6 runs from 105 to 114.
        /// </summary>
        private void DrawAddToFolderPlaceholder(Graphics g, TreeControl tc, Node NodeOver)
        {
            int left = NodeOver.Bounds.Right + 6;
            Point[] pts1 = new Point[5]
            {
                  new Point(left, NodeOver.Bounds.Y + NodeOver.Bounds.Height/2 + 4),
                  new Point(left, NodeOver.Bounds.Y + NodeOver.Bounds.Height/2 + 4),
                  new Point(left-4, NodeOver.Bounds.Y + NodeOver.Bounds.Height/2),
                  new Point(left-4, NodeOver.Bounds.Y + NodeOver.Bounds.Height/2-1),
                  new Point(left, NodeOver.Bounds.Y + NodeOver.Bounds.Height/2 - 5)
            };
            g.FillPolygon(Brushes.Black, pts1);
        }

        /// <summary>
        /// Adds 10 px on every side of a non-root collection that has a ParentNode, but only while
        /// details are shown, to make room for the dashed box Draw paints. The root collection
        /// (tc.Nodes) keeps the base edges, and so does every collection when details are off.
        /// </summary>
        public override Edges MeasureEdges(TreeControl tc, NodeCollection nc, Graphics g)
        {
            Edges ncEdges = base.MeasureEdges(tc, nc, g);

            // Root node?
            if (nc != tc.Nodes)
            {
                Node pNode = nc.ParentNode;

                if (pNode != null)
                {
                    if (m_bShowDetails == true)
                    {
                        ncEdges.Left += 10;
                        ncEdges.Right += 10;
                        ncEdges.Top += 10;
                        ncEdges.Bottom += 10;
                    }
                }
            }

            return ncEdges;
        }

        /// <summary>
        /// For a non-root collection with a parent and details shown, shifts the area 10 px right
        /// and narrows it by 10, so the right edge stays where it was. Other non-root collections
        /// are left unchanged, and only the root collection goes through base.AdjustBeforeDrawing.
        /// </summary>
        public override void AdjustBeforeDrawing(TreeControl tc, NodeCollection nc, ref Rectangle ncBounds)
        {
            // Root node?
            if (nc != tc.Nodes)
            {
                Node pNode = nc.ParentNode;

                if (pNode != null)
                {
                    if (m_bShowDetails == true)
                    {
                        ncBounds.X += 10;
                        ncBounds.Width -= 10;
                    }
                }
            }
            else
                base.AdjustBeforeDrawing(tc, nc, ref ncBounds);
        }

        /// <summary>
        /// Does the extra painting only when preDraw is set and the control is a
        /// TreeViewVisuPMHierarchie, whose DrawPlaceHolder holds the marker state. base.Draw always
        /// runs afterwards with the same arguments.
        /// </summary>
        public override void Draw(TreeControl tc, NodeCollection nc, Graphics g, Rectangle clipRectangle, bool preDraw)
        {
            TreeViewVisuPMHierarchie tcNode = tc as TreeViewVisuPMHierarchie;
            if (preDraw && tcNode != null)
            {
                // Root node?
                if (nc != tc.Nodes)
                {
                    Node pNode = nc.ParentNode;

                    if (pNode != null)
                    {
                        if (m_bShowDetails == true)
                        {
                            // The box is 5 px shorter than the collection's bounds, which leaves a
                            // gap below it.
                            Rectangle r = new Rectangle(nc.Bounds.Left,
                                          nc.Bounds.Top,
                                          nc.Bounds.Width,
                                          nc.Bounds.Height - 5);
                            using (Pen dashPen = new Pen(Color.Gray, 1))
                            {
                                dashPen.DashStyle = DashStyle.Dash;
                                g.FillRectangle(Brushes.WhiteSmoke, r);
                                g.DrawRectangle(dashPen, r);
                            }
                        }
                    }
                }

                // At most one marker is drawn per call, and DrawNothing matches no branch.
                // Leaf-bottom is the only case that passes ParentDragDrop.
                if (tcNode.DrawPlaceHolder.Typ == CDrawPlaceHolder.DrawTyp.DrawLeafTopPlaceholders)
                    DrawLeafTopPlaceholders(g, tc, tcNode.DrawPlaceHolder.NodeOver);
                else
                if (tcNode.DrawPlaceHolder.Typ == CDrawPlaceHolder.DrawTyp.DrawLeafBottomPlaceholders)
                    DrawLeafBottomPlaceholders(g, tc, tcNode.DrawPlaceHolder.NodeOver, tcNode.DrawPlaceHolder.ParentDragDrop);
                else
                if (tcNode.DrawPlaceHolder.Typ == CDrawPlaceHolder.DrawTyp.DrawFolderTopPlaceholders)
                    DrawFolderTopPlaceholders(g, tc, tcNode.DrawPlaceHolder.NodeOver);
                else
                if (tcNode.DrawPlaceHolder.Typ == CDrawPlaceHolder.DrawTyp.DrawAddToFolderPlaceholder)
                    DrawAddToFolderPlaceholder(g, tc, tcNode.DrawPlaceHolder.NodeOver);
            }

            base.Draw(tc, nc, g, clipRectangle, preDraw);
        }

        /// <summary>
        /// The setter only stores the flag. The new margin and box appear the next time the tree
        /// measures and draws.
        /// </summary>
        public bool ShowDetails
        {
            get
            {
                return m_bShowDetails;
            }
            set
            {
                m_bShowDetails = value;
            }
        }
    }
}
