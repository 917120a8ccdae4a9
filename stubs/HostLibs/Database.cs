// Stand-in for the host's project data (IXRIRIO.GrafPro, .Registry, .DataBase): the loaded plants, each kept as one
// indented JSON file in the project folder, and the host's settings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.Datentypen;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXRIRIO.GrafPro
{
    /// <summary>The plants of the open project.</summary>
    public static partial class Daten
    {
        private static readonly List<Anlage> s_anlagen = new List<Anlage>();

        /// <summary>The project folder given to LoadProjekt.</summary>
        public static string ProjektOrdner { get; private set; } = "";

        public static List<Anlage> Anlagen => s_anlagen;

        private static Anlage s_current;

        /// <summary>The plant being worked on (the first one loaded unless the host sets another); the global ID manager
        /// and plant name follow it.</summary>
        public static Anlage CurrentProjekt
        {
            get => s_current;
            set
            {
                s_current = value;
                Globals.AnlageName = value?.Name ?? "";
                if (value != null) Globals.IdMgr = value.IdMgr;
            }
        }

        public static Anlage GetProjekt(string strName)
        {
            return s_anlagen.FirstOrDefault(a => a.Name == strName);
        }

        /// <summary>Loads every plant file (*.json with a Name and plant data) of the folder; the earlier plants are dropped.</summary>
        public static void LoadProjekt(string strProjektOrdner)
        {
            s_anlagen.Clear();
            CurrentProjekt = null;
            ProjektOrdner = Path.GetFullPath(strProjektOrdner);
            DriveUtil.ProjektOrdner = ProjektOrdner;
            if (Globals.DimensionList == null) Globals.DimensionList = new SaDimensionListe();
            foreach (string file in Directory.GetFiles(ProjektOrdner, "*.json").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                Anlage anlage = Anlage.Load(file);
                if (anlage != null) s_anlagen.Add(anlage);
            }
            CurrentProjekt = s_anlagen.FirstOrDefault();
        }
    }

    /// <summary>Hardware of the current plant.</summary>
    public static partial class HwInfo
    {
        public static List<CpuInfo> CpuListe => Daten.CurrentProjekt?.CPUs ?? new List<CpuInfo>();
    }
}

namespace IXRIRIO.GrafPro.Registry
{
    /// <summary>The host's program settings, at their defaults (tests may change them).</summary>
    public static partial class Daten
    {
        public class PropVisu
        {
            /// <summary>Configuration last selected in the process view tree.</summary>
            public string GUID_Konfig { get; set; } = "";
            /// <summary>Data sheet last selected in the process view tree.</summary>
            public string GUID_Datenblatt { get; set; } = "";
        }

        public static PropVisu GProPropVisu { get; } = new PropVisu();

        /// <summary>Bit 0x01: tab configurations ("TF"), bit 0x02: graphic configurations ("GF").</summary>
        public static uint VisualCfgTyp { get; set; } = 0x01;
        /// <summary>Largest number of configurations per plant (above 1: configurations can be assigned to stations,
        /// as in the sample project).</summary>
        public static uint VisualCfgSubTyp { get; set; } = 4;
        public static bool VisualCfgCompressJScript { get; set; }
        /// <summary>File extension of compressed SVG files; empty: no compression.</summary>
        public static string VisualCfgCompressSvgFiles { get; set; } = "";
        public static bool DevelopFlag { get; set; }
        public static bool OverwriteOskarRules { get; set; }
        public static bool IsUserRoleScheduleChangeable { get; set; }
    }
}

namespace IXRIRIO.GrafPro.DataBase
{
    /// <summary>A plant: its visualisation, its function block configuration and its CPUs.</summary>
    public partial class Anlage
    {
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public string Name { get; set; } = "";
        public CSaGProVisuObjekteEnum VISUAL_ENUM { get; set; } = new CSaGProVisuObjekteEnum();
        private FbKonfiguration m_fbCfg;
        public FbKonfiguration FbCfg
        {
            get => m_fbCfg ?? (FbCfg = new FbKonfiguration());
            set { m_fbCfg = value ?? new FbKonfiguration(); m_fbCfg.Anlage = this; }
        }
        public List<CpuInfo> CPUs { get; set; } = new List<CpuInfo>();

        /// <summary>The file the plant is stored in.</summary>
        [JsonIgnore] public string DateiPfad { get; private set; } = "";

        /// <summary>The folder of the plant's file.</summary>
        [JsonIgnore] public string ProjektPfad => Path.GetDirectoryName(DateiPfad);

        private ISaIdMgr m_idMgr;
        /// <summary>Hands out new IDs above every ID stored in the plant.</summary>
        [JsonIgnore] public ISaIdMgr IdMgr => m_idMgr ?? (m_idMgr = new SaIdMgr(EnumUsedIds));

        private TurboDataSetGP m_dataSet;
        [JsonIgnore] public TurboDataSetGP DataSetProjekt => m_dataSet ?? (m_dataSet = new TurboDataSetGP());

        /// <summary>Writes the plant back to its file; strLabel names the change.</summary>
        public void store(string strLabel)
        {
            File.WriteAllText(DateiPfad, JsonConvert.SerializeObject(this, s_settings));
        }

        /// <summary>Reads a plant file; null when the file is no plant.</summary>
        internal static Anlage Load(string strFile)
        {
            JObject json;
            try { json = JObject.Parse(File.ReadAllText(strFile)); }
            catch (JsonException) { return null; }
            if (json["Name"] == null || (json["FbCfg"] == null && json["VISUAL_ENUM"] == null)) return null;
            Anlage anlage = json.ToObject<Anlage>(JsonSerializer.Create(s_settings));
            anlage.DateiPfad = Path.GetFullPath(strFile);
            return anlage;
        }

        // Every ID-like number (properties named ID/Id/ItemId, keys of ID tables) in the stored form of the plant.
        private IEnumerable<uint> EnumUsedIds()
        {
            var ids = new List<uint>();
            Collect(JToken.FromObject(this, JsonSerializer.Create(s_settings)), ids);
            return ids;
        }

        private static void Collect(JToken token, List<uint> ids)
        {
            if (token is JObject obj)
            {
                foreach (JProperty p in obj.Properties())
                {
                    if (uint.TryParse(p.Name, out uint key)) ids.Add(key);
                    if ((p.Name == "ID" || p.Name == "Id" || p.Name == "ItemId") && p.Value.Type == JTokenType.Integer)
                        ids.Add((uint)(long)p.Value);
                    Collect(p.Value, ids);
                }
            }
            else if (token is JArray arr)
                foreach (JToken t in arr) Collect(t, ids);
        }
    }

    /// <summary>The function block configuration of a plant: blocks, data points, parameters, curves, schedules, process model.</summary>
    public partial class FbKonfiguration
    {
        private Anlage m_anlage;
        [JsonIgnore] public Anlage Anlage
        {
            get => m_anlage;
            set { m_anlage = value; PM.Anlage = value; AdminObj.Anlage = value; }
        }

        public List<CSaGPItemFunktionsbaustein> Funktionsbausteine { get; set; } = new List<CSaGPItemFunktionsbaustein>();
        public SignalListe SIG { get; set; } = new SignalListe();
        public ParameterListe PARA { get; set; } = new ParameterListe();
        public KennlinienListe Kennlinie { get; set; } = new KennlinienListe();
        public List<CSaGPItemSchedule> Zeitplaene { get; set; } = new List<CSaGPItemSchedule>();
        public List<CSaGPItemCalendar> Kalender { get; set; } = new List<CSaGPItemCalendar>();
        /// <summary>Sources of data points other than function blocks.</summary>
        public List<DpInfo.ZpRefData> ZpRefs { get; set; } = new List<DpInfo.ZpRefData>();
        public List<DpInfo.ModbusData> Modbus { get; set; } = new List<DpInfo.ModbusData>();
        public List<DpInfo.ExternData> Extern { get; set; } = new List<DpInfo.ExternData>();
        public ProzessModell PM { get; set; } = new ProzessModell();
        public AdminObjekt AdminObj { get; set; } = new AdminObjekt();
        /// <summary>Short-cut keys of data sheets: data sheet GUID and "NN Text" (NN the key number).</summary>
        public List<KeyValuePair<string, string>> VisuShortcuts { get; set; } = new List<KeyValuePair<string, string>>();

        private DpInfo m_dpInfo;

        /// <summary>The data point info of the plant; bNeu false gives the one made before (with its caches).</summary>
        public SaPluginInterface.IDpInfo CreateDpInfo(bool bNeu = true)
        {
            if (bNeu || m_dpInfo == null) m_dpInfo = new DpInfo(Anlage);
            return m_dpInfo;
        }

        /// <summary>Data point, parameter, list element, schedule or calendar with that ID; null if none.</summary>
        public object DP(uint uiId)
        {
            return (object)SIG.Get(uiId)
                ?? (object)PARA.GetParameter(uiId)
                ?? (object)PARA.GetItemListenParameter(out _, out _, uiId)
                ?? (object)Zeitplaene.FirstOrDefault(z => z.ID == uiId)
                ?? Kalender.FirstOrDefault(k => k.ID == uiId);
        }

        /// <summary>Data point, parameter, schedule or calendar with that name; null if none.</summary>
        public object DP(string strName)
        {
            return (object)SIG.Items.FirstOrDefault(d => d.Name == strName)
                ?? (object)PARA.Items.FirstOrDefault(p => p.Name == strName)
                ?? (object)Zeitplaene.FirstOrDefault(z => z.Name == strName)
                ?? Kalender.FirstOrDefault(k => k.Name == strName);
        }

        internal CSaGPItemFunktionsbaustein GetFB(uint uiId) => Funktionsbausteine.FirstOrDefault(f => f.Id == uiId);

        public SA_GProManageDpLib.ItemDpSelectorList GetListSelectorAllPara(List<IDKenner> listKenner = null) =>
            Selector(PARA.Items.Where(p => Passt(p.Id, listKenner)).Select(p => (p.Id, p.Name, p.Kommentar)));

        public SA_GProManageDpLib.ItemDpSelectorList GetListSelectorAllSig(List<IDKenner> listKenner = null) =>
            Selector(SIG.Items.Where(d => Passt(d.Id, listKenner)).Select(d => (d.Id, d.Name, d.Kommentar)));

        public SA_GProManageDpLib.ItemDpSelectorList GetListSelectorAllSchedule() =>
            Selector(Zeitplaene.Select(z => (z.ID, z.Name, z.Kommentar)));

        public SA_GProManageDpLib.ItemDpSelectorList GetListSelectorAllCalendar() =>
            Selector(Kalender.Select(k => (k.ID, k.Name, k.Kommentar)));

        public SA_GProManageDpLib.ItemDpSelectorList GetListSelectorAllKennlinien() =>
            Selector(Kennlinie.Items.Select(k => (k.ID, k.Name, k.Kommentar)));

        private static bool Passt(uint uiId, List<IDKenner> listKenner) =>
            listKenner == null || listKenner.Contains(DbUtils.IdMgr.GetKennerFromID(uiId));

        private static SA_GProManageDpLib.ItemDpSelectorList Selector(IEnumerable<(uint id, string name, string kommentar)> items)
        {
            var list = new SA_GProManageDpLib.ItemDpSelectorList();
            foreach (var item in items) list.AddItem(item.id, item.name, LangUtils.TranslateCond(item.kommentar ?? ""));
            return list;
        }
    }

    /// <summary>The signals (data points) of a plant.</summary>
    public partial class SignalListe
    {
        public List<CSaGPItemDatenpunkt> Items { get; set; } = new List<CSaGPItemDatenpunkt>();

        public List<CSaGPItemDatenpunkt> GetListAllSig() => new List<CSaGPItemDatenpunkt>(Items);

        internal CSaGPItemDatenpunkt Get(uint uiId) => Items.FirstOrDefault(d => d.Id == uiId);
    }

    /// <summary>The parameters of a plant (list parameters included).</summary>
    public partial class ParameterListe
    {
        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.Auto)]
        public List<CSaGPItemParameter> Items { get; set; } = new List<CSaGPItemParameter>();

        public List<CSaGPItemParameter> GetListAllPara() => new List<CSaGPItemParameter>(Items);

        public CSaGPItemParameter GetParameter(uint uiId) => Items.FirstOrDefault(p => p.Id == uiId);

        /// <summary>The list element with that ID; uiParaID is its list parameter, strONr the list parameter's name.</summary>
        public TabParaFieldItem GetItemListenParameter(out uint uiParaID, out string strONr, uint uiIdItem)
        {
            foreach (CSaGPItemListenParameter para in Items.OfType<CSaGPItemListenParameter>())
            {
                TabParaFieldItem item = para.WerteFeld?.Values.OfType<TabParaFieldItem>().FirstOrDefault(i => i.ItemId == uiIdItem);
                if (item != null)
                {
                    uiParaID = para.Id;
                    strONr = para.Name ?? "";
                    return item;
                }
            }
            uiParaID = 0;
            strONr = "";
            return null;
        }

        /// <summary>All connections of parameters to function block inputs; bSortiert orders them by block and input.</summary>
        public List<CSaGPItemParameterConnection> GetAllParaConnectionInProject(bool bSortiert)
        {
            List<CSaGPItemParameterConnection> list = Items.SelectMany(p => p.EnumConnection()).ToList();
            return bSortiert ? list.OrderBy(c => c.IdFB).ThenBy(c => c.EA).ToList() : list;
        }
    }

    /// <summary>The curves of a plant.</summary>
    public partial class KennlinienListe
    {
        public List<CSaGProItemKennlinie> Items { get; set; } = new List<CSaGProItemKennlinie>();

        public CSaGProItemKennlinie this[uint uiId] => GetKennlinie(uiId);

        public CSaGProItemKennlinie GetKennlinie(uint uiId) => Items.FirstOrDefault(k => k.ID == uiId);

        public List<CSaGProItemKennlinie> GetListAllKennlinien() => new List<CSaGProItemKennlinie>(Items);
    }

    /// <summary>The process model: plant elements and groups, each with the IDs of its ancestors.</summary>
    public partial class ProzessModell
    {
        public List<CSaGProItemFbProzessModell> Items { get; set; } = new List<CSaGProItemFbProzessModell>();

        [JsonIgnore] public Anlage Anlage { get; set; }

        public CSaGProItemFbProzessModell this[int iId] => Items.FirstOrDefault(i => i.ID == iId);

        /// <summary>The elements in tree order: each element after its parent, siblings in stored order.</summary>
        public List<CSaGProItemFbProzessModell> SortTreePosList()
        {
            var result = new List<CSaGProItemFbProzessModell>();
            var done = new HashSet<int>();
            void Add(int parent)
            {
                foreach (CSaGProItemFbProzessModell item in Items)
                {
                    int[] ids = (item.ArrayIDs ?? new int[0]).Where(i => i > 0).ToArray();
                    int own = ids.Length > 0 ? ids[ids.Length - 1] : 0;
                    if (own == parent && done.Add(item.ID))
                    {
                        result.Add(item);
                        Add(item.ID);
                    }
                }
            }
            Add(0);
            result.AddRange(Items.Where(i => done.Add(i.ID)));
            return result;
        }

        /// <summary>Process model element ID (key) to the station of the CPU that runs its function blocks.</summary>
        public Hashtable CreateTabPlanIDtoCpuID()
        {
            var tab = new Hashtable();
            foreach (CSaGPItemFunktionsbaustein fb in Anlage.FbCfg.Funktionsbausteine)
                if (fb.IdPlan > 0 && !tab.ContainsKey(fb.IdPlan)) tab.Add(fb.IdPlan, fb.Station);
            return tab;
        }
    }

    /// <summary>Administration of data points that others follow: an associated data point takes over the properties of its admin.</summary>
    public partial class AdminObjekt
    {
        /// <summary>Data point ID (key) to the ID of the data point that administers it.</summary>
        public Dictionary<uint, uint> Zuordnung { get; set; } = new Dictionary<uint, uint>();

        [JsonIgnore] public Anlage Anlage { get; set; }

        /// <summary>The ID of the data point that administers uiId; 0 if none.</summary>
        public uint AssocBy(uint uiId) => Zuordnung.TryGetValue(uiId, out uint admin) ? admin : 0;

        /// <summary>Gives the data points administered by dp its properties, texts and role.</summary>
        public void SyncPropertiesWithDp(CSaGPItemDatenpunkt dp)
        {
            foreach (KeyValuePair<uint, uint> pair in Zuordnung.Where(p => p.Value == dp.Id))
            {
                if (Anlage.FbCfg.DP(pair.Key) is CSaGPItemBACnetBasis target)
                {
                    target.Properties = dp.Properties;
                    target.Text = dp.Text;
                    target.Kommentar = dp.Kommentar;
                    target.SecurityRole = dp.SecurityRole;
                }
            }
        }
    }
}
