/*
 * Holds which drop marker the tree should paint during a drag and the nodes that marker is placed
 * from. Clear resets all three fields, so nothing is drawn.
 */
namespace ObsaNor
{
    public class CDrawPlaceHolder
    {
        public enum DrawTyp
        {
            DrawNothing = 0,
            DrawLeafTopPlaceholders = 1,
            DrawLeafBottomPlaceholders = 2,
            DrawFolderTopPlaceholders = 3,
            DrawAddToFolderPlaceholder = 4
        }

        public DrawTyp Typ = DrawTyp.DrawNothing;
        public Crownwood.DotNetMagic.Controls.Node
               NodeOver = null;
        /// <summary>
        /// Only the leaf-bottom marker reads this field.
        /// </summary>
        public Crownwood.DotNetMagic.Controls.Node
               ParentDragDrop = null;

        public CDrawPlaceHolder()
        {
            Clear();
        }

        public void Clear()
        {
            Typ = DrawTyp.DrawNothing;
            NodeOver = null;
            ParentDragDrop = null;
        }
    };
}
