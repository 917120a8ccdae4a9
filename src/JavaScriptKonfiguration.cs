/*
 * Builds a browser script as text. It starts with a header of shared globals, then, for each
 * registered plan, adds a navigation link, an init function, a value-fetch function and a draw
 * function, all named from the plan's key. Callers first fill TabPlaene and give each plan its
 * data points (via AddDP) and its drawing script, then call CreateJavaScript. JavaScriptPlan
 * groups data-point IDs under address strings, each in an IPAddress with a running number that
 * appears in generated variable names. IPAddress renders its keys as hex IDs joined with '+'.
 */
using System.Collections.Generic;
using System.Text;
using System;

namespace ObsaNor
{
    public class JavaScriptKonfiguration
    {
        /// <summary>
        /// Plans keyed by the number that appears in every generated function name; all section
        /// generators walk this same dictionary, so each plan gets matching names in every section.
        /// </summary>
        protected Dictionary<uint, JavaScriptPlan> m_tabListe = new Dictionary<uint, JavaScriptPlan>();

        public JavaScriptKonfiguration()
        {
        }

        // ------------------------------------------------------------
        // Aufbau JavaScript
        // ------------------------------------------------------------
        protected void CreateHeadJavaScript(StringBuilder sbScript)
        {
            // The timer handle, running flag and 5000 ms interval are shared by every page: each
            // fetch function re-arms timerID01 with refreshTime and each draw function checks
            // timerRunning.
            sbScript.AppendLine("// ------------------------------------------------------------");
            sbScript.AppendLine("// Globals");
            sbScript.AppendLine("//");
            sbScript.AppendLine("var timerID01     = null;");
            sbScript.AppendLine("var timerRunning  = false;");
            sbScript.AppendLine("var refreshTime   = 5000;   // in ms");
            sbScript.AppendLine();
            sbScript.AppendLine("// Leerfunktionen für spätere Funktionserweiterung durch Anlagen Download ohne");
            sbScript.AppendLine("// die Firmware ändern zu müssen.");
            sbScript.AppendLine("//");
            sbScript.AppendLine();
            sbScript.AppendLine("function GP_Init ()        { /* wird beim Start der Webseite einmal Aufgerufen */ }");
            sbScript.AppendLine("function GP_ValueRefresh() { /* wird jedes mal vor dem Einlesen angeforderten aller Werte aufgerufen */ }");
            sbScript.AppendLine();
        }
        /// <summary>
        /// Emits GP_AddNavigation(NavTag), which appends one link per plan to the element with that
        /// id; clicking the link calls the plan's draw function on the canvas 'svgCanvas1'.
        /// </summary>
        protected void CreateNavigationJavaScript(StringBuilder sbScript)
        {
            sbScript.AppendLine();
            sbScript.AppendLine("// ------------------------------------------------------------");
            sbScript.AppendLine("function GP_AddNavigation (NavTag)");
            sbScript.AppendLine("{");

            Dictionary<uint, JavaScriptPlan>.Enumerator iter = m_tabListe.GetEnumerator();
            while (iter.MoveNext() != false)
            {
                uint uiBNr = iter.Current.Key;
                JavaScriptPlan jsp = iter.Current.Value;
                // Placeholders are replaced below; for key 7 and name "Halle" the link calls
                // GP_DrawPage007('svgCanvas1') and shows "# Halle".
                string strNavLink = "$('#'+NavTag).append (\"<div><a href=# onclick=\\\"$$GP_DrawPage$$('svgCanvas1')\\\"># $$PAGE_NAME$$</div>\");";
                strNavLink = strNavLink.Replace("$$GP_DrawPage$$", JavaScriptPlan.Create_GP_DrawPageText(uiBNr));
                strNavLink = strNavLink.Replace("$$PAGE_NAME$$", jsp.PlanName);
                sbScript.AppendLine(strNavLink);
            }
            sbScript.AppendLine("}");
        }
        /// <summary>
        /// For each plan, emits GP_InitPageNNN, which declares one variable per address holding its
        /// request string and then passes each to SetValueList.
        /// </summary>
        protected void CreateInitPagesJavaScript(StringBuilder sbScript)
        {
            Dictionary<uint, JavaScriptPlan>.Enumerator iter = m_tabListe.GetEnumerator();
            while (iter.MoveNext() != false)
            {
                uint uiBNr = iter.Current.Key;
                JavaScriptPlan jsp = iter.Current.Value;
                sbScript.AppendLine();
                sbScript.AppendLine("// ------------------------------------------------------------");
                sbScript.AppendLine("function " + JavaScriptPlan.Create_GP_InitPageText(uiBNr) + " ()");
                sbScript.AppendLine("{");

                // Calls are buffered separately so that, in the emitted function, all variable
                // declarations come before the first SetValueList call.
                StringBuilder sb = new StringBuilder();
                Dictionary<string, IPAddress>.Enumerator iter2 = jsp.TabIDListe.GetEnumerator();
                while (iter2.MoveNext() != false)
                {
                    string strIP = iter2.Current.Key;
                    IPAddress tabAdresse = iter2.Current.Value;
                    // DP-Abfrage-String  erstellen
                    sbScript.Append("var " + JavaScriptPlan.Create_GP_TagText(uiBNr, tabAdresse.LNr) + " = \"");
                    sbScript.Append(tabAdresse.CreateDpRequestString());
                    sbScript.AppendLine("\";");
                    // Each call passes the address string, the tag name as a string literal, and
                    // the tag variable itself.
                    sb.Append("SetValueList ");
                    sb.Append("(");
                    sb.Append("\"" + strIP + "\"");
                    sb.Append(",");
                    sb.Append("\"" + JavaScriptPlan.Create_GP_TagText(uiBNr, tabAdresse.LNr) + "\"");
                    sb.Append(",");
                    sb.Append(JavaScriptPlan.Create_GP_TagText(uiBNr, tabAdresse.LNr));
                    sb.AppendLine(");");
                }
                sbScript.AppendLine();
                sbScript.Append(sb);
                sbScript.AppendLine("}");
            }
        }
        /// <summary>
        /// Emits GP_GetPagesValueNNN(zyklisch), which calls GetValues once per address; when
        /// zyklisch is truthy it schedules itself again with 1 after refreshTime, so the fetch
        /// keeps repeating until the timer is cleared.
        /// </summary>
        protected void CreateGetPagesJavaScript(StringBuilder sbScript)
        {
            Dictionary<uint, JavaScriptPlan>.Enumerator iter = m_tabListe.GetEnumerator();
            while (iter.MoveNext() != false)
            {
                uint uiBNr = iter.Current.Key;
                JavaScriptPlan jsp = iter.Current.Value;
                sbScript.AppendLine();
                sbScript.AppendLine("// ------------------------------------------------------------");
                sbScript.AppendLine("function " + JavaScriptPlan.Create_GP_GetPagesValueText(uiBNr) + " ( zyklisch )");
                sbScript.AppendLine("{");

                Dictionary<string, IPAddress>.Enumerator iter2 = jsp.TabIDListe.GetEnumerator();
                while (iter2.MoveNext() != false)
                {
                    string strIP = iter2.Current.Key;
                    IPAddress tabAdresse = iter2.Current.Value;

                    sbScript.Append("GetValues ");
                    sbScript.Append("(");
                    sbScript.Append("\"" + strIP + "\"");
                    sbScript.Append(",");
                    sbScript.Append("\"" + JavaScriptPlan.Create_GP_TagText(uiBNr, tabAdresse.LNr) + "\"");
                    sbScript.AppendLine(");");
                }
                sbScript.AppendLine();
                // The handle goes into the shared timerID01 so that a draw function can cancel the
                // cycle with clearTimeout.
                sbScript.AppendLine("if (zyklisch) { timerID01 = setTimeout(\"" + JavaScriptPlan.Create_GP_GetPagesValueText(uiBNr) + "( 1 )\", refreshTime); } // Timer neu aufziehen");

                sbScript.AppendLine("}");
            }
        }
        /// <summary>
        /// Emits GP_DrawPageNNN(svgCanvas) as a toggle: while the timer runs it clears the progress
        /// indicator, empties the canvas and stops the timer; otherwise it starts the page.
        /// </summary>
        protected void CreateDrawPagesJavaScript(StringBuilder sbScript)
        {
            Dictionary<uint, JavaScriptPlan>.Enumerator iter = m_tabListe.GetEnumerator();
            while (iter.MoveNext() != false)
            {
                uint uiBNr = iter.Current.Key;
                JavaScriptPlan jsp = iter.Current.Value;
                sbScript.AppendLine();
                sbScript.AppendLine("// ------------------------------------------------------------");
                sbScript.AppendLine("function " + JavaScriptPlan.Create_GP_DrawPageText(uiBNr) + " ( svgCanvas )");
                sbScript.AppendLine("{");
                sbScript.AppendLine("var svg = $('#'+svgCanvas).svg('get');");
                sbScript.AppendLine("dbgInfo (\"" + JavaScriptPlan.Create_GP_DrawPageText(uiBNr) + "(\"+ svgCanvas +\")\", 1);");
                sbScript.AppendLine();
                sbScript.AppendLine("if (timerRunning)");
                sbScript.AppendLine("{");
                sbScript.AppendLine("  // Stop Timer um doppelten Aufruf zu verhindern.");
                sbScript.AppendLine("  $('#laufKontrolle').empty();");
                sbScript.AppendLine("  // Grafik löschen");
                sbScript.AppendLine("  svg.clear();");
                sbScript.AppendLine("  if (timerRunning) clearTimeout(timerID01);");
                sbScript.AppendLine("  timerRunning = false;");
                sbScript.AppendLine("}");
                sbScript.AppendLine("else");
                sbScript.AppendLine("{");
                // Init runs before the first fetch so the tag variables and SetValueList
                // registrations exist when GetValues is called.
                sbScript.AppendLine("  " + JavaScriptPlan.Create_GP_InitPageText(uiBNr) + "();");
                sbScript.AppendLine("  $('#laufKontrolle').append('<img src=\\\"./images/loading.gif\\\"/><br/>');");
                sbScript.AppendLine("  timerRunning = true;");
                sbScript.AppendLine("  " + JavaScriptPlan.Create_GP_GetPagesValueText(uiBNr) + "( 1 );");
                sbScript.AppendLine();
                sbScript.AppendLine("  // Grafik neu zeichnen");
                // The plan's stored script is inserted as-is; if it does not end with a line
                // break, the closing brace lands on its last line.
                sbScript.Append(jsp.JavaScript);
                sbScript.AppendLine("}");
                sbScript.AppendLine("}");
            }
        }
        /// <summary>
        /// Sections are appended in a fixed order: header comment with the current local time,
        /// globals, navigation, init, fetch and draw functions.
        /// </summary>
        public StringBuilder CreateJavaScript()
        {
            StringBuilder sbJavaScript = new StringBuilder("// ===== Konvertiert am " + System.DateTime.Now.ToString() + " =====");
            sbJavaScript.AppendLine();
            CreateHeadJavaScript(sbJavaScript);
            CreateNavigationJavaScript(sbJavaScript);
            CreateInitPagesJavaScript(sbJavaScript);
            CreateGetPagesJavaScript(sbJavaScript);
            CreateDrawPagesJavaScript(sbJavaScript);

            return sbJavaScript;
        }

        /// <summary>
        /// Returns the live dictionary, so plans added here are included in later CreateJavaScript
        /// calls.
        /// </summary>
        public Dictionary<uint, JavaScriptPlan> TabPlaene
        {
            get { return m_tabListe; }
        }
    }

    /// <summary>
    /// One page: its key, display name, drawing script and the addresses with their data-point IDs.
    /// </summary>
    public class JavaScriptPlan
    {
        /// <summary>
        /// Keyed by address string; each value carries a distinct running number assigned in AddDP.
        /// </summary>
        protected Dictionary<string, IPAddress> m_tabPlanIDListe = new Dictionary<string, IPAddress>();
        protected uint m_uiBNr = 0;
        protected string m_strName = "";
        protected string m_strJavaScript = "";
        /// <summary>
        /// Count of addresses added so far; starting at 0 makes the first address number 1.
        /// </summary>
        protected uint m_uiLNr = 0;

        public JavaScriptPlan(uint uiBNr, string strName)
        {
            m_uiBNr = uiBNr;
            m_strName = strName;
            m_uiLNr = 0;
        }

        /// <summary>
        /// An empty address returns null and changes nothing. A new address gets the next running
        /// number, and a repeated ID for an address is ignored. Example: AddDP("a",5),
        /// AddDP("b",5), AddDP("a",6) gives a as L1 with {5,6} and b as L2 with {5}.
        /// </summary>
        public IPAddress AddDP(string strIPAddress, uint uiDpID)
        {
            if (strIPAddress.Length > 0)
            {
                if (TabIDListe.ContainsKey(strIPAddress) == false)
                {
                    m_uiLNr++;
                    TabIDListe.Add(strIPAddress, new IPAddress(m_uiLNr));
                }
                IPAddress tabAdresse = TabIDListe[strIPAddress];
                if (!tabAdresse.ContainsKey(uiDpID))
                    tabAdresse.Add(uiDpID, 1);
                return tabAdresse;
            }
            return null;
        }

        /// <summary>
        /// "D3" pads to at least three digits: 7 gives GP_DrawPage007 and 1234 gives
        /// GP_DrawPage1234.
        /// </summary>
        public static string Create_GP_DrawPageText(uint uiBNr)
        {
            return "GP_DrawPage" + uiBNr.ToString("D3");
        }
        public static string Create_GP_InitPageText(uint uiBNr)
        {
            return "GP_InitPage" + uiBNr.ToString("D3");
        }
        public static string Create_GP_GetPagesValueText(uint uiBNr)
        {
            return "GP_GetPagesValue" + uiBNr.ToString("D3");
        }
        /// <summary>
        /// Produces the same name as Create_GP_DrawPageText.
        /// </summary>
        public static string Create_GP_DrawPageValueText(uint uiBNr)
        {
            return "GP_DrawPage" + uiBNr.ToString("D3");
        }
        /// <summary>
        /// Tag names combine the plan key and address number: (7, 2) gives B007_L02; numbers of 100
        /// or more print three digits.
        /// </summary>
        public static string Create_GP_TagText(uint uiBNr, uint uiLNr)
        {
            return "B" + uiBNr.ToString("D3") + "_L" + uiLNr.ToString("D2");
        }

        /// <summary>
        /// Returns the live dictionary that AddDP fills.
        /// </summary>
        public Dictionary<string, IPAddress> TabIDListe
        {
            get { return m_tabPlanIDListe; }
        }
        public uint BNr
        {
            get { return m_uiBNr; }
        }
        public string PlanName
        {
            get { return m_strName; }
        }
        /// <summary>
        /// Set by the caller; emitted verbatim inside the plan's draw function.
        /// </summary>
        public string JavaScript
        {
            get { return m_strJavaScript; }
            set { m_strJavaScript = value; }
        }
    }

    /// <summary>
    /// Data-point IDs for one address, stored as dictionary keys; only the keys are read when
    /// building request strings.
    /// </summary>
    public class IPAddress : Dictionary<uint, uint>
    {
        protected uint m_uiLNr = 0;

        public IPAddress(uint uiLNr)
        {
            m_uiLNr = uiLNr;
        }

        /// <summary>
        /// Writes each key as "0x" plus eight uppercase hex digits, joined with '+'; keys 10 and
        /// 255 give "0x0000000A+0x000000FF", and an empty set gives an empty string.
        /// </summary>
        public string CreateDpRequestString()
        {
            StringBuilder sb = new StringBuilder();
            if (this.Count > 0)
            {
                Dictionary<uint, uint>.Enumerator iter = this.GetEnumerator();
                while (iter.MoveNext() != false)
                {
                    uint key = iter.Current.Key;
                    sb.Append("0x");
                    sb.Append(key.ToString("X8"));
                    sb.Append("+");
                }
                // Drops the trailing '+'; the Count check ensures the builder is never empty here.
                sb.Remove(sb.Length - 1, 1);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Running number fixed at construction and used in tag names.
        /// </summary>
        public uint LNr
        {
            get { return m_uiLNr; }
        }
    }
}
