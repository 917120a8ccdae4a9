/*
 * Provides the helpers behind a Crownwood tree control that shows a plant's visualization
 * hierarchy: saving and reloading a Hashtable as a SOAP file, searching and creating nodes,
 * building tooltips and reacting to messenger notifications. ClientMessengerNotify is the entry
 * point for outside events; it moves the call onto the UI thread if needed, then routes each hint
 * to helpers such as DoUpdateGrafikNode, FindNodeFromGUID or UpdateVisuHierarchie. Nodes are tied
 * to their data through their Tag objects (VisuTagKonfig, VisuTagBlatt, VisuTagBlattGrafik), and
 * every search walks node collections by those tags or by display text. InitializeTreeControl must
 * run before messenger events arrive, and DisposeTreeControl ends that registration.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime;
using Microsoft.Win32;
using System.Text;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Soap;

using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.Bibliothek;
using static IXRIRIO.GrafPro.Registry.Daten;


using PluginAnlageVisualization;
using Crownwood.DotNetMagic.Controls;

using SVGLibEditor;


using System.Timers;
using System.Xml.Linq;

using System.Xml.Xsl;
using System.Xml.XPath;
using System.Windows.Forms.Design;







#endregion

namespace ObsaNor
{
    /// <summary>
    /// Schnittstelle zum Verwalten von visualisierbaren Objekten einer Anlage
    /// </summary>
    public partial class TreeViewVisuPMHierarchie : TreeControl, IMessengerNotify, PluginAnlageVisualization.ITreeViewVisu
    {
        /// <summary>
        /// Both fonts are created by the constructor as bold 9-point "Sans Serif";
        /// DisposeTreeControl disposes m_fSA_RootNode.
        /// </summary>
        private Font m_fSSerif9 = null;
        private Font m_fSA_RootNode = null;
        /// <summary>
        /// Stays null until InitializeTreeControl runs and is set back to null by
        /// DisposeTreeControl, so both calls can be repeated.
        /// </summary>
        private GpMessengerClient m_MailCli = null;

        private bool m_bLabelEdit = false;

        private int m_iLastUsedNr = 0;
        /// <summary>
        /// These literals are the fallbacks; the constructor replaces them with the translated
        /// names unless a translation is blank.
        /// </summary>
        private string m_strDefaultNamePlan = "Plan";
        private string m_strDefaultNameKnoten = "Knoten";
        private string m_strDefaultNameGrafik = "Grafik";

        private CDrawPlaceHolder m_DPH = new CDrawPlaceHolder();
        private StringBuilder NewNodeMap = new StringBuilder(MAPSIZE);



        /// <summary>
        /// Writes tab to "&lt;ProjektPfad&gt;/&lt;WebVisu&gt;/LastImportProzessview.dat", which is
        /// the same file DeserializeLastImportTab reads. It returns true only if the directory is
        /// available and serialization completes; any exception gives false.
        /// </summary>
        public bool SerializeLastImportTab(Anlage oAnl, System.Collections.Hashtable tab)
        {
            try
            {
                string strPath = Path.Combine(oAnl.ProjektPfad, DriveUtil.WebVisu);

                // Nothing is written, and false is returned, when the directory helper reports
                // failure.
                if (IXRIRIO.E33_Utils.GrafPro.DriveUtil.CreateDirectoryGP(strPath))
                {
                    string strPathFileName = Path.Combine(strPath, "LastImportProzessview.dat");
                    // FileMode.Create truncates an existing file, so no bytes from an earlier,
                    // longer save remain.
                    System.IO.FileStream stream = new System.IO.FileStream(strPathFileName, System.IO.FileMode.Create);
                    SoapFormatter objSoapFormat = new SoapFormatter();
                    objSoapFormat.Serialize(stream, tab);
                    stream.Close();
                    return true;

                }

            }
            catch (Exception ex)
            {

            }
            return false;
        }
        /// <summary>
        /// tab is set to null first, so the out value is defined on every path. False comes back
        /// when the file does not exist or when reading, binding or the cast throws.
        /// </summary>
        public bool DeserializeLastImportTab(Anlage oAnl, out System.Collections.Hashtable tab)
        {
            tab = null;
            try
            {
                string strPath = Path.Combine(oAnl.ProjektPfad, DriveUtil.WebVisu);

                string strPathFileName = Path.Combine(strPath, "LastImportProzessview.dat");

                // A missing file is a normal case here: the result is false with tab still null.
                if (System.IO.File.Exists(strPathFileName))
                {
                    System.IO.FileStream stream = new System.IO.FileStream(strPathFileName, System.IO.FileMode.OpenOrCreate);
                    SoapFormatter objSoapFormat = new SoapFormatter();
                    // The binder must be set before Deserialize so that every type named in the
                    // stream is checked.
                    objSoapFormat.Binder = new LastImportTabBinder();
                    // If the root object is not a Hashtable, the cast throws and the catch returns
                    // false with tab left null.
                    tab = (System.Collections.Hashtable)objSoapFormat.Deserialize(stream);
                    stream.Close();
                    return true;

                }

            }
            catch (Exception ex)
            {

            }
            return false;
        }

        /// <summary>
        /// Limits deserialization to Hashtable, object, primitives, enums, string, decimal,
        /// DateTime, Guid and arrays of these. A name that cannot be resolved gives null from
        /// Type.GetType with throwOnError false, and that is rejected too. Example:
        /// "System.Int32[][]" is unwrapped twice to Int32, which is primitive, so the jagged array
        /// type is returned.
        /// </summary>
        private sealed class LastImportTabBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type t = Type.GetType(typeName + ", " + assemblyName, false);
                Type e = t;
                // Arrays are judged by their innermost element type, whatever their rank or
                // nesting.
                while (e != null && e.IsArray)
                    e = e.GetElementType();
                if (e != null && (e == typeof(System.Collections.Hashtable) || e == typeof(object) || e.IsPrimitive || e.IsEnum
                    || e == typeof(string) || e == typeof(decimal) || e == typeof(DateTime) || e == typeof(Guid)))
                    return t;
                // The exception stops the whole Deserialize call, which the caller turns into
                // false.
                throw new System.Runtime.Serialization.SerializationException("Typ nicht zulässig: " + typeName);
            }
        }
       

        /// <summary>
        /// Does nothing when no visualization configuration exists. Otherwise it stores the tree's
        /// current XML form in the configuration, which the VDEControlChanged handler does before
        /// the project is stored.
        /// </summary>
        protected void UpdateVisuHierarchie()
        {
            CSaGPItemVisuObjektEnum item = GetVisuKonfiguration();
            if (item != null)
            {
                // get the xml string as hierarchie
                string strXmlHierarchie = SerializeVisuHierarchie();
                item.Hierachie = strXmlHierarchie;

            }
        }


        /// <summary>
        /// Depth-first, pre-order search that returns the first node whose VisuTagKonfig name
        /// matches exactly (case-sensitive). It descends into every node's children, including
        /// nodes whose tag is of another type.
        /// </summary>
        protected Node FindNodeManagedFromText(string strSearchPattern, NodeCollection nodes)
        {
            foreach (Node nFind in nodes)
            {
                if (((nFind != null) && (nFind.Tag != null)) && (nFind.Tag is VisuTagKonfig))
                {
                    if (((VisuTagKonfig)nFind.Tag).Name == strSearchPattern)
                    {
                        return nFind;
                    }
                }
                Node node = this.FindNodeManagedFromText(strSearchPattern, nFind.Nodes);
                if (node != null)
                {
                    return node;
                }
            }
            return null;
        }
        /// <summary>
        /// Appends to the caller's list without clearing it. It descends only through NodeGroup
        /// nodes, so a NodeGrafik below any other node type is not collected.
        /// </summary>
        protected void FindAllGrafikNode(List<NodeGrafik> listGrafikNodes, NodeCollection nodes)
        {
            foreach (Node nFind in nodes)
            {
                if (nFind != null)
                {
                    if (nFind is NodeGroup)
                    {
                        FindAllGrafikNode(listGrafikNodes, nFind.Nodes);
                    }
                    else if (nFind is NodeGrafik)
                    {
                        listGrafikNodes.Add((NodeGrafik)nFind);
                    }
                }
               
            }
        }

        /// <summary>
        /// Pre-order search in which each node can match two ways: through VisuTag.Guid or through
        /// VisuTagBlatt.DatenBlattGuid. The first match found anywhere in the subtree wins.
        /// </summary>
        protected Node FindNodeFromGUID(string strGUID, NodeCollection listNode)
        {
            foreach (Node nFind in listNode)
            {
                if (((nFind != null) && (nFind.Tag != null)) && (nFind.Tag is VisuTag))
                {
                    if (((VisuTag)nFind.Tag).Guid == strGUID)
                    {
                        return nFind;
                    }
                }
                if (((nFind != null) && (nFind.Tag != null)) && (nFind.Tag is VisuTagBlatt))
                {
                    if (((VisuTagBlatt)nFind.Tag).DatenBlattGuid == strGUID)
                    {
                        return nFind;
                    }
                }
                Node node = this.FindNodeFromGUID(strGUID, nFind.Nodes);
                if (node != null)
                {
                    return node;
                }
            }
            return null;
        }
        /// <summary>
        /// Searches only the given collection, not its children, and compares the displayed Text
        /// exactly.
        /// </summary>
        protected Node FindNodeFromText(string strText, NodeCollection listNode)
        {
            foreach (Node nFind in listNode)
            {
                if (nFind.Text == strText)
                {
                    return nFind;
                }
            }
            return null;
        }
        /// <summary>
        /// Checks tnStart itself and then each ancestor up to the root. It returns false for a null
        /// start or when no VisuTagKonfig along the way has the name.
        /// </summary>
        protected bool IsParentNode(Node tnStart, string strTagName)
        {
            if (tnStart != null)
            {
                Node tnP = tnStart;
                while (true)
                {
                    if (tnP != null)
                    {
                        VisuTagKonfig tag = tnP.Tag as VisuTagKonfig;
                        if (tag != null && tag.Name == strTagName)
                            return true;
                        tnP = tnP.Parent;
                    }
                    else
                    {
                        break;
                    }

                };

            }
            return false;
        }
        /// <summary>
        /// Same upward walk as IsParentNode, but it matches VisuTagBlatt.DatenBlattGuid instead of
        /// a configuration name.
        /// </summary>
        protected bool IsParentNodeInProject(Node tnStart, string strGuid)
        {
            if (tnStart != null)
            {
                Node tnP = tnStart;
                while (true)
                {
                    if (tnP != null)
                    {
                        VisuTagBlatt tag = tnP.Tag as VisuTagBlatt;
                        if (tag != null && tag.DatenBlattGuid == strGuid)
                            return true;
                        tnP = tnP.Parent;
                    }
                    else
                    {
                        break;
                    }

                };

            }
            return false;
        }



        /// <summary>
        /// Looks for an existing node only among the direct children of tnStart, by display text;
        /// if one is found it is returned and visuKonfig is left untouched. Otherwise a new data
        /// item is created with the given Name and Text, and a NodePlan or NodeGroup is built whose
        /// VisuTagBlatt carries the plant name, configuration GUID and item GUID. tnStart must not
        /// be null.
        /// </summary>
        protected Node CreateOrFindeNode(CSaGPItemVisuObjektEnum visuKonfig, string strNameAnlage, string strName, string strText, TypeKnotenProzessModell typ, Node tnStart)
        {

            Node ret = FindNodeFromText(strName, tnStart.Nodes);
            if (ret == null)
            {
                Node insertNode = null;
                // The data item is created before the type is checked, so for a typ other than
                // Plan or Knoten an item exists even though null is returned and no node is added.
                CSaGPItemVisuObjektData newItemData = visuKonfig.CreateNewItemData("");
                newItemData.Name = strName;
                newItemData.Text = strText;
                // This GUID links the node to its data item; FindNodeFromGUID and the tooltip code
                // find the item through it.
                string strItemGuid = newItemData.DatenBlattGuid;

                if (typ == TypeKnotenProzessModell.Plan)
                {
                    insertNode = new NodePlan(strName);
                    insertNode.Tag = new VisuTagBlatt(VisuTag.tagNode.NODE_ANLAGEN__VISUAL_DATAOBJECTS_PAGE__OBJECTS_TEXT,
                        strNameAnlage, visuKonfig.KonfigurationsGuid, strItemGuid);
                    // Ab 2016-01 - Tooltip
                    UpdateNodeToolTip(insertNode, visuKonfig);// Neuer Node
                }
                else if (typ == TypeKnotenProzessModell.Knoten)
                {
                    // Knotenblatt nicht vorhanden, Neu anlegen
                    insertNode = new NodeGroup(strName);
                    insertNode.Tag = new VisuTagBlatt(VisuTag.tagNode.NODE_ANLAGEN__VISUAL_DATAOBJECTS_GROUP__OBJECTS_LIST,
                        strNameAnlage, visuKonfig.KonfigurationsGuid, strItemGuid);
                    // Ab 2016-01 - Tooltip
                    UpdateNodeToolTip(insertNode, visuKonfig);// Neuer Node
                }
                if (insertNode != null)
                    tnStart.Nodes.Add(insertNode);

                return insertNode;
            }
            else
            {
                return ret;
            }

        }

        #region Tooltip generieren für die Visu-Objekte 
        /// <summary>
        /// Recursive pre-order update that adds one to the counter for every node visited, whether
        /// or not its tooltip changed. Example: a node with two children, one of which has a child,
        /// raises the counter by 4.
        /// </summary>
        protected void UpdateNodeAndSubNodesToolTip(ref int iCountUpdate, Node node, CSaGPItemVisuObjektEnum oVisu)
        {
            UpdateNodeToolTip(node, oVisu);
            iCountUpdate++;
            if (node.Nodes.Count > 0)
            {
                foreach (Node subnode in node.Nodes)
                    UpdateNodeAndSubNodesToolTip(ref iCountUpdate, subnode, oVisu);
            }
        }

        /// <summary>
        /// Searches the whole tree from the root for the data-sheet GUID and uses the current
        /// visualization configuration; if either is missing, nothing happens.
        /// </summary>
        protected void UpdateNodeToolTip(string strGuidDatenblatt)
        {
            Node node = FindNodeFromGUID(strGuidDatenblatt, Nodes);
            if (node != null)
            {
                CSaGPItemVisuObjektEnum oVisu = GetVisuKonfiguration();
                if (oVisu != null)
                    UpdateNodeToolTip(node, oVisu);
            }
        }
        /// <summary>
        /// Update eines einzelnen Tools
        /// </summary>
        /// <param name="tn"></param>
        /// <param name="oVisu"></param>
        protected void UpdateNodeToolTip(Node tn, CSaGPItemVisuObjektEnum oVisu)
        {

            // Two sources are used. A VisuTagBlattGrafik node reads its graphic from the project
            // named in its tag (oVisu only has to be non-null). Any other VisuTagBlatt node reads
            // its data sheet from oVisu by GUID. A node without a VisuTagBlatt, or whose item is
            // not found, keeps its old tooltip.
            if (tn != null && oVisu != null)
            {
                // Sicher stellen, dass wir einen korrekten VisuTag der Struktur verwenden
                VisuTagBlatt visuTag = tn.Tag as VisuTagBlatt;
                {
                    if (visuTag != null)
                    {// NodeGrafik
                        if (visuTag is VisuTagBlattGrafik)
                        {
                            Anlage oA = Daten.GetProjekt(((VisuTagBlattGrafik)visuTag).NameAnlage);

                            if (oA != null)
                            {
                                // get grafic target object
                                CSaGPItemVisuObjektGrafik visuObjectGrafik = oA.VISUAL_ENUM.GetItemGrafik(((VisuTagBlattGrafik)visuTag).IdGrafik);
                                if (visuObjectGrafik != null)
                                {
                                    StringBuilder sb = new StringBuilder();
                                    // The tooltip starts with the translated user role, then the
                                    // DefaultKommentar text in the current UI language, then the
                                    // list of display formats.
                                    sb.AppendLine(LangUtils.Translate("GrafPro.FormVisuGrid.Benutzerrolle") + ": " + LangUtils.Translate(visuObjectGrafik.SecurityRole.Key));
                                    string xt_kom = visuObjectGrafik.Text.GetFromJsonStringEx("DefaultKommentar", "", defLanguage: LangUtils.Language);
                                    // The blank separator line and the comment are added only when
                                    // the comment has visible text.
                                    if (xt_kom.Trim().Length > 0)
                                    {
                                        sb.AppendLine();
                                        sb.AppendLine(xt_kom);
                                    }
                                    if (visuObjectGrafik.VisuCfgExt != null)
                                    {
                                        List<string> lstDispText = visuObjectGrafik.VisuCfgExt.GetListMultiDisplayFormatObjectGrafik();
                                        if (lstDispText.Count > 0)
                                        {
                                            sb.AppendLine();
                                            sb.AppendLine(LangUtils.Translate("GrafPro.FormVisuGrid.GrafikIncFormate"));

                                            // Each format is turned into its display text and
                                            // translated conditionally, one bullet line per entry.
                                            foreach (string s in lstDispText)
                                                sb.AppendLine(" * " + LangUtils.TranslateCond(SVGLibEditor.Display.GetDisplayText(s)));

                                        }
                                    }


                                    tn.Tooltip = sb.ToString();

                                }

                            }


                        }
                        else
                        {// NodeGruppe, NodePlan
                            CSaGPItemVisuObjektData item = oVisu.GetDatenBlatt(visuTag.DatenBlattGuid);
                            if (item != null)
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.AppendLine(LangUtils.Translate("GrafPro.FormVisuGrid.Benutzerrolle") + ": " + LangUtils.Translate(item.SecurityRole.Key));
                                // The trimmed copy is used only for the emptiness test; the
                                // untrimmed Kommentar is what gets appended.
                                string xt_kom = item.Kommentar.Trim();
                                if (xt_kom.Length > 0)
                                {
                                    sb.AppendLine();
                                    sb.AppendLine(item.Kommentar);
                                }
                                tn.Tooltip = sb.ToString();
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Verändert den Text des betroffenen Nodes in den angelegten Grafiken und aktualisiert
        /// diese in der gesammelten Ansicht
        /// </summary>
        /// <param name="strNameAnlage"></param>
        /// <param name="oArgs"></param>
        private void DoUpdateGrafikNode(string strNameAnlage, object oArgs)
        {
            // oArgs must be a Hashtable that maps int graphic IDs to CSaGPItemVisuObjektGrafik
            // objects; any other argument does nothing. Only graphic nodes below the node whose
            // VisuTagKonfig name is "$ProzView_CoustomHierarchy" are renamed.
            try
            {
                // Paired with ResumeLayout(true) in the finally block, so layout resumes even if
                // an exception is caught.
                this.SuspendLayout();
                Node node = FindNodeManagedFromText("$ProzView_CoustomHierarchy", Nodes);
                if (node != null)
                {
                    List<NodeGrafik> listGrafikNodes = new List<NodeGrafik>();
                    // gather all grafic-nodes
                    FindAllGrafikNode(listGrafikNodes, node.Nodes);
                    
                    System.Collections.Hashtable tabChgGrafikObj = oArgs as System.Collections.Hashtable;
                    if (tabChgGrafikObj != null)
                    {
                        foreach (NodeGrafik nFind in listGrafikNodes)
                        {
                            VisuTagBlattGrafik t = nFind.Tag as VisuTagBlattGrafik;
                            if (t != null)
                            {
                                // Hashtable compares boxed keys with Equals, so the ID is cast to
                                // int to match keys stored as int; a boxed long with the same
                                // value would not match.
                                if (tabChgGrafikObj.ContainsKey((int)t.IdGrafik))
                                {
                                    CSaGPItemVisuObjektGrafik gr = tabChgGrafikObj[(int)t.IdGrafik] as CSaGPItemVisuObjektGrafik;
                                    if (gr != null)
                                    {
                                        // The node takes the graphic's new name, then the tooltips
                                        // of the node and its subtree are rebuilt.
                                        nFind.Text = gr.Name;

                                        int c = 0;
                                        UpdateNodeAndSubNodesToolTip(ref c, nFind, GetVisuKonfiguration());

                                        // Trigger Selection
                                        RaiseSelectEvent(this.SelectedNode, Control.ModifierKeys);
                                    }
                                }
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {

            }
            finally
            {
                this.ResumeLayout(true);
            }
        }
        #endregion

        #region Text und Kommentar beim Import setzen

        /// <summary>
        /// Returns item.Text unchanged only when it holds a DefaultKommentar entry that is usable
        /// and whose fallback-language value is not "-". Otherwise it builds fresh JSON text whose
        /// DefaultKommentar is the trimmed Kommentar, or the item Name when Kommentar is empty or
        /// "-". Example: Text empty and Kommentar " - " gives trimmed "-", so Name is used.
        /// </summary>
        protected string Helper_TFC_AddAutoCfgClick_CreateText(CSaGProItemFbProzessModell item)
        {
            string strText = "";
            if (item.Text.Trim().Length > 0)
            {
                SaTextExt txt = new SaTextExt(item.Text);
                SaTextExtObject.TextItem xt_kom = txt.GetText("DefaultKommentar");

                if (xt_kom != null)
                {
                    // The entry is accepted if its ID is anything other than "$PDF_Flag_Nein", or
                    // if it still has at least one language entry.
                    if ((xt_kom.IdNameLang != "$PDF_Flag_Nein") || (xt_kom.ListLang.Count > 0))
                    {
                        // Ist vorhanden
                        SaTextExtObject.TextItem.TextLangItem lng = xt_kom.Get(GrafProDpTextProperties.FallbackLanguage);
                        // A fallback-language value of "-" counts as no comment.
                        if ((lng != null) && (lng.Value.Trim() != "-"))
                        {
                            strText = item.Text;
                        }
                    }
                }
            }

            // strText is still empty whenever any of the checks above failed.
            if (!(strText.Length > 0))
            {
                string sKom = item.Kommentar.Trim();
                if ((sKom.Length > 0) && (sKom != "-"))
                    strText = SaTextExt.SetInsideJsonStringEx("", "DefaultKommentar", sKom, GrafProDpTextProperties.FallbackLanguage);
                else
                    // Ist Leer - Name einfügen als Default-Kommentar - KeineAlarme wird weitergegeben
                    strText = SaTextExt.SetInsideJsonStringEx("", "DefaultKommentar", item.Name, GrafProDpTextProperties.FallbackLanguage);
            }
            return strText;
        }

        #endregion

        #region Standard-Implementation

        /// <summary>
        /// Stores the main-control reference, loads the three default names from the language
        /// manager (using the literals when a translation is blank), and then derives upper-case
        /// search parts. The names must be settled before the search parts are made from them, and
        /// the collection view is replaced only after InitializeComponent has run.
        /// </summary>
        public TreeViewVisuPMHierarchie(SaPluginInterface.ICtlMain refCtlMain)
        {

            this.m_refCtlMain = refCtlMain;

            this.m_fSA_RootNode = new Font("Sans Serif", 9, FontStyle.Bold);
            this.m_fSSerif9 = new Font("Sans Serif", 9, FontStyle.Bold);

            this.m_strDefaultNamePlan = LangUtils.Manager["GrafPro.ViewVisuHierarchie.ConfigDefaultNamePlan"];
            if (m_strDefaultNamePlan.Trim().Length <= 0)
                m_strDefaultNamePlan = "Plan";
            this.m_strDefaultNameKnoten = LangUtils.Manager["GrafPro.ViewVisuHierarchie.ConfigDefaultNameKnoten"];
            if (m_strDefaultNameKnoten.Trim().Length <= 0)
                m_strDefaultNameKnoten = "Knoten";
            this.m_strDefaultNameGrafik = LangUtils.Manager["GrafPro.ViewVisuHierarchie.ConfigDefaultNameGrafik"];
            if (m_strDefaultNameGrafik.Trim().Length <= 0)
                m_strDefaultNameGrafik = "Grafik";

            // Because of the fallback above, each source name contains at least one non-whitespace
            // character before it is upper-cased.
            m_strSearchPartKnoten = m_strDefaultNameKnoten.ToUpper();
            m_strSearchPartPlan = m_strDefaultNamePlan.ToUpper();
            m_strSearchPartGrafik = m_strDefaultNameGrafik.ToUpper();

            InitializeComponent();

            CustomCollectionVC c = new CustomCollectionVC();
            c.ShowDetails = false;
            CollectionVC = c;
        }

        /// <summary>
        /// Sets appearance and behavior and wires the event handlers. Properties assigned before
        /// ApplyResources can be overwritten by resource entries for this control; properties
        /// assigned after it cannot.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TreeViewVisuPMHierarchie));
            this.SuspendLayout();

            this.AllowDrop = true;
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = Crownwood.DotNetMagic.Controls.TreeBorderStyle.FixedSingle;
            this.CheckDrawStyle = Crownwood.DotNetMagic.Controls.DrawStyle.None;
            this.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this, "$this");
            this.EnableMouseWheel = false;
            this.ExpandOnDragHover = false;
            this.GroupBorderStyle = Crownwood.DotNetMagic.Controls.GroupBorderStyle.FixedDouble;
            this.GroupColoring = Crownwood.DotNetMagic.Controls.GroupColoring.Gradient;
            this.GroupExpandOnDragHover = false;
            this.GroupForeColor = System.Drawing.Color.Black;
            this.GroupHotFontStyle = System.Drawing.FontStyle.Bold;
            this.GroupHotTrack = false;
            this.GroupSelectedFontStyle = System.Drawing.FontStyle.Bold;
            this.GroupSelectedForeColor = System.Drawing.Color.Black;
            this.GroupTextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            this.LineVisibility = Crownwood.DotNetMagic.Controls.LineBoxVisibility.GroupsOnly;
            this.SelectMode = Crownwood.DotNetMagic.Controls.SelectMode.OneOnly;
            this.SelectSameLevel = true;
            this.VerticalGranularity = Crownwood.DotNetMagic.Controls.VerticalGranularity.ExactFit;

            this.NodeDragDrop += new Crownwood.DotNetMagic.Controls.NodeDragDropEventHandler(this.TreeViewPM_NodeDragDrop);
            this.SA_EndLabelEdit += new Crownwood.DotNetMagic.Controls.LabelEditEventHandler(this.TreeViewVisuPMHierarchie_SA_EndLabelEdit);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.TreeViewVisuPMHierarchie_MouseUp);
            this.NodeDragOver += new Crownwood.DotNetMagic.Controls.NodeDragDropEventHandler(this.TreeViewPM_NodeDragOver);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TreeViewVisuPMHierarchie_KeyUp);
            this.NodeDrag += new Crownwood.DotNetMagic.Controls.StartDragEventHandler(this.TreeViewPM_NodeDrag);
            this.AfterLabelEdit += new Crownwood.DotNetMagic.Controls.LabelEditEventHandler(this.TreeViewVisuPMHierarchie_AfterLabelEdit);
            this.DragLeave += new System.EventHandler(this.TreeViewPM_DragLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TreeViewVisuPMHierarchie_MouseMove);
            this.BeforeLabelEdit += new Crownwood.DotNetMagic.Controls.LabelEditEventHandler(this.TreeViewVisuPMHierarchie_BeforeLabelEdit);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.TreeViewVisuPMHierarchie_MouseDoubleClick);
            this.ResumeLayout(false);
        }

        #region public Methods

        /// <summary>
        /// Registers this control as the messenger's notification target only once; further calls
        /// do nothing while a client exists.
        /// </summary>
        public void InitializeTreeControl()
        {

            if (m_MailCli == null)
                m_MailCli = Globals.GrafProMessenger.CreateClient(this);
        }
        /// <summary>
        /// Terminates the messenger client and clears the field, so a later InitializeTreeControl
        /// creates a new one.
        /// </summary>
        public void DisposeTreeControl()
        {
            if (this.m_fSA_RootNode != null)
                this.m_fSA_RootNode.Dispose();
            if (m_MailCli != null)
            {
                m_MailCli.Terminate();
                m_MailCli = null;
            }
        }

#endregion
        #endregion


     
        #region Visuelle Hierarchie

        /// <summary>
        /// Checks only the direct children and returns true as soon as one carries a VisuTagBlatt
        /// whose TagNode is the default-objects text node.
        /// </summary>
        public static bool IsDefNodeGrafik(NodeCollection listNode)
        {
            foreach (Node nFind in listNode)
            {
                if ((nFind.Tag != null) && (nFind.Tag is VisuTagBlatt)
                && (((VisuTagBlatt)nFind.Tag).TagNode == VisuTag.tagNode.NODE_ANLAGEN__VISUAL_DATAOBJECTS_DEFAULT__OBJECTS_TEXT))
                    return true;
            }
            return false;
        }
   
        #endregion



        #region IMessengerNotify Member

        /// <summary>
        /// Exposes the control itself through IMessengerNotify.
        /// </summary>
        public System.Windows.Forms.Control GetControl
        {
            get { return this; }
        }

        /// <summary>
        /// When asked to, and when called off the UI thread, it re-enters itself through Invoke
        /// with the same arguments; Invoke blocks until that call finishes. Every path returns 0.
        /// </summary>
        public uint ClientMessengerNotify(object source, IXRIRIO.E33_Utils.GrafPro.SaPlugInEventArgs args, bool bUseInvokeRequired)
        {
            if (bUseInvokeRequired && this.InvokeRequired)
                this.Invoke(new GpMessengerClient.MessengerNotifyDelegate(this.ClientMessengerNotify), new object[] { source, args, bUseInvokeRequired });
            else
            {
                switch (args.Hint)
                {
                    // On project exit the whole tree is emptied inside a layout suspension.
                    case EventHint.EProjExit:
                        SuspendLayout();
                        Nodes.Clear();
                        ResumeLayout();
                        break;
                    case EventHint.VISUAL_VisuCfgChanged:
                        // A notification whose Name starts with this class name is skipped here,
                        // so the view does not reselect on a change announced under that name.
                        if (args.Name.StartsWith("TreeViewVisuPMHierarchie"))
                            return 0;
                        SelectItemVisualization(args.Daten as SaVisualCfgHint);
                        break;

                    // Both kinds of dirty hint reload the tree data for the given name.
                    case EventHint.VISU_DIRTY_CHANGED_DESCRIPTION:
                        RestoreDataInTree(args.Name);
                        break;
                    case EventHint.VISU_DIRTY_CHANGED_EDIT_DIRECT:
                        RestoreDataInTree(args.Name);
                        break;
                    // In online mode, drag-and-drop and automatic label editing are switched off;
                    // in offline mode they are switched back on.
                    case EventHint.SetGrpVisibilityOnline:
                    case EventHint.SetGrpVisibilityOffline:
                        {

                            this.AllowDrop = !Globals.OnlineBetrieb;
                            this.AutoEdit = !Globals.OnlineBetrieb;
                        }
                        break;
                    // The hierarchy is written into the configuration before the project is
                    // stored, so the saved data includes the current tree.
                    case EventHint.VDEControlChanged:
                        UpdateVisuHierarchie();
                        Daten.CurrentProjekt.store("VISU_DataChanged");
                        break;

                    // Accepted but needs no action in this view.
                    case EventHint.ProjectCtrlImportErgAnzeigen:
                        break;
                        
                    #region UPDATE GRAFIKNODE
                    case EventHint.ECfgApplAktualisieren:
                        DoUpdateGrafikNode(args.Name, args.Daten);
                        break;
                        #endregion

                    // Starts from the globally current data-sheet GUID and uses the navigation
                    // target's GUID only when both its configuration GUID and its data-sheet GUID
                    // are non-empty. If no node matches, RaiseSelectEvent receives null.
                    case EventHint.VisuHierarchieNavToDatenBlatt:
                        string strGuidDatenblatt = GProPropVisu.GUID_Datenblatt;
                        {
                            var nav = args.Daten as NavToVisuObject;
                            if (nav != null)
                            {
                                if (nav.KonfigurationsGuid.Length > 0 && nav.DatenBlattGuid.Length > 0)
                                {
                                    strGuidDatenblatt = nav.DatenBlattGuid;
                                }
                            }
                        }
                        Node nav2BlattNode = FindNodeFromGUID(strGuidDatenblatt, Nodes);
                        RaiseSelectEvent(nav2BlattNode, Control.ModifierKeys);
                        break;

                }
            }
            return 0;
        }

        #endregion

        private void TreeViewVisuPMHierarchie_MouseMove(object sender, MouseEventArgs e)
        {
        }

    }
}
