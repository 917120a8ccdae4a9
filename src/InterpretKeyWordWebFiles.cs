/*
 * Expands placeholder tokens in a text, such as a web file template, with data of one datapoint
 * looked up by ID through a DpInfo. The caller sets ID, BNr and LNr first and then calls
 * InterpretKeyWord for each text. Tokens are replaced in a fixed order. The text comes back
 * unchanged when no DpInfo is set or when the datapoint is not a BACnet object.
 */
using System;
using System.Linq;
using System.Text;

using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;

using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.Datentypen;
using IXRIRIO.GrafPro.Registry;




namespace ObsaNor
{
    public class InterpretKeyWordWebFiles
    {

	    /// <summary>
	    /// The DpInfo may be null; InterpretKeyWord then returns every text as passed.
	    /// </summary>
	    public InterpretKeyWordWebFiles(DpInfo oDpInfo)
        {
		    m_oDpInfo = oDpInfo;
	    }

	    public uint ID 
        { 
            get { return m_uiID; } 
            set { m_uiID = value; } 
        }

	    public uint BNr 
        { 
            get { return m_uiBNr; } 
            set { m_uiBNr = value; }          
        }

	    public uint LNr
        { 
            get { return m_uiLNr; } 
            set { m_uiLNr = value; } 
        }

	    /// <summary>
	    /// Replaces each known token only where it occurs, and unknown tokens and other text pass
	    /// through. Nothing is replaced unless the datapoint for ID exists and its value is a
	    /// BACnet object, because several values come from that object's properties.
	    /// </summary>
	    public string InterpretKeyWord(string strValue)
        {
            if (m_oDpInfo != null)
            {
                DpInfo.DpData objAtt = m_oDpInfo.GetDP(m_uiID);
    		    IBACnet_Object oBACnet = objAtt != null ? objAtt.Value as IBACnet_Object : null;
                Ixririo_BACnetXmlAtt oBACnetAtt = oBACnet != null ? new Ixririo_BACnetXmlAtt(oBACnet.Properties) : null;

                if ((objAtt != null) && (oBACnet != null) && (oBACnetAtt != null))
                {
                    // This swaps the whole text for the configured value, not just the token. The
                    // token checks below then run on that new text.
                    if (strValue.Contains("$URL_ONCLICK_CHGANAVAL$"))
                    {
                        if (Plugin.TabIniValues.ContainsKey("$URL_ONCLICK_CHGANAVAL$"))
                            strValue = Plugin.TabIniValues["$URL_ONCLICK_CHGANAVAL$"];
                    }

                    if (strValue.Contains("$DPTAG$"))
                    {
                        // For BNr 7, LNr 3 and ID 0x1A2B the tag reads B007_L03_0x00001A2B.
                        // $DPTAG_BL$ below builds the same text without the ID part.
                        StringBuilder strb = new StringBuilder();
                        strb.Append("B");
                        strb.Append(BNr.ToString("D3"));
                        strb.Append("_");
                        strb.Append("L");
                        strb.Append(LNr.ToString("D2"));
                        strb.Append("_");
                        strb.Append("0x");
                        strb.Append(m_uiID.ToString("X8"));
                        strValue = strValue.Replace("$DPTAG$", strb.ToString());
                    }
                    if (strValue.Contains("$DPTAG_BL$"))
                    {
                        StringBuilder strb = new StringBuilder();
                        strb.Append("B");
                        strb.Append(BNr.ToString("D3"));
                        strb.Append("_");
                        strb.Append("L");
                        strb.Append(LNr.ToString("D2"));
                        strValue = strValue.Replace("$DPTAG_BL$", strb.ToString());
                    }

                    if (strValue.Contains("$DP_IP$"))
                    {
                        string strIP = m_oDpInfo.GetIpAdresseFromDP(m_uiID);
                        strValue = strValue.Replace("$DP_IP$", strIP.Trim());
                    }

                    if (strValue.Contains("$DP_ID$"))
                    {
                        strValue = strValue.Replace("$DP_ID$", "0x" + m_uiID.ToString("X8"));

                    }
                    if (strValue.Contains("$DP_NAME$"))
                    {
                        strValue = strValue.Replace("$DP_NAME$", oBACnet.Object_Name);
                    }
                    if (strValue.Contains("$DP_DIM$"))
                    {
                        string strUnits = oBACnetAtt.GetBACnetProp("Units");
                        SaDimensionListe refDimsionListe = Globals.DimensionList as SaDimensionListe;
                        // A missing unit or the $dim_no-units marker gives an empty dimension. Any
                        // other unit is translated through the global dimension list.
                        string strDimensions = (strUnits == "$dim_no-units") || (strUnits == "") ? "" : refDimsionListe.ChkAndTranslateDim(strUnits);

                        strValue = strValue.Replace("$DP_DIM$", strDimensions);
                    }

                    if (strValue.Contains("$DP_UG$"))
                    {
                        string strMin = oBACnetAtt.GetBACnetProp("Min_Pres_Value");
                        // Without a minimum the lower bound falls back to -99999.9. Decimal commas
                        // become dots, so 12,5 is written as 12.5.
                        strValue = strValue.Replace("$DP_UG$", (strMin.Length == 0) ? "-99999.9" : strMin.Replace(",", "."));
                    }

                    if (strValue.Contains("$DP_OG$"))
                    {
                        string strMax = oBACnetAtt.GetBACnetProp("Max_Pres_Value");
                        // The upper bound follows the same rule, with 99999.9 as its fallback.
                        strValue = strValue.Replace("$DP_OG$", (strMax.Length == 0) ? "99999.9" : strMax.Replace(",", "."));
                    }
                }
            }
            return strValue;
        }

        private DpInfo m_oDpInfo = null;
	    private uint m_uiID = 0;
	    private uint m_uiBNr = 0;
	    private uint m_uiLNr = 0;
    }
}
