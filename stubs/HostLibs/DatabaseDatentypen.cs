// Stand-in for the host's data types (IXRIRIO.GrafPro.Datentypen): data points, parameters, list parameter
// elements, curves, schedules, calendars, function blocks and the dimension list of a plant.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.E33_Utils.GrafPro.Interface;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.DataBase;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SaPluginInterface;

namespace IXRIRIO.GrafPro.Datentypen
{
    /// <summary>What data points and parameters have in common: a BACnet object with texts and a user role.</summary>
    public abstract class CSaGPItemBACnetBasis : IBACnet_Object, IBACnet_Object_MultiLanguage, IRoleDP, IInfoDP, IInfoDP_Base
    {
        public uint Id { get; set; }
        [JsonIgnore] public uint ID { get => Id; set => Id = value; }
        public string Name { get; set; } = "";
        [JsonConverter(typeof(StringEnumConverter))]
        public BACnet_Object_Type Object_Type { get; set; }
        /// <summary>Comment (a "$"-key or plain text).</summary>
        public string Kommentar { get; set; } = "";
        /// <summary>BACnet properties: one XML element, e.g. &lt;ANALOG_VALUE Units="$dim_grad_c" ScrollSchritt="0.5"/&gt;.</summary>
        public string Properties { get; set; } = "";
        /// <summary>Multi-language texts: { "DefaultKommentar": { "de": "..." }, "Beschreibung": { ... } }.</summary>
        public string Text { get; set; } = "";
        /// <summary>User role value (see GrafProSecurityRoles).</summary>
        public int Benutzerrolle { get; set; }
        /// <summary>ID of the function block (or schedule reference, Modbus or external source) the value comes from; 0 if none.</summary>
        public uint Source { get; set; }

        [JsonIgnore] public uint Object_Identifier => Id;
        [JsonIgnore] public string Object_Name => Name;
        [JsonIgnore] public string Object_Description { get => Kommentar; set => Kommentar = value ?? ""; }
        [JsonIgnore] public string Eigenschaften { get => Properties; set => Properties = value ?? ""; }
        [JsonIgnore] public string Typ => XML_BACnet.ObjectTypeToString(Object_Type);

        [JsonIgnore]
        public KeyValuePair<string, int> SecurityRole
        {
            get => GrafProSecurityRoles.GetSecRoleUser(Benutzerrolle);
            set => Benutzerrolle = value.Value;
        }

        /// <summary>The scroll step (KeyValuePair&lt;string,double&gt;) given by the "ScrollSchritt" property, or null.</summary>
        [JsonIgnore] public object ScrollSchritt => ScrollSchrittAus(Properties);

        /// <summary>True when the last UpdateWithWorkingCopy changed name, type or properties.</summary>
        [JsonIgnore] public bool LastUpdateBACnetDataChanged { get; private set; }

        public object Get_ObjectText(string strName) => new SaTextExt(Text).GetText(strName);

        /// <summary>Takes over the edited values of a working copy; returns the number of changed values.</summary>
        public int UpdateWithWorkingCopy(CSaGPItemBACnetBasis copy)
        {
            int n = 0;
            bool bacnet = false;
            if (Name != copy.Name) { Name = copy.Name; n++; bacnet = true; }
            if (Object_Type != copy.Object_Type) { Object_Type = copy.Object_Type; n++; bacnet = true; }
            if (Properties != copy.Properties) { Properties = copy.Properties; n++; bacnet = true; }
            if (Kommentar != copy.Kommentar) { Kommentar = copy.Kommentar; n++; }
            if (Text != copy.Text) { Text = copy.Text; n++; }
            if (Benutzerrolle != copy.Benutzerrolle) { Benutzerrolle = copy.Benutzerrolle; n++; }
            LastUpdateBACnetDataChanged = bacnet;
            return n;
        }

        internal static object ScrollSchrittAus(string strProperties)
        {
            try
            {
                var att = new Ixririo_BACnetXmlAtt(strProperties);
                return att.IsBACnetPropAvailable("ScrollSchritt") ? GrafProScrollSchritte.GetScrollSchritt(GpConvert.ToDouble(att.GetBACnetProp("ScrollSchritt"))) : null;
            }
            catch (System.Xml.XmlException) { return null; }
        }
    }

    /// <summary>A signal (data point) of the plant.</summary>
    public partial class CSaGPItemDatenpunkt : CSaGPItemBACnetBasis
    {
        /// <summary>Constant lists the point belongs to: 1 = characteristic values, 2 = counters.</summary>
        public int Sonderliste { get; set; }
    }

    /// <summary>A parameter of the plant and its connections to function block inputs.</summary>
    public partial class CSaGPItemParameter : CSaGPItemBACnetBasis
    {
        public List<CSaGPItemParameterConnection> Verbindungen { get; set; } = new List<CSaGPItemParameterConnection>();

        public List<CSaGPItemParameterConnection> EnumConnection()
        {
            foreach (CSaGPItemParameterConnection c in Verbindungen) c.ID = Id;
            return new List<CSaGPItemParameterConnection>(Verbindungen);
        }
    }

    /// <summary>Connection of a parameter (ID) to input EA of function block IdFB.</summary>
    public partial class CSaGPItemParameterConnection
    {
        public uint ID { get; set; }
        public uint IdFB { get; set; }
        public uint EA { get; set; }
    }

    /// <summary>The values of a list parameter: element number (uint) to TabParaFieldItem; stored as a list of the elements.</summary>
    [JsonConverter(typeof(TabParaFieldConverter))]
    public partial class TabParaField : Hashtable
    {
        /// <summary>Highest element number.</summary>
        public uint NumItem => Keys.Count == 0 ? 0 : Keys.Cast<uint>().Max();

        public void Add(TabParaFieldItem item) => this[item.Nr] = item;
    }

    internal class TabParaFieldConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(TabParaField).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, ((TabParaField)value).Values.OfType<TabParaFieldItem>().OrderBy(i => i.Nr).ToList());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var field = new TabParaField();
            if (reader.TokenType == JsonToken.Null) return field;
            foreach (TabParaFieldItem item in serializer.Deserialize<List<TabParaFieldItem>>(reader) ?? new List<TabParaFieldItem>())
                field.Add(item);
            return field;
        }
    }

    /// <summary>One element of a list parameter.</summary>
    public partial class TabParaFieldItem : IBACnet_Object_MultiLanguage, IRoleDP
    {
        public uint ItemId { get; set; }
        public uint Nr { get; set; }
        /// <summary>Own properties; empty: those of the list parameter.</summary>
        public string Eigenschaften { get; set; } = "";
        public string Kommentar { get; set; } = "";
        public string Text { get; set; } = "";
        public int Benutzerrolle { get; set; }

        [JsonIgnore]
        public KeyValuePair<string, int> SecurityRole
        {
            get => GrafProSecurityRoles.GetSecRoleUser(Benutzerrolle);
            set => Benutzerrolle = value.Value;
        }
    }

    /// <summary>A curve: its properties name the inputs (X, Y) of function block IdSource that hold its support points.</summary>
    public partial class CSaGProItemKennlinie : IDpInfoObjectData, IBACnet_Object_MultiLanguage, IRoleDP
    {
        public uint ID { get; set; }
        public uint IdSource { get; set; }
        public string Name { get; set; } = "";
        public string Kommentar { get; set; } = "";
        public string Text { get; set; } = "";
        public string Eigenschaften { get; set; } = "";
        public int Benutzerrolle { get; set; }

        [JsonIgnore]
        public KeyValuePair<string, int> SecurityRole
        {
            get => GrafProSecurityRoles.GetSecRoleUser(Benutzerrolle);
            set => Benutzerrolle = value.Value;
        }
    }

    /// <summary>What schedules and calendars have in common: a BACnet object of the given type with texts, a user role
    /// and the station it runs on.</summary>
    public abstract class CSaGPItemZeitBasis : IBACnet_Object, IBACnet_Object_MultiLanguage, IRoleDP
    {
        protected CSaGPItemZeitBasis(BACnet_Object_Type type)
        {
            Object_Type = type;
        }

        public uint ID { get; set; }
        public string Name { get; set; } = "";
        public string Kommentar { get; set; } = "";
        public string Text { get; set; } = "";
        public int Benutzerrolle { get; set; }
        public uint Station { get; set; }

        [JsonIgnore]
        public KeyValuePair<string, int> SecurityRole
        {
            get => GrafProSecurityRoles.GetSecRoleUser(Benutzerrolle);
            set => Benutzerrolle = value.Value;
        }

        [JsonIgnore] public uint Object_Identifier => ID;
        [JsonIgnore] public string Object_Name => Name;
        [JsonIgnore] public string Object_Description { get => Kommentar; set => Kommentar = value ?? ""; }
        [JsonIgnore] public BACnet_Object_Type Object_Type { get; }
        [JsonIgnore] public string Properties => "";
        public object Get_ObjectText(string strName) => new SaTextExt(Text).GetText(strName);
    }

    /// <summary>A schedule (a BACnet schedule object); ZpRefIds are the schedule reference data points that point to it.</summary>
    public partial class CSaGPItemSchedule : CSaGPItemZeitBasis, IGProSchedule
    {
        public CSaGPItemSchedule() : base(BACnet_Object_Type.OBJECT_SCHEDULE) { }

        /// <summary>Stored after the common fields.</summary>
        [JsonProperty(Order = 1)]
        public List<uint> ZpRefIds { get; set; } = new List<uint>();
    }

    /// <summary>A calendar (a BACnet calendar object).</summary>
    public partial class CSaGPItemCalendar : CSaGPItemZeitBasis, IGProCalendar
    {
        public CSaGPItemCalendar() : base(BACnet_Object_Type.OBJECT_CALENDAR) { }
    }

    public partial interface IFbData
    {
        object OValue { get; }
    }

    /// <summary>A function block: where it runs (Station), which process model element holds it (IdPlan), its inputs,
    /// and the visibility rules (Oskar) for the values that come from it.</summary>
    public partial class CSaGPItemFunktionsbaustein : IOskarManager
    {
        public uint Id { get; set; }
        public string Name { get; set; } = "";
        public uint Station { get; set; }
        public int IdPlan { get; set; }
        public List<XML_Input> Eingaenge { get; set; } = new List<XML_Input>();
        public List<DpInfo.SourceDpVisibilityDependency> OskarRegeln { get; set; } = new List<DpInfo.SourceDpVisibilityDependency>();

        public XML_Input Input(int iNr) => Eingaenge.FirstOrDefault(i => i.Nr == iNr);

        public IOskarData GetRelevantOskarData(int iIndex = 0) => iIndex >= 0 && iIndex < OskarRegeln.Count ? OskarRegeln[iIndex] : null;

        /// <summary>The data points the rules depend on.</summary>
        public List<uint> ListOskarIds() => OskarRegeln.Where(r => r.ID != 0).Select(r => r.ID).Distinct().ToList();
    }

    /// <summary>An input (EA number) of a function block.</summary>
    public partial class XML_Input
    {
        public uint Nr { get; set; }
        public string Bezeichnung { get; set; } = "";
    }

    /// <summary>The units ("$dim_..." keys) and their texts.</summary>
    public partial class SaDimensionListe
    {
        /// <summary>The text of a unit key; other text is returned as it is.</summary>
        public string ChkAndTranslateDim(string strDim) => LangUtils.TranslateCond((strDim ?? "").Trim());
    }
}
