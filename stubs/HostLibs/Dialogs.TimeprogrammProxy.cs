// Stand-in for the host's schedule / calendar editor proxies (IXRIRIO.TimeprogrammEditor): they serve the edit
// interfaces from a plant's data (working copies of schedules / calendars) and write an edited copy back.

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.E33_Utils.GrafPro.Interface;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.Datentypen;
using SaPluginInterface;

namespace IXRIRIO.TimeprogrammEditor
{
    /// <summary>
    /// Common part of the proxies: serves working copies of a plant's schedules / calendars and writes an edited copy
    /// back into the plant (then stores the plant).
    /// </summary>
    public abstract class ProxyObjectTimpgm : IGProEditCommonPartTimpgm
    {
        protected ProxyObjectTimpgm(string strNameAnlage)
        {
            NameAnlage = strNameAnlage;
        }

        private string NameAnlage { get; }

        protected Anlage Plant => Daten.GetProjekt(NameAnlage);

        public bool OnlineMode => Globals.OnlineBetrieb;

        /// <summary>A name can be used when it is not empty and no parameter or signal of the plant carries it.</summary>
        public bool CanUsedDpName(string strNewValue)
        {
            if (string.IsNullOrWhiteSpace(strNewValue))
                return false;
            Anlage anl = Plant;
            if (anl == null)
                return false;
            foreach (CSaGPItemParameter p in anl.FbCfg.PARA.GetListAllPara())
                if (p.Object_Name == strNewValue)
                    return false;
            foreach (CSaGPItemDatenpunkt s in anl.FbCfg.SIG.GetListAllSig())
                if (s.Object_Name == strNewValue)
                    return false;
            return true;
        }

        public SaValidCharSet ValidCharSet(string strIdent)
        {
            return new SaValidCharSet();
        }

        /// <summary>Writes the edited working copy into the plant's object with the same ID, stores the plant and tells
        /// the views of the plant that the object's properties changed (ID → null).</summary>
        public bool UpdateObject(object obj)
        {
            Anlage anl = Plant;
            uint id = IdOf(obj);
            object original = (anl != null && id != 0) ? anl.FbCfg.DP(id) : null;
            if (original == null || original.GetType() != obj.GetType())
                return false;
            DlgUtil.CopyInto(obj, original);
            anl.store("Timeprogramm " + id.ToString("X8"));
            Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.VisuUpdateEigenschaften, NameAnlage, 0, new Hashtable { { (int)id, null } }));
            return true;
        }

        protected abstract uint IdOf(object obj);

        /// <summary>A working copy of the plant's object <paramref name="uiID"/> when it is a <typeparamref name="T"/>.</summary>
        protected T GetCopy<T>(out bool bValid, uint uiID) where T : class
        {
            Anlage anl = Plant;
            T original = anl != null ? anl.FbCfg.DP(uiID) as T : null;
            bValid = original != null;
            return bValid ? DlgUtil.Copy(original) as T : null;
        }

        protected IDpInfo Info => Plant?.FbCfg.CreateDpInfo();

        /// <summary>Whether the data point is used in the station (0: any station).</summary>
        protected static bool UsedInStation(IDpInfo info, uint uiID, uint uiStation)
        {
            if (uiStation == 0)
                return true;
            IDpData data = info.GetTabInfoObject(uiID) as IDpData;
            return data != null && data.TabValueUsedInStation != null && data.TabValueUsedInStation.ContainsKey(uiStation);
        }
    }

    /// <summary>Serves the schedule editor for one plant.</summary>
    public partial class ScheduleProxyObject : ProxyObjectTimpgm, IGProEditSchedule
    {
        public ScheduleProxyObject(string strNameAnlage) : base(strNameAnlage) { }

        protected override uint IdOf(object obj) => (obj as CSaGPItemSchedule)?.ID ?? 0;

        /// <summary>Calendars used in the station: ID → calendar.</summary>
        public object GetAllCalender(uint uiStationNr)
        {
            Hashtable tab = new Hashtable();
            IDpInfo info = Info;
            Anlage anl = Plant;
            if (info != null)
                foreach (uint id in info.GetListCalendar())
                    if (UsedInStation(info, id, uiStationNr))
                        tab[id] = anl.FbCfg.DP(id);
            return tab;
        }

        /// <summary>Schedule references (ZP_REF signals) used in the station: signal ID → list of schedule IDs.</summary>
        public Hashtable GetAllRefSchedule(uint uiStationNr)
        {
            Hashtable tab = new Hashtable();
            IDpInfo info = Info;
            Anlage anl = Plant;
            if (info != null)
                foreach (CSaGPItemDatenpunkt sig in anl.FbCfg.SIG.GetListAllSig())
                {
                    List<uint> listSchedules = info.GetIdScheduleFromZpRefId(sig.Id);
                    if (listSchedules != null && listSchedules.Count > 0 && UsedInStation(info, sig.Id, uiStationNr))
                        tab[sig.Id] = listSchedules;
                }
            return tab;
        }

        /// <summary>The stations (CPUs) of the plant.</summary>
        public List<uint> GetAllStation()
        {
            IDpInfo info = Info;
            if (info == null)
                return new List<uint>();
            return info.GetIpListeFromCPUs().Select(p => p.Key).Distinct().OrderBy(k => k).ToList();
        }

        public IInfoDP_Base GetInfoDP(uint uiDP)
        {
            return Plant?.FbCfg.DP(uiDP) as IInfoDP_Base;
        }

        public IGProSchedule GetSchedule(out bool bValid, uint uiID)
        {
            return GetCopy<IGProSchedule>(out bValid, uiID);
        }

        /// <summary>True when the data point is (or comes from) a Modbus source of the station (0: any station).</summary>
        public bool IsModbusSlave(uint uiID, uint uiStation)
        {
            IDpInfo info = Info;
            IDpInfoObjectData data = info?.GetTabInfoObject(uiID);
            if (data is IDpData dp && dp.Source != 0)
                data = info.GetTabInfoObject(dp.Source);
            return data is DpInfo.ModbusData modbus && (uiStation == 0 || modbus.Station == uiStation);
        }
    }

    /// <summary>Serves the calendar editor for one plant.</summary>
    public partial class CalendarProxyObject : ProxyObjectTimpgm, IGProEditCalendar
    {
        public CalendarProxyObject(string strNameAnlage) : base(strNameAnlage) { }

        protected override uint IdOf(object obj) => (obj as CSaGPItemCalendar)?.ID ?? 0;

        public IGProCalendar GetCalendar(out bool bValid, uint uiID)
        {
            return GetCopy<IGProCalendar>(out bValid, uiID);
        }
    }

}
