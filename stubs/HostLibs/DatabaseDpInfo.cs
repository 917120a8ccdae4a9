// Stand-in for the host's data point info (IXRIRIO.GrafPro.DataBase.DpInfo): look-ups over the data points, sources,
// curves and graphics of one plant, as the web export and the dialogs use them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.Datentypen;
using SaPluginInterface;

namespace IXRIRIO.GrafPro.DataBase
{
    public partial class DpInfo : IDpInfo
    {
        /// <summary>Visibility rule: the value is shown while data point ID has one of the bits of VisuMask.</summary>
        public partial class SourceDpVisibilityDependency : IOskarData
        {
            public uint ID { get; set; }
            public uint VisuMask { get; set; }

            public SourceDpVisibilityDependency() { }

            public SourceDpVisibilityDependency(SourceDpVisibilityDependency src)
            {
                Set(src);
            }

            public void Set(SourceDpVisibilityDependency src)
            {
                ID = src?.ID ?? 0;
                VisuMask = src?.VisuMask ?? 0;
            }

            /// <summary>("0x" + ID, "0x" + mask) in eight hex digits; empty when no data point is set.</summary>
            public KeyValuePair<string, string> CalcOskar() =>
                ID == 0 ? new KeyValuePair<string, string>("", "")
                        : new KeyValuePair<string, string>("0x" + ID.ToString("X8"), "0x" + VisuMask.ToString("X8"));
        }

        /// <summary>Info entry of a function block.</summary>
        public partial class FbData : IFbData, IDpInfoObjectData
        {
            public FbData(CSaGPItemFunktionsbaustein fb)
            {
                OValue = fb;
                Station = fb.Station;
            }

            public object OValue { get; }
            public uint Station { get; }
        }

        /// <summary>A source of data points other than a function block (stored in the plant).</summary>
        public abstract class QuellData : IDpInfoObjectData
        {
            public uint ID { get; set; }
            public string Name { get; set; } = "";
            public uint Station { get; set; }
        }

        /// <summary>A schedule reference source of data points.</summary>
        public partial class ZpRefData : QuellData { }

        /// <summary>A Modbus source of data points.</summary>
        public partial class ModbusData : QuellData { }

        /// <summary>An external source of data points.</summary>
        public partial class ExternData : QuellData { }

        /// <summary>Info entry of a data point, parameter, schedule or calendar.</summary>
        public partial class DpData : IDpData
        {
            public DpData(object oValue, uint uiSource, uint uiStation)
            {
                Value = oValue;
                Source = uiSource;
                if (uiStation != 0) TabValueUsedInStation.Add(uiStation, null);
            }

            public object Value { get; }
            public uint Source { get; }
            /// <summary>Stations (keys) that use the value.</summary>
            public Hashtable TabValueUsedInStation { get; } = new Hashtable();
        }

        private readonly Anlage m_anlage;
        private Dictionary<uint, int> m_tabRole;
        private Dictionary<uint, double> m_tabScroll;
        private Dictionary<uint, IOskarManager> m_tabOskar;
        private Hashtable m_tabVisuCfg;

        public DpInfo(Anlage anlage)
        {
            m_anlage = anlage;
        }

        private FbKonfiguration Fb => m_anlage.FbCfg;

        public Dictionary<string, Hashtable> SymtabCreation_TempCache { get; } = new Dictionary<string, Hashtable>();

        /// <summary>Configuration GUID (key) to its data sheets (data sheet GUID to CSaGPItemVisuObjektData).</summary>
        public Hashtable TabVisuCfgDatenblaetter
        {
            get
            {
                if (m_tabVisuCfg == null)
                {
                    m_tabVisuCfg = new Hashtable();
                    foreach (CSaGPItemVisuObjektEnum cfg in m_anlage.VISUAL_ENUM.GetListVisuObjects())
                        m_tabVisuCfg[cfg.IdentGuid] = cfg.GetTabDatenBlaetter();
                }
                return m_tabVisuCfg;
            }
        }

        public List<KeyValuePair<string, string>> TabVisuShortcuts => new List<KeyValuePair<string, string>>(Fb.VisuShortcuts);

        /// <summary>The schedule reference, Modbus or external source with that ID; null if none.</summary>
        private QuellData Quelle(uint uiId) =>
            Fb.ZpRefs.Concat<QuellData>(Fb.Modbus).Concat(Fb.Extern).FirstOrDefault(q => q.ID == uiId);

        /// <summary>Station of the function block or source with that ID; 0 if none.</summary>
        internal uint StationOf(uint uiSource)
        {
            if (uiSource == 0) return 0;
            return Fb.GetFB(uiSource)?.Station ?? Quelle(uiSource)?.Station ?? 0;
        }

        public IDpInfoObjectData GetTabInfoObject(uint uiId)
        {
            if (uiId == 0) return null;
            if (Fb.SIG.Get(uiId) is CSaGPItemDatenpunkt dp) return new DpData(dp, dp.Source, StationOf(dp.Source));
            if (Fb.PARA.GetParameter(uiId) is CSaGPItemParameter para) return new DpData(para, para.Source, StationOf(para.Source));
            if (Fb.Zeitplaene.FirstOrDefault(z => z.ID == uiId) is CSaGPItemSchedule schedule) return new DpData(schedule, 0, schedule.Station);
            if (Fb.Kalender.FirstOrDefault(k => k.ID == uiId) is CSaGPItemCalendar calendar) return new DpData(calendar, 0, calendar.Station);
            if (Fb.Kennlinie.GetKennlinie(uiId) is CSaGProItemKennlinie kl) return kl;
            if (Fb.GetFB(uiId) is CSaGPItemFunktionsbaustein fb) return new FbData(fb);
            return (IDpInfoObjectData)Quelle(uiId) ?? m_anlage.VISUAL_ENUM.GetItemGrafik(uiId);
        }

        public DpData GetDP(uint uiId) => GetTabInfoObject(uiId) as DpData;

        public IBACnet_Object Value(uint uiId) => Fb.DP(uiId) as IBACnet_Object;

        /// <summary>The list parameter ID and the element, as KeyValuePair&lt;uint, TabParaFieldItem&gt;; null if uiId is no list element.</summary>
        public object GetListenParameterItemObject(uint uiId)
        {
            TabParaFieldItem item = Fb.PARA.GetItemListenParameter(out uint uiParaId, out _, uiId);
            return item != null ? new KeyValuePair<uint, TabParaFieldItem>(uiParaId, item) : null;
        }

        public string TranslateEST(int iIndex, string strText, LangUtilsDyn lang) => ManageEST.TranslateEST(iIndex, strText, lang);

        /// <summary>The state texts joined by strSeparator; iCount becomes the number of states.</summary>
        public StringBuilder TranslateEST(ref int iCount, BACnetAttList listTexts, string strSeparator, LangUtilsDyn lang)
        {
            var sb = new StringBuilder();
            int size = listTexts?.Size ?? 0;
            for (uint i = 0; i < size; i++)
            {
                string text = "";
                listTexts.GetAt(ref text, i);
                if (i > 0) sb.Append(strSeparator);
                sb.Append(TranslateEST((int)i, text, lang));
            }
            iCount = size;
            return sb;
        }

        public List<uint> GetIdScheduleFromZpRefId(uint uiIdZpRef) =>
            Fb.Zeitplaene.Where(z => z.ZpRefIds.Contains(uiIdZpRef)).Select(z => z.ID).ToList();

        public List<uint> GetListCalendar() => Fb.Kalender.Select(k => k.ID).ToList();

        /// <summary>Graphic ID to graphic, for the graphics that have a display format strFormatGuid ("" : all graphics).</summary>
        public Dictionary<uint, object> GetListAllGrafikWithFormat(string strFormatGuid)
        {
            var tab = new Dictionary<uint, object>();
            foreach (KeyValuePair<uint, CSaGPItemVisuObjektGrafik> pair in m_anlage.VISUAL_ENUM.GetListVisuObjektGrafik(false))
            {
                if (string.IsNullOrEmpty(strFormatGuid) || pair.Value.VisuCfgExt.GetMultiDisplayFormatObjectGrafik(strFormatGuid) != null)
                    tab.Add(pair.Key, pair.Value);
            }
            return tab;
        }

        /// <summary>Station to IP address of the plant's CPUs.</summary>
        public List<KeyValuePair<uint, string>> GetIpListeFromCPUs() =>
            m_anlage.CPUs.Select(c => new KeyValuePair<uint, string>(c.Station, c.IpAdr ?? "")).ToList();

        public string GetIpAdresseFromStation(uint uiStation) =>
            m_anlage.CPUs.FirstOrDefault(c => c.Station == uiStation)?.IpAdr ?? "";

        /// <summary>The IP address of the CPU that produces the data point; "" if unknown.</summary>
        public string GetIpAdresseFromDP(uint uiId)
        {
            uint source = (Fb.DP(uiId) as CSaGPItemBACnetBasis)?.Source ?? 0;
            return GetIpAdresseFromStation(StationOf(source));
        }

        /// <summary>The data points of the station (0xFFFF and above: all) that are in the constant lists of iTyp
        /// (bit 1 characteristic values, bit 2 counters), as ID and ItemDpVisuGrid.</summary>
        public List<KeyValuePair<uint, object>> CreateSpecialListFromStation(uint uiStation, int iTyp)
        {
            return Fb.SIG.Items
                .Where(d => (d.Sonderliste & iTyp) != 0 && (uiStation >= 0xFFFF || StationOf(d.Source) == uiStation))
                .Select(d => new KeyValuePair<uint, object>(d.Id, new ItemDpVisuGrid(-1, d.Id, d.Name, d.Kommentar)))
                .ToList();
        }

        /// <summary>Fills the list (value) of each process model element ID (key) with the data points and parameters of
        /// the function blocks on that element, leaving out IDs that are keys of tabLastImport or already in the list.</summary>
        public Hashtable CompleteTabWithExportedDP(Hashtable tabProzessModell, Hashtable tabLastImport)
        {
            if (tabProzessModell == null) return new Hashtable();
            foreach (object key in tabProzessModell.Keys.Cast<object>().ToList())
            {
                if (!(tabProzessModell[key] is List<ItemDpVisuGrid> list)) continue;
                int idPlan = Convert.ToInt32(key);
                var fbIds = new HashSet<uint>(Fb.Funktionsbausteine.Where(f => f.IdPlan == idPlan).Select(f => f.Id));
                IEnumerable<CSaGPItemBACnetBasis> items = Fb.SIG.Items.Cast<CSaGPItemBACnetBasis>().Concat(Fb.PARA.Items);
                foreach (CSaGPItemBACnetBasis item in items.Where(i => fbIds.Contains(i.Source)))
                {
                    if (tabLastImport != null && tabLastImport.ContainsKey(item.Id)) continue;
                    if (list.Any(v => v.ID == item.Id)) continue;
                    list.Add(new ItemDpVisuGrid(-1, item.Id, item.Name, item.Kommentar));
                }
            }
            return tabProzessModell;
        }

        /// <summary>Value ID to user role value (data points, parameters, list elements, curves, schedules, calendars).</summary>
        public Dictionary<uint, int> CreateTabDpToRole(bool bRefresh = true)
        {
            if (!bRefresh && m_tabRole != null) return m_tabRole;
            var tab = new Dictionary<uint, int>();
            void Add(uint id, int role) { if (!tab.ContainsKey(id)) tab.Add(id, role); }
            foreach (CSaGPItemDatenpunkt d in Fb.SIG.Items) Add(d.Id, d.Benutzerrolle);
            foreach (CSaGPItemParameter p in Fb.PARA.Items)
            {
                Add(p.Id, p.Benutzerrolle);
                if (p is CSaGPItemListenParameter lp && lp.WerteFeld != null)
                    foreach (TabParaFieldItem i in lp.WerteFeld.Values.OfType<TabParaFieldItem>()) Add(i.ItemId, i.Benutzerrolle);
            }
            foreach (CSaGProItemKennlinie k in Fb.Kennlinie.Items) Add(k.ID, k.Benutzerrolle);
            foreach (CSaGPItemSchedule z in Fb.Zeitplaene) Add(z.ID, z.Benutzerrolle);
            foreach (CSaGPItemCalendar c in Fb.Kalender) Add(c.ID, c.Benutzerrolle);
            return m_tabRole = tab;
        }

        /// <summary>Value ID to scroll step, for the data points, parameters and list elements that have one
        /// (a list element without properties of its own takes that of its list).</summary>
        public Dictionary<uint, double> CreateTabDpToScrollSchritt(bool bRefresh = true)
        {
            if (!bRefresh && m_tabScroll != null) return m_tabScroll;
            var tab = new Dictionary<uint, double>();
            void Add(uint id, object step) { if (step is KeyValuePair<string, double> kvp && !tab.ContainsKey(id)) tab.Add(id, kvp.Value); }
            foreach (CSaGPItemDatenpunkt d in Fb.SIG.Items) Add(d.Id, d.ScrollSchritt);
            foreach (CSaGPItemParameter p in Fb.PARA.Items)
            {
                Add(p.Id, p.ScrollSchritt);
                if (p is CSaGPItemListenParameter lp && lp.WerteFeld != null)
                    foreach (TabParaFieldItem i in lp.WerteFeld.Values.OfType<TabParaFieldItem>())
                        Add(i.ItemId, CSaGPItemBACnetBasis.ScrollSchrittAus(string.IsNullOrWhiteSpace(i.Eigenschaften) ? p.Properties : i.Eigenschaften));
            }
            return m_tabScroll = tab;
        }

        /// <summary>Value ID to the function block it comes from, for blocks that have visibility rules (Oskar).</summary>
        public Dictionary<uint, IOskarManager> CreateTabDpToOskarFBs(bool bRefresh = true)
        {
            if (!bRefresh && m_tabOskar != null) return m_tabOskar;
            var tab = new Dictionary<uint, IOskarManager>();
            var fbs = Fb.Funktionsbausteine.Where(f => f.OskarRegeln.Count > 0).ToDictionary(f => f.Id);
            foreach (CSaGPItemBACnetBasis item in Fb.SIG.Items.Cast<CSaGPItemBACnetBasis>().Concat(Fb.PARA.Items))
                if (fbs.TryGetValue(item.Source, out CSaGPItemFunktionsbaustein fb) && !tab.ContainsKey(item.Id)) tab.Add(item.Id, fb);
            return m_tabOskar = tab;
        }
    }
}
