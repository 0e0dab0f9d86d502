using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ECTEngine;

namespace ECTBridge
{
    /// <summary>
    /// Bridge zwischen der nativen C++-Schicht und der managed ECTEngine.
    /// 
    /// Stellt zwei Kernfunktionen bereit:
    /// 
    /// 1. Konvertierung: Native C++ Strukturen (CBuchung, CDauerbuchung) 
    ///    in managed Engine-Objekte (Buchung, Dauerbuchung) und zurück.
    ///    Alle Beträge als int-Cent.
    /// 
    /// 2. Konsistenz: Nach Laden und Neuanlage stellt SyncFromNative() sicher, dass
    ///    die managed Engine identisch zum nativen Dokument ist.
    /// </summary>
    internal static class BridgeHelpers
    {
        /// <summary>
        /// Converts a native ANSI string pointer to text. A null pointer and a null result from
        /// marshalling both become an empty string, so callers never receive null.
        /// </summary>
        public static string ReadCString(IntPtr psz)
        {
            return psz == IntPtr.Zero ? string.Empty : Marshal.PtrToStringAnsi(psz) ?? string.Empty;
        }

        /// <summary>Liest den Text eines CString-Members an der angegebenen Position im nativen Objekt.</summary>
        public static string ReadCStringMember(IntPtr pObjekt, int offset)
        {
            // The member at the offset holds a pointer to the character buffer, not the characters
            // themselves, so the pointer is read first and then dereferenced.
            return ReadCString(Marshal.ReadIntPtr(pObjekt, offset));
        }
    }

    /// <summary>
    /// Dünne Bridge zwischen nativem C++-Adapter-Objekt (CEasyCashDocBridge)
    /// und managed ECTEngine.BuchungsDocument.
    /// </summary>
    public sealed class EngineHost
    {
        /// <summary>
        /// One engine per host for its whole lifetime; SyncFromNative clears its lists rather than
        /// replacing the object, so references handed out through Engine stay valid.
        /// </summary>
        private readonly BuchungsDocument _engine = new BuchungsDocument();
        /// <summary>
        /// Keys are native object addresses. An address is only meaningful while the native object
        /// lives, so entries must be unlinked when the native booking is freed, or a reused address
        /// would map to a stale managed booking.
        /// </summary>
        private readonly Dictionary<IntPtr, Buchung> _strongMap = new Dictionary<IntPtr, Buchung>();
        /// <summary>
        /// Keeps link order. LinkBuchung does not check for duplicates, so linking the same pointer
        /// twice adds it here twice while the map keeps one entry.
        /// </summary>
        private readonly List<IntPtr> _nativeList = new List<IntPtr>();

        public BuchungsDocument Engine => _engine;

        /// <summary>
        /// Drops only the mappings; the engine's lists are cleared separately by the caller before
        /// relinking.
        /// </summary>
        public void Reset()
        {
            _strongMap.Clear();
            _nativeList.Clear();
        }

        public void LinkBuchung(IntPtr pNative, Buchung managed)
        {
            // The indexer overwrites, so relinking a pointer replaces the earlier managed booking
            // instead of throwing.
            _strongMap[pNative] = managed;
            _nativeList.Add(pNative);
        }

        public void UnlinkBuchung(IntPtr pNative)
        {
            _strongMap.Remove(pNative);
            // List.Remove deletes only the first occurrence of the pointer.
            _nativeList.Remove(pNative);
        }

        public Buchung LookupManaged(IntPtr pNative)
        {
            Buchung result = null;
            if (_strongMap.TryGetValue(pNative, out result))
                return result;
            return null;
        }

        /// <summary>
        /// Inverts the map. If two pointers ever mapped to the same managed booking, the later one
        /// seen during enumeration wins.
        /// </summary>
        public Dictionary<Buchung, IntPtr> GetAllMappings()
        {
            var result = new Dictionary<Buchung, IntPtr>();
            foreach (var kv in _strongMap)
                result[kv.Value] = kv.Key;
            return result;
        }
    }

    /// <summary>Konvertierung zwischen nativen Buchungsstrukturen und managed Engine-Objekten.</summary>
    internal static partial class NativeKonvertierung
    {
        /// <summary>Erzeugt eine managed Dauerbuchung aus einer nativen CDauerbuchung.</summary>
        public static Dauerbuchung DauerbuchungAusNativ(IntPtr pNative)
        {
            // A null native pointer yields null, and SammleDauerbuchungen then adds that null to
            // its target list.
            if (pNative == IntPtr.Zero)
                return null;

            Dauerbuchung d = new Dauerbuchung();
            // The second value is passed as the tax rate in the same scale the self-test uses,
            // where 19000 goes with a gross of 11900 cent and a net of 10000 cent.
            d.BruttoBetrag = Betrag.AusCent(Marshal.ReadInt32(pNative, 4), Marshal.ReadInt32(pNative, 8));
            d.Art = (Buchungsart)Marshal.ReadInt32(pNative, 16);
            d.Beschreibung = BridgeHelpers.ReadCStringMember(pNative, 12);
            d.Intervall = (Intervall)Marshal.ReadInt32(pNative, 20);
            // CTime values are embedded in the native object, so their address is passed instead
            // of a pointer read from it.
            d.VonDatum = ZeitAusNativ(IntPtr.Add(pNative, 24));
            d.BisDatum = ZeitAusNativ(IntPtr.Add(pNative, 32));
            d.Buchungstag = Marshal.ReadInt32(pNative, 40);
            d.AusgefuehrtBis = ZeitAusNativ(IntPtr.Add(pNative, 44));
            d.Konto = BridgeHelpers.ReadCStringMember(pNative, 52);
            d.Belegnummer = BridgeHelpers.ReadCStringMember(pNative, 60);
            d.Bestandskonto = BridgeHelpers.ReadCStringMember(pNative, 68);
            d.Betrieb = BridgeHelpers.ReadCStringMember(pNative, 72);
            // The extension text is stored in pipe format and parsed into a store here.
            d.Erweiterungen = ErweiterungStore.AusPipeFormat(BridgeHelpers.ReadCStringMember(pNative, 64));
            return d;
        }

        /// <summary>Erzeugt eine managed Buchung der angegebenen Art aus einer nativen CBuchung.</summary>
        public static Buchung BuchungAusNativ(IntPtr pNative, Buchungsart art)
        {
            // The native booking holds no kind of its own; it comes from the list the node is in.
            Buchung b = new Buchung();
            b.Art = art;
            AktualisiereAusNativ(pNative, b);
            return b;
        }

        /// <summary>Überträgt die Felder einer nativen CBuchung in eine bestehende managed Buchung.</summary>
        public static void AktualisiereAusNativ(IntPtr pNative, Buchung managed)
        {
            if (pNative == IntPtr.Zero || managed == null)
                return;

            // Offsets differ from CDauerbuchung: here the description is at 20 and the date at 24,
            // and the field at 36 is the next pointer, which is not read.
            managed.BruttoBetrag = Betrag.AusCent(Marshal.ReadInt32(pNative, 4), Marshal.ReadInt32(pNative, 8));
            managed.Datum = ZeitAusNativ(IntPtr.Add(pNative, 24));
            managed.Beschreibung = BridgeHelpers.ReadCStringMember(pNative, 20);
            managed.Konto = BridgeHelpers.ReadCStringMember(pNative, 32);
            managed.Belegnummer = BridgeHelpers.ReadCStringMember(pNative, 40);
            managed.AfaNr = Marshal.ReadInt32(pNative, 12);
            managed.AfaJahre = Marshal.ReadInt32(pNative, 16);
            // The residual value stays in whole cent, matching the int-cent convention for all
            // amounts.
            managed.AfaRestwertCent = Marshal.ReadInt32(pNative, 44);
            // Any nonzero native flag counts as true.
            managed.AfaDegressiv = Marshal.ReadInt32(pNative, 48) != 0;
            managed.AfaSatz = Marshal.ReadInt32(pNative, 52);
            managed.AfaGenauigkeit = (AfaGenauigkeit)Marshal.ReadInt32(pNative, 60);
            managed.Bestandskonto = BridgeHelpers.ReadCStringMember(pNative, 64);
            managed.Betrieb = BridgeHelpers.ReadCStringMember(pNative, 68);
            managed.Erweiterungen = ErweiterungStore.AusPipeFormat(BridgeHelpers.ReadCStringMember(pNative, 56));
        }

        /// <summary>Schreibt eine managed Buchung in eine native CBuchung; Gegenstück zu AktualisiereAusNativ.</summary>
        public static void SchreibeNachNativ(IntPtr pNative, Buchung managed)
        {
            // Same offsets as AktualisiereAusNativ; the next pointer at 36 is left to the callers.
            Marshal.WriteInt32(pNative, 4, (int)managed.BruttoBetrag.InCent);
            Marshal.WriteInt32(pNative, 8, managed.BruttoBetrag.MwstPromille);
            SchreibeZeit(IntPtr.Add(pNative, 24), managed.Datum);
            SetzeCStringMember(pNative, 20, managed.Beschreibung);
            SetzeCStringMember(pNative, 32, managed.Konto);
            SetzeCStringMember(pNative, 40, managed.Belegnummer);
            Marshal.WriteInt32(pNative, 12, managed.AfaNr);
            Marshal.WriteInt32(pNative, 16, managed.AfaJahre);
            Marshal.WriteInt32(pNative, 44, managed.AfaRestwertCent);
            Marshal.WriteInt32(pNative, 48, managed.AfaDegressiv ? 1 : 0);
            Marshal.WriteInt32(pNative, 52, managed.AfaSatz);
            Marshal.WriteInt32(pNative, 60, (int)managed.AfaGenauigkeit);
            SetzeCStringMember(pNative, 64, managed.Bestandskonto);
            SetzeCStringMember(pNative, 68, managed.Betrieb);
            SetzeCStringMember(pNative, 56, managed.Erweiterungen.ZuPipeFormat());
        }

        /// <summary>Schreibt eine managed Dauerbuchung in eine native CDauerbuchung; Gegenstück zu DauerbuchungAusNativ.</summary>
        public static void SchreibeNachNativ(IntPtr pNative, Dauerbuchung managed)
        {
            // Same offsets as DauerbuchungAusNativ; the next pointer at 56 is left to the callers.
            Marshal.WriteInt32(pNative, 4, (int)managed.BruttoBetrag.InCent);
            Marshal.WriteInt32(pNative, 8, managed.BruttoBetrag.MwstPromille);
            Marshal.WriteInt32(pNative, 16, (int)managed.Art);
            SetzeCStringMember(pNative, 12, managed.Beschreibung);
            Marshal.WriteInt32(pNative, 20, (int)managed.Intervall);
            SchreibeZeit(IntPtr.Add(pNative, 24), managed.VonDatum);
            SchreibeZeit(IntPtr.Add(pNative, 32), managed.BisDatum);
            Marshal.WriteInt32(pNative, 40, managed.Buchungstag);
            SchreibeZeit(IntPtr.Add(pNative, 44), managed.AusgefuehrtBis);
            SetzeCStringMember(pNative, 52, managed.Konto);
            SetzeCStringMember(pNative, 60, managed.Belegnummer);
            SetzeCStringMember(pNative, 68, managed.Bestandskonto);
            SetzeCStringMember(pNative, 72, managed.Betrieb);
            SetzeCStringMember(pNative, 64, managed.Erweiterungen.ZuPipeFormat());
        }

        /// <summary>Legt eine neue native CBuchung aus einer managed Buchung an (ohne Nachfolger).</summary>
        public static IntPtr NachNativ(Buchung managed)
        {
            if (managed == null)
                return IntPtr.Zero;

            IntPtr p = NeueNativeBuchung();
            SchreibeNachNativ(p, managed);
            // Offset 36 is the next pointer of CBuchung. It is cleared so the new node ends a list
            // until NativeListe links it.
            Marshal.WriteIntPtr(p, 36, IntPtr.Zero);
            return p;
        }

        /// <summary>Legt eine neue native CDauerbuchung aus einer managed Dauerbuchung an (ohne Nachfolger).</summary>
        public static IntPtr NachNativ(Dauerbuchung managed)
        {
            if (managed == null)
                return IntPtr.Zero;

            IntPtr p = NeueNativeDauerbuchung();
            SchreibeNachNativ(p, managed);
            // For CDauerbuchung the next pointer sits at offset 56.
            Marshal.WriteIntPtr(p, 56, IntPtr.Zero);
            return p;
        }

        /// <summary>Sammelt alle Buchungen einer nativen Liste als managed Buchungen der angegebenen Art.</summary>
        public static void SammleBuchungen(IntPtr pHead, Buchungsart art, List<Buchung> ziel)
        {
            // Walks the singly linked list until the next pointer at offset 36 is null; an empty
            // list adds nothing.
            for (IntPtr p = pHead; p != IntPtr.Zero; p = Marshal.ReadIntPtr(p, 36))
                ziel.Add(BuchungAusNativ(p, art));
        }

        /// <summary>Sammelt alle Dauerbuchungen einer nativen Liste.</summary>
        public static void SammleDauerbuchungen(IntPtr pHead, List<Dauerbuchung> ziel)
        {
            for (IntPtr p = pHead; p != IntPtr.Zero; p = Marshal.ReadIntPtr(p, 56))
                ziel.Add(DauerbuchungAusNativ(p));
        }

        /// <summary>Baut aus managed Buchungen eine native, verkettete Liste und liefert deren Kopf.</summary>
        public static IntPtr NativeListe(IEnumerable<Buchung> quelle)
        {
            // Keeps a tail pointer so each append costs constant time and the list keeps the
            // source order.
            IntPtr kopf = IntPtr.Zero;
            IntPtr ende = IntPtr.Zero;
            foreach (Buchung b in quelle)
            {
                IntPtr p = NachNativ(b);
                if (kopf == IntPtr.Zero)
                {
                    kopf = p;
                    ende = p;
                }
                else
                {
                    // Links the previous tail to the new node; the new node's own next is already
                    // null from NachNativ.
                    Marshal.WriteIntPtr(ende, 36, p);
                    ende = p;
                }
            }
            return kopf;
        }

        /// <summary>Baut aus managed Dauerbuchungen eine native, verkettete Liste und liefert deren Kopf.</summary>
        public static IntPtr NativeListe(List<Dauerbuchung> quelle)
        {
            IntPtr kopf = IntPtr.Zero;
            IntPtr ende = IntPtr.Zero;
            foreach (Dauerbuchung d in quelle)
            {
                IntPtr p = NachNativ(d);
                if (kopf == IntPtr.Zero)
                {
                    kopf = p;
                    ende = p;
                }
                else
                {
                    Marshal.WriteIntPtr(ende, 56, p);
                    ende = p;
                }
            }
            return kopf;
        }

        /// <summary>Setzt eine native CTime; Jahre außerhalb 1970..3000 werden auf den 1.1.2000 gesetzt.</summary>
        public static void SchreibeZeit(IntPtr pCTime, DateTime dt)
        {
            // Only these years are written as given; any other year falls back to 2000-01-01
            // 00:00:00. The final -1 is passed unchanged to SetzeZeit.
            if (dt.Year >= 1970 && dt.Year <= 3000)
            {
                SetzeZeit(pCTime, dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, -1);
                return;
            }
            SetzeZeit(pCTime, 2000, 1, 1, 0, 0, 0, -1);
        }
    }

    /// <summary>Verbindet das native Dokument-Objekt (CEasyCashDocBridge) mit seinem EngineHost.</summary>
    public static partial class DocBridge
    {
        /// <summary>
        /// Hosts by the key each native document holds at offset 80452; keys start at 1, so a
        /// zeroed document has none.
        /// </summary>
        private static readonly Dictionary<int, EngineHost> _hosts = new Dictionary<int, EngineHost>();
        private static int _letzterSchluessel;

        /// <summary>Das Bridge-Objekt ist das native Dokument selbst.</summary>
        public static IntPtr AlsBridge(IntPtr pDoc)
        {
            return pDoc;
        }

        /// <summary>Aufruf der nativen Seite beim Anlegen eines Dokuments: legt dessen EngineHost an.</summary>
        public static void ErzeugeHost(IntPtr pDoc)
        {
            IntPtr pBridge = AlsBridge(pDoc);
            int schluessel = ++_letzterSchluessel;
            _hosts[schluessel] = new EngineHost();
            Marshal.WriteInt32(pBridge, 80452, schluessel);
        }

        /// <summary>Der EngineHost des Bridge-Objekts; null ohne Objekt oder bei unbekanntem Schlüssel.</summary>
        public static EngineHost HoleHost(IntPtr pBridge)
        {
            return pBridge == IntPtr.Zero ? null : HoleHost(Marshal.ReadInt32(pBridge, 80452));
        }

        internal static EngineHost HoleHost(int schluessel)
        {
            EngineHost host;
            return _hosts.TryGetValue(schluessel, out host) ? host : null;
        }

        /// <summary>Gegenstück zu SyncFromNative: schreibt Buchungen, Dauerbuchungen und Dokumentfelder der Engine ins native Dokument.</summary>
        public static void SchreibeEngineNachNativ(IntPtr pBridge)
        {
            EngineHost host = HoleHost(pBridge);
            BuchungsDocument engine = host.Engine;
            List<Buchung> einnahmen = engine.Buchungen.FindAll(b => b.Art == Buchungsart.Einnahme);
            List<Buchung> ausgaben = engine.Buchungen.FindAll(b => b.Art != Buchungsart.Einnahme);
            IntPtr pEinnahmen = NativeKonvertierung.NativeListe(einnahmen);
            IntPtr pAusgaben = NativeKonvertierung.NativeListe(ausgaben);
            ErsetzeNativeListen(pBridge, pEinnahmen, pAusgaben, NativeKonvertierung.NativeListe(engine.Dauerbuchungen));

            // The managed bookings stay the same objects; only the native nodes they map to are new.
            host.Reset();
            Verknuepfe(host, pEinnahmen, einnahmen);
            Verknuepfe(host, pAusgaben, ausgaben);

            // The same fields and offsets that SpiegleDokumentfelder reads.
            Marshal.WriteInt32(pBridge, 224, engine.Buchungszaehler);
            Marshal.WriteInt32(pBridge, 232, engine.LaufendeBelegnrEinnahmen);
            Marshal.WriteInt32(pBridge, 236, engine.LaufendeBelegnrAusgaben);
            Marshal.WriteInt32(pBridge, 264, engine.LaufendeBelegnrBank);
            Marshal.WriteInt32(pBridge, 268, engine.LaufendeBelegnrKasse);
            Marshal.WriteInt32(pBridge, 240, engine.Jahr);
            NativeKonvertierung.SetzeCStringMember(pBridge, 244, engine.Waehrung);
            NativeKonvertierung.SetzeCStringMember(pBridge, 248, engine.UrspruenglicheWaehrung);
            Marshal.WriteInt32(pBridge, 252, (int)engine.GlobaleAfaGenauigkeit);
            Marshal.WriteInt32(pBridge, 260, engine.DokumentVersion);
            Marshal.WriteInt32(pBridge, 80440, engine.BackupNachfrageIntervallTage);
            NativeKonvertierung.SchreibeZeit(IntPtr.Add(pBridge, 80444), engine.BackupNachfrageTermin);
            NativeKonvertierung.SetzeCStringMember(pBridge, 256, engine.Erweiterungen.ZuPipeFormat());
        }

        /// <summary>Verknüpft die Knoten einer von NativeListe gebauten Liste der Reihe nach mit ihren Buchungen.</summary>
        private static void Verknuepfe(EngineHost host, IntPtr pKopf, List<Buchung> buchungen)
        {
            IntPtr p = pKopf;
            foreach (Buchung b in buchungen)
            {
                host.LinkBuchung(p, b);
                p = Marshal.ReadIntPtr(p, 36);
            }
        }

        public static BuchungsDocument GetEngine(IntPtr pBridge)
        {
            return HoleHost(pBridge).Engine;
        }

        /// <summary>Baut die managed Engine vollständig aus dem nativen Dokument neu auf.</summary>
        public static void SyncFromNative(IntPtr pBridge)
        {
            EngineHost host = HoleHost(pBridge);
            BuchungsDocument engine = host.Engine;
            // Order matters: clear the engine lists and the mappings first, so no stale native
            // pointer stays linked to a booking that is no longer in the engine.
            engine.Buchungen.Clear();
            engine.Dauerbuchungen.Clear();
            host.Reset();

            // Income list head is at offset 216 of the bridge object. The list type is not stored
            // per node, so the kind is assigned from the list the node came from.
            for (IntPtr p = Marshal.ReadIntPtr(pBridge, 216); p != IntPtr.Zero; p = Marshal.ReadIntPtr(p, 36))
            {
                Buchung b = NativeKonvertierung.BuchungAusNativ(p, Buchungsart.Einnahme);
                engine.Buchungen.Add(b);
                host.LinkBuchung(p, b);
            }

            // Expense list head is at offset 220, linked through the same offset 36 as income.
            for (IntPtr p = Marshal.ReadIntPtr(pBridge, 220); p != IntPtr.Zero; p = Marshal.ReadIntPtr(p, 36))
            {
                Buchung b = NativeKonvertierung.BuchungAusNativ(p, Buchungsart.Ausgabe);
                engine.Buchungen.Add(b);
                host.LinkBuchung(p, b);
            }

            // Standing orders are copied but not linked in the host, so AktualisiereManaged and
            // EntferneManaged cannot find them.
            NativeKonvertierung.SammleDauerbuchungen(Marshal.ReadIntPtr(pBridge, 228), engine.Dauerbuchungen);
            SpiegleDokumentfelder(pBridge);
            // Sorting comes last so the engine order does not depend on the native list order; the
            // host map links by pointer, so it is unaffected.
            engine.Sort();
        }

        /// <summary>Überträgt die Dokumentfelder (Zähler, Jahr, Währung, Backup-Einstellungen ...) in die Engine.</summary>
        public static void SpiegleDokumentfelder(IntPtr pBridge)
        {
            BuchungsDocument engine = HoleHost(pBridge).Engine;
            engine.Buchungszaehler = Marshal.ReadInt32(pBridge, 224);
            engine.LaufendeBelegnrEinnahmen = Marshal.ReadInt32(pBridge, 232);
            engine.LaufendeBelegnrAusgaben = Marshal.ReadInt32(pBridge, 236);
            engine.LaufendeBelegnrBank = Marshal.ReadInt32(pBridge, 264);
            engine.LaufendeBelegnrKasse = Marshal.ReadInt32(pBridge, 268);
            engine.Jahr = Marshal.ReadInt32(pBridge, 240);
            engine.Waehrung = BridgeHelpers.ReadCStringMember(pBridge, 244);
            engine.UrspruenglicheWaehrung = BridgeHelpers.ReadCStringMember(pBridge, 248);
            engine.GlobaleAfaGenauigkeit = (AfaGenauigkeit)Marshal.ReadInt32(pBridge, 252);
            engine.DokumentVersion = Marshal.ReadInt32(pBridge, 260);
            // The backup settings lie far beyond the other document fields, at 80440 and 80444.
            engine.BackupNachfrageIntervallTage = Marshal.ReadInt32(pBridge, 80440);
            engine.BackupNachfrageTermin = NativeKonvertierung.ZeitAusNativ(IntPtr.Add(pBridge, 80444));
            engine.Erweiterungen = ErweiterungStore.AusPipeFormat(BridgeHelpers.ReadCStringMember(pBridge, 256));
        }

        /// <summary>Aktualisiert die zu einer nativen Buchung gehörende managed Buchung.</summary>
        public static int AktualisiereManaged(IntPtr pBridge, IntPtr pNative)
        {
            // Returns 1 only when a linked managed booking was found and updated. A null pointer,
            // no host or an unlinked pointer all return 0.
            if (pNative != IntPtr.Zero)
            {
                EngineHost host = HoleHost(pBridge);
                if (host != null)
                {
                    Buchung managed = host.LookupManaged(pNative);
                    if (managed == null)
                        return 0;
                    NativeKonvertierung.AktualisiereAusNativ(pNative, managed);
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>Entfernt die zu einer nativen Buchung gehörende managed Buchung aus der Engine.</summary>
        public static int EntferneManaged(IntPtr pBridge, IntPtr pNative)
        {
            if (pNative != IntPtr.Zero)
            {
                EngineHost host = HoleHost(pBridge);
                if (host != null)
                {
                    Buchung managed = host.LookupManaged(pNative);
                    if (managed == null)
                        return 0;
                    // Remove from the engine before unlinking; after unlinking, the pointer could
                    // no longer lead to the managed booking.
                    host.Engine.Buchungen.Remove(managed);
                    host.UnlinkBuchung(pNative);
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>Serialisierung: vor dem Speichern Engine nach nativ, nach dem Laden nativ nach Engine.</summary>
        public static void Serialize(IntPtr pBridge, IntPtr pArchive)
        {
            // Bit 0 of the archive flags at offset 24 marks loading. When saving, engine changes
            // are first written back to the native side so they are serialized.
            if ((Marshal.ReadInt32(pArchive, 24) & 1) == 0)
            {
                SchreibeEngineNachNativ(pBridge);
            }
            NativSerialize(pBridge, pArchive);
            // The flags are read again after native serialization; when loading, the engine is
            // rebuilt from the freshly read native data.
            if ((Marshal.ReadInt32(pArchive, 24) & 1) != 0)
            {
                SyncFromNative(pBridge);
            }
        }

        public static int OnNewDocument(IntPtr pBridge)
        {
            // The engine is rebuilt only when native creation succeeded; on failure it keeps its
            // previous state.
            if (NativNeuesDokument(pBridge) == 0)
                return 0;
            SyncFromNative(pBridge);
            return 1;
        }

        public static int OnSaveDocument(IntPtr pBridge, IntPtr lpszPathName)
        {
            return NativDokumentSpeichern(pBridge, lpszPathName);
        }

        public static Buchung FindManagedFor(IntPtr pBridge, IntPtr pNative)
        {
            if (pBridge != IntPtr.Zero && pNative != IntPtr.Zero)
            {
                EngineHost host = HoleHost(pBridge);
                if (host != null)
                    return host.LookupManaged(pNative);
            }
            return null;
        }
    }
}
