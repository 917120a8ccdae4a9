// Stand-in for the host's plug-in contract (PluginAnlageVisualization, SaPluginInterface): the interfaces between the
// host program and the visualisation plug-in, the selection notice payload and the web export result container.

using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.Bibliothek;

namespace PluginAnlageVisualization
{
    /// <summary>The plug-in entry point the host loads.</summary>
    public partial interface IPluginAnlageVisualization { }

    /// <summary>A view the host opens for a plant, a configuration or a data sheet.</summary>
    public partial interface IFormAnlageVisualization
    {
        void Initialize();
        object IFrmView { get; }
        void SetVisuCfgData(string strAnlage, string strIdent, object visuData);
        void UpdateFormAnlageVisu();
        void RestoreDataInView();
    }

    /// <summary>The tree control the host docks into its project pane.</summary>
    public partial interface ITreeViewVisu
    {
        void InitializeTreeControl();
        void DisposeTreeControl();
        Control GetControl { get; }
    }

    /// <summary>One data sheet (plan) of a visualisation configuration, as handed to a view.</summary>
    public partial interface ISvgVisuData
    {
        string KonfigurationsGuid { get; }
        string DatenBlattGuid { get; }
        string NameKonfiguration { get; }
        string NamePlan { get; }
        string VisuCfgValue { get; set; }
        string Eigenschaften { get; set; }
        void Refresh();
    }

    /// <summary>One visualisation configuration, as handed to a view.</summary>
    public partial interface ISvgVisuEnum
    {
        string KonfigurationsGuid { get; }
        string NameKonfiguration { get; }
        string Eigenschaften { get; set; }
        void Refresh();
    }

    /// <summary>Payload of a tree selection notice: what was selected (the node's tag) and which keys were held.</summary>
    public partial class SaVisualCfgHint
    {
        public SaVisualCfgHint(EventHint hint, int iID, object oDaten, Keys keyPressed)
        {
            Hint = hint;
            Daten = oDaten;
            KeyPressed = keyPressed;
        }

        public EventHint Hint { get; }
        public object Daten { get; }
        public Keys KeyPressed { get; }
    }

    /// <summary>Result container of the web export: per target key (device type / address) the project JSON texts.</summary>
    public partial class WebKonfigurationVisualization
    {
        public class DataProjectJason
        {
            public string IdentLang { get; set; } = "";
            public StringBuilder Data { get; } = new StringBuilder();
        }

        public Dictionary<string, List<DataProjectJason>> TabKonfig { get; } = new Dictionary<string, List<DataProjectJason>>();
    }
}

namespace SaPluginInterface
{
    /// <summary>The host's main program as seen by the plug-in's trees.</summary>
    public partial interface ICtlMain
    {
        ISaPluginHost PluginHost { get; }
    }

    public partial interface ISaPluginHost { }

    /// <summary>What the host hands to a view at creation.</summary>
    public partial interface ISaPluginMainForm
    {
        IMainForm MainForm { get; }
    }

    /// <summary>The host's MDI frame.</summary>
    public partial interface IMainForm
    {
        void RemoveFrm(string strAccessString);
        void MdiTitlePage(ISaFrmView frm);
    }

    /// <summary>Application functions of the host's main form (vector editor, wait notices, status line, delete checks).</summary>
    public partial interface IAppFormFunc
    {
        void AddWaiter(int iTyp, string strKey, string strMessage, object oParam1 = null, object oParam2 = null);
        void EditXamlVecGraphic(string strAnlage, uint uiIdGrafik, ItemMultiDisplayFormatObjectGrafik format);
        void EditXamlVecGraphic(string strAnlage, string strKonfigurationsGuid, string strDatenBlattGuid, ItemDpVisuGrid item);
        bool CanDeleteXamlVecGraphic(uint uiIdGrafik);
        bool CanDeleteNodeVisuHierarchie(Hashtable tabNodes);
        void WriteStatusMessage(string strMessage);
    }

    /// <summary>An MDI window of the host.</summary>
    public partial interface ISaFrmView
    {
        string FrmAccessString();
    }

    /// <summary>An MDI window that shows a visualisation configuration or data sheet.</summary>
    public partial interface ISaFrmVisuView
    {
        string Ident { get; }
    }

    /// <summary>A view whose data points can be edited with the host's property dialog.</summary>
    public partial interface IEditDpProp
    {
        IFbGraphDoc IFDoc { get; }
    }

    /// <summary>The document behind a view.</summary>
    public partial interface IFbGraphDoc
    {
        string NameAnlage { get; }
        bool OnlineBetrieb();
    }

    /// <summary>Look-ups over the data points of one plant (built by the plant's function block configuration).</summary>
    public partial interface IDpInfo
    {
        IDpInfoObjectData GetTabInfoObject(uint uiId);
        object GetListenParameterItemObject(uint uiId);
        string TranslateEST(int iIndex, string strText, LangUtilsDyn lang);
        StringBuilder TranslateEST(ref int iCount, BACnetAttList listTexts, string strSeparator, LangUtilsDyn lang);
        List<uint> GetIdScheduleFromZpRefId(uint uiIdZpRef);
        List<uint> GetListCalendar();
        Dictionary<uint, object> GetListAllGrafikWithFormat(string strFormatGuid);
        List<KeyValuePair<uint, string>> GetIpListeFromCPUs();
        string GetIpAdresseFromStation(uint uiStation);
        List<KeyValuePair<uint, object>> CreateSpecialListFromStation(uint uiStation, int iTyp);
        Hashtable CompleteTabWithExportedDP(Hashtable tabProzessModell, Hashtable tabLastImport);
        Dictionary<uint, int> CreateTabDpToRole(bool bRefresh = true);
        Dictionary<uint, double> CreateTabDpToScrollSchritt(bool bRefresh = true);
        Dictionary<uint, IOskarManager> CreateTabDpToOskarFBs(bool bRefresh = true);
        Dictionary<string, Hashtable> SymtabCreation_TempCache { get; }
        Hashtable TabVisuCfgDatenblaetter { get; }
        List<KeyValuePair<string, string>> TabVisuShortcuts { get; }
    }

    /// <summary>An entry of the data point info table.</summary>
    public partial interface IDpInfoObjectData { }

    /// <summary>The info entry of a data point: the object itself, its source and the stations that use it.</summary>
    public partial interface IDpData : IDpInfoObjectData
    {
        object Value { get; }
        uint Source { get; }
        Hashtable TabValueUsedInStation { get; }
    }

    public partial interface IOskarManager
    {
        IOskarData GetRelevantOskarData(int iIndex = 0);
        List<uint> ListOskarIds();
    }

    public partial interface IOskarData
    {
        KeyValuePair<string, string> CalcOskar();
    }

    public partial interface IInfoDP
    {
        uint Object_Identifier { get; }
        string Object_Description { get; }
    }

    public partial interface IRoleDP
    {
        KeyValuePair<string, int> SecurityRole { get; set; }
    }

    public partial interface IGoObjectNavigateData
    {
        uint IdPlan { get; }
    }
}
