// Stand-in for the host's data-point library (SA_GProManageDpLib), part used by the graphic editor:
// request interfaces and the editor's data containers (configured animations, multi-language texts) stored as zipped JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace SA_GProManageDpLib
{
    public partial interface IRequestDatenpunkte
    {
        Dictionary<uint, ItemDpObject> CompleteTabDP(Dictionary<uint, ItemDpObject> tab);
        ItemDpSelectorList GetList(List<string> listFilter = null);
        ItemDpSelectorList GetListLParaItem(uint uiID);
        KeyValuePair<string, Dictionary<string, ItemDpSelectorList>> GetKatLists(List<string> listFilter = null);
        ItemDpSelectorList GetSVGs(List<string> listFilter = null);
        int GetFromDP(out string strIPAdress, out uint uiStation, uint uiIdDP);
        int GetPropertiesFromDP(out string strName, out string strDescription, out string strProperties, out string strKenner,
            out string strTyp, out string strSubTyp, out string strEinheit, out string strUG, out string strOG, out string strCntElem,
            uint uiIdDP);
        Dictionary<int, string> GetErsatztexteFromDP(uint uiIdDP);
        string GetNkFormatFromDP(uint uiIdDP);
        void SetUsedDPinSVG(uint uiID, uint uiIdGrafikPage);
        Dictionary<string, ItemDpObject> GetFromDpName(Dictionary<string, ItemDpObject> tab);
        Dictionary<uint, ItemDpObject> GetFromDpID(Dictionary<uint, ItemDpObject> tab);
    }

    public partial interface IRequestLanguageSupport
    {
        string Translate(string str);
        string Translate(string str, bool bCond, string strLanguage = null);
        string TranslateKommentarFromText(string str, string strLanguage = null);
        string TranslateBeschreibungFromText(string str, string strLanguage = null);
        string TranslateErsatztext(string str, string strLanguage = null);
    }

    public partial interface IRequestDescriptionGrafik
    {
        string GetName(uint uiId);
        string GetComment(uint uiId);
        bool IsValidName(uint uiId, string strName);
        bool SetName(uint uiId, string strName);
        bool SetComment(uint uiId, string strText);
    }

    public partial interface IVecEditorLog
    {
        string GetInfo(string strKenner);
        void Errors(string strText, bool bLogFile);
        void Warning(string strText, bool bLogFile);
        void Message(string strText, bool bLogFile);
        void Action(string strText, bool bLogFile);
    }

    public partial interface IVecEditorManager
    {
        bool GetEditorManagerData(out string strConfiguredDP, out string strMultiLang);
        ListConfiguredAnimation.DataConfiguredAnimation GetListConfiguredAnimation();
        ListConfiguredAnimation.DataConfiguredAnimation GetListConfiguredAnimation(string strGrafikformat);
        void SetListConfiguredAnimation(int iCntDocChanges, ListConfiguredAnimation.DataConfiguredAnimation new_dcai);
        Dictionary<string, KeyValuePair<bool, string>> EnumSupportedLanguage();
        string CurrentLanguage();
        bool IsItemMultiLangTextAvailable(string strGuid);
        VecEditorMultiLanguage.ItemVecEditorMultiLanguage GetItemMultiLangText(string strGuid);
        bool SetItemMultiLangText(string strGuid, VecEditorMultiLanguage.ItemVecEditorMultiLanguage oValue);
    }

    /// <summary>JSON packed as base64 of GZip; plain JSON is read as well.</summary>
    internal static class ZippedJson
    {
        internal static string Pack(object o)
        {
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o));
            using (var ms = new MemoryStream())
            {
                using (var gz = new GZipStream(ms, CompressionMode.Compress)) gz.Write(data, 0, data.Length);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        internal static void Unpack(string str, object target)
        {
            if (string.IsNullOrWhiteSpace(str)) return;
            string json = str.TrimStart();
            if (!json.StartsWith("{"))
            {
                using (var gz = new GZipStream(new MemoryStream(Convert.FromBase64String(str.Trim())), CompressionMode.Decompress))
                using (var reader = new StreamReader(gz, Encoding.UTF8))
                    json = reader.ReadToEnd();
            }
            JsonConvert.PopulateObject(json, target);
        }
    }

    /// <summary>The animations configured in a graphic, per graphic format, with a change log per format.</summary>
    public partial class ListConfiguredAnimation
    {
        public class ItemConfiguredAnimation
        {
            public uint ID { get; set; }
            public string Status { get; set; } = "";
            public string RangeUsedValue { get; set; } = "";
            public bool Deleted { get; set; }
            public bool PropertiesChanged { get; set; }
            public bool Confirmed { get; set; } = true;
        }

        public partial class DataConfiguredAnimation
        {
            public DataConfiguredAnimation() { }
            public DataConfiguredAnimation(DataConfiguredAnimation other)
            {
                if (other != null) JsonConvert.PopulateObject(JsonConvert.SerializeObject(other), this);
            }

            public string IdGrafikFormat { get; set; } = "";
            public string TextGrafikFormat { get; set; } = "";
            /// <summary>Animations by their key in the graphic.</summary>
            public Dictionary<string, ItemConfiguredAnimation> Tab { get; set; } = new Dictionary<string, ItemConfiguredAnimation>();

            public bool IsEqual(DataConfiguredAnimation other) =>
                other != null && JsonConvert.SerializeObject(this) == JsonConvert.SerializeObject(other);

            /// <summary>Counts the animations: linked and confirmed, without data point (ID 0), not confirmed.</summary>
            public void GetEditorStatistic(ref int cntDefined, ref int cntNotDefined, ref int cntNotConfirmed)
            {
                foreach (ItemConfiguredAnimation item in Tab.Values)
                {
                    if (item.ID == 0) cntNotDefined++;
                    else if (!item.Confirmed) cntNotConfirmed++;
                    else cntDefined++;
                }
            }
        }

        public ListConfiguredAnimation(string strZippedJson) { ZippedJson.Unpack(strZippedJson, this); }

        /// <summary>Configuration per graphic format ID ("" for the base format).</summary>
        public Dictionary<string, DataConfiguredAnimation> Data { get; set; } = new Dictionary<string, DataConfiguredAnimation>();

        /// <summary>Change log per graphic format: entries "kind;user;time" (D: document, A: animations).</summary>
        public Dictionary<string, List<object>> DTchange { get; set; } = new Dictionary<string, List<object>>();

        public string GetZippedJsonString(bool bWithChangeLog)
        {
            if (bWithChangeLog) return ZippedJson.Pack(this);
            return ZippedJson.Pack(new { Data });
        }

        /// <summary>Text of the change log of a format ("$arg1$" stands for the graphic's name), null without log.</summary>
        public string GetChangeInfo(string strGrafikFormat)
        {
            if (strGrafikFormat == null || !DTchange.TryGetValue(strGrafikFormat, out List<object> list) || list == null || list.Count == 0)
                return null;
            var sb = new StringBuilder("$arg1$");
            foreach (object entry in list)
            {
                string[] parts = Convert.ToString(entry).Split(new[] { ';' }, 3);
                string strKind = parts[0] == "D" ? "Dokument" : parts[0] == "A" ? "Animationen" : parts[0];
                sb.Append(Environment.NewLine).Append(strKind);
                if (parts.Length > 1) sb.Append(": ").Append(parts[1]);
                if (parts.Length > 2) sb.Append(" (").Append(parts[2]).Append(")");
            }
            return sb.ToString();
        }
    }

    /// <summary>Multi-language texts of a graphic, per graphic format and text GUID.</summary>
    public partial class VecEditorMultiLanguage
    {
        public partial class ItemVecEditorMultiLanguage
        {
            public string DefaultText { get; set; } = "";
            public List<string> ErsatzTexte { get; set; } = new List<string>();
        }

        public class DataMultiLanguage
        {
            public Dictionary<string, ItemVecEditorMultiLanguage> Tab { get; set; } = new Dictionary<string, ItemVecEditorMultiLanguage>();
        }

        public VecEditorMultiLanguage(string strZippedJson) { ZippedJson.Unpack(strZippedJson, this); }

        public Dictionary<string, DataMultiLanguage> Data { get; set; } = new Dictionary<string, DataMultiLanguage>();

        public string GetZippedJsonString() => ZippedJson.Pack(this);
    }
}
