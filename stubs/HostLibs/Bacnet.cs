// Stand-in for the host's BACnet object library (IXRIRIO.GrafPro.BACnet): object types, the object interfaces
// and the property-string parser. A property string is one XML element whose name is the object kind and whose
// attributes are the properties, e.g. <ANALOG_VALUE Units="$dim_grad_c" Min_Pres_Value="0" Max_Pres_Value="100"/>.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace IXRIRIO.GrafPro.BACnet
{
    public enum BACnet_Object_Type
    {
        OBJECT_ANALOG_VALUE = 2,
        ANALOG_VALUE = OBJECT_ANALOG_VALUE,
        OBJECT_BINARY_INPUT = 3,
        OBJECT_BINARY_OUTPUT = 4,
        OBJECT_BINARY_VALUE = 5,
        BINARY_VALUE = OBJECT_BINARY_VALUE,
        OBJECT_CALENDAR = 6,
        OBJECT_SCHEDULE = 17,
        OBJECT_MULTI_STATE_VALUE = 19,
        OBJECT_MULTISTATE_VALUE = OBJECT_MULTI_STATE_VALUE,
        MULTI_STATE_VALUE = OBJECT_MULTI_STATE_VALUE,
        OBJECT_COLOR_VALUE = 63,
        OBJECT_BINARY_VALUE_Multistate = 105,
        OBJECT_BINARY_VALUE_PROP = 106,

        // List parameters: analog, binary, multistate.
        OBJECT_LISTENPARAA = 300,
        ANALOG_LIST = OBJECT_LISTENPARAA,
        OBJECT_PARAMETER_LIST = OBJECT_LISTENPARAA,
        OBJECT_LISTENPARAB = 301,
        BINARY_LIST = OBJECT_LISTENPARAB,
        OBJECT_FILE_FORMAT = OBJECT_LISTENPARAB,
        OBJECT_LISTENPARAM = 302,
        MULTISTATE_LIST = OBJECT_LISTENPARAM,
        OBJECT_ALARM_VALUE = OBJECT_LISTENPARAM,

        IXRIRIO_PROP_BASIS_PA_ANALOG = 400,
        IXRIRIO_PROP_BASIS_PA_BINARY = 401,
        IXRIRIO_PROP_BASIS_PA_MULTISTATE = 402,
        IXRIRIO_PROP_ZEITPLANZEIT = 430,
    }

    // Other name set of the object types.
    public static class BACnetObjectType
    {
        public const BACnet_Object_Type OT_MULTI_STATE_VALUE = BACnet_Object_Type.OBJECT_MULTI_STATE_VALUE;
    }

    public partial interface IBACnet_Object
    {
        uint Object_Identifier { get; }
        string Object_Name { get; }
        string Object_Description { get; set; }
        BACnet_Object_Type Object_Type { get; }
        string Properties { get; }
        KeyValuePair<string, int> SecurityRole { get; set; }

        // The named multi-language text (a SaTextExtObject.TextItem), or null.
        object Get_ObjectText(string strName);
    }

    public partial interface IBACnet_Object_MultiLanguage
    {
        string Kommentar { get; }
        string Text { get; }
    }

    public static partial class XML_BACnet
    {
        // Element names of the property strings, one per object type.
        internal static readonly Dictionary<string, BACnet_Object_Type> s_elementNames = new Dictionary<string, BACnet_Object_Type>
        {
            { "ANALOG_VALUE", BACnet_Object_Type.OBJECT_ANALOG_VALUE },
            { "BINARY_INPUT", BACnet_Object_Type.OBJECT_BINARY_INPUT },
            { "BINARY_OUTPUT", BACnet_Object_Type.OBJECT_BINARY_OUTPUT },
            { "BINARY_VALUE", BACnet_Object_Type.OBJECT_BINARY_VALUE },
            { "MULTISTATE_VALUE", BACnet_Object_Type.OBJECT_MULTI_STATE_VALUE },
            { "COLOR_VALUE", BACnet_Object_Type.OBJECT_COLOR_VALUE },
            { "BINARY_VALUE_MULTISTATE", BACnet_Object_Type.OBJECT_BINARY_VALUE_Multistate },
            { "BINARY_VALUE_PROP", BACnet_Object_Type.OBJECT_BINARY_VALUE_PROP },
            { "ANALOG_LIST", BACnet_Object_Type.OBJECT_LISTENPARAA },
            { "BINARY_LIST", BACnet_Object_Type.OBJECT_LISTENPARAB },
            { "MULTISTATE_LIST", BACnet_Object_Type.OBJECT_LISTENPARAM },
            { "PA_ANALOG", BACnet_Object_Type.IXRIRIO_PROP_BASIS_PA_ANALOG },
            { "PA_BINARY", BACnet_Object_Type.IXRIRIO_PROP_BASIS_PA_BINARY },
            { "PA_MULTISTATE", BACnet_Object_Type.IXRIRIO_PROP_BASIS_PA_MULTISTATE },
            { "ZEITPLANZEIT", BACnet_Object_Type.IXRIRIO_PROP_ZEITPLANZEIT },
        };

        // "ANALOG_VALUE" for OBJECT_ANALOG_VALUE etc.; the number for an unknown type.
        public static string ObjectTypeToString(BACnet_Object_Type type)
        {
            foreach (var pair in s_elementNames)
                if (pair.Value == type) return pair.Key;
            return ((int)type).ToString(CultureInfo.InvariantCulture);
        }
    }

    // Texts of a multistate object by state position (0-based); positions may be missing.
    public partial class BACnetAttList
    {
        private readonly SortedDictionary<uint, string> m_texts = new SortedDictionary<uint, string>();

        internal BACnetAttList(IDictionary<uint, string> texts)
        {
            foreach (var pair in texts) m_texts[pair.Key] = pair.Value;
        }

        public int Size => m_texts.Count == 0 ? 0 : (int)m_texts.Keys.Max() + 1;

        public bool GetAt(ref string strText, uint uiIndex)
        {
            if (!m_texts.TryGetValue(uiIndex, out string text)) return false;
            strText = text;
            return true;
        }
    }

    public partial class Ixririo_BACnetXmlAtt
    {
        private const string DefaultElementName = "PROPERTIES";
        private static readonly Regex s_stateText = new Regex(@"^txt(\d+)$");

        private readonly XElement m_element;

        public Ixririo_BACnetXmlAtt(string strProperties)
        {
            m_element = string.IsNullOrWhiteSpace(strProperties) ? new XElement(DefaultElementName) : XElement.Parse(strProperties.Trim());
        }

        // The element name, i.e. the object kind.
        public string Name => m_element.Name.LocalName;

        public string BuildPropertyString() => m_element.ToString(SaveOptions.DisableFormatting);

        public bool IsBACnetPropAvailable(string strName) => m_element.Attribute(strName) != null;

        // The property's value, or "" when it is missing.
        public string GetBACnetProp(string strName) => m_element.Attribute(strName)?.Value ?? "";

        public bool GetBACnetProp(ref string strValue, string strName)
        {
            XAttribute att = m_element.Attribute(strName);
            if (att == null) return false;
            strValue = att.Value;
            return true;
        }

        public void SetBACnetProp(string strValue, string strName) => m_element.SetAttributeValue(strName, strValue ?? "");

        public void DeleteBACnetProp(string strName) => m_element.Attribute(strName)?.Remove();

        public BACnet_Object_Type GetBACnetTyp()
        {
            string name = Name.ToUpperInvariant();
            return XML_BACnet.s_elementNames.TryGetValue(name, out BACnet_Object_Type type) ? type : 0;
        }

        // The state texts txt0, txt1, ... of a multistate object.
        public BACnetAttList GetBACnetPropMultiStateTxtList()
        {
            var texts = new Dictionary<uint, string>();
            foreach (XAttribute att in m_element.Attributes())
            {
                Match m = s_stateText.Match(att.Name.LocalName);
                if (m.Success && uint.TryParse(m.Groups[1].Value, out uint index)) texts[index] = att.Value;
            }
            return new BACnetAttList(texts);
        }

        public bool Have_Units => IsBACnetPropAvailable("Units");
        public string Units => GetBACnetProp("Units");
        public bool Have_Min_Pres_Value => IsBACnetPropAvailable("Min_Pres_Value");
        public double Min_Pres_Value => IXRIRIO.E33_Utils.GpConvert.ToDouble(GetBACnetProp("Min_Pres_Value"));
        public bool Have_Max_Pres_Value => IsBACnetPropAvailable("Max_Pres_Value");
        public double Max_Pres_Value => IXRIRIO.E33_Utils.GpConvert.ToDouble(GetBACnetProp("Max_Pres_Value"));
        public bool Have_txt0 => IsBACnetPropAvailable("txt0");
        public string txt0 => GetBACnetProp("txt0");
        public bool Have_txt1 => IsBACnetPropAvailable("txt1");
        public string txt1 => GetBACnetProp("txt1");
    }
}
