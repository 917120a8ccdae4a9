// Stand-in for the host's object ID scheme: an ID is a uint whose top byte is the kind (IDKenner) and whose
// lower 24 bits are a running number per kind and plant.
using System;
using System.Collections.Generic;
using IXRIRIO.E33_Utils.GrafPro;

namespace IXRIRIO.E33_Utils.GrafPro
{
    public enum IDKenner
    {
        DUMMY = 0,
        Var_32Bit_DIO = 1,
        Var_32Bit_AX = 2,
        Var_32Bit_MX = 3,
        Par_32Bit_Ersatzwert = 4,
        MB = 5,
        DTYP = 6,
        keTextReferenz = 7,

        ID_KENNER_21_LSIG = 21,
        ID_KENNER_23_LPARA = 23,
        ID_KENNER_24_LSIGB = 24,
        ID_KENNER_26_LPARB = 26,

        // A graphic of the visualisation.
        ID_KENNER_33_DSP = 33,
        Grafik = ID_KENNER_33_DSP,
        Grafik_1 = ID_KENNER_33_DSP,
        GRAFIK = ID_KENNER_33_DSP,
        VARIABLE = ID_KENNER_33_DSP,
        VisuGrafik = ID_KENNER_33_DSP,
        kVisuObjektGrafik = ID_KENNER_33_DSP,
        GrafProEnumVisu = ID_KENNER_33_DSP,
        BACnetObjectgraphic = ID_KENNER_33_DSP,
        T_PIC = ID_KENNER_33_DSP,

        // A curve (Kennlinie).
        ID_KENNER_34_TREND = 34,
        KENNLINIE = ID_KENNER_34_TREND,
        Kennlinie_1 = ID_KENNER_34_TREND,
        GrafProKennlinie = ID_KENNER_34_TREND,

        kLeitbild = 40,
        SCHEDULE = 41,
        CALENDAR = 42,
        SCHEDULE_REF = 43,
        ZP_REF = SCHEDULE_REF,
        ObjectIDDefaultWin32Device = 44,
        ObjectIDAnalogPrivateValue = 45,

        ID_KENNER_59_LCPHIST = 59,
        ID_KENNER_61_LCP = 61,
    }

    public partial interface ISaIdMgr
    {
        // A new ID of that kind.
        uint GetId(IDKenner kenner);
        IDKenner KennerFromID(uint uiId);
    }

    // New IDs are one above the highest running number of the kind among the plant's IDs (given by the
    // delegate) and the IDs this manager has issued.
    public class SaIdMgr : ISaIdMgr
    {
        private readonly Func<IEnumerable<uint>> m_usedIds;
        private readonly Dictionary<IDKenner, uint> m_issued = new Dictionary<IDKenner, uint>();

        public SaIdMgr(Func<IEnumerable<uint>> usedIds)
        {
            m_usedIds = usedIds;
        }

        public uint GetId(IDKenner kenner)
        {
            uint max = 0;
            foreach (uint id in m_usedIds())
                if (IXRIRIO.GrafPro.DbUtils.IdMgr.GetKennerFromID(id) == kenner)
                    max = Math.Max(max, IXRIRIO.GrafPro.DbUtils.IdMgr.LfdnrFromId(id));
            lock (m_issued)
            {
                if (m_issued.TryGetValue(kenner, out uint issued)) max = Math.Max(max, issued);
                m_issued[kenner] = max + 1;
            }
            return IXRIRIO.GrafPro.DbUtils.IdMgr.MakeId(kenner, max + 1);
        }

        public IDKenner KennerFromID(uint uiId) => IXRIRIO.GrafPro.DbUtils.IdMgr.GetKennerFromID(uiId);
    }
}

namespace IXRIRIO.GrafPro.DbUtils
{
    public static partial class IdMgr
    {
        public static IDKenner GetKennerFromID(uint uiId) => (IDKenner)(uiId >> 24);

        public static uint LfdnrFromId(uint uiId) => uiId & 0x00FFFFFF;

        internal static uint MakeId(IDKenner kenner, uint uiLfdnr) => ((uint)kenner << 24) | (uiLfdnr & 0x00FFFFFF);

        // Image key of the ID's kind.
        public static string GetImageStringFromID(uint uiId) => "16_kenner_" + (uint)GetKennerFromID(uiId) + ".png";
    }
}
