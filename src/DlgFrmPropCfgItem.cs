/*
 * Edits the configuration XML of one SVG config element through a property grid. On load, the
 * attributes typDP, canEdit, id, formatList and formatUse are read from ConfigData and become grid
 * rows: a data point link row, a separator and, if both format attributes exist, a format row.
 * Double-clicking the link cell opens a data point selector and writes id and kommentar back.
 * Finishing an edit in the format cell writes formatUse and runs that format's list instruction.
 * Changes go straight into the passed element as they happen and enable OK and Apply; OK and
 * Cancel only set DialogResult and close.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Linq;

using IXRIRIO;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.Datentypen;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.MSGrid;

using SaPluginInterface;
using SL_SvgObjectLib;

namespace ObsaNor
{
    public partial class DlgFrmPropCfgItem : Form
    {
        /// <summary>
        /// Supplies FbCfg, which gives the data point info and the parameter and signal lists used
        /// to fill the link choices; Load dereferences it without a null check, so it must be set.
        /// </summary>
        private Anlage m_oAnlage = null;
        /// <summary>
        /// Element whose ConfigData is read on load and changed in place by the grid handlers;
        /// callers get the same instance back through CfgElementXml or ElemXML.
        /// </summary>
        private SvgCfgElementXml m_elemXM = null;

        /// <summary>
        /// Both fields are stored before InitializeComponent, so they are ready before the Load
        /// handler that the designer code registers can run. elemXM may be null or have no
        /// ConfigData; Load then adds no rows.
        /// </summary>
        public DlgFrmPropCfgItem(
            SvgCfgElementXml elemXM,
            Anlage oAnlage)
        {
            m_oAnlage = oAnlage;
            m_elemXM = elemXM;
            InitializeComponent();
        }

        /// <summary>
        /// Returns the instance passed to the constructor, which already holds any edits made in
        /// the dialog.
        /// </summary>
        public SvgCfgElementXml CfgElementXml { get { return m_elemXM; } }

        /// <summary>
        /// Builds all grid rows from the element's ConfigData, then fits the columns and, if the
        /// stored link was not found among the choices, shows an error afterwards.
        /// </summary>
        private void DlgFrmPropCfgItem_Load(object sender, EventArgs e)
        {
            // Used only to turn the stored id into a BACnet object, so the current link can be
            // shown in the same text form as the combo items.
            DpInfo oDpInfo = m_oAnlage.FbCfg.CreateDpInfo() as DpInfo;

            // Paired with ResumeLayout(false) at the end, so layout is held back while columns and
            // rows are added.
            SuspendLayout();

            // Stays empty unless the stored link is missing from the choices; the message is shown
            // only after the grid is built.
            string sLostDPText = "";

            // Einstellungen des "cmsGrid" (CMSGrid)
            {
                // The designer's colours are overridden here at run time with the shared grid
                // palette, and rows are shown in the read-only colour.
                cmsGrid1.BackColor = MsGridUtils.GRID_COLOR_Background;
                cmsGrid1.rowBackColor =
                    cmsGrid1.alternateRowBackColor =
                        MsGridUtils.CELL_COLOR_ReadOnly;
                cmsGrid1.Text = LangUtils.Translate("m_ctrl_EA_Bezeichnung");
            }

            // Single value column; its width of 230 is only a start, since minWidth is raised to
            // 350 and widths are optimized after the rows exist.
            IXRIRIO.MSGrid.CGridColumnHeader colHeaderWert =
                new IXRIRIO.MSGrid.CGridColumnHeader
                {
                    text = LangUtils.Translate("m_ctrl_EA_Wert"),
                    width = 230
                };
            cmsGrid1.columnHeaders.Add(colHeaderWert);

            // Starts from an empty row list, so the rows depend only on the current ConfigData.
            cmsGrid1.rows.Clear();

            // Without an element or ConfigData the grid keeps just its header.
            if (m_elemXM != null
                && m_elemXM.ConfigData != null)
            {
                XElement elemCFG = m_elemXM.ConfigData;

                // No rows at all are built without typDP, including the format row, which sits
                // inside this block.
                XAttribute xaTypDP = elemCFG.Attribute(SvgXDocument.IXRIRIO_XNAME("typDP"));
                if (xaTypDP != null)
                {
                    // Datenpunkt-Auswahl nur aktiv wenn "canEdit == 1"
                    XAttribute xaCanEdit = elemCFG.Attribute(SvgXDocument.IXRIRIO_XNAME("canEdit"));
                    // A missing canEdit attribute counts as false, so the signal list is offered
                    // instead of the parameter list.
                    bool canEdit = xaCanEdit != null && GpConvert.ToBool(xaCanEdit.Value);

                    //--------------------------------------------
                    //  AuswahlList (Datenpunkt-Verknüpfung)
                    //--------------------------------------------
                    {
                        // Row whose label is the translated link caption; its one cell holds the
                        // choice list built below.
                        IXRIRIO.MSGrid.CGridRow gridRow = new IXRIRIO.MSGrid.CGridRow(
                            LangUtils.Translate("GrafPro.VisuEdit_Verknuepfung"));

                        // The "---" entry with a null tag is always at index 0; it is the fallback
                        // selection, and choosing it in the selector clears id and kommentar.
                        List<IXRIRIO.MSGrid.CComboBoxItem> lstCBItems =
                            new List<IXRIRIO.MSGrid.CComboBoxItem>() {
                                new IXRIRIO.MSGrid.CComboBoxItem(
                                    "---",
                                    0,
                                    null),
                            };

                        // Stored link id; when absent, the current selection stays "---".
                        XAttribute xaDPId = elemCFG.Attribute(SvgXDocument.IXRIRIO_XNAME("id"));

                        //############################
                        // Suche nach Meta-Data-Text
                        //############################

                        string sSelDP;
                        {
                            // Example: an id that parses to 42 and resolves to an object named
                            // Pump gives "Pump [0x0000002A]", the same format the combo items use,
                            // so the match below can compare display texts.
                            uint dpId = (xaDPId != null) ? GpConvert.ToUInt(xaDPId.Value) : 0;
                            IBACnet_Object oBacObj = (xaDPId != null) ? oDpInfo.Value(dpId) : null;
                            sSelDP = (oBacObj != null) ?
                                $"{oBacObj.Object_Name} [0x{dpId:X8}]" :
                                "---";
                        }

                        {
                            // canEdit chooses the source: parameters when true, signals when
                            // false.
                            if (canEdit) // Datenpunkt-Verknüpfung ist änderbar?
                            {
                                List<CSaGPItemParameter> lstParameter =
                                    m_oAnlage.FbCfg.PARA.GetListAllPara();

                                // Only ANALOG_VALUE and BINARY_VALUE add entries; any other typDP
                                // leaves just "---".
                                switch (xaTypDP.Value)
                                {
                                    case "ANALOG_VALUE":
                                        foreach (var item in lstParameter)
                                        {
                                            // Only analog value parameters are offered for an
                                            // analog link.
                                            if (item.Object_Type == BACnet_Object_Type.OBJECT_ANALOG_VALUE)
                                                lstCBItems.Add(new IXRIRIO.MSGrid.CComboBoxItem(
                                                    $"{item.Object_Name} [0x{item.Object_Identifier:X8}]",
                                                    0,
                                                    item));
                                        }
                                        break;

                                    case "BINARY_VALUE":
                                        foreach (var item in lstParameter)
                                        {
                                            // Only binary value parameters are offered for a
                                            // binary link.
                                            if (item.Object_Type == BACnet_Object_Type.OBJECT_BINARY_VALUE)
                                                lstCBItems.Add(new IXRIRIO.MSGrid.CComboBoxItem(
                                                    $"{item.Object_Name} [0x{item.Object_Identifier:X8}]",
                                                    0,
                                                    item));
                                        }
                                        break;
                                }
                            }
                            else // Datenpunkt-Verknüpfung nicht änderbar: Signale anzeigen
                            {
                                List<CSaGPItemDatenpunkt> lstSignale =
                                    m_oAnlage.FbCfg.SIG.GetListAllSig();

                                // Same filtering on signals, except that binary links also accept
                                // the BINARY_VALUE_PROP type.
                                switch (xaTypDP.Value)
                                {
                                    case "ANALOG_VALUE":
                                        foreach (var item in lstSignale)
                                        {
                                            if (item.Object_Type == BACnet_Object_Type.OBJECT_ANALOG_VALUE)
                                                lstCBItems.Add(new IXRIRIO.MSGrid.CComboBoxItem(
                                                    $"{item.Object_Name} [0x{item.Object_Identifier:X8}]",
                                                    0,
                                                    item));
                                        }
                                        break;

                                    case "BINARY_VALUE":
                                        foreach (var item in lstSignale)
                                        {
                                            // Both binary object types are offered; other types
                                            // are skipped.
                                            switch (item.Object_Type)
                                            {
                                                case BACnet_Object_Type.OBJECT_BINARY_VALUE:
                                                case BACnet_Object_Type.OBJECT_BINARY_VALUE_PROP:
                                                    lstCBItems.Add(new IXRIRIO.MSGrid.CComboBoxItem(
                                                        $"{item.Object_Name} [0x{item.Object_Identifier:X8}]",
                                                        0,
                                                        item));
                                                    break;
                                            }
                                        }
                                        break;
                                }
                            }
                        }

                        //##################################################
                        // ComboBox: Datenpunkt gefunden oder nicht gefunden?
                        //##################################################

                        bool bFoundDP = false;
                        // Finds the current link by exact display text, so a renamed object or a
                        // changed identifier counts as not found.
                        foreach (IXRIRIO.MSGrid.CComboBoxItem item in lstCBItems)
                        {
                            if (item != null && item.text == sSelDP)
                            {
                                bFoundDP = true;
                                break;
                            }
                        }

                        // Example: with no id attribute, sSelDP is "---", which matches entry 0,
                        // so no message appears; a stored id missing from the list shows the
                        // message and falls back to entry 0.
                        if (!bFoundDP) // Datenpunkt nicht gefunden
                        {
                            sLostDPText = LangUtils.TranslateMsgBoxText("GrafPro.MsgBoxLostVisuDP");

                            // Es wird aktuell der erste "Namen" angezeigt, wenn nichts gefunden wird
                            IXRIRIO.MSGrid.CComboBoxItem comBoxItem = lstCBItems[0];
                            // The cell then shows "---", since entry 0 is always the placeholder.
                            sSelDP = comBoxItem.text;
                        }

                        // Einstellungen der "Datenpunkt-Verknüpfung"
                        CGridAuswahlCtrlCell oGridVerknuepfungCtrlCell =
                            new CGridAuswahlCtrlCell(sSelDP, lstCBItems)
                            {
                                tag = "GrafPro.VisuEdit_Verknuepfung",
                                backColor = MsGridUtils.ROW_COLOR_Background,
                                readOnly = false,
                            };
                        // The cell's tag is what cmsGrid_DoubleClick checks to recognise the link
                        // cell.
                        gridRow.cells.Add(oGridVerknuepfungCtrlCell);
                        // The link row is always the first row when typDP exists.
                        cmsGrid1.rows.Add(gridRow);
                    }

                    // Trennzeile
                    {
                        // Empty, non-selectable row that only separates the link row from the
                        // format row.
                        IXRIRIO.MSGrid.CGridRow zusaetzlicheInfosRow = new IXRIRIO.MSGrid.CGridRow("");
                        IXRIRIO.MSGrid.CGridTextCell textCell =
                            new IXRIRIO.MSGrid.CGridTextCell
                            {
                                selectable = false,
                            };
                        zusaetzlicheInfosRow.selectable = false;
                        zusaetzlicheInfosRow.cells.Add(textCell);
                        cmsGrid1.rows.Add(zusaetzlicheInfosRow);
                    }

                    #region GridItem: Formatlist
                    {
                        // "XAttribute" (Format-LIST)
                        //--------------------------------------------
                        //  AuswahlList (Format)
                        //--------------------------------------------

                        XAttribute xaFormatList = elemCFG.Attribute(SvgXDocument.IXRIRIO_XNAME("formatList"));
                        // The format row needs both the list and the current choice; if either is
                        // missing it is left out.
                        XAttribute xaFormatUse = elemCFG.Attribute(SvgXDocument.IXRIRIO_XNAME("formatUse"));
                        if (xaFormatList != null
                            && xaFormatUse != null)
                        {
                            // Parsed from attribute text; the list object is handed to the cell so
                            // endCellEdit can look up the chosen name again.
                            IxririoCfgFormatList oFormatList = new IxririoCfgFormatList(xaFormatList.Value);
                            IxririoCfgFormatListItem oFormatUse = new IxririoCfgFormatListItem(xaFormatUse.Value);

                            IXRIRIO.MSGrid.CGridRow row =
                                new IXRIRIO.MSGrid.CGridRow(LangUtils.Translate("GrafPro.VisuEdit_Format"));

                            // Shows the name of the current format and offers every name in the
                            // list; the tag routes edits to the format case in endCellEdit.
                            CGridFormatAuswahlComboBoxCell oGridFormatListCtrlCell =
                                new CGridFormatAuswahlComboBoxCell(
                                    oFormatUse.Name,
                                    oFormatList.EnumFormatNamen(),
                                    oFormatList)
                                {
                                    tag = "GrafPro.VisuEdit_Format",
                                    backColor = MsGridUtils.ROW_COLOR_Background,
                                    listComboBox = true,
                                };
                            row.cells.Add(oGridFormatListCtrlCell);
                            // Added after the separator, so it is the third row.
                            cmsGrid1.rows.Add(row);
                        }
                    }
                    #endregion GridItem: Formatlist
                }
            }

            // Needs at least one column; the value column added above always provides it.
            cmsGrid1.columnHeaders[0].minWidth = 350;
            // Widths are fitted to content, then a dummy column in the grid colour and stretching
            // of the last column fill the rest of the width.
            cmsGrid1.optimizeColumnWidths();
            cmsGrid1.addDummyColumn(cmsGrid1.BackColor);
            cmsGrid1.extendLastColumn();

            // Shown after the rows exist, so the dialog's grid is already filled when the error
            // appears.
            if (sLostDPText.Length > 0)
            {
                MessageBoxSa.ShowError(sLostDPText, IXRIRIO.E33_Utils.GrafPro.LangUtils.Translate("GrafPro.FullTitle"));
            }

            ResumeLayout(false);
        }

        private void cmsGrid_cellValueChanged(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Triggered when an update to a gird cell has been finished...
        /// </summary>
        /// <param name="sender">Obviously, the sender..</param>
        /// <param name="e">Some callback values...</param>
        private void cmsGrid_endCellEdit(
            object sender, System.ComponentModel.CancelEventArgs e)
        {
            // An edit already cancelled elsewhere is not written to the XML.
            if (e.Cancel)//--is the callback not done proper? Consider to leave completely...
            {
                return;//---> exit the callback early, as we're not done/not processed, yet...
            }

            // Any exception while writing back cancels the edit instead of leaving the handler.
            try
            {
                // The sender is the edited cell, not the grid.
                IXRIRIO.MSGrid.CGridCell oGridCell = sender as IXRIRIO.MSGrid.CGridCell;//--get the grif cell sending us the callback....
                if (oGridCell != null)
                {
                    if (oGridCell.tag != null)//---tag for the grip cell set?
                    {
                        // Read only after a tagged cell is found; only cells that Load built from
                        // a non-null element carry these tags.
                        XElement xeElemCfg = m_elemXM.ConfigData;

                        // Only the format cell is handled here; the link cell is changed by
                        // double-click.
                        switch (oGridCell.tag.ToString())//--->is the grids tag a formatlist?
                        {
                            case "GrafPro.VisuEdit_Format":
                                {
                                    if (oGridCell as CGridFormatAuswahlComboBoxCell != null)
                                    {
                                        // The cell value is a display name; FindName maps it back
                                        // to the list item, and an unknown name leaves the XML
                                        // untouched.
                                        string sFormatUse = ((CGridFormatAuswahlComboBoxCell)oGridCell).Value;
                                        IxririoCfgFormatListItem oFormatUse =
                                            ((CGridFormatAuswahlComboBoxCell)oGridCell).FormatList.FindName(sFormatUse);

                                        if (oFormatUse != null)
                                        {
                                            bool bValueUpdate = false;
                                            XAttribute xaFormatUse =
                                                xeElemCfg.Attribute(SvgXDocument.IXRIRIO_XNAME("formatUse"));

                                            if (xaFormatUse != null)
                                            {
                                                // Writing only on a real change keeps the list
                                                // instruction and the button enabling from running
                                                // when the same format is chosen again.
                                                bValueUpdate = xaFormatUse.Value != oFormatUse.Value;
                                                if (bValueUpdate)//----has the format changed to a new value?
                                                {
                                                    xaFormatUse.Value = oFormatUse.Value;//---update the value within our config part...
                                                }
                                            }
                                            else
                                            {
                                                // A missing formatUse attribute is created, which
                                                // always counts as a change.
                                                xeElemCfg.Add(new XAttribute(
                                                        SvgXDocument.IXRIRIO_XNAME("formatUse"),
                                                        oFormatUse.Value));
                                                bValueUpdate = true;
                                            }

                                            if (bValueUpdate)//----> any update yet done...
                                            {
                                                // Applies the chosen format's list instruction to
                                                // the element after formatUse is stored.
                                                IxririoCfgFormatListItem.DoListInstruction(
                                                        oFormatUse.ListInstruction, m_elemXM, null);
                                                // OK and Apply start disabled and are enabled only
                                                // after an actual change.
                                                m_ctrlOKButton.Enabled = true;
                                                m_ctrlApplyButton.Enabled = true;
                                            }
                                        }
                                    }
                                    break;//----callback on grid handled...end case, continue further work...
                                }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Marks the edit as failed for the grid.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Opens the data point selector for the link cell and writes the chosen point's id and
        /// description into ConfigData.
        /// </summary>
        void cmsGrid_DoubleClick(object sender, EventArgs e)
        {
            IXRIRIO.MSGrid.CMSGrid oMsGrid = sender as IXRIRIO.MSGrid.CMSGrid;//---> cast the sender to cms's grid...
            if (oMsGrid != null)
            {
                // The focused cell is used, not the mouse position; with no focused cell nothing
                // happens.
                IXRIRIO.MSGrid.CGridCell oGridCell = MsGridUtils.FindFocusedCell(oMsGrid);//--> get the grid cell mouse pointer points to...
                if (oGridCell == null)
                {
                    return;//---exit if the was generated within a wrong place...
                }
                XElement xeElemCfg = m_elemXM.ConfigData;
                // Both the cell type and the tag must match, so the format cell and the separator
                // are ignored.
                if ((oGridCell as CGridAuswahlCtrlCell != null)
                    && ((string)oGridCell.tag == "GrafPro.VisuEdit_Verknuepfung"))
                {
                    // ComboBox "ListItems"
                    List<IXRIRIO.MSGrid.CComboBoxItem> oCboxListItems =
                        ((CGridAuswahlCtrlCell)oGridCell).ListItem;
                    // ComboBox (Text)
                    string sValue =
                        ((CGridTextCell)(CGridAuswahlCtrlCell)oGridCell).Value;
                    // Selector ids are given in order from 0, so each id equals the index of its
                    // combo entry as long as no entry is null, which holds for the list built in
                    // Load; the lookup after the dialog relies on this.
                    UInt32 nComboItenId = 0;

                    SA_GProManageDpLib.ItemDpSelectorList itemDpSelectorList =
                        new SA_GProManageDpLib.ItemDpSelectorList();
                    for (int i = 0; i < oCboxListItems.Count; i++)
                    {
                        IXRIRIO.MSGrid.CComboBoxItem oCboxItem = oCboxListItems[i];
                        if (null != oCboxItem)
                        {
                            // Each entry passes an empty display name; only the combo text is
                            // used.
                            string displayName = "";
                            itemDpSelectorList.AddItem(
                                nComboItenId++,
                                oCboxItem.text,
                                displayName);
                        }
                    }
                    // The placeholder is handed to the selector as an empty start value, not as
                    // the text "---".
                    if (sValue == "---")
                    {
                        sValue = "";
                    }

                    // Auswahl DP's (Verknüpfung)
                    SA_GProManageDpLib.DlgDpSelector dlgDpSelector =
                        new SA_GProManageDpLib.DlgDpSelector(
                            LangUtils.Translate("GrafPro.VisuEdit_Text_AuswahlDP"),
                            itemDpSelectorList,
                            SA_GProManageDpLib.SelectionMode.Single_Selection,
                            SA_GProManageDpLib.SearchListMode.Link_over_Point,
                            SA_GProManageDpLib.SearchListCaseSensitive.Ignore_Case,
                            false,
                            sValue,
                            null);

                    // Nothing changes unless the selector reports success and returns a selected
                    // item.
                    if (true == dlgDpSelector.ShowDialog())
                    {
                        if ((null != dlgDpSelector) && (null != dlgDpSelector.SelItem))
                        {
                            // Example: picking the third entry returns id 2, which indexes
                            // oCboxListItems[2].
                            IXRIRIO.MSGrid.CComboBoxItem oCboxItem =
                                oCboxListItems[(int)dlgDpSelector.SelItem.Id];
                            ((CGridTextCell)(CGridAuswahlCtrlCell)oGridCell).Value = oCboxItem.text;

                            // Current id and kommentar attributes; either may be missing.
                            XAttribute xaId = xeElemCfg.Attribute(SvgXDocument.IXRIRIO_XNAME("id"));
                            XAttribute xaKommentar = xeElemCfg.Attribute(
                                SvgXDocument.IXRIRIO_XNAME("kommentar"));
                            // Entries built from parameters or signals carry their item as tag;
                            // the "---" entry has a null tag and takes the else branch.
                            IInfoDP oInfoDP = oCboxItem.tag as IInfoDP;
                            if (null != oInfoDP)
                            {
                                if (null != xaId)
                                    xaId.Value = oInfoDP.Object_Identifier.ToHex();
                                else
                                    xeElemCfg.Add(new XAttribute(
                                        SvgXDocument.IXRIRIO_XNAME("id"),
                                        oInfoDP.Object_Identifier.ToHex()));

                                if (null != xaKommentar)
                                    xaKommentar.Value = oInfoDP.Object_Description;
                                else
                                    xeElemCfg.Add(new XAttribute(
                                        SvgXDocument.IXRIRIO_XNAME("kommentar"),
                                        oInfoDP.Object_Description));
                            }
                            else
                            {
                                // Choosing "---" empties existing attributes but creates none that
                                // are missing.
                                if (xaId != null)
                                {
                                    xaId.Value = "";
                                }
                                if (xaKommentar != null)
                                {
                                    xaKommentar.Value = "";
                                }
                            }

                            // Enabled on every confirmed pick, even if the same point is chosen
                            // again.
                            m_ctrlOKButton.Enabled = true;
                            m_ctrlApplyButton.Enabled = true;
                        }
                    }
                }
            }
        }

        void cmsGrid_KeyPress(object sender, KeyPressEventArgs e)
        {
        } 


        /// <summary>
        /// Same instance as CfgElementXml.
        /// </summary>
        public SvgCfgElementXml ElemXML
        {
            get { return m_elemXM; }
        }

        /// <summary>
        /// Closes with OK; the edits are already in the element, so the caller only has to read it.
        /// </summary>
        private void m_ctrlOKButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Closes with Cancel; the designer sets CausesValidation false on this button, so
        /// validation does not hold it back.
        /// </summary>
        private void m_ctrlCancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void m_ctrlApplyButton_Click(object sender, EventArgs e)
        {

        }

        private void btnHelp_Click(object sender, EventArgs e)
        {

        }
    }
}
