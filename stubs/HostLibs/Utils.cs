// Stand-in for the host's general utility library (IXRIRIO.E33_Utils): conversions, hex/compression helpers,
// image lookup, checks, timers and trace output.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Text;

namespace IXRIRIO.E33_Utils
{
    public static partial class GpConvert
    {
        public static bool ToBool(string s)
        {
            s = (s ?? "").Trim();
            if (bool.TryParse(s, out bool b)) return b;
            return ToInt(s) != 0;
        }

        public static double ToDouble(string s)
        {
            s = (s ?? "").Trim().Replace(',', '.');
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0.0;
        }

        public static int ToInt(string s) => unchecked((int)ToLong(s));

        public static uint ToUInt(string s) => unchecked((uint)ToLong(s));

        // "0x" and eight hex digits, as ToUInt reads it back.
        public static string ToHex(this uint value) => "0x" + value.ToString("X8");

        // Decimal, or hexadecimal with a "0x" prefix; anything else gives 0.
        private static long ToLong(string s)
        {
            s = (s ?? "").Trim();
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return long.TryParse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long h) ? h : 0;
            if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
            return double.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (long)d : 0;
        }
    }

    public static partial class ImageLib
    {
        private static readonly Dictionary<string, Image> s_cache = new Dictionary<string, Image>();

        // The stand-in has no art: one blank bitmap per name, sized by the name's prefix
        // ("24_..." -> 24 px, "32_..." -> 32 px, otherwise 16 px).
        public static Image GetInstanceImage(string strName)
        {
            strName = strName ?? "";
            lock (s_cache)
            {
                if (!s_cache.TryGetValue(strName, out Image img))
                {
                    int size = strName.StartsWith("24_") ? 24 : strName.StartsWith("32_") ? 32 : 16;
                    s_cache[strName] = img = new Bitmap(size, size);
                }
                return img;
            }
        }
    }

    public static partial class SFU
    {
        [Flags]
        public enum ConfigCompress : uint
        {
            IniCompressJScriptAsSMX = 0x01,
            SvgCompressXml = 0x02,
            IniWrite_DevelopFlag = 0x04,
        }

        public static string EncodeToHexString(string str)
        {
            byte[] data = Encoding.UTF8.GetBytes(str ?? "");
            var sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data) sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        public static string DecodeFromHexString(string hex)
        {
            hex = (hex ?? "").Trim();
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return Encoding.UTF8.GetString(data);
        }

        // GZip, then base64.
        public static string CompressByteArray(byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                using (var gz = new GZipStream(ms, CompressionMode.Compress))
                    gz.Write(data, 0, data.Length);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static byte[] DecompressByteArray(string strCompressed)
        {
            using (var ms = new MemoryStream(Convert.FromBase64String(strCompressed ?? "")))
            using (var gz = new GZipStream(ms, CompressionMode.Decompress))
            using (var outMs = new MemoryStream())
            {
                gz.CopyTo(outMs);
                return outMs.ToArray();
            }
        }

        public static string CompressString(string str) => CompressByteArray(Encoding.UTF8.GetBytes(str ?? ""));

        public static string DecompressString(string strCompressed) => Encoding.UTF8.GetString(DecompressByteArray(strCompressed));

        // Waits the given time while keeping the UI responsive.
        public static void WaitAndDoEvents(int iMilliseconds)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < iMilliseconds)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }
    }

    public static partial class TypeCheck
    {
        // A dotted IPv4 address with four parts.
        public static bool IsIpAddr(string str)
        {
            string[] parts = (str ?? "").Trim().Split('.');
            if (parts.Length != 4) return false;
            foreach (string p in parts)
                if (!byte.TryParse(p, NumberStyles.None, CultureInfo.InvariantCulture, out _)) return false;
            return IPAddress.TryParse(str.Trim(), out _);
        }
    }
}

namespace IXRIRIO.E33_Utils.Exception
{
    public static partial class Func
    {
        // Throws when the condition holds.
        public static void CHECK(bool bCondition, uint uiCode, string strText = "")
        {
            if (bCondition)
                throw new InvalidOperationException("[" + uiCode + "] " + strText);
        }

        public static void CHECK_DISPOSE(object obj, MethodBase method)
        {
            (obj as IDisposable)?.Dispose();
        }
    }
}

namespace IXRIRIO.E33_Utils.Timer
{
    public partial class Stopwatch
    {
        private readonly System.Diagnostics.Stopwatch m_sw = new System.Diagnostics.Stopwatch();

        public void Start() => m_sw.Restart();

        // Time since Start, without stopping.
        public double GetSplitTimeInMilliseconds() => m_sw.Elapsed.TotalMilliseconds;
    }

    // Measures from construction; TimeStr puts the elapsed milliseconds in place of "$t$".
    public partial class CalcTimeSpan
    {
        private readonly System.Diagnostics.Stopwatch m_sw = System.Diagnostics.Stopwatch.StartNew();

        public string TimeStr(int iDecimals, string strFormat)
        {
            string t = m_sw.Elapsed.TotalMilliseconds.ToString("F" + Math.Max(0, iDecimals), CultureInfo.InvariantCulture);
            return (strFormat ?? "").Replace("$t$", t);
        }
    }
}

namespace IXRIRIO.E33_Utils.Trace
{
    public static partial class GProTraceMsg
    {
        public static class Debug
        {
            public static void Send(string strMsg) => System.Diagnostics.Trace.WriteLine(strMsg, "GPro");
        }
    }

    public static partial class GProTraceErr
    {
        public static class Debug
        {
            public static void Send(string strMsg) => System.Diagnostics.Trace.WriteLine(strMsg, "GPro-Error");
        }
    }
}
