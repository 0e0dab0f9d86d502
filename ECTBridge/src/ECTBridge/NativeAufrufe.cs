/*
 * Calls from the bridge into the native program that loads it; the program exports these
 * functions itself. Native times (CTime) are 64-bit seconds since 1970 (UTC) embedded in the
 * native objects, so they are read and written here without a native call.
 */
using System;
using System.Runtime.InteropServices;

namespace ECTBridge
{
    /// <summary>Das native Programm, das die Bridge lädt und die hier importierten Funktionen exportiert.</summary>
    internal static class NativesProgramm
    {
        public const string Name = "ECTNative";
    }

    /// <summary>Anwendungsprofil des nativen Programms.</summary>
    internal static class AppProfilBridge
    {
        [DllImport(NativesProgramm.Name, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ECT_App_WriteProfileInt(string sektion, string schluessel, int wert);

        [DllImport(NativesProgramm.Name, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ECT_App_GetProfileInt(string sektion, string schluessel, int standardwert);
    }

    internal static partial class NativeKonvertierung
    {
        [DllImport(NativesProgramm.Name, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr NeueNativeBuchung();

        [DllImport(NativesProgramm.Name, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr NeueNativeDauerbuchung();

        /// <summary>Setzt den CString-Member an offset; das native Programm legt den Text selbst an.</summary>
        [DllImport(NativesProgramm.Name, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetzeCStringMember(IntPtr pObjekt, int offset, string text);

        /// <summary>Liest eine native CTime als lokale Zeit.</summary>
        public static DateTime ZeitAusNativ(IntPtr pCTime)
        {
            return DateTimeOffset.FromUnixTimeSeconds(Marshal.ReadInt64(pCTime)).LocalDateTime;
        }

        /// <summary>Setzt eine native CTime aus lokalen Datumsteilen; sommerzeit -1 lässt das System entscheiden.</summary>
        public static void SetzeZeit(IntPtr pCTime, int jahr, int monat, int tag, int stunde, int minute, int sekunde, int sommerzeit)
        {
            var lokal = new DateTime(jahr, monat, tag, stunde, minute, sekunde);
            // As with mktime, 0 and 1 force standard or daylight time instead of the zone's rule.
            TimeSpan versatz = sommerzeit < 0
                ? TimeZoneInfo.Local.GetUtcOffset(lokal)
                : TimeZoneInfo.Local.BaseUtcOffset + TimeSpan.FromHours(sommerzeit);
            Marshal.WriteInt64(pCTime, new DateTimeOffset(lokal, versatz).ToUnixTimeSeconds());
        }
    }

    public static partial class DocBridge
    {
        [DllImport(NativesProgramm.Name, CallingConvention = CallingConvention.Cdecl)]
        private static extern void NativSerialize(IntPtr pBridge, IntPtr pArchive);

        [DllImport(NativesProgramm.Name, CallingConvention = CallingConvention.Cdecl)]
        private static extern int NativNeuesDokument(IntPtr pBridge);

        [DllImport(NativesProgramm.Name, CallingConvention = CallingConvention.Cdecl)]
        private static extern int NativDokumentSpeichern(IntPtr pBridge, IntPtr lpszPathName);

        /// <summary>Ersetzt die Einnahmen-, Ausgaben- und Dauerbuchungslisten des nativen Dokuments.</summary>
        [DllImport(NativesProgramm.Name, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ErsetzeNativeListen(IntPtr pBridge, IntPtr pEinnahmen, IntPtr pAusgaben, IntPtr pDauerbuchungen);
    }
}
