// Stand-in for the third-party tree control library (TreeControl, Node, collections, docking namespace):
// the work (drawing, selection, expand/collapse, tooltips, drag and drop) is done by a WinForms TreeView hosted inside.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Common;

namespace Crownwood.DotNetMagic.Common
{
    public class Edges
    {
        public int Left, Top, Right, Bottom;
    }
}

namespace Crownwood.DotNetMagic.Docking
{
    /// <summary>
    /// An empty class in this stub, so nothing docks or is managed through it; the library's
    /// DockingManager manages docking windows for a form.
    /// </summary>
    public class DockingManager { }
}

namespace Crownwood.DotNetMagic.Controls
{
    public enum DrawStyle { Normal, None }
    public enum GroupBorderStyle { FixedSingle3D, FixedDouble }
    public enum GroupColoring { Full, Gradient }
    public enum LineBoxVisibility { Partial, GroupsOnly }
    public enum SelectMode { OneOnly, NodeWidth }
    public enum TreeBorderStyle { FixedSingle, FixedSingle3D }
    public enum VerticalGranularity { Pixel, ExactFit }

    public delegate void LabelEditEventHandler(TreeControl tc, TreeControl.LabelEditEventArgs e);
    /// <summary>Raised while something is dragged over (or dropped on) the tree; <paramref name="node"/> is the node under the mouse, or null.</summary>
    public delegate void NodeDragDropEventHandler(TreeControl tc, Node node, DragEventArgs e);
    public delegate void StartDragEventHandler(TreeControl tc, StartDragEventArgs e);

    public class StartDragEventArgs : EventArgs
    {
        public StartDragEventArgs(object obj) { Object = obj; }
        /// <summary>The object to drag (the node the user started to drag).</summary>
        public object Object { get; set; }
    }

    /// <summary>Per-collection drawing hooks; the default draws nothing beyond the hosted tree view.</summary>
    public class DefaultCollectionVC
    {
        public virtual Edges MeasureEdges(TreeControl tc, NodeCollection nc, Graphics g) { return new Edges(); }
        public virtual void AdjustBeforeDrawing(TreeControl tc, NodeCollection nc, ref Rectangle ncBounds) { }
        public virtual void Draw(TreeControl tc, NodeCollection nc, Graphics g, Rectangle clipRectangle, bool preDraw) { }
    }

    public class Node
    {
        internal readonly TreeNode TN;
        private NodeCollection _nodes;
        private Image _image;

        public Node() { TN = new TreeNode { Tag = this }; }
        public Node(string text) : this() { TN.Text = text; }

        public string Text { get { return TN.Text; } set { TN.Text = value; } }
        public object Tag { get; set; }
        public string Tooltip { get { return TN.ToolTipText; } set { TN.ToolTipText = value; } }
        public Image Image
        {
            get { return _image; }
            set { _image = value; TreeControl tc = Owner; if (tc != null) tc.ApplyImages(this, false); }
        }
        public NodeCollection Nodes { get { return _nodes ?? (_nodes = new NodeCollection(this)); } }
        public Node Parent { get { return TN.Parent == null ? null : (Node)TN.Parent.Tag; } }
        /// <summary>Bounds of the node's label in the client coordinates of its TreeControl.</summary>
        public Rectangle Bounds
        {
            get
            {
                Rectangle r = TN.Bounds;
                TreeControl tc = Owner;
                if (tc != null && !r.IsEmpty)
                    r.Offset(tc.TreeOffset());
                return r;
            }
        }
        public bool IsExpanded { get { return TN.IsExpanded; } }
        public bool Expanded
        {
            get { return TN.IsExpanded; }
            set { if (value) TN.Expand(); else TN.Collapse(); }
        }

        internal TreeControl Owner { get { return (TN.TreeView as TreeHost)?.Owner; } }

        public void Expand() { TN.Expand(); }
        public void ExpandAll() { TN.ExpandAll(); }
        public void Remove() { TN.Remove(); }
        public void Select() { TreeControl tc = Owner; if (tc != null) tc.SelectedNode = this; }
        public void BeginEdit() { TreeControl tc = Owner; if (tc != null) tc.BeginEdit(this); }
    }

    public class NodeCollection : IEnumerable<Node>
    {
        private readonly Node _parent;
        private readonly TreeControl _tc;

        internal NodeCollection(Node parent) { _parent = parent; }
        internal NodeCollection(TreeControl tc) { _tc = tc; }

        private TreeNodeCollection Inner { get { return _parent != null ? _parent.TN.Nodes : _tc.Tree.Nodes; } }

        public Node ParentNode { get { return _parent; } }
        public int Count { get { return Inner.Count; } }
        public Node this[int index] { get { return (Node)Inner[index].Tag; } }

        public int Add(Node node)
        {
            int index = Inner.Add(node.TN);
            Attached(node);
            return index;
        }

        public void Insert(int index, Node node)
        {
            Inner.Insert(index, node.TN);
            Attached(node);
        }

        public void Clear()
        {
            Inner.Clear();
            if (_tc != null)
                _tc.ResetImages();
        }

        public Node GetFirstNode() { return Count > 0 ? this[0] : null; }

        /// <summary>Area covered by the shown nodes of this collection (and of their expanded children).</summary>
        public Rectangle Bounds
        {
            get
            {
                Rectangle r = Rectangle.Empty;
                foreach (Node n in this)
                {
                    foreach (Rectangle b in new[] { n.Bounds, n.IsExpanded ? n.Nodes.Bounds : Rectangle.Empty })
                        if (!b.IsEmpty)
                            r = r.IsEmpty ? b : Rectangle.Union(r, b);
                }
                return r;
            }
        }

        private static void Attached(Node node)
        {
            TreeControl tc = node.Owner;
            if (tc != null)
                tc.ApplyImages(node, true);
        }

        public IEnumerator<Node> GetEnumerator()
        {
            foreach (TreeNode tn in Inner)
                yield return (Node)tn.Tag;
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    internal sealed class TreeHost : TreeView
    {
        internal TreeControl Owner;

        /// <summary>Hides the node tooltip shown, as the mouse leaving the tree does.</summary>
        internal void HideNodeToolTip() { OnMouseLeave(EventArgs.Empty); }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == 0x000F && Owner != null) // WM_PAINT: let the collection painter draw over the nodes
            {
                using (Graphics g = CreateGraphics())
                    Owner.DrawCollections(g, ClientRectangle);
            }
        }
    }

    internal sealed class LabelBox : TextBox
    {
        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Enter || keyData == Keys.Escape || base.IsInputKey(keyData);
        }
    }

    public class TreeControl : UserControl
    {
        public class LabelEditEventArgs : EventArgs
        {
            public LabelEditEventArgs(Node node, string label) { Node = node; Label = label; }
            public Node Node { get; }
            /// <summary>The edited text; null when the edit was cancelled.</summary>
            public string Label { get; }
            public bool Cancel { get; set; }
        }

        internal readonly TreeHost Tree;
        private readonly NodeCollection _nodes;
        private readonly ImageList _images = new ImageList { ImageSize = new Size(16, 16), ColorDepth = ColorDepth.Depth32Bit };
        private readonly Dictionary<Image, int> _imageIndex = new Dictionary<Image, int>();
        private readonly Timer _editTimer = new Timer();
        private TreeBorderStyle _borderStyle = TreeBorderStyle.FixedSingle3D;
        private LabelBox _edit;
        private Node _editNode;
        private Node _clickEditNode;
        private Node _selectedAtLastUp;

        public event LabelEditEventHandler BeforeLabelEdit;
        public event LabelEditEventHandler AfterLabelEdit;
        /// <summary>Raised after every label edit, whether committed or cancelled.</summary>
        public event LabelEditEventHandler SA_EndLabelEdit;
        public event StartDragEventHandler NodeDrag;
        public event NodeDragDropEventHandler NodeDragOver;
        public event NodeDragDropEventHandler NodeDragDrop;

        public TreeControl()
        {
            Tree = new TreeHost { Owner = this, Dock = DockStyle.Fill, HideSelection = false, ShowNodeToolTips = true, ImageList = _images, BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D };
            _nodes = new NodeCollection(this);
            ResetImages();

            Tree.MouseDown += (s, e) =>
            {
                Node n = NodeAtTree(e.Location);
                _clickEditNode = (e.Button == MouseButtons.Left && e.Clicks == 1 && n != null && n == _selectedAtLastUp && n == SelectedNode) ? n : null;
            };
            Tree.MouseUp += (s, e) =>
            {
                if (AutoEdit && _clickEditNode != null && NodeAtTree(e.Location) == _clickEditNode)
                    _editTimer.Start();
                _selectedAtLastUp = SelectedNode;
                OnMouseUp(ToOuter(e));
            };
            Tree.MouseMove += (s, e) => OnMouseMove(ToOuter(e));
            Tree.MouseDoubleClick += (s, e) => { _editTimer.Stop(); _clickEditNode = null; OnMouseDoubleClick(ToOuter(e)); };
            Tree.KeyUp += (s, e) => OnKeyUp(e);

            _editTimer.Interval = SystemInformation.DoubleClickTime;
            _editTimer.Tick += (s, e) =>
            {
                _editTimer.Stop();
                if (_clickEditNode != null && _clickEditNode == SelectedNode)
                    BeginEdit(_clickEditNode);
                _clickEditNode = null;
            };

            Tree.ItemDrag += (s, e) =>
            {
                Node n = (e.Item as TreeNode)?.Tag as Node;
                if (n != null && e.Button == MouseButtons.Left)
                {
                    // a node's tooltip left up would cover the rows below it in Mono's drag loop (which shows none anew): hidden first
                    Tree.HideNodeToolTip();
                    NodeDrag?.Invoke(this, new StartDragEventArgs(n));
                }
            };
            Tree.DragEnter += (s, e) => { e.Effect = DragDropEffects.None; RaiseNodeDrag(NodeDragOver, e); };
            Tree.DragOver += (s, e) => { e.Effect = DragDropEffects.None; RaiseNodeDrag(NodeDragOver, e); };
            Tree.DragDrop += (s, e) => RaiseNodeDrag(NodeDragDrop, e);
            Tree.DragLeave += (s, e) => { OnDragLeave(e); Tree.Invalidate(); };

            Controls.Add(Tree);
        }

        #region Designer properties
        public new TreeBorderStyle BorderStyle
        {
            get { return _borderStyle; }
            set
            {
                _borderStyle = value;
                Tree.BorderStyle = value == TreeBorderStyle.FixedSingle ? System.Windows.Forms.BorderStyle.FixedSingle : System.Windows.Forms.BorderStyle.Fixed3D;
            }
        }
        /// <summary>
        /// These designer settings, from here down to VerticalGranularity, are only stored in this
        /// stub, and no code here reads them. Setting them therefore changes nothing about how the
        /// hosted TreeView draws or behaves. The library's TreeControl, by contrast, uses such
        /// settings to style and lay out its nodes and groups.
        /// </summary>
        public DrawStyle CheckDrawStyle { get; set; }
        public bool EnableMouseWheel { get; set; }
        public bool ExpandOnDragHover { get; set; }
        public GroupBorderStyle GroupBorderStyle { get; set; }
        public GroupColoring GroupColoring { get; set; }
        public bool GroupExpandOnDragHover { get; set; }
        public Color GroupForeColor { get; set; }
        public FontStyle GroupHotFontStyle { get; set; }
        public bool GroupHotTrack { get; set; }
        public FontStyle GroupSelectedFontStyle { get; set; }
        public Color GroupSelectedForeColor { get; set; }
        public TextRenderingHint GroupTextRenderingHint { get; set; }
        public LineBoxVisibility LineVisibility { get; set; }
        public SelectMode SelectMode { get; set; }
        public bool SelectSameLevel { get; set; }
        public VerticalGranularity VerticalGranularity { get; set; }
        /// <summary>When set, a second slow click on the selected node starts editing its label.</summary>
        public bool AutoEdit { get; set; } = true;
        public DefaultCollectionVC CollectionVC { get; set; } = new DefaultCollectionVC();
        #endregion

        public override bool AllowDrop
        {
            get { return base.AllowDrop; }
            set { base.AllowDrop = value; Tree.AllowDrop = value; }
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            Tree.BackColor = BackColor;
        }

        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            base.OnInvalidated(e);
            Tree.Invalidate();
        }

        public NodeCollection Nodes { get { return _nodes; } }

        public Node SelectedNode
        {
            get { return Tree.SelectedNode?.Tag as Node; }
            set { Tree.SelectedNode = value?.TN; }
        }

        /// <summary>Node at a point given in this control's client coordinates.</summary>
        public Node GetNodeAt(int x, int y)
        {
            Point o = TreeOffset();
            return NodeAtTree(new Point(x - o.X, y - o.Y));
        }

        private Node NodeAtTree(Point p) { return Tree.GetNodeAt(p)?.Tag as Node; }

        internal Point TreeOffset()
        {
            Point t = Tree.PointToScreen(Point.Empty), o = PointToScreen(Point.Empty);
            return new Point(t.X - o.X, t.Y - o.Y);
        }

        private MouseEventArgs ToOuter(MouseEventArgs e)
        {
            Point o = TreeOffset();
            return new MouseEventArgs(e.Button, e.Clicks, e.X + o.X, e.Y + o.Y, e.Delta);
        }

        private void RaiseNodeDrag(NodeDragDropEventHandler handler, DragEventArgs e)
        {
            handler?.Invoke(this, NodeAtTree(Tree.PointToClient(new Point(e.X, e.Y))), e);
        }

        #region Images
        internal void ResetImages()
        {
            _images.Images.Clear();
            _imageIndex.Clear();
            _images.Images.Add(new Bitmap(16, 16));  // index 0: nodes without an image
        }

        internal void ApplyImages(Node node, bool withChildren)
        {
            int index = 0;
            if (node.Image != null && !_imageIndex.TryGetValue(node.Image, out index))
            {
                index = _images.Images.Count;
                _images.Images.Add(node.Image);
                _imageIndex[node.Image] = index;
            }
            node.TN.ImageIndex = index;
            node.TN.SelectedImageIndex = index;
            if (withChildren)
                foreach (Node child in node.Nodes)
                    ApplyImages(child, true);
        }
        #endregion

        internal void DrawCollections(Graphics g, Rectangle clip)
        {
            if (CollectionVC != null)
            {
                Point o = TreeOffset();
                g.TranslateTransform(-o.X, -o.Y);
                clip.Offset(o);
                DrawCollection(Nodes, g, clip);
            }
        }

        private void DrawCollection(NodeCollection nc, Graphics g, Rectangle clip)
        {
            CollectionVC.Draw(this, nc, g, clip, true);
            foreach (Node n in nc)
                if (n.IsExpanded && n.Nodes.Count > 0)
                    DrawCollection(n.Nodes, g, clip);
        }

        #region Label edit
        /// <summary>Called with the edit box before it is shown; the text may be changed here.</summary>
        protected virtual void OnLabelControlCreated(TextBox textBox) { }

        internal void BeginEdit(Node node)
        {
            if (_edit != null || node.Owner != this)
                return;
            LabelEditEventArgs before = new LabelEditEventArgs(node, node.Text);
            BeforeLabelEdit?.Invoke(this, before);
            if (before.Cancel)
                return;

            SelectedNode = node;
            node.TN.EnsureVisible();
            Rectangle r = node.TN.Bounds;
            LabelBox box = new LabelBox { Text = node.Text, Font = Tree.Font, BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle };
            box.SetBounds(r.Left, r.Top, Math.Max(r.Width + 40, 120), r.Height);
            _edit = box;
            _editNode = node;
            OnLabelControlCreated(box);
            box.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
                {
                    e.SuppressKeyPress = true;
                    EndEdit(e.KeyCode == Keys.Enter);
                }
            };
            box.LostFocus += (s, e) => EndEdit(true);
            Tree.Controls.Add(box);
            box.Focus();
            box.SelectAll();
        }

        private void EndEdit(bool commit)
        {
            LabelBox box = _edit;
            Node node = _editNode;
            if (box == null)
                return;
            _edit = null;
            _editNode = null;
            string label = commit ? box.Text : null;
            Tree.Controls.Remove(box);
            if (IsHandleCreated)
                BeginInvoke((Action)box.Dispose);
            else
                box.Dispose();
            Tree.Focus();

            LabelEditEventArgs e = new LabelEditEventArgs(node, label);
            AfterLabelEdit?.Invoke(this, e);
            if (label != null && !e.Cancel)
                node.Text = label;
            SA_EndLabelEdit?.Invoke(this, e);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _editTimer.Dispose();
                _images.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
