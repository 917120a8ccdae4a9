/*
 * A ListView that lets the user drag its selected rows to reorder them inside their group and,
 * with Ctrl held, duplicate a graphic row. OnItemDrag records the selected rows and their one
 * shared group tag in m_listSelectedViewItem and m_strDraggedGroups, then starts a drag that
 * carries a DataDragVisuGrid. OnDragEnter and OnDragOver choose Copy, Move or None from the data
 * format, the Ctrl key and the target row's group. OnDragDrop reads the chosen effect and
 * DragVersion to make a copy through FormVisuGrid.CreateCopyGrafik, renumber sort tags, or move
 * the items. The drop handlers depend on the state that OnItemDrag leaves in the two protected
 * fields, and a drop onto a row raises Reordered whenever rows were recorded.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using System.Collections;

using PluginAnlageVisualization;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;

namespace ObsaNor
{
	/// <summary>
	/// Drag and drop is handled here only through the overrides, and the control starts a drag only
	/// when VisuDataRef is set as described below.
	/// </summary>
	public class ListViewWithReordering : ListView
	{
		/// <summary>
		/// Reordered is raised by RaiseListReordered with this control as sender; handlers get no
		/// details of what moved.
		/// </summary>
		public delegate void ReorderEventHandler(object sender);
        public event ReorderEventHandler Reordered;

        /// <summary>
        /// V1 moves the row objects inside Items or their group; V2 writes new values into the sort
        /// column and calls Sort().
        /// </summary>
        public UseDragVersion DragVersion = UseDragVersion.V1;
        /// <summary>
        /// Holding an ISvgVisuData puts its configuration and data sheet GUIDs into the drag data,
        /// and the string "DASH" gives empty IDs. Any other value, including null, means OnItemDrag
        /// starts no drag.
        /// </summary>
        public object VisuDataRef = null;
        /// <summary>
        /// After a successful copy this holds one key, the new graphic's ID as int, with a null
        /// value. The control itself never clears it.
        /// </summary>
        public Hashtable TabIDsUpdateDP = null;
        public enum UseDragVersion { V1=0, V2 };

        /// <summary>
        /// Rows selected when the drag began, in SelectedItems order. The drop code reads their
        /// Tags and sort cells and moves or copies them, so the list is rebuilt at the start of
        /// every drag.
        /// </summary>
        protected List<ListViewItem> m_listSelectedViewItem = new List<ListViewItem>();
        /// <summary>
        /// Tag text of the group every dragged row belongs to, "" for ungrouped rows. It stays null
        /// when no drag was started, so OnDragOver finds no matching row and sets None.
        /// </summary>
        protected string m_strDraggedGroups = null;

        /// <summary>
        /// Raises Reordered only when at least one handler is attached.
        /// </summary>
        protected void RaiseListReordered()
		{
			if (this.Reordered != null)
				this.Reordered(this);
        }
        /// <summary>
        /// The sort column is the last subitem, and only when its Tag holds a boxed int; otherwise
        /// null. For a row with three subitems that is SubItems[2]. The V2 code casts this Tag
        /// straight to int.
        /// </summary>
        protected ListViewItem.ListViewSubItem GetSortColumn(ListViewItem item)
        {
            int iPos = item.SubItems.Count - 1;
            if ((item.SubItems[iPos].Tag != null) && (item.SubItems[iPos].Tag is int))
                return item.SubItems[iPos];
            return null;
        }
        /// <summary>
        /// KeyState bit 8 is the Ctrl key. Mono's drag loop under X11 leaves KeyState at 0: Ctrl is then read from ModifierKeys.
        /// </summary>
        protected static bool IsCtrl(DragEventArgs drgevent)
        {
            // KeyState 9 is the left button (1) plus Ctrl (8), which gives true. ModifierKeys is
            // read only when KeyState is exactly 0.
            return ((drgevent.KeyState & 8) == 8) || ((drgevent.KeyState == 0) && ((ModifierKeys & Keys.Control) == Keys.Control));
        }
        /// <summary>
        /// Copy of the row with subitems of its own: Mono's Clone leaves the subitems with the original row, so the
        /// copy's cells are not shown, and drops their tags.
        /// </summary>
        protected static ListViewItem CloneItem(ListViewItem item)
        {
            // Each subitem is rebuilt from its text, colours, font and Tag, with no owner, and the
            // image index is kept. The group is not set here, so callers that need it assign it
            // themselves.
            ListViewItem lviCopy = new ListViewItem(item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => new ListViewItem.ListViewSubItem(null, s.Text, s.ForeColor, s.BackColor, s.Font) { Tag = s.Tag }).ToArray(), item.ImageIndex);
            lviCopy.UseItemStyleForSubItems = item.UseItemStyleForSubItems;
            lviCopy.Tag = item.Tag;
            return lviCopy;
        }
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            // Any state left from the previous drag is reset before the new selection is recorded.
            m_strDraggedGroups = null;
            m_listSelectedViewItem.Clear();

            if (VisuDataRef as ISvgVisuData != null)
            {
                FormVisuGrid.DataDragVisuGrid ddvg = new FormVisuGrid.DataDragVisuGrid();
                ddvg.KonfigID = (VisuDataRef as ISvgVisuData).KonfigurationsGuid;
                ddvg.DatenblattID = (VisuDataRef as ISvgVisuData).DatenBlattGuid;

                Dictionary<string, Object> dictGroups = new Dictionary<string, Object>();
                foreach (ListViewItem lvItem in SelectedItems)
                {
                    m_listSelectedViewItem.Add(lvItem);
                    // Ungrouped rows count under the key "", so ungrouped and grouped rows are
                    // kept apart.
                    string strGroupTag = (lvItem.Group == null) ? "" : lvItem.Group.Tag.ToString();
                    if (!dictGroups.ContainsKey(strGroupTag))
                        dictGroups.Add(strGroupTag, null);

                    // Only rows whose Tag is an ItemDpVisuGrid add a copy of their data to the
                    // payload. Every selected row is still recorded above.
                    if (lvItem.Tag as ItemDpVisuGrid != null)
                        ddvg.ListDP.Add(new ItemDpVisuGrid(lvItem.Tag as ItemDpVisuGrid));
                }

                // A drag starts only when all selected rows share one group. Rows from groups "A"
                // and "" give a count of 2, and an empty selection gives 0, so no drag starts and
                // m_strDraggedGroups stays null.
                if (dictGroups.Count == 1)
                {
                    m_strDraggedGroups = dictGroups.First().Key;
                    // DoDragDrop returns only when the drag ends, so OnDragOver and OnDragDrop run
                    // while this call is still active.
                    DoDragDrop(ddvg, DragDropEffects.Copy | DragDropEffects.Move);
                }
            }
            else
            {
                // Same recording and single group rule as above, with empty configuration and data
                // sheet IDs.
                if (((VisuDataRef as String) != null) && ((VisuDataRef as String) == "DASH"))
                {
                    FormVisuGrid.DataDragVisuGrid ddvg = new FormVisuGrid.DataDragVisuGrid();
                    ddvg.KonfigID = "";
                    ddvg.DatenblattID = "";

                    Dictionary<string, Object> dictGroups = new Dictionary<string, Object>();
                    foreach (ListViewItem lvItem in SelectedItems)
                    {
                        m_listSelectedViewItem.Add(lvItem);
                        string strGroupTag = (lvItem.Group == null) ? "" : lvItem.Group.Tag.ToString();
                        if (!dictGroups.ContainsKey(strGroupTag))
                            dictGroups.Add(strGroupTag, null);

                        if (lvItem.Tag as ItemDpVisuGrid != null)
                            ddvg.ListDP.Add(new ItemDpVisuGrid(lvItem.Tag as ItemDpVisuGrid));
                    }

                    if (dictGroups.Count == 1)
                    {
                        m_strDraggedGroups = dictGroups.First().Key;
                        DoDragDrop(ddvg, DragDropEffects.Copy | DragDropEffects.Move);
                    }
                }
            }
        }
        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);
            // While Globals.OnlineBetrieb is set, every drag that enters is refused.
            if (!Globals.OnlineBetrieb)
            {
                // The effect is set only when one of the offered formats is the nested type name
                // of DataDragVisuGrid. For any other data it stays as the base call left it.
                for (int i = 0, iCount = drgevent.Data.GetFormats().Length; i <= iCount - 1; i++)
                {
                    if (drgevent.Data.GetFormats()[i].Equals("ObsaNor.FormVisuGrid+DataDragVisuGrid"))
                    {
                        if (IsCtrl(drgevent))
                            drgevent.Effect = DragDropEffects.Copy;
                        else
                            drgevent.Effect = DragDropEffects.Move;
                    }
                }
            }
            else
                drgevent.Effect = DragDropEffects.None;
        }
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);
            // Drag coordinates are in screen space and must be converted before GetItemAt.
            Point cp = PointToClient(new Point(drgevent.X, drgevent.Y));
            ListViewItem dragToItem = GetItemAt(cp.X, cp.Y);
            if (dragToItem != null)
            {
                string strGroupTag = (dragToItem.Group != null) ? dragToItem.Group.Tag.ToString() : "";
                // Rows may only be dropped onto a row of their own group; a row of another group,
                // or empty space below the rows, gives None.
                if (m_strDraggedGroups == strGroupTag)
                {
                    // With zero or several recorded rows no copy is offered: Ctrl gives None and a
                    // plain drag gives Move.
                    if ((m_listSelectedViewItem.Count < 1) || (m_listSelectedViewItem.Count > 1))
                    {
                        if (IsCtrl(drgevent))
                            drgevent.Effect = DragDropEffects.None;
                        else
                            drgevent.Effect = DragDropEffects.Move;
                    }
                    else
                    {
                        // For a single row, a graphic is detected by comparing the top eight bits
                        // of its 32-bit ID with IDKenner.Grafik.
                        bool bSrcIsSvgGrafik = false;
                        if (m_listSelectedViewItem[0].Tag as ItemDpVisuGrid != null)
                            bSrcIsSvgGrafik = ((m_listSelectedViewItem[0].Tag as ItemDpVisuGrid).ID >> 24 == (uint)IDKenner.Grafik);
                        // Over an ungrouped target, Ctrl gives Copy only for a graphic row and
                        // refuses anything else.
                        if (dragToItem.Group == null)
                        {
                            if (IsCtrl(drgevent))
                                drgevent.Effect = bSrcIsSvgGrafik ? DragDropEffects.Copy : DragDropEffects.None;
                            else
                                drgevent.Effect = DragDropEffects.Move;
                        }
                        else
                        {
                            // siehe  FormVisuGrid.PrepareTabPageDPs()
                            if (m_strDraggedGroups == "$VEC_Groups_Grafik")
                            {
                                // In this group Ctrl gives Copy for a graphic row; without Ctrl,
                                // or for other rows, it gives Move.
                                if (bSrcIsSvgGrafik && IsCtrl(drgevent))
                                    drgevent.Effect = DragDropEffects.Copy;
                                else
                                    drgevent.Effect = DragDropEffects.Move;
                            }
                            else
                            {
                                // In every other group a graphic row cannot be copied: Ctrl gives
                                // None.
                                if (bSrcIsSvgGrafik && IsCtrl(drgevent))
                                    drgevent.Effect = DragDropEffects.None;
                                else
                                    drgevent.Effect = DragDropEffects.Move;
                            }
                        }
                    }
                }
                else
                    drgevent.Effect = DragDropEffects.None;

            }
            else
                drgevent.Effect = DragDropEffects.None;
        }
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);

            // Screen to client conversion again; the drop row must be the one OnDragOver judged.
            Point cp = PointToClient(new Point(drgevent.X, drgevent.Y));
            ListViewItem dragToItem = GetItemAt(cp.X, cp.Y);
            if (dragToItem == null) // drop unten drunter !!! kann nicht sortiert werden
                return;

            // Without recorded rows nothing is changed and Reordered is not raised.
            if (m_listSelectedViewItem.Count > 0)
            {
                SuspendLayout();

                // A drop onto one of the dragged rows changes no order, but layout is resumed and
                // Reordered is raised below.
                bool bIsInSelectedItems = m_listSelectedViewItem.Contains(dragToItem);

                if (!bIsInSelectedItems)
                {
                    // Only the V1 move path fills this list.
                    List<ListViewItem> listCloneViewItem = new List<ListViewItem>();

                    if (DragVersion == UseDragVersion.V2)
                    {
                        // V2 copies only within this group; a Copy effect in any other group falls
                        // through to the renumbering branch.
                        if ((drgevent.Effect == DragDropEffects.Copy) && (m_strDraggedGroups == "$VEC_Groups_Grafik"))
                        {
                            // type kann nur einer bei dieser Verarbeitung selektiert sein
                            try
                            {
                                // OnDragOver offers Copy only for one recorded row, so the first
                                // entry is the source.
                                ItemDpVisuGrid idpv = m_listSelectedViewItem[0].Tag as ItemDpVisuGrid;
                                Anlage curAnlage = Daten.CurrentProjekt;
                                // A null result is turned into an exception, so it shows the same
                                // message as any other failure in this block, such as a source row
                                // whose Tag is not an ItemDpVisuGrid.
                                uint? uiNewIDGrafik = FormVisuGrid.CreateCopyGrafik(curAnlage, idpv.ID);
                                if (uiNewIDGrafik != null)
                                {
                                    CSaGPItemVisuObjektGrafik item = (CSaGPItemVisuObjektGrafik)curAnlage.VISUAL_ENUM.GetItemGrafik((uint)uiNewIDGrafik);

                                    ListViewItem lviCopy = CloneItem(m_listSelectedViewItem[0]);
                                    // Mono's Clone does not copy the group: it is kept here
                                    lviCopy.Group = m_listSelectedViewItem[0].Group;
                                    // The copy's Tag refers to the new graphic's ID and name
                                    // instead of the source's.
                                    lviCopy.Tag = new ItemDpVisuGrid(-1, item.ID, item.Name, "");

                                    ListViewItem.ListViewSubItem lvsiDropPos = GetSortColumn(dragToItem);
                                    // The copy takes the target's sort value. If the target has no
                                    // int sort cell, it gets FormVisuGrafik.EndIndexBereichGrafik.
                                    int iMaxSort = (lvsiDropPos != null) ? ((int)lvsiDropPos.Tag) : FormVisuGrafik.EndIndexBereichGrafik;
                                    ListViewItem.ListViewSubItem lvsiNew = GetSortColumn(lviCopy);
                                    lvsiNew.Tag = iMaxSort;

                                    // Add appends the copy at the end; its place comes from the
                                    // tags once Sort() runs.
                                    Items.Add(lviCopy);

                                    // $VEC_Groups_Grafik: SortTag 100000...199999
                                    foreach (ListViewItem lvItem in Items)
                                    {
                                        string lstrGroupTag = (lvItem.Group != null) ? lvItem.Group.Tag.ToString() : "";
                                        if (m_strDraggedGroups == lstrGroupTag)
                                        {
                                            ListViewItem.ListViewSubItem lvsiSort = GetSortColumn(lvItem);
                                            int iID = (int)lvsiSort.Tag;
                                            // Rows of this group at or above the copy's value move
                                            // up by one, and the copy keeps its value. With the
                                            // target at 100005 and the next row at 100006, those
                                            // become 100006 and 100007 and the copy keeps 100005,
                                            // in front of the target.
                                            if (iID >= iMaxSort)
                                            {
                                                if (lvItem == lviCopy)
                                                    continue;
                                                lvsiSort.Tag = iID + 1;
                                            }
                                        }
                                    }
                                    // Sort() is called once, after every tag has been changed.
                                    Sort();
                                    TabIDsUpdateDP = new Hashtable() { { (int)item.ID, null } };
                                }
                                else
                                    throw new System.Exception();
                            }
                            catch (System.Exception)
                            {
                                System.Windows.Forms.MessageBox.Show("OnDragDrop(): V2-CreateCopyGrafik fails ???", LangUtils.Translate("GrafPro.FullTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        else
                        {   // Sortieren aller Items der Gruppenarten im richtigen Bereich
                            // Only the two named groups have a start number. For any other group
                            // iStartSortID stays -1 and V2 changes nothing.
                            int iStartSortID = -1;
                            if (m_strDraggedGroups == "$VEC_Groups_Grafik")
                                iStartSortID = FormVisuGrafik.StartIndexBereichGrafik;
                            else
                            if (m_strDraggedGroups == "$VEC_Groups_AnlagenGrafik")
                                iStartSortID = FormVisuGrafik.StartIndexBereichAnlageGrafik;

                            if (iStartSortID >= 0)
                            {
                                // The group's rows are numbered in their current Items order,
                                // skipping the dragged rows until the target is reached. There the
                                // dragged rows get the next numbers and the target follows. For A,
                                // B, C, D with start S, dropping D on B gives A=S, D=S+1, B=S+2,
                                // C=S+3.
                                foreach (ListViewItem lvItem in Items)
                                {
                                    string lstrGroupTag = (lvItem.Group != null) ? lvItem.Group.Tag.ToString() : "";
                                    if (m_strDraggedGroups == lstrGroupTag)
                                    {
                                        if (!m_listSelectedViewItem.Contains(lvItem))
                                        {
                                            if (lvItem != dragToItem)
                                            {
                                                ListViewItem.ListViewSubItem lvsiSort = GetSortColumn(lvItem);
                                                // Rows without an int sort cell are skipped and use
                                                // up no number.
                                                if (lvsiSort != null)
                                                {
                                                    lvsiSort.Tag = iStartSortID;
                                                    iStartSortID++;
                                                }
                                            }
                                            else
                                            {
                                                ListViewItem.ListViewSubItem lvsiSort = null;
                                                foreach (ListViewItem lvSelItem in m_listSelectedViewItem)
                                                {
                                                    lvsiSort = GetSortColumn(lvSelItem);
                                                    if (lvsiSort != null)
                                                    {
                                                        lvsiSort.Tag = iStartSortID;
                                                        iStartSortID++;
                                                    }
                                                }
                                                lvsiSort = GetSortColumn(dragToItem);
                                                if (lvsiSort != null)
                                                {
                                                    lvsiSort.Tag = iStartSortID;
                                                    iStartSortID++;
                                                }
                                            }
                                        }
                                    }
                                }
                                // Sort() is called only after the whole group has been renumbered.
                                Sort();
                            }
                        }
                    }
                    else
                    {
                        // V1 copies in any group that OnDragOver let reach Copy, not only the
                        // graphic group.
                        if (drgevent.Effect == DragDropEffects.Copy)
                        {
                            // type kann nur einer bei dieser Verarbeitung selektiert sein
                            try
                            {
                                ItemDpVisuGrid idpv = m_listSelectedViewItem[0].Tag as ItemDpVisuGrid;
                                Anlage curAnlage = Daten.CurrentProjekt;
                                uint? uiNewIDGrafik = FormVisuGrid.CreateCopyGrafik(curAnlage, idpv.ID);
                                if (uiNewIDGrafik != null)
                                {
                                    CSaGPItemVisuObjektGrafik item = (CSaGPItemVisuObjektGrafik)curAnlage.VISUAL_ENUM.GetItemGrafik((uint)uiNewIDGrafik);

                                    ListViewItem lviCopy = CloneItem(m_listSelectedViewItem[0]);
                                    lviCopy.Tag = new ItemDpVisuGrid(-1, item.ID, item.Name, "");

                                    // The copy goes in front of the target at the target's
                                    // position in Items.
                                    int iPos = Items.IndexOf(dragToItem);
                                    Items.Insert(iPos, lviCopy);
                                    TabIDsUpdateDP = new Hashtable() { { (int)item.ID, null } };
                                }
                                else
                                    throw new System.Exception();
                            }
                            catch (System.Exception)
                            {
                                System.Windows.Forms.MessageBox.Show("OnDragDrop(): V1-CreateCopyGrafik fails ???", LangUtils.Translate("GrafPro.FullTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        else
                        {
                            // Each dragged row is removed from its group and from Items before it
                            // is inserted again.
                            foreach (ListViewItem lvItem in m_listSelectedViewItem)
                            {
                                // Mono's Clone leaves the subitems with the removed item, so their cells are not shown: the item itself is moved
                                listCloneViewItem.Add(lvItem);
                                if (lvItem.Group != null)
                                    lvItem.Group.Items.Remove(lvItem);
                                Items.Remove(lvItem);
                            }

                            ListViewGroup groupTo = dragToItem.Group;
                            if (groupTo != null)
                            {
                                // The drop position is the target's index inside its group. The
                                // items are inserted one after another from there, so they keep
                                // their selection order in front of the target.
                                int iPos = groupTo.Items.IndexOf(dragToItem);
                                // The target's index is taken after the removals. For group A, B,
                                // C, D with D dropped on B, the group is A, B, C, iPos is 1, and
                                // the result is A, D, B, C.
                                int iDropPosNext = iPos;
                                foreach (ListViewItem lvItem in listCloneViewItem)
                                {
                                    // The item is added to the list first, then placed in the
                                    // group at the drop position.
                                    Items.Add(lvItem);

                                    groupTo.Items.Insert(iDropPosNext, lvItem);
                                    iDropPosNext++;
                                }
                            }
                            else
                            {
                                // Ungrouped targets use the same scheme on the Items index. The
                                // dragged rows have already been removed, so the index has no gaps
                                // from them.
                                int iPos = Items.IndexOf(dragToItem);
                                int iDropPosNext = iPos;
                                foreach (ListViewItem lvItem in listCloneViewItem)
                                {
                                    // Ungrouped targets use the Items index. The items are
                                    // inserted in order in front of the target.
                                    Items.Insert(iDropPosNext, lvItem);
                                    iDropPosNext++;
                                }
                            }
                        }
                    }
                }
                // Layout is resumed on every path that suspended it, including failed copies and
                // drops onto a dragged row.
                ResumeLayout();
                // Raised after every drop onto a row with recorded rows, even when nothing moved
                // or the copy failed.
                RaiseListReordered();
            }
        }
	}
}
