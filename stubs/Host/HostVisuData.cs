// Stand-in host program: what the host hands to a view (ISvgVisuEnum for a configuration, ISvgVisuData for a
// data sheet), read from and written to the loaded plant.
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;
using PluginAnlageVisualization;

namespace ObsaNorHost
{
    /// <summary>A configuration of a plant, looked up anew on Refresh.</summary>
    public class HostVisuEnum : ISvgVisuEnum
    {
        protected readonly string m_strAnlage;
        protected CSaGPItemVisuObjektEnum m_item;

        public HostVisuEnum(string strAnlage, string strKonfigurationsGuid)
        {
            m_strAnlage = strAnlage;
            KonfigurationsGuid = strKonfigurationsGuid;
            Refresh();
        }

        public string KonfigurationsGuid { get; }
        public string NameKonfiguration => m_item != null ? m_item.Name : "";
        public string Eigenschaften
        {
            get => m_item != null ? m_item.Eigenschaften : "";
            set { if (m_item != null) m_item.Eigenschaften = value; }
        }

        public void Refresh()
        {
            Anlage anl = IXRIRIO.GrafPro.Daten.GetProjekt(m_strAnlage);
            m_item = anl?.VISUAL_ENUM.GetItemEnum(KonfigurationsGuid);
        }
    }

    /// <summary>A data sheet of a configuration.</summary>
    public class HostVisuData : HostVisuEnum, ISvgVisuData
    {
        protected CSaGPItemVisuObjektData m_data;

        public HostVisuData(string strAnlage, string strKonfigurationsGuid, string strDatenBlattGuid)
            : base(strAnlage, strKonfigurationsGuid)
        {
            DatenBlattGuid = strDatenBlattGuid;
            Refresh();
        }

        public string DatenBlattGuid { get; }
        public string NamePlan => m_data != null ? m_data.NamePlan : "";
        public string VisuCfgValue
        {
            get => m_data != null ? m_data.VisuCfgValue : "";
            set { if (m_data != null) m_data.VisuCfgValue = value; }
        }
        public new string Eigenschaften
        {
            get => m_data != null ? m_data.Eigenschaften : "";
            set { if (m_data != null) m_data.Eigenschaften = value; }
        }

        public new void Refresh()
        {
            base.Refresh();
            m_data = m_item?.GetDatenBlatt(DatenBlattGuid);
        }
    }
}
