/*
 * This class answers a graphic exporter's data-point queries by looking each ID up in the IDpInfo
 * passed to the constructor and reading the BACnet object held as that entry's value. GetObject is
 * the shared lookup behind property, substitute-text, decimal-format and ID-completion answers.
 * SetUsedDPinSVG records every use in two tables: a per-page list of distinct IDs, which
 * BuildUsedIdListeFrom formats as hex, and a grid table numbered by first use, exposed by
 * TabUsedDpInSvgGrafik. Selection lists come back empty and name lookup returns its input
 * unchanged. Translation goes to LangUtils or to a named text item, defaulting to
 * LangUtils.LanguageWithoutUpdate when no language is given.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DbUtils;
using SaPluginInterface;
using SA_GProManageDpLib;

namespace ObsaNor
{
    /// <summary>
    /// Daten-Proxy für den Export der Grafiken (Web-Dateien): beantwortet die Datenpunkt-Anfragen
    /// des Exporters über die DpInfo und merkt sich jeden Datenpunkt, den eine Grafik-Seite benutzt.
    /// Gegenstück zu ProxyDataGrafikEditor, der den Editor bedient.
    /// </summary>
    public class ProxyCreatorGrafikEditor : IRequestDatenpunkte, IRequestLanguageSupport
    {
        #region Members
        protected IDpInfo m_infoDP = null;
        // Datenpunkt-ID -> Rastereintrag, in der Reihenfolge der ersten Anfrage
        protected Dictionary<uint, ItemDpVisuGrid> m_tabUsedDpInSvgGrafik = new Dictionary<uint, ItemDpVisuGrid>();
        // Grafik-Seite -> benutzte Datenpunkt-IDs
        protected Dictionary<uint, List<uint>> m_tabUsedDpInGrafikPage = new Dictionary<uint, List<uint>>();
        #endregion

        public ProxyCreatorGrafikEditor(IDpInfo infoDP)
        {
            m_infoDP = infoDP;
        }

        /// <summary>
        /// Alle Datenpunkte, die der Exporter als benutzt gemeldet hat.
        /// </summary>
        public Dictionary<uint, ItemDpVisuGrid> TabUsedDpInSvgGrafik
        {
            get { return m_tabUsedDpInSvgGrafik; }
        }

        /// <summary>
        /// IDs der Datenpunkte einer Grafik-Seite als Hex-Liste "0x00000001 0x00000002 ".
        /// </summary>
        public string BuildUsedIdListeFrom(uint uiIdGrafikPage)
        {
            StringBuilder sb = new StringBuilder();
            // A page that never reported a data point yields "". Otherwise each ID is written as
            // eight hex digits plus a trailing space, e.g. IDs 1 and 255 give "0x00000001
            // 0x000000FF ".
            if (m_tabUsedDpInGrafikPage.ContainsKey(uiIdGrafikPage))
            {
                foreach (uint uiID in m_tabUsedDpInGrafikPage[uiIdGrafikPage])
                    sb.Append("0x" + uiID.ToString("X8") + " ");
            }
            return sb.ToString();
        }

        protected IBACnet_Object GetObject(uint uiIdDP)
        {
            IDpData data = m_infoDP.GetTabInfoObject(uiIdDP) as IDpData;
            // Null comes back both when the entry is missing or not an IDpData and when its Value
            // is not an IBACnet_Object. Callers treat either case as an unknown data point.
            return (data != null) ? data.Value as IBACnet_Object : null;
        }

        #region Implementation of Interface IRequestDatenpunkte
        public Dictionary<uint, ItemDpObject> CompleteTabDP(Dictionary<uint, ItemDpObject> tab)
        {
            // The same dictionary is filled in place and returned.
            return GetFromDpID(tab);
        }

        // Beim Export wird nichts ausgewählt: es gibt keine Auswahllisten.
        public ItemDpSelectorList GetList(List<string> listFilter = null) { return new ItemDpSelectorList(); }
        public ItemDpSelectorList GetListLParaItem(uint uiID) { return new ItemDpSelectorList(); }
        public KeyValuePair<string, Dictionary<string, ItemDpSelectorList>> GetKatLists(List<string> listFilter = null)
        {
            return new KeyValuePair<string, Dictionary<string, ItemDpSelectorList>>("", new Dictionary<string, ItemDpSelectorList>());
        }
        public ItemDpSelectorList GetSVGs(List<string> listFilter = null) { return new ItemDpSelectorList(); }

        /// <summary>
        /// Station und IP-Adresse der Station, in der der Datenpunkt liegt; -1 wenn unbekannt.
        /// </summary>
        public int GetFromDP(out string strIPAdress, out uint uiStation, uint uiIdDP)
        {
            strIPAdress = "";
            uiStation = 0;
            IDpData data = m_infoDP.GetTabInfoObject(uiIdDP) as IDpData;
            if (data == null)
                return -1;
            // Station, in der die Quelle des Datenpunkts liegt
            uiStation = data.TabValueUsedInStation.Keys.Cast<uint>().FirstOrDefault();
            // When TabValueUsedInStation is empty, FirstOrDefault leaves uiStation at 0, and the
            // address is still looked up for station 0.
            strIPAdress = m_infoDP.GetIpAdresseFromStation(uiStation);
            // Success is 0 here, while GetPropertiesFromDP reports success as 1; both use -1 for
            // an unknown data point.
            return 0;
        }

        public int GetPropertiesFromDP(out string strName, out string strDescription, out string strProperties, out string strKenner,
            out string strTyp, out string strSubTyp, out string strEinheit, out string strUG, out string strOG, out string strCntElem,
            uint uiIdDP)
        {
            // Every output starts as "" so that each one is assigned even on the -1 path.
            // strSubTyp and strCntElem stay "" on success too.
            strCntElem = strOG = strUG = strEinheit = strSubTyp = strTyp = strProperties = strDescription = strName = "";
            // The Kenner comes from the ID alone, so it is filled even when no object is found.
            strKenner = IdMgr.GetKennerFromID(uiIdDP).ToString();
            IBACnet_Object obj = GetObject(uiIdDP);
            if (obj == null)
                return -1;
            strName = obj.Object_Name;
            strDescription = obj.Object_Description;
            strProperties = obj.Properties;
            strTyp = obj.Object_Type.ToString();
            // Unit and the lower and upper limits are read from the object's Properties string,
            // not from separate object members.
            Ixririo_BACnetXmlAtt att = new Ixririo_BACnetXmlAtt(strProperties);
            strEinheit = att.GetBACnetProp("Units");
            strUG = att.GetBACnetProp("Min_Pres_Value");
            strOG = att.GetBACnetProp("Max_Pres_Value");
            return 1;
        }

        public Dictionary<int, string> GetErsatztexteFromDP(uint uiIdDP)
        {
            Dictionary<int, string> tab = new Dictionary<int, string>();
            IBACnet_Object obj = GetObject(uiIdDP);
            // A missing object gives an empty dictionary. Otherwise exactly keys 0 and 1 are
            // added, each passing its own index to TranslateEST.
            if (obj != null)
            {
                Ixririo_BACnetXmlAtt att = new Ixririo_BACnetXmlAtt(obj.Properties);
                tab.Add(0, m_infoDP.TranslateEST(0, att.GetBACnetProp("txt0"), null));
                tab.Add(1, m_infoDP.TranslateEST(1, att.GetBACnetProp("txt1"), null));
            }
            return tab;
        }

        public string GetNkFormatFromDP(uint uiIdDP)
        {
            IBACnet_Object obj = GetObject(uiIdDP);
            // A missing object yields an empty format string.
            return (obj != null) ? new Ixririo_BACnetXmlAtt(obj.Properties).GetBACnetProp("nk") : "";
        }

        /// <summary>
        /// Merkt sich den Datenpunkt für die Grafik-Seite (jeder nur einmal je Seite).
        /// </summary>
        public void SetUsedDPinSVG(uint uiID, uint uiIdGrafikPage)
        {
            if (!m_tabUsedDpInGrafikPage.ContainsKey(uiIdGrafikPage))
                m_tabUsedDpInGrafikPage.Add(uiIdGrafikPage, new List<uint>());
            // Repeated calls for the same page and ID are ignored, so each page lists an ID once,
            // in order of first report.
            if (!m_tabUsedDpInGrafikPage[uiIdGrafikPage].Contains(uiID))
                m_tabUsedDpInGrafikPage[uiIdGrafikPage].Add(uiID);

            // The grid table is global across pages. Its row index is Count before the add, so
            // rows are numbered by first use: reports of IDs 7, 3, 7 give 7 row 0 and 3 row 1.
            if (!m_tabUsedDpInSvgGrafik.ContainsKey(uiID))
            {
                IBACnet_Object obj = GetObject(uiID);
                // The entry is created even without an object, with empty name and description,
                // and it is not looked up again later.
                m_tabUsedDpInSvgGrafik.Add(uiID, new ItemDpVisuGrid(m_tabUsedDpInSvgGrafik.Count, uiID,
                    (obj != null) ? obj.Object_Name : "", (obj != null) ? obj.Object_Description : ""));
            }
        }

        public Dictionary<string, ItemDpObject> GetFromDpName(Dictionary<string, ItemDpObject> tab)
        {
            // Über die DpInfo sind Datenpunkte nur per ID erreichbar.
            return tab;
        }

        public Dictionary<uint, ItemDpObject> GetFromDpID(Dictionary<uint, ItemDpObject> tab)
        {
            // The keys are copied with ToList because assigning tab[uiID] while enumerating Keys
            // would invalidate the enumerator. IDs without an object keep their previous value.
            foreach (uint uiID in tab.Keys.ToList())
            {
                IBACnet_Object obj = GetObject(uiID);
                if (obj != null)
                    tab[uiID] = new ItemDpObjectEx(uiID, obj.Object_Name, obj.Object_Type.ToString(), obj.Object_Description,
                                                   obj.Properties, "", "", obj.SecurityRole);
            }
            return tab;
        }
        #endregion

        #region Implementation of Interface IRequestLanguageSupport
        public string Translate(string str)
        {
            return LangUtils.Translate(str);
        }
        public string Translate(string str, bool bCond, string strLanguage = null)
        {
            // With no language given, LanguageWithoutUpdate is used.
            string strLanguage2 = (strLanguage != null ? strLanguage : LangUtils.LanguageWithoutUpdate);
            // bCond chooses between the conditional translation and the plain one.
            return bCond ? LangUtils.TranslateCond_L(str, strLanguage2) : LangUtils.Translate_L(str, strLanguage2);
        }
        public string TranslateKommentarFromText(string str, string strLanguage = null)
        {
            return TranslateTextItem(str, "DefaultKommentar", strLanguage);
        }
        public string TranslateBeschreibungFromText(string str, string strLanguage = null)
        {
            return TranslateTextItem(str, "Beschreibung", strLanguage);
        }
        public string TranslateErsatztext(string str, string strLanguage = null)
        {
            return LangUtils.Translate_L(str, strLanguage != null ? strLanguage : LangUtils.LanguageWithoutUpdate);
        }
        // Text eines Eintrags in der gewünschten Sprache, null wenn Eintrag oder Sprache fehlen
        protected string TranslateTextItem(string str, string strName, string strLanguage)
        {
            // str is parsed as an SaTextExt, and the entry named strName is taken from it. The
            // result is null if the entry or the language is absent; otherwise the value is
            // returned trimmed.
            SaTextExtObject.TextItem textItem = new SaTextExt(str).GetText(strName);
            SaTextExtObject.TextItem.TextLangItem textLangItem = (textItem != null) ?
                textItem.Get(strLanguage != null ? strLanguage : LangUtils.LanguageWithoutUpdate) : null;
            return (textLangItem != null) ? textLangItem.Value.Trim() : null;
        }
        #endregion
    }
}
