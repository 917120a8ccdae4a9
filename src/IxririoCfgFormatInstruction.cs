/*
 * Parses a format configuration text into named lists of element instructions and applies them to
 * the XML of an SVG config element. The text is split on ';' into items. Each item is split at its
 * first ':' into a name and a braced, comma-separated list, and each entry is split on '-' into
 * element number, attribute and value. DoListInstruction walks such a list, finds each element by
 * its number and writes the value into its inner text or into an attribute. Two grid cell types
 * keep a format list or selectable entries next to their selection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using IXRIRIO.E33_Utils;
using IXRIRIO.MSGrid;
using SL_SvgObjectLib;
using GProWpfCtrlLib;
using System.Xml.Linq;

namespace ObsaNor
{
    public class IxririoCfgFormatInstruction
    {
        private string m_strValue = "";
        private bool   m_bCanAddAtt = false;
        /// <summary>
        /// -1 marks an instruction without an element number; Valid tests for it.
        /// </summary>
        private int    m_iElem = -1;
        private string m_strAtt = "";
        private string m_strAttValue = "";

        public IxririoCfgFormatInstruction(string strValue)
        {
            m_strValue = strValue;

            string s = m_strValue.Trim();
            // Splits on every '-', so "3-*[fill]-[red]" gives element 3, attribute fill with
            // adding allowed, and value red. A '-' inside the brackets also splits, and the
            // bracket check then leaves the value empty.
            string[] ss = s.Split(new char[] { '-' });
            int n = ss.GetLength(0);
            if (n >= 1)
            {
                m_iElem = GpConvert.ToInt(ss[0].Trim());
            }
            if (n >= 2)
            {
                m_strAtt = ExtractAtt(ref m_bCanAddAtt, ss[1]);
            }
            if (n >= 3)
            {
                m_strAttValue = ExtractValue(ss[2]);
            }
        }
        public bool Valid
        {
            // An element number and a bracketed attribute are required; an empty value is allowed.
            get { return m_iElem != -1 && m_strAtt != ""; }
        }
        public string Value
        {
            get { return m_strValue; }
        }
        public bool CanAddAtt
        {
            get { return m_bCanAddAtt; }
        }
        public int Elem
        {
            get { return m_iElem; }
        }
        public string Att
        {
            get { return m_strAtt; }
        }
        public string AttValue
        {
            get { return m_strAttValue; }
        }
        public string ExtractAtt(ref bool bAdd, string str)
        {
            str = str.Trim();
            // A leading '*' lets DoListInstruction add the attribute when it is missing, and this
            // sets the field directly. Text not enclosed in [] returns "", which makes the
            // instruction invalid.
            if (str.StartsWith("*"))
            {
                m_bCanAddAtt = true;
                str = str.Substring(1);
            }
            if (str.StartsWith("[") && str.EndsWith("]")) return str.Substring(1, str.Length - 2);
            return "";
        }
        public string ExtractValue(string str)
        {
            str = str.Trim();
            // "[red]" gives "red"; unbracketed text gives "".
            if (str.StartsWith("[") && str.EndsWith("]")) return str.Substring(1, str.Length - 2);
            return "";
        }
    }
    public class IxririoCfgFormatListItem
    {
        private string m_strValue = "";
        private string m_strName = "";
        private List<IxririoCfgFormatInstruction> m_list = new List<IxririoCfgFormatInstruction>();
        public IxririoCfgFormatListItem(string strValue)
        {
            m_strValue = strValue;
            int k = m_strValue.IndexOf(':');
            // k > 1 needs at least two characters before the first ':' and at least one after it;
            // otherwise the name stays "" and the list stays empty.
            // "Alarm:{1-[fill]-[red],2-[value]-[On]}" gives name "Alarm" with two instructions.
            if (k > 1 && m_strValue.Length > (k + 1))
            {
                m_strName = m_strValue.Substring(0, k).Trim();
                string s = m_strValue.Substring(k + 1);

                // nehme die Platzhalterzeichen raus
                s = s.Replace('{', ' ');
                s = s.Replace('}', ' ');
                s = s.Trim();
                // Braces are blanked anywhere in the text, and commas split even inside brackets,
                // so neither can appear in a value.
                string[] ss = s.Split(new char[] { ',' });

                for (int i = 0; i < ss.GetLength(0); i++) m_list.Add(new IxririoCfgFormatInstruction(ss[i]));
            }
        }
        public string Value
        {
            get { return m_strValue; }
        }
        public string Name
        {
            get { return m_strName; }
        }
        public List<IxririoCfgFormatInstruction> ListInstruction
        {
            get { return m_list; }
        }
        /// <summary>
        /// Instructions run in list order, so a later one for the same element and attribute
        /// overwrites an earlier one. Invalid instructions and unknown element numbers are skipped
        /// without notice.
        /// </summary>
        public static void DoListInstruction(List<IxririoCfgFormatInstruction> listInstructions, SvgCfgElementXml elemXML, InterpretKeyWordWebFiles keyWord)
        {
            foreach(IxririoCfgFormatInstruction f in listInstructions)
            {
                if (f.Valid)
                {
                    XElement xe = elemXML.FindEleNr(f.Elem.ToString());
                    if (xe != null)
                    {
                        if (f.Att.ToLower() == "value") // wenn Attribut "Value" ist, besetzte das Innere des Elements mit Value
                        {
                            // With no keyWord the raw bracketed value is written unchanged.
                            xe.Value = keyWord != null ? keyWord.InterpretKeyWord(f.AttValue) : f.AttValue;
                        }
                        else
                        {
                            // An attribute added before carries the name from IXRIRIO_XNAME.
                            XAttribute xa = xe.Attribute(f.Att) ?? xe.Attribute(SvgXDocument.IXRIRIO_XNAME(f.Att));
                            if (xa != null) xa.Value = keyWord != null ? keyWord.InterpretKeyWord(f.AttValue) : f.AttValue;
                            else
                            {
                                // es gibt noch kein solches Attribut, darf aber zugefuegt werden
                                if (f.CanAddAtt)
                                {
                                    // Added attributes always get the IXRIRIO_XNAME name, which is
                                    // why the lookup above tries that name second.
                                    string strVal = keyWord != null ? keyWord.InterpretKeyWord(f.AttValue) : f.AttValue;                                    
                                    xe.Add(new XAttribute(SvgXDocument.IXRIRIO_XNAME(f.Att), strVal));
                                }
                            }
                        }
                    }
                }
            }
        }        

    }
    public class IxririoCfgFormatList : List<IxririoCfgFormatListItem>
    {
        public IxririoCfgFormatList(string strValue)
        {
            // Every ';' segment becomes an item, so an empty or trailing segment gives an item
            // with an empty name and no instructions, and that name still appears in
            // EnumFormatNamen.
            string[] ss = strValue.Split(new char[] { ';' });
            for (int i = 0; i < ss.GetLength(0); i++) Add(new IxririoCfgFormatListItem(ss[i]));
        }

        public IxririoCfgFormatListItem FindName(string strName)
        {
            foreach (IxririoCfgFormatListItem f in this)
            {
                // Case-sensitive comparison; with duplicate names the first item wins, and null
                // means no match.
                if (f.Name == strName) return f;
            }
            return null;
        }
        public List<string> EnumFormatNamen()
        {
            List<string> liste = new List<string>();
            foreach (IxririoCfgFormatListItem f in this) liste.Add(f.Name);
            return liste;
        }

    }
    /// <summary>
    /// Keeps the parsed format list next to the combo's selection and entries, which go to the base
    /// constructor.
    /// </summary>
    public class CGridFormatAuswahlComboBoxCell : CGridComboBoxCell 
    {
        private IxririoCfgFormatList m_formatList = null;
        public CGridFormatAuswahlComboBoxCell(string strSel, List<string> strList, IxririoCfgFormatList formatList)
            : base(strSel, strList)
        {
            m_formatList = formatList;
        }
        public IxririoCfgFormatList FormatList
        {
            get { return m_formatList; }
        }

    }

    /// <summary>
    /// Text cell of the data-point link: shows the chosen name and carries the selectable
    /// entries, which the double-click hands to the data-point selector.
    /// </summary>
    public class CGridAuswahlCtrlCell : CGridTextCell
    {
        public CGridAuswahlCtrlCell(string strSel, List<CComboBoxItem> listItem)
        {
            Value = strSel;
            ListItem = listItem;
        }
        /// <summary>
        /// Getter-only, set once by the constructor, which stores the passed list reference itself.
        /// </summary>
        public List<CComboBoxItem> ListItem { get; }
    }

}
