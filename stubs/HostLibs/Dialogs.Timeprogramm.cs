// Stand-in for the host's schedule / calendar editor (IXRIRIO.TimeprogrammEditor): the edit interfaces and plain
// dialogs that edit a working copy of a schedule or calendar (the proxies are in Dialogs.TimeprogrammProxy.cs).

using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.E33_Utils.GrafPro.Interface;
using SaPluginInterface;

namespace IXRIRIO.TimeprogrammEditor
{
    public partial interface IGProEditCommonPartTimpgm
    {
        bool OnlineMode { get; }
        bool CanUsedDpName(string strNewValue);
        SaValidCharSet ValidCharSet(string strIdent);
        bool UpdateObject(object obj);
    }

    public partial interface IGProEditSchedule
    {
        object GetAllCalender(uint uiStationNr);
        Hashtable GetAllRefSchedule(uint uiStationNr);
        List<uint> GetAllStation();
        IInfoDP_Base GetInfoDP(uint uiDP);
        IGProSchedule GetSchedule(out bool bValid, uint uiID);
        bool IsModbusSlave(uint uiID, uint uiStation);
    }

    public partial interface IGProEditCalendar
    {
        IGProCalendar GetCalendar(out bool bValid, uint uiID);
    }

    /// <summary>Base of the schedule / calendar dialogs: shows the working copy in a property grid.</summary>
    public partial class DlgEditSchedule : Form
    {
        public enum EditTyp
        {
            SOURCE_2_DATA_BLOCK,
        }

        protected DlgEditSchedule() { }

        /// <param name="owner">the editor interface the object came from; its online mode blocks editing when <paramref name="bCheckOnline"/></param>
        protected void Setup(string strTitle, object workingCopy, bool bValid, bool bEditable, bool bCheckOnline, object owner)
        {
            WorkingCopy = workingCopy;
            bool bOnline = bCheckOnline && owner is IGProEditCommonPartTimpgm common && common.OnlineMode;
            DlgUtil.SetupGridDialog(this, strTitle, workingCopy, bValid && bEditable && !bOnline);
        }

        /// <summary>The edited copy; the caller writes it back after OK.</summary>
        public object WorkingCopy { get; private set; }
    }

    public partial class DlgEditScheduleEx : DlgEditSchedule
    {
        public DlgEditScheduleEx(IGProEditSchedule owner, uint uiID, EditTyp typ, bool bEditable, bool bCheckOnline)
        {
            IGProSchedule schedule = owner.GetSchedule(out bool bValid, uiID);
            Setup("0x" + uiID.ToString("X8"), schedule, bValid, bEditable, bCheckOnline, owner);
        }
    }

    public partial class DlgEditCalendarEx : DlgEditSchedule
    {
        public DlgEditCalendarEx(IGProEditCalendar owner, uint uiID, EditTyp typ, bool bEditable, bool bCheckOnline)
        {
            IGProCalendar calendar = owner.GetCalendar(out bool bValid, uiID);
            Setup("0x" + uiID.ToString("X8"), calendar, bValid, bEditable, bCheckOnline, owner);
        }
    }
}
