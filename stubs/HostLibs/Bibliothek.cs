// Stand-in for the host's library types (IXRIRIO.GrafPro.Bibliothek): visualization configurations, data sheets, graphics, tree tags.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.BACnet;
using Newtonsoft.Json;

namespace IXRIRIO.GrafPro.Bibliothek
{
    /// <summary>
    /// All visualization configurations of a plant and the plant's graphics (by ID).
    /// </summary>
    public partial class CSaGProVisuObjekteEnum
    {
        /// <summary>Standard data sheet reachable by a shortcut.</summary>
        public class ItemShortcut
        {
            public string DatenblattGuid { get; set; } = "";
        }

        /// <summary>The data sheets that have a short-cut key in the current project.</summary>
        public static List<ItemShortcut> ListItemShortcuts =>
            (Daten.CurrentProjekt?.FbCfg.VisuShortcuts ?? new List<KeyValuePair<string, string>>())
                .Select(kvp => new ItemShortcut { DatenblattGuid = kvp.Key }).ToList();

        public List<CSaGPItemVisuObjektEnum> Konfigurationen { get; set; } = new List<CSaGPItemVisuObjektEnum>();
        public Dictionary<uint, CSaGPItemVisuObjektGrafik> Grafiken { get; set; } = new Dictionary<uint, CSaGPItemVisuObjektGrafik>();

        public CSaGPItemVisuObjektEnum this[string strGuid] => GetItemEnum(strGuid);

        public CSaGPItemVisuObjektEnum GetItemEnum(string strGuid)
        {
            return Konfigurationen.FirstOrDefault(k => k.IdentGuid == strGuid);
        }

        public List<CSaGPItemVisuObjektEnum> GetListVisuObjects()
        {
            return new List<CSaGPItemVisuObjektEnum>(Konfigurationen);
        }

        /// <summary>Configurations whose "AssocToStation" property equals the station.</summary>
        public List<CSaGPItemVisuObjektEnum> GetItemTabVisu(string strStation)
        {
            return Konfigurationen.Where(k => k.AssocToStation == strStation).ToList();
        }

        /// <summary>
        /// New configuration of the given type ("TF", "GF") with a new GUID and the two graphic
        /// folder sheets (dashboard and web board).
        /// </summary>
        public CSaGPItemVisuObjektEnum CreateNewItemEnum(string strTyp)
        {
            CSaGPItemVisuObjektEnum item = new CSaGPItemVisuObjektEnum();
            item.IdentGuid = CSaGPItemVisuObjektEnum.NewGuid();
            item.Typ = strTyp ?? "";
            item.CreateNewItemData(CSaGPItemVisuObjektEnum.GuidDashboard).Name = "$ProzView_DashboardExt";
            item.CreateNewItemData(CSaGPItemVisuObjektEnum.GuidWebBoard).Name = "$ProzView_WebGrafiken";
            Konfigurationen.Add(item);
            return item;
        }

        public bool DeleteItemEnum(string strGuid)
        {
            return Konfigurationen.RemoveAll(k => k.IdentGuid == strGuid) > 0;
        }

        public CSaGPItemVisuObjektData GetDatenBlatt(string strKonfigGuid, string strDatenBlattGuid)
        {
            CSaGPItemVisuObjektEnum item = GetItemEnum(strKonfigGuid);
            return item?.GetDatenBlatt(strDatenBlattGuid);
        }

        public List<CSaGPItemVisuObjektData> GetListDatenBlaetter(string strKonfigGuid)
        {
            CSaGPItemVisuObjektEnum item = GetItemEnum(strKonfigGuid);
            return item != null ? item.GetListDatenBlaetter() : new List<CSaGPItemVisuObjektData>();
        }

        /// <summary>Deletes the sheets whose GUIDs are the keys of tab; gives the number deleted.</summary>
        public int DeleteItemData(string strKonfigGuid, Hashtable tab)
        {
            CSaGPItemVisuObjektEnum item = GetItemEnum(strKonfigGuid);
            return item != null ? item.DeleteItemData(tab) : 0;
        }

        public CSaGPItemVisuObjektGrafik GetItemGrafik(uint uiID)
        {
            CSaGPItemVisuObjektGrafik item;
            return Grafiken.TryGetValue(uiID, out item) ? item : null;
        }

        public CSaGPItemVisuObjektGrafik CreateNewItemGrafik(uint uiID)
        {
            CSaGPItemVisuObjektGrafik item = new CSaGPItemVisuObjektGrafik();
            item.ID = uiID;
            Grafiken[uiID] = item;
            return item;
        }

        public bool DeleteItemGrafik(uint uiID)
        {
            return Grafiken.Remove(uiID);
        }

        /// <summary>All graphics; sorted by name when bSortiert, else by ID.</summary>
        public List<KeyValuePair<uint, CSaGPItemVisuObjektGrafik>> GetListVisuObjektGrafik(bool bSortiert)
        {
            IEnumerable<KeyValuePair<uint, CSaGPItemVisuObjektGrafik>> list = bSortiert
                ? Grafiken.OrderBy(kvp => kvp.Value.Name, StringComparer.CurrentCultureIgnoreCase).ThenBy(kvp => kvp.Key)
                : Grafiken.OrderBy(kvp => kvp.Key);
            return list.ToList();
        }

        /// <summary>Names of all graphics, each name once, with the (first) graphic of that name.</summary>
        public Dictionary<string, object> GetAllGrafikName()
        {
            Dictionary<string, object> tab = new Dictionary<string, object>();
            foreach (KeyValuePair<uint, CSaGPItemVisuObjektGrafik> kvp in GetListVisuObjektGrafik(false))
            {
                string strName = kvp.Value.Name ?? "";
                if (!tab.ContainsKey(strName))
                    tab.Add(strName, kvp.Value);
            }
            return tab;
        }
    }

    /// <summary>
    /// A visualization configuration: data sheets by GUID, the stored page hierarchy and the
    /// property string.
    /// </summary>
    public partial class CSaGPItemVisuObjektEnum
    {
        internal const string GuidDashboard = "4E7D691A-DA56-465A-A2F9-16705E615ABC";
        internal const string GuidWebBoard = "DBF3B77F-D0B1-41ED-B576-941584FD984D";

        internal static string NewGuid() => Guid.NewGuid().ToString("D").ToUpperInvariant();

        public string IdentGuid { get; set; } = "";
        [JsonIgnore] public string KonfigurationsGuid { get => IdentGuid; set => IdentGuid = value; }
        public string Name { get; set; } = "";
        public string Typ { get; set; } = "";
        public string Eigenschaften { get; set; } = "";
        /// <summary>The page hierarchy as written by the hierarchy tree.</summary>
        public string Hierachie { get; set; } = "";
        public Dictionary<string, CSaGPItemVisuObjektData> DatenBlaetter { get; set; } = new Dictionary<string, CSaGPItemVisuObjektData>();

        internal string AssocToStation => new Ixririo_BACnetXmlAtt(Eigenschaften ?? "").GetBACnetProp("AssocToStation");

        /// <summary>The name, followed by the station the configuration is assigned to, if any, in [ ]
        /// (the tree strips the text from the last '[' for label editing).</summary>
        public string BuildNameWithZuordnung()
        {
            string strStation = AssocToStation;
            if (string.IsNullOrEmpty(strStation) || strStation == "0")
                return Name;
            if (strStation == "FFFF")
                return Name + " [" + LangUtils.Translate("GrafPro.FormAnlageVisu.DefaultZuordnung") + "]";
            return Name + " [" + strStation + "]";
        }

        /// <summary>New data sheet; an empty GUID gives a new one.</summary>
        public CSaGPItemVisuObjektData CreateNewItemData(string strGuid)
        {
            CSaGPItemVisuObjektData data = new CSaGPItemVisuObjektData();
            data.DatenBlattGuid = string.IsNullOrEmpty(strGuid) ? NewGuid() : strGuid;
            DatenBlaetter[data.DatenBlattGuid] = data;
            return data;
        }

        public CSaGPItemVisuObjektData GetDatenBlatt(string strDatenBlattGuid)
        {
            CSaGPItemVisuObjektData data;
            return (strDatenBlattGuid != null && DatenBlaetter.TryGetValue(strDatenBlattGuid, out data)) ? data : null;
        }

        public List<CSaGPItemVisuObjektData> GetListDatenBlaetter()
        {
            return DatenBlaetter.Values.ToList();
        }

        /// <summary>The data sheets by GUID (a new table).</summary>
        public Hashtable GetTabDatenBlaetter()
        {
            Hashtable tab = new Hashtable();
            foreach (KeyValuePair<string, CSaGPItemVisuObjektData> kvp in DatenBlaetter)
                tab[kvp.Key] = kvp.Value;
            return tab;
        }

        public int DeleteItemData(string strDatenBlattGuid)
        {
            return (strDatenBlattGuid != null && DatenBlaetter.Remove(strDatenBlattGuid)) ? 1 : 0;
        }

        /// <summary>Deletes the sheets whose GUIDs are the keys of tab (other keys are ignored).</summary>
        public int DeleteItemData(Hashtable tab)
        {
            int iCount = 0;
            if (tab != null)
            {
                foreach (object key in tab.Keys)
                    iCount += DeleteItemData(key as string);
            }
            return iCount;
        }
    }

    /// <summary>
    /// A data sheet (plan, group or graphic reference) of a configuration. VisuCfgValue holds the
    /// sheet's content (grid list or SVG); a graphic sheet carries its graphic's ID as the
    /// "IdGrafik" property.
    /// </summary>
    public partial class CSaGPItemVisuObjektData : IBACnet_Object_MultiLanguage
    {
        public string DatenBlattGuid { get; set; } = "";
        public string Name { get; set; } = "";
        /// <summary>Multi-language text (JSON) with the "DefaultKommentar".</summary>
        public string Text { get; set; } = "";
        public string Eigenschaften { get; set; } = "";
        public string VisuCfgValue { get; set; } = "";
        public KeyValuePair<string, int> SecurityRole { get; set; } = GrafProSecurityRoles.GetSecRoleDefault;

        [JsonIgnore] public string VisuCfg { get => VisuCfgValue; set => VisuCfgValue = value; }
        [JsonIgnore] public string NamePlan => Name;
        /// <summary>The "DefaultKommentar" of Text in the current language.</summary>
        [JsonIgnore] public string Kommentar => SaTextExt.GetFromJsonStringEx(Text ?? "", JsonTab.FieldBez.DefaultKommentar, "", LangUtils.Language);

        [JsonIgnore] public bool IsGrafik => new Ixririo_BACnetXmlAtt(Eigenschaften ?? "").IsBACnetPropAvailable("IdGrafik");

        [JsonIgnore]
        public uint IdGrafik
        {
            get
            {
                Ixririo_BACnetXmlAtt att = new Ixririo_BACnetXmlAtt(Eigenschaften ?? "");
                return att.IsBACnetPropAvailable("IdGrafik") ? E33_Utils.GpConvert.ToUInt(att.GetBACnetProp("IdGrafik")) : 0;
            }
        }

        /// <summary>Turns the sheet into the reference to the graphic uiID.</summary>
        public void MakeVisuDataObjectToGrafik(uint uiID)
        {
            Ixririo_BACnetXmlAtt att = new Ixririo_BACnetXmlAtt(Eigenschaften ?? "");
            att.SetBACnetProp("0x" + uiID.ToString("X8"), "IdGrafik");
            Eigenschaften = att.BuildPropertyString();
        }
    }

    /// <summary>
    /// A graphic of the plant. VisuCfg holds the base drawing; the drawings per display format are
    /// in VisuCfgExt, which Update() writes into VisuCfgExtData (the stored form).
    /// </summary>
    public partial class CSaGPItemVisuObjektGrafik : SaPluginInterface.IDpInfoObjectData
    {
        private ManageMultiDisplayFormatObjectGrafik m_visuCfgExt;

        public uint ID { get; set; }
        public string Name { get; set; } = "";
        public string Text { get; set; } = "";
        public string Eigenschaften { get; set; } = "";
        public KeyValuePair<string, int> SecurityRole { get; set; } = GrafProSecurityRoles.GetSecRoleDefault;
        public string VisuCfg { get; set; } = "";
        public string VisuConfiguredDP { get; set; } = "";
        public string VisuMultiLang { get; set; } = "";
        /// <summary>Stored display formats (JSON), as of the last Update().</summary>
        public string VisuCfgExtData { get; set; } = "";

        [JsonIgnore]
        public ManageMultiDisplayFormatObjectGrafik VisuCfgExt
        {
            get { return m_visuCfgExt ??= ManageMultiDisplayFormatObjectGrafik.FromData(VisuCfgExtData); }
        }

        /// <summary>Writes the display formats (VisuCfgExt) into the stored data.</summary>
        public void Update()
        {
            VisuCfgExtData = VisuCfgExt.ToData();
        }

        /// <summary>Takes over all data of src under the name strName; the ID stays.</summary>
        public void CopyDataFrom(string strName, CSaGPItemVisuObjektGrafik src)
        {
            Name = strName;
            Text = src.Text;
            Eigenschaften = src.Eigenschaften;
            SecurityRole = src.SecurityRole;
            VisuCfg = src.VisuCfg;
            VisuConfiguredDP = src.VisuConfiguredDP;
            VisuMultiLang = src.VisuMultiLang;
            VisuCfgExtData = src.VisuCfgExt.ToData();
            m_visuCfgExt = null;
        }
    }

    /// <summary>The drawing of a graphic in one display format (ID of the format).</summary>
    public partial class ItemMultiDisplayFormatObjectGrafik
    {
        public string ID { get; set; } = "";
        public string Comment { get; set; } = "";
        /// <summary>Compressed drawing data.</summary>
        public string CompessedData { get; set; } = "";
        public uint CRC { get; set; }
        public uint CRC_Symtab { get; set; }
    }

    /// <summary>The display formats of a graphic, by format ID, in insertion order.</summary>
    public partial class ManageMultiDisplayFormatObjectGrafik
    {
        /// <summary>Same item under the name the manager uses.</summary>
        public class ItemMultiDisplayFormatObjectGrafik : Bibliothek.ItemMultiDisplayFormatObjectGrafik { }

        public List<ItemMultiDisplayFormatObjectGrafik> Items { get; set; } = new List<ItemMultiDisplayFormatObjectGrafik>();

        internal static ManageMultiDisplayFormatObjectGrafik FromData(string strData)
        {
            ManageMultiDisplayFormatObjectGrafik mgr = null;
            if (!string.IsNullOrWhiteSpace(strData))
            {
                try { mgr = JsonConvert.DeserializeObject<ManageMultiDisplayFormatObjectGrafik>(strData); }
                catch (JsonException) { }
            }
            return mgr ?? new ManageMultiDisplayFormatObjectGrafik();
        }

        internal string ToData() => Items.Count > 0 ? JsonConvert.SerializeObject(this) : "";

        public ItemMultiDisplayFormatObjectGrafik GetMultiDisplayFormatObjectGrafik(string strID)
        {
            return Items.FirstOrDefault(i => i.ID == strID);
        }

        public List<string> GetListMultiDisplayFormatObjectGrafik()
        {
            return Items.Select(i => i.ID).ToList();
        }

        public bool RemoveMultiDisplayFormatObjectGrafik(string strID)
        {
            return Items.RemoveAll(i => i.ID == strID) > 0;
        }

        /// <summary>
        /// Stores the format item; an existing item of that ID is replaced only when bOverwrite.
        /// Gives the number of items stored (1 or 0).
        /// </summary>
        public int SetMultiDisplayFormatObjectGrafik(Bibliothek.ItemMultiDisplayFormatObjectGrafik item, bool bOverwrite)
        {
            if (item == null)
                return 0;
            ItemMultiDisplayFormatObjectGrafik entry = item as ItemMultiDisplayFormatObjectGrafik;
            if (entry == null)
            {
                entry = new ItemMultiDisplayFormatObjectGrafik
                {
                    ID = item.ID, Comment = item.Comment, CompessedData = item.CompessedData, CRC = item.CRC, CRC_Symtab = item.CRC_Symtab
                };
            }
            int idx = Items.FindIndex(i => i.ID == entry.ID);
            if (idx < 0)
                Items.Add(entry);
            else if (bOverwrite)
                Items[idx] = entry;
            else
                return 0;
            return 1;
        }
    }

    /// <summary>
    /// Entry of a visualization grid list (data point, graphic, ...). The lists are stored
    /// SOAP-serialized, so the data lives in fields.
    /// </summary>
    [Serializable]
    public partial class ItemDpVisuGrid
    {
        private int m_iNr;
        private uint m_uiID;
        private string m_strName;
        private string m_strKommentar;

        public ItemDpVisuGrid(int iNr, uint uiID) : this(iNr, uiID, "", "") { }
        public ItemDpVisuGrid(int iNr, uint uiID, string strName) : this(iNr, uiID, strName, "") { }
        public ItemDpVisuGrid(int iNr, uint uiID, string strName, string strKommentar)
        {
            m_iNr = iNr;
            m_uiID = uiID;
            m_strName = strName ?? "";
            m_strKommentar = strKommentar ?? "";
        }
        public ItemDpVisuGrid(ItemDpVisuGrid src) : this(src.m_iNr, src.m_uiID, src.m_strName, src.m_strKommentar) { }

        public uint ID { get => m_uiID; set => m_uiID = value; }
        public string Name { get => m_strName; set => m_strName = value ?? ""; }
        public string Kommentar { get => m_strKommentar; set => m_strKommentar = value ?? ""; }

        /// <summary>o itself if it is of the requested type, else null.</summary>
        public static object ConvertTo(object o, Type type)
        {
            return (o != null && type != null && type.IsInstanceOfType(o)) ? o : null;
        }
    }

    /// <summary>A list parameter: a parameter with a field of values.</summary>
    public partial class CSaGPItemListenParameter : Datentypen.CSaGPItemParameter
    {
        public Datentypen.TabParaField WerteFeld { get; set; } = new Datentypen.TabParaField();

        /// <summary>True if the property string is of the given object kind (e.g. "ANALOG_LIST").</summary>
        public bool IsTyp(string strTyp)
        {
            return new Ixririo_BACnetXmlAtt(Eigenschaften ?? "").Name == strTyp;
        }
    }

    /// <summary>Element of the process model: a plant element (Plan) or a group (Knoten).</summary>
    public partial class CSaGProItemFbProzessModell
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public string Text { get; set; } = "";
        public string Kommentar { get; set; } = "";
        public TypeKnotenProzessModell TypeKnoten { get; set; }
        /// <summary>IDs of the ancestors, from the top down.</summary>
        public int[] ArrayIDs { get; set; } = new int[0];
    }

    public enum TypeKnotenProzessModell
    {
        element,
        gruppe,
        Plan = element,
        Knoten = gruppe,
    }

    /// <summary>Field names of the JSON files.</summary>
    public static partial class JsonTab
    {
        public static class FieldShortKomEN
        {
            public const string SM = "SM";
            public const string PM = "PM";
            public const string ML = "ML";
        }

        public static class FieldBez
        {
            public const string DefaultKommentar = "DefaultKommentar";
        }
    }

    /// <summary>A CPU of the plant's hardware.</summary>
    public partial class CpuInfo
    {
        public class GeraetTyp
        {
            public string Name { get; set; } = "";
        }

        public uint Station { get; set; }
        public string IpAdr { get; set; } = "";
        public GeraetTyp Geraet { get; set; } = new GeraetTyp();
    }

    /// <summary>The project's data set; the stand-in records no undo/redo states, so there is nothing to lock.</summary>
    public partial class TurboDataSetGP
    {
        public void LockUndoRedoStates() { }
        public void UnlockUndoRedoStates() { }
    }

    public partial class VisuID { }

    /// <summary>Target of a navigation to a data sheet.</summary>
    public partial class NavToVisuObject
    {
        public string KonfigurationsGuid { get; set; } = "";
        public string DatenBlattGuid { get; set; } = "";
    }

    /// <summary>Tag of a node of the visualization trees: kind, plant and configuration GUID.</summary>
    public partial class VisuTag
    {
        /// <summary>
        /// Node kinds. Several trees name one kind differently; those names are one value
        /// (group, plan, graphic of the process view hierarchy, and its container folders).
        /// </summary>
        public enum tagNode
        {
            rootAnlagNode,
            TF_Config,
            GFC_Config,
            Root,
            RootVisuOnline,
            TN_PLANGRP,
            TN_PLANGRP_GRAFIK,
            TN_STANDARD,
            TN_GRP_ALARM,
            TN_GRP_SPECIALS,
            TN_GRP_TABELLE,
            TN_GRP_TABELLE_GRP,
            TN_GRPFIXED,
            TN_VISU_TABLE,
            TN_GROUP,
            TN_PLAN,
            TN_GRAFIK,
            GroupGFC,
            PlanGFC,

            Group = TN_GROUP,
            TabelleOffline = TN_GROUP,
            visu_group = TN_GROUP,
            NODE_ANLAGEN__VISUAL_DATAOBJECTS_GROUP__OBJECTS_LIST = TN_GROUP,
            TFC = TN_GROUP,

            Plan = TN_PLAN,
            PlanOffline = TN_PLAN,
            visu_plant = TN_PLAN,
            NODE_ANLAGEN__VISUAL_DATAOBJECTS_PAGE__OBJECTS_TEXT = TN_PLAN,
            XamlVisuTFC = TN_PLAN,

            Grafik = TN_GRAFIK,
            GrafikOffline = TN_GRAFIK,
            NODE_ANLAGEN__VISUAL_DATAOBJECTS_DEFAULT__OBJECTS_TEXT = TN_GRAFIK,
            Blatt = TN_GRAFIK,

            // the page hierarchy container, the dashboard folder and the shortcuts folder of the page tree
            KnotenOffline = TN_PLANGRP,
            AnsichtCustomHierarchy = TN_PLANGRP,
            RootVisuOffline = TN_PLANGRP_GRAFIK,
            AnsichtShortcuts = TN_STANDARD,

            GFC = GroupGFC,
            XamlVisuGFC = PlanGFC,
        }

        protected VisuTag(tagNode kind, string strNameAnlage, string strGuid)
        {
            TagNode = kind;
            NameAnlage = strNameAnlage ?? "";
            Guid = strGuid ?? "";
        }

        public tagNode TagNode { get; }
        public string NameAnlage { get; }
        /// <summary>GUID of the configuration.</summary>
        public string Guid { get; }
    }

    /// <summary>Tag of a configuration-level node; Name is the configuration's or folder's name.</summary>
    public partial class VisuTagKonfig : VisuTag
    {
        public VisuTagKonfig(tagNode kind, string strNameAnlage, string strGuid, string strName) : base(kind, strNameAnlage, strGuid)
        {
            Name = strName ?? "";
        }

        public string Name { get; }
    }

    /// <summary>Tag of a node that stands for a data sheet of the configuration.</summary>
    public partial class VisuTagBlatt : VisuTag
    {
        public VisuTagBlatt(tagNode kind, string strNameAnlage, string strGuid, string strDatenBlattGuid) : base(kind, strNameAnlage, strGuid)
        {
            DatenBlattGuid = strDatenBlattGuid ?? "";
        }

        public string DatenBlattGuid { get; }
    }

    /// <summary>Tag of a graphic node: its data sheet and the graphic's ID.</summary>
    public partial class VisuTagBlattGrafik : VisuTagBlatt
    {
        public VisuTagBlattGrafik(tagNode kind, string strNameAnlage, string strGuid, string strDatenBlattGuid, uint uiIdGrafik)
            : base(kind, strNameAnlage, strGuid, strDatenBlattGuid)
        {
            IdGrafik = uiIdGrafik;
        }

        public uint IdGrafik { get; }
    }
}
