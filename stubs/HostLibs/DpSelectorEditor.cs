// Stand-in for the host's data-point library (SA_GProManageDpLib), part used by the graphic editor:
// request interfaces and the editor's data containers (configured animations, multi-language texts) stored as zipped JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;

namespace SA_GProManageDpLib
{
    public partial interface IRequestDatenpunkte
    {
        void SetUsedDPinSVG(uint uiID, uint uiIdGrafikPage);
    }

    public partial interface IRequestLanguageSupport { }

    public partial interface IRequestDescriptionGrafik
    {
        string GetName(uint uiId);
        string GetComment(uint uiId);
        bool IsValidName(uint uiId, string strName);
        bool SetName(uint uiId, string strName);
        bool SetComment(uint uiId, string strText);
    }

    public partial interface IVecEditorLog { }

    public partial interface IVecEditorManager
    {
        ListConfiguredAnimation.DataConfiguredAnimation GetListConfiguredAnimation(string strGrafikformat);
        void SetListConfiguredAnimation(int iCntDocChanges, ListConfiguredAnimation.DataConfiguredAnimation new_dcai);
    }

    /// <summary>JSON packed as base64 of GZip.</summary>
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
            using (var gz = new GZipStream(new MemoryStream(Convert.FromBase64String(str.Trim())), CompressionMode.Decompress))
            using (var reader = new StreamReader(gz, Encoding.UTF8))
                JsonConvert.PopulateObject(reader.ReadToEnd(), target);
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

        /// <summary>Always with the change log (the plug-in asks for nothing else).</summary>
        public string GetZippedJsonString(bool bWithChangeLog) => ZippedJson.Pack(this);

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
