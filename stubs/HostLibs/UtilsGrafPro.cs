// Stand-in for the host's program services (IXRIRIO.E33_Utils.GrafPro): globals, messenger, language texts,
// multi-language text JSON, folders, roles, scroll steps, character sets and message boxes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXRIRIO.E33_Utils.GrafPro
{
    public static partial class Globals
    {
        public static GpMessenger GrafProMessenger { get; } = new GpMessenger();

        // Set by the host program.
        public static SaPluginInterface.IAppFormFunc AppForm { get; set; }

        // Set by the project loader (Daten): name, units and ID manager of the current plant.
        public static string AnlageName { get; set; } = "";
        public static object DimensionList { get; set; }
        public static ISaIdMgr IdMgr { get; set; }

        // Online mode; the stand-in host stays offline, the tests switch it.
        public static bool OnlineBetrieb { get; set; }
        public static bool Online => OnlineBetrieb;
    }

    #region Messenger

    public partial interface IMessengerNotify
    {
        uint ClientMessengerNotify(object source, SaPlugInEventArgs args, bool bUseInvokeRequired);
    }

    // Process-wide messenger: a notice goes to every registered client (the raising object's own client too, so a view
    // refreshes on its own notices); one raised through a client skips that client.
    public class GpMessenger
    {
        private readonly List<GpMessengerClient> m_clients = new List<GpMessengerClient>();

        public GpMessengerClient CreateClient(IMessengerNotify target)
        {
            var client = new GpMessengerClient(this, target);
            lock (m_clients) m_clients.Add(client);
            return client;
        }

        internal void Remove(GpMessengerClient client)
        {
            lock (m_clients) m_clients.Remove(client);
        }

        public void RaiseSyncNotify(object source, SaPlugInEventArgs args) => Deliver(source, null, args);

        // Delivered later through the raising thread's message loop, or at once if it has none.
        public void RaiseAsyncNotify(object source, SaPlugInEventArgs args)
        {
            SynchronizationContext ctx = SynchronizationContext.Current;
            if (ctx != null) ctx.Post(_ => Deliver(source, null, args), null);
            else Deliver(source, null, args);
        }

        internal void Deliver(object source, GpMessengerClient sender, SaPlugInEventArgs args)
        {
            GpMessengerClient[] clients;
            lock (m_clients) clients = m_clients.ToArray();
            foreach (GpMessengerClient client in clients)
            {
                if (client == sender || !client.Registered) continue;
                client.Target.ClientMessengerNotify(source, args, true);
            }
        }

        internal bool IsRegistered(GpMessengerClient client)
        {
            lock (m_clients) return m_clients.Contains(client);
        }
    }

    public partial class GpMessengerClient
    {
        public delegate uint MessengerNotifyDelegate(object source, SaPlugInEventArgs args, bool bUseInvokeRequired);

        private readonly GpMessenger m_messenger;
        internal IMessengerNotify Target { get; }
        internal bool Registered => m_messenger.IsRegistered(this);

        internal GpMessengerClient(GpMessenger messenger, IMessengerNotify target)
        {
            m_messenger = messenger;
            Target = target;
        }

        public void RaiseSyncNotify(object source, SaPlugInEventArgs args) => m_messenger.Deliver(source, this, args);

        public void Terminate() => m_messenger.Remove(this);
    }

    public partial class SaPlugInEventArgs : EventArgs
    {
        public EventHint Hint { get; }
        public string Name { get; }
        public int Nr { get; }
        public object Daten { get; }

        public SaPlugInEventArgs(EventHint hint, string strName) : this(hint, strName, 0, null) { }

        public SaPlugInEventArgs(EventHint hint, object daten) : this(hint, null, 0, daten) { }

        public SaPlugInEventArgs(EventHint hint, string strName, int nr, object daten)
        {
            Hint = hint;
            Name = strName;
            Nr = nr;
            Daten = daten;
        }
    }

    public enum EventHint
    {
        ANLAGE_CLOSE = 1, ActivatePlanDocument, BACnetDataSetChanged, BacNetNeuImportDP, BacnetDataChanged, ClearTreeView,
        ContentChanged, DBI_MasterRestored, DBI_OnlineInitialized, DBI_PlausibilitaetChanged, DBI_TargetChanged,
        DBI_ValueOnlineChanged, DBServerError, DBServerInfo, Disposes, DoUpdatePropertyConfig, ECfgApplAktualisieren,
        EProjExit, Hint_ProzessView_ItemData, Hint_ProzessView_RemoveItem, Hint_ProzessView_SelGrafik,
        Hint_ProzessView_SelPlan, Hint_ProzessView_SelVisuSpecialFolder, Hint_ProzessView_SelVisuStandardFolder,
        Hint_ProzessView_SelVisuTableFolder, Hint_VisuKonfig_SubEvent, HttpServer, Internal_ProcessViewCommand,
        MainVisuDockingOpened, NewProjekt, PROJEKT_CHANGED, PROJEKT_EA_EVENT, PROJEKT_UNDO_REDO, PlantDataChanged,
        ProjectCtrlImportErgAnzeigen, ProjektAlarmListeChanged, ProjektDpListeChanged, ProjektFbListeChanged,
        ProjektVisuEnumChanged, ProjektVisuObjektChanged, RaiseUIControl, RequestPlanLoading, RoleChanged,
        SaOnlineStatus_ChangedEnd, SaOnlineStatus_ChangedStart, SaPlantNodeName_Changed, SaPlantPropertieChanged,
        SaPlantPropertieChanged_SelectNode, SaSec_ModeHasChanged, SaSec_Rebooting, SelectedItemsChanged,
        SetGrpVisibilityOffline, SetGrpVisibilityOnline, SetRestoreCheckpoit, SvgVisuEditorChanged, TFKonfigSelected,
        TREE_UPDATE_REQUESTED, UndoDataAction, UpdateObjData, UpdatePropertyView, VDEControlChanged, VISUAL_VisuCfgChanged,
        VISU_DIRTY_CHANGED_DESCRIPTION, VISU_DIRTY_CHANGED_EDIT_DIRECT, VecVisuEditorChanged, VisuChangeDpName, VisuChanges,
        VisuDataChanged, VisuDatenpunktAktiv, VisuDoModifyStruktUrInJumpMode, VisuHierarchieNavToDatenBlatt, VisuModifyView,
        VisuPlanSelected, VisuRestoreDatenblattView, VisuRestoreHierarchieView, VisuUpdateEigenschaften,
        VisuUpdateUserRoleDP, ZeichnungChanges, ZeichnungSpaltenChanged,
    }

    public partial interface ISaGoUpdateWithObject
    {
        bool UpdateWithObject(object obj);
    }

    #endregion

    #region Language

    // Text table per language; a key with no text gives the key itself. The language is the fallback language
    // (the stand-in host does not switch it, so doUpdateLanguage is never raised).
    public partial class CLanguageResourceManagerEx
    {
        public delegate void OnUpdateLanguage();

        public event OnUpdateLanguage doUpdateLanguage;

        // Seeded with the host's texts that the plug-in takes as default names (not as display text).
        private readonly Dictionary<string, Dictionary<string, string>> m_texts = new Dictionary<string, Dictionary<string, string>>
        {
            { "de", new Dictionary<string, string> { { "GrafPro.ViewVisuPM.ConfigDefaultName", "VKonf" } } },
        };

        public string this[string key] => GetText(key, Language);

        public string Language => GrafProDpTextProperties.FallbackLanguage;

        public string GetText(string key, string language)
        {
            if (key == null) return "";
            if (language != null && m_texts.TryGetValue(language, out var table) && table.TryGetValue(key, out string text))
                return text;
            return key;
        }
    }

    public static partial class LangUtils
    {
        public static CLanguageResourceManagerEx Manager { get; } = new CLanguageResourceManagerEx();

        public static string Language => Manager.Language;

        public static string LanguageWithoutUpdate => Manager.Language;

        public static string Translate(string key, params string[] args) => Translate_L(key, Language, args);

        // iTyp names the kind of text (e.g. 2 = unit); the lookup is the same.
        public static string Translate(string key, int iTyp) => Manager.GetText(key, Language);

        public static string Translate_L(string key, string language, params string[] args)
        {
            string text = Manager.GetText(key, language);
            // A key without a text keeps its arguments: the key followed by the non-empty ones.
            if (args != null && args.Length > 0 && text == key) return string.Join(" ", new[] { key }.Concat(args.Where(a => !string.IsNullOrEmpty(a))));
            return (args != null && args.Length > 0 && text.Contains("{")) ? string.Format(text, args) : text;
        }

        // Only "$"-keys are translated; other text is returned as it is.
        public static string TranslateCond(string str) => TranslateCond_L(str, Language);

        public static string TranslateCond_L(string str, string language) =>
            (str != null && str.StartsWith("$")) ? Manager.GetText(str, language) : str;

        public static string TranslateMsgBoxText(string key, params string[] args) =>
            Translate(key, args).Replace("\\n", Environment.NewLine);
    }

    // Translator bound to one language (for output in several languages).
    public partial class LangUtilsDyn
    {
        public string Language { get; }

        public LangUtilsDyn(string language)
        {
            Language = language;
        }

        public string Translate(string key, int iTyp) => LangUtils.Manager.GetText(key, Language);

        public string TranslateCond(string str) => LangUtils.TranslateCond_L(str, Language);
    }

    public static partial class GrafProDpTextProperties
    {
        public static string FallbackLanguage => "de";

        // language id -> (supported, display name)
        public static Dictionary<string, KeyValuePair<bool, string>> EnumSupportedLanguage { get; } =
            new Dictionary<string, KeyValuePair<bool, string>>
            {
                { "de", new KeyValuePair<bool, string>(true, "Deutsch") },
                { "en", new KeyValuePair<bool, string>(true, "English") },
            };
    }

    public static partial class ManageEST
    {
        // Substitute text of state iState: the translated text, or "(iState)" when there is none.
        public static string TranslateEST(int iState, string strText, LangUtilsDyn lang)
        {
            if (string.IsNullOrWhiteSpace(strText)) return "(" + iState + ")";
            return lang != null ? lang.TranslateCond(strText) : LangUtils.TranslateCond(strText);
        }
    }

    #endregion

    #region Multi-language text (JSON: { "<text name>": { "<language>": "<text>" } })

    public partial class SaTextExtObject
    {
        public class TextItem
        {
            public class TextLangItem
            {
                public string Language { get; }
                public string Value { get; }

                public TextLangItem(string language, string value)
                {
                    Language = language;
                    Value = value ?? "";
                }
            }

            public string IdNameLang { get; }
            public List<TextLangItem> ListLang { get; } = new List<TextLangItem>();

            public TextItem(string idName)
            {
                IdNameLang = idName;
            }

            // The text in that language, or null.
            public TextLangItem Get(string language) => ListLang.FirstOrDefault(t => t.Language == language);
        }
    }

    public partial class SaTextExt
    {
        private readonly JObject m_json;

        public SaTextExt(string strJson)
        {
            m_json = Parse(strJson);
        }

        public SaTextExtObject.TextItem GetText(string strName)
        {
            if (!(m_json[strName] is JObject langs)) return null;
            var item = new SaTextExtObject.TextItem(strName);
            foreach (JProperty p in langs.Properties())
                item.ListLang.Add(new SaTextExtObject.TextItem.TextLangItem(p.Name, (string)p.Value));
            return item;
        }

        public SaTextExtObject.TextItem.TextLangItem GetText(string strName, string language) => GetText(strName)?.Get(language);

        public SaTextExtObject.TextItem.TextLangItem GetText(string strName, LangUtilsDyn lang) => GetText(strName, lang?.Language);

        public static string GetFromJsonString(string strJson, string strName, string language) =>
            GetFromJsonStringEx(strJson, strName, "", language);

        // The text in the language, else in the fallback language, else strDefault.
        public static string GetFromJsonStringEx(string strJson, string strName, string strDefault, string language)
        {
            var item = new SaTextExt(strJson).GetText(strName);
            var lang = item?.Get(language) ?? item?.Get(GrafProDpTextProperties.FallbackLanguage);
            return lang != null ? lang.Value : strDefault;
        }

        public static string SetInsideJsonStringEx(string strJson, string strName, string strValue, string language)
        {
            JObject json = Parse(strJson);
            if (!(json[strName] is JObject langs)) json[strName] = langs = new JObject();
            langs[language ?? GrafProDpTextProperties.FallbackLanguage] = strValue ?? "";
            return json.ToString(Formatting.None);
        }

        public static string CreateJsonString(string strValue, string strName, string language) =>
            SetInsideJsonStringEx("", strName, strValue, language);

        // Escapes text for use inside a JSON string literal (without the quotes).
        public static string ConvertToJsonString(string str)
        {
            string quoted = JsonConvert.ToString(str ?? "");
            return quoted.Substring(1, quoted.Length - 2);
        }

        public static string ConvertToJsonStringInProjectJsonFile(string str) => ConvertToJsonString(str);

        private static JObject Parse(string strJson)
        {
            if (string.IsNullOrWhiteSpace(strJson)) return new JObject();
            try { return JObject.Parse(strJson); }
            catch (JsonException) { return new JObject(); }
        }
    }

    // Extension forms of the text helpers, as the callers use them on strings.
    public static class SaTextStringExt
    {
        public static string GetFromJsonString(this string strJson, string strName, string language) =>
            SaTextExt.GetFromJsonString(strJson, strName, language);

        public static string GetFromJsonStringEx(this string strJson, string strName, string strDefault, string defLanguage) =>
            SaTextExt.GetFromJsonStringEx(strJson, strName, strDefault, defLanguage);

        public static string SetInsideJsonStringEx(this string strJson, string strName, string strValue, string language) =>
            SaTextExt.SetInsideJsonStringEx(strJson, strName, strValue, language);

        public static string ConvertToJsonStringInProjectJsonFile(this string str) => SaTextExt.ConvertToJsonStringInProjectJsonFile(str);

        public static string Translate(this string key) => LangUtils.Translate(key);

        public static string TranslateCond(this string str) => LangUtils.TranslateCond(str);
    }

    #endregion

    #region Folders

    public static partial class DriveUtil
    {
        public const string WebVisu = "WebVisu";

        // Set by the project loader (Daten.LoadProjekt) to the open project's folder.
        public static string ProjektOrdner { get; set; } = "";

        public static string ProjektPfad() => ProjektOrdner;

        // The program's visualisation elements (default configurations, scripts).
        public static string VisuElementePfad() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VisuElemente");

        public static string VisuCfgSvg() => Path.Combine(ProjektPfad(), "VisuCfgSvg");

        public static string WebProzessView(uint uiStation) =>
            Path.Combine(ProjektPfad(), "Web", uiStation >= 0xffff ? "ALL" : uiStation.ToString("D3"));

        // True when the folder exists afterwards.
        public static bool CreateDirectoryGP(string strPath)
        {
            try
            {
                Directory.CreateDirectory(strPath);
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        // Removes everything inside the folder, leaving the folder itself.
        public static void DeleteAllSubfolders(string strPath)
        {
            var dir = new DirectoryInfo(strPath);
            foreach (FileInfo f in dir.GetFiles()) f.Delete();
            foreach (DirectoryInfo d in dir.GetDirectories()) d.Delete(true);
        }
    }

    #endregion

    #region Roles, scroll steps, character sets

    public static partial class GrafProSecurityRoles
    {
        // (text key, role value); the first one is the default.
        public static List<KeyValuePair<string, int>> GetRoles { get; } = new List<KeyValuePair<string, int>>
        {
            new KeyValuePair<string, int>("$SecRole_Jeder", 0),
            new KeyValuePair<string, int>("$SecRole_Bediener", 1),
            new KeyValuePair<string, int>("$SecRole_Service", 2),
            new KeyValuePair<string, int>("$SecRole_Administrator", 3),
        };

        public static KeyValuePair<string, int> GetSecRoleDefault => GetRoles[0];

        public static KeyValuePair<string, int> GetSecRoleUser(int iRole)
        {
            foreach (var role in GetRoles)
                if (role.Value == iRole) return role;
            return GetSecRoleDefault;
        }
    }

    public static partial class GrafProScrollSchritte
    {
        private static readonly List<KeyValuePair<string, double>> s_steps =
            new[] { 1000, 100, 10, 1, 0.5, 0.1, 0.05, 0.01, 0.005, 0.001 }
                .Select(d => new KeyValuePair<string, double>(d.ToString(CultureInfo.InvariantCulture), d)).ToList();

        // The matching step as KeyValuePair<string,double>, or null.
        public static object GetScrollSchritt(double dStep)
        {
            foreach (var step in s_steps)
                if (Math.Abs(step.Value - dStep) < 1e-9) return step;
            return null;
        }

        public static object GetDefaultScrollSchritt => GetScrollSchritt(0.1);

        // Decimal places the step needs (0.05 -> 2).
        public static int GetNKSfromScrollSchritt(KeyValuePair<string, double> step)
        {
            string s = step.Value.ToString("0.##########", CultureInfo.InvariantCulture);
            int dot = s.IndexOf('.');
            return dot < 0 ? 0 : s.Length - dot - 1;
        }
    }

    public partial class SaValidCharSet { }

    public partial class SaZeichensatz
    {
        public enum CHECK
        {
            KORREKT = 0,
            Valid = KORREKT,
            UNGUELTIG = 1,
        }

        private readonly Func<char, bool> m_isAllowed;

        public SaZeichensatz(Func<char, bool> isAllowed)
        {
            m_isAllowed = isAllowed;
        }

        public CHECK Check(string str)
        {
            if (string.IsNullOrEmpty(str)) return CHECK.UNGUELTIG;
            return str.All(m_isAllowed) ? CHECK.KORREKT : CHECK.UNGUELTIG;
        }
    }

    public static partial class ZsUtils
    {
        // The plug-in asks only for "ZS_NAME": letters, digits, blank and _ - . ( ) +
        public static SaZeichensatz Zeichensatz(string strIdent) =>
            new SaZeichensatz(c => char.IsLetterOrDigit(c) || " _-.()+".IndexOf(c) >= 0);
    }

    #endregion

    #region Message boxes

    public static partial class MessageBoxEx
    {
        // When set, called instead of showing the box (text -> answer); used by tests.
        public static Func<string, DialogResult> Answer;

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon,
                                        MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            if (Answer != null) return Answer(text);
            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }
    }

    public static partial class MessageBoxSa
    {
        // Answers through MessageBoxEx.Answer when that is set.
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons = MessageBoxButtons.OK,
                                        MessageBoxIcon icon = MessageBoxIcon.None) =>
            MessageBoxEx.Show(text, caption, buttons, icon);

        public static DialogResult ShowError(string text, string caption) =>
            MessageBoxEx.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    #endregion
}

namespace IXRIRIO.E33_Utils.GrafPro.Interface
{
    public partial interface IGProCalendar { }
    public partial interface IGProSchedule { }
    public partial interface IInfoDP_Base { }
}
