/*
 * Turns a bookkeeping document into indented UTF-8 XML text and reads it back, rejecting anything
 * malformed with a FormatException. Writing starts at SchreibeSammeldatei, goes through
 * DokumentZuXml, DauerbuchungZuXml and BuchungZuXml, and ends in ZuText. Reading goes the other
 * way: LeseSammeldatei calls the matching AusXml methods, whose parsers throw on bad attribute
 * values and use defaults for missing ones. Formatters and parsers come in pairs so that amounts,
 * tax rates, dates and ids survive a round trip. Extension data hangs on each level as Erweiterung
 * child elements, and all number and date text uses the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace ECTEngine
{
    /// <summary>
    /// XML-Form des Datenbestandes: Beträge dezimal, jedes Datenfeld mit
    /// sprechendem Namen, lesbar.
    ///
    /// Format 1:
    /// <code>
    /// &lt;ECTBuchungsdatei Format="1"&gt;
    ///   &lt;Dokument Jahr="2024" Waehrung="EUR" AfaGenauigkeit="Monatsgenau" .../&gt;
    ///   &lt;Dauerbuchungen&gt;&lt;Dauerbuchung .../&gt;&lt;/Dauerbuchungen&gt;
    ///   &lt;Buchungen&gt;&lt;Buchung .../&gt;&lt;/Buchungen&gt;
    /// &lt;/ECTBuchungsdatei&gt;
    /// </code>
    /// </summary>
    public static class BuchungsdateiXml
    {
        /// <summary>
        /// PruefeFormat refuses any file whose Format attribute is higher than this, and a file
        /// without the attribute counts as format 1.
        /// </summary>
        public const int Format = 1;
        public const string WurzelSammeldatei = "ECTBuchungsdatei";

        /// <summary>
        /// The invariant culture keeps the decimal point and digits the same on every machine, so a
        /// file written under one culture parses under another.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // ------------------------------------------------------------------ Sammeldatei

        public static string SchreibeSammeldatei(BuchungsDocument doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException(nameof(doc));
            }
            // Buchungen are written sorted and Dauerbuchungen in list order, so the same data
            // always gives the same text.
            var wurzel = new XElement(WurzelSammeldatei,
                new XAttribute("Format", Format),
                DokumentZuXml(doc),
                new XElement("Dauerbuchungen",
                    doc.Dauerbuchungen.Select(DauerbuchungZuXml)),
                new XElement("Buchungen",
                    SortiertFuerAusgabe(doc.Buchungen).Select(BuchungZuXml)));
            return ZuText(wurzel);
        }

        /// <summary>
        /// Liest das Dokument samt Dauerbuchungen und Buchungen aus dem XML-Text.
        /// </summary>
        public static BuchungsDocument LeseSammeldatei(string xml)
        {
            XElement wurzel;
            try
            {
                // A null argument becomes an empty string, which fails to parse, so callers only
                // ever see FormatException and never a null argument error.
                wurzel = XElement.Parse(xml ?? "");
            }
            catch (XmlException ex)
            {
                throw new FormatException("Kein gültiges XML: " + ex.Message, ex);
            }

            return LeseSammeldatei(wurzel);
        }

        /// <summary>Wie <see cref="LeseSammeldatei(string)"/>, aber aus dem Wurzelelement.</summary>
        public static BuchungsDocument LeseSammeldatei(XElement wurzel)
        {
            // Only the local name is compared, so a namespace on the root element does not cause a
            // rejection.
            if (wurzel == null || wurzel.Name.LocalName != WurzelSammeldatei)
            {
                throw new FormatException(
                    "Keine EasyCash&Tax-Buchungsdatei (Wurzelelement " + WurzelSammeldatei + " erwartet).");
            }

            // Runs before any content is read, so a newer file fails with the update message and
            // not with an error about elements it does not know.
            PruefeFormat(wurzel);

            var doc = new BuchungsDocument();
            // <Dokument> is required, while a missing <Dauerbuchungen> or <Buchungen> container
            // just means no entries.
            DokumentAusXml(wurzel.Element("Dokument")
                ?? throw new FormatException("Element <Dokument> fehlt."), doc);

            foreach (var e in wurzel.Element("Dauerbuchungen")?.Elements("Dauerbuchung")
                              ?? Enumerable.Empty<XElement>())
            {
                doc.Dauerbuchungen.Add(DauerbuchungAusXml(e));
            }

            // The first entry with an id is kept and a second one with the same id throws, so the
            // whole read fails and no partial document is returned.
            var ids = new HashSet<Guid>();
            foreach (var e in wurzel.Element("Buchungen")?.Elements("Buchung")
                              ?? Enumerable.Empty<XElement>())
            {
                var b = BuchungAusXml(e);
                if (!ids.Add(b.Uuid))
                {
                    throw new FormatException("Buchungs-Id doppelt vergeben: " + b.Uuid);
                }
                doc.Buchungen.Add(b);
            }

            // The order of entries in the file is not relied on; the document's own Sort runs
            // after all entries are added.
            doc.Sort();
            return doc;
        }

        /// <summary>Keine Datei aus einer Zukunft öffnen, die dieses Programm nicht kennt.</summary>
        internal static void PruefeFormat(XElement e)
        {
            // A missing attribute counts as format 1, and a non-integer value throws inside Int.
            int format = Int(e, "Format", 1);
            if (format > Format)
            {
                throw new FormatException(
                    "Die Datei hat das Format " + format + ", dieses Programm kennt "
                    + "nur bis " + Format + ". Bitte EasyCash&Tax aktualisieren.");
            }
        }

        private static IEnumerable<Buchung> SortiertFuerAusgabe(IEnumerable<Buchung> buchungen)
        {
            // The Uuid tie-break fixes the order of entries that share a date, so repeated saves
            // produce identical output.
            return buchungen.OrderBy(b => b.Datum).ThenBy(b => b.Uuid);
        }

        // ------------------------------------------------------------------ einzelne Buchung

        public static XElement BuchungZuXml(Buchung b)
        {
            if (b == null)
            {
                throw new ArgumentNullException(nameof(b));
            }
            // The id is written in "D" form (hyphenated hex). Any Art other than Einnahme is
            // written as "Ausgabe", and Art() on reading accepts only these two words.
            var e = new XElement("Buchung",
                new XAttribute("Id", b.Uuid.ToString("D")),
                new XAttribute("Art", b.Art == Buchungsart.Einnahme ? "Einnahme" : "Ausgabe"),
                new XAttribute("Datum", Datum(b.Datum)),
                new XAttribute("Brutto", Geld(b.BruttoBetrag.InCent)),
                new XAttribute("MwSt", Prozent(b.BruttoBetrag.MwstPromille)));

            // Null or empty values are left out, and Text() returns "" for a missing attribute, so
            // both come back as "".
            TextAttr(e, "Konto", b.Konto);
            TextAttr(e, "Beleg", b.Belegnummer);
            TextAttr(e, "Betrieb", b.Betrieb);
            TextAttr(e, "Bestandskonto", b.Bestandskonto);

            // The description is always written as a child element, and null is written as empty.
            e.Add(new XElement("Beschreibung", b.Beschreibung ?? ""));

            // AfA nur, wo der Benutzer etwas gewählt hat — sonst bleibt die
            // Datei schlank.
            if (b.AfaJahre != 1 || b.AfaNr != 1 || b.AfaRestwertCent != 0
                || b.AfaDegressiv || b.AfaSatz != 0
                || b.AfaGenauigkeit != AfaGenauigkeit.EntsprechendEinstellungen)
            {
                // The condition above tests exactly the values BuchungAusXml uses for missing AfA
                // attributes (Jahre 1, Nr 1, Restwert 0, Degressiv 0, Satz 0,
                // EntsprechendEinstellungen), so leaving the element out loses nothing.
                e.Add(new XElement("AfA",
                    new XAttribute("Jahre", b.AfaJahre),
                    new XAttribute("Nr", b.AfaNr),
                    new XAttribute("Restwert", Geld(b.AfaRestwertCent)),
                    new XAttribute("Degressiv", b.AfaDegressiv ? 1 : 0),
                    new XAttribute("Satz", b.AfaSatz),
                    new XAttribute("Genauigkeit", b.AfaGenauigkeit.ToString())));
            }

            ErweiterungenZuXml(e, b.Erweiterungen);
            return e;
        }

        public static Buchung BuchungAusXml(XElement e)
        {
            if (e == null || e.Name.LocalName != "Buchung")
            {
                throw new FormatException("Element <Buchung> erwartet.");
            }

            // Id and Datum are required and throw when missing. Brutto and MwSt become 0 when
            // absent, and the text fields become "".
            var b = new Buchung
            {
                Uuid = LeseId(e, "Id"),
                Art = Art(e),
                Datum = Datum(e, "Datum"),
                BruttoBetrag = Betrag.AusCent(GeldCent(e, "Brutto"), Promille(e, "MwSt")),
                Konto = Text(e, "Konto"),
                Belegnummer = Text(e, "Beleg"),
                Betrieb = Text(e, "Betrieb"),
                Bestandskonto = Text(e, "Bestandskonto"),
                Beschreibung = (string)e.Element("Beschreibung") ?? "",
            };

            // Without <AfA> the AfA fields keep whatever the Buchung object starts with. Inside
            // <AfA>, missing attributes take the same defaults the writer treats as "nothing
            // chosen".
            XElement afa = e.Element("AfA");
            if (afa != null)
            {
                b.AfaJahre = Int(afa, "Jahre", 1);
                b.AfaNr = Int(afa, "Nr", 1);
                b.AfaRestwertCent = GeldCent(afa, "Restwert");
                // Any non-zero number counts as degressive, although the writer only ever emits 0
                // or 1.
                b.AfaDegressiv = Int(afa, "Degressiv", 0) != 0;
                b.AfaSatz = Int(afa, "Satz", 0);
                b.AfaGenauigkeit = Enum(afa, "Genauigkeit", AfaGenauigkeit.EntsprechendEinstellungen);
            }

            b.Erweiterungen = ErweiterungenAusXml(e);
            return b;
        }

        public static XElement DauerbuchungZuXml(Dauerbuchung d)
        {
            if (d == null)
            {
                throw new ArgumentNullException(nameof(d));
            }
            // Unlike Buchung, there is no Id here. Von, Bis and AusgefuehrtBis are always written,
            // and the reader treats them as required because Datum throws when they are missing.
            var e = new XElement("Dauerbuchung",
                new XAttribute("Art", d.Art == Buchungsart.Einnahme ? "Einnahme" : "Ausgabe"),
                new XAttribute("Brutto", Geld(d.BruttoBetrag.InCent)),
                new XAttribute("MwSt", Prozent(d.BruttoBetrag.MwstPromille)),
                new XAttribute("Intervall", d.Intervall.ToString()),
                new XAttribute("Von", Datum(d.VonDatum)),
                new XAttribute("Bis", Datum(d.BisDatum)),
                new XAttribute("Tag", d.Buchungstag),
                new XAttribute("AusgefuehrtBis", Datum(d.AusgefuehrtBis)));

            TextAttr(e, "Konto", d.Konto);
            TextAttr(e, "Beleg", d.Belegnummer);
            TextAttr(e, "Betrieb", d.Betrieb);
            TextAttr(e, "Bestandskonto", d.Bestandskonto);
            e.Add(new XElement("Beschreibung", d.Beschreibung ?? ""));
            ErweiterungenZuXml(e, d.Erweiterungen);
            return e;
        }

        public static Dauerbuchung DauerbuchungAusXml(XElement e)
        {
            if (e == null || e.Name.LocalName != "Dauerbuchung")
            {
                throw new FormatException("Element <Dauerbuchung> erwartet.");
            }

            // A missing Intervall becomes Monatlich and a missing Tag becomes 1. The Art and date
            // rules are the same as for Buchung.
            return new Dauerbuchung
            {
                Art = Art(e),
                BruttoBetrag = Betrag.AusCent(GeldCent(e, "Brutto"), Promille(e, "MwSt")),
                Intervall = Enum(e, "Intervall", Intervall.Monatlich),
                VonDatum = Datum(e, "Von"),
                BisDatum = Datum(e, "Bis"),
                Buchungstag = Int(e, "Tag", 1),
                AusgefuehrtBis = Datum(e, "AusgefuehrtBis"),
                Konto = Text(e, "Konto"),
                Belegnummer = Text(e, "Beleg"),
                Betrieb = Text(e, "Betrieb"),
                Bestandskonto = Text(e, "Bestandskonto"),
                Beschreibung = (string)e.Element("Beschreibung") ?? "",
                Erweiterungen = ErweiterungenAusXml(e),
            };
        }

        // ------------------------------------------------------------------ Dokument

        public static XElement DokumentZuXml(BuchungsDocument doc)
        {
            // A null Waehrung is written as an empty attribute, and DokumentAusXml reads that back
            // as "EUR".
            var e = new XElement("Dokument",
                new XAttribute("Jahr", doc.Jahr),
                new XAttribute("Waehrung", doc.Waehrung ?? ""),
                new XAttribute("AfaGenauigkeit", doc.GlobaleAfaGenauigkeit.ToString()),
                new XAttribute("Buchungszaehler", doc.Buchungszaehler),
                new XAttribute("BelegnrEinnahmen", doc.LaufendeBelegnrEinnahmen),
                new XAttribute("BelegnrAusgaben", doc.LaufendeBelegnrAusgaben),
                new XAttribute("BelegnrBank", doc.LaufendeBelegnrBank),
                new XAttribute("BelegnrKasse", doc.LaufendeBelegnrKasse),
                new XAttribute("EcaVersion", doc.DokumentVersion),
                new XAttribute("BackupIntervallTage", doc.BackupNachfrageIntervallTage),
                new XAttribute("BackupTermin", Datum(doc.BackupNachfrageTermin)));

            TextAttr(e, "UrspruenglicheWaehrung", doc.UrspruenglicheWaehrung);
            ErweiterungenZuXml(e, doc.Erweiterungen);
            return e;
        }

        public static void DokumentAusXml(XElement e, BuchungsDocument doc)
        {
            // A missing Jahr becomes 0 and then fails the 1900–2999 range check, so the year is
            // effectively required.
            doc.Jahr = Int(e, "Jahr", 0);
            if (doc.Jahr < 1900 || doc.Jahr > 2999)
            {
                throw new FormatException(
                    "Ungültiges Buchungsjahr: " + (string)e.Attribute("Jahr"));
            }

            doc.Waehrung = Text(e, "Waehrung");
            // A missing or empty currency falls back to "EUR".
            if (doc.Waehrung.Length == 0)
            {
                doc.Waehrung = "EUR";
            }
            doc.UrspruenglicheWaehrung = Text(e, "UrspruenglicheWaehrung");
            doc.GlobaleAfaGenauigkeit = Enum(e, "AfaGenauigkeit", AfaGenauigkeit.Monatsgenau);

            doc.Buchungszaehler = Int(e, "Buchungszaehler", 0);
            doc.LaufendeBelegnrEinnahmen = Int(e, "BelegnrEinnahmen", 1);
            doc.LaufendeBelegnrAusgaben = Int(e, "BelegnrAusgaben", 1);
            doc.LaufendeBelegnrBank = Int(e, "BelegnrBank", 1);
            doc.LaufendeBelegnrKasse = Int(e, "BelegnrKasse", 1);
            // A missing EcaVersion keeps the value the freshly created document already holds.
            doc.DokumentVersion = Int(e, "EcaVersion", doc.DokumentVersion);
            doc.BackupNachfrageIntervallTage = Int(e, "BackupIntervallTage", 7);
            // Unlike the required dates elsewhere, a missing BackupTermin gives DateTime.MinValue
            // instead of throwing.
            doc.BackupNachfrageTermin = e.Attribute("BackupTermin") == null
                ? DateTime.MinValue : Datum(e, "BackupTermin");

            doc.Erweiterungen = ErweiterungenAusXml(e);
        }

        // ------------------------------------------------------------------ Erweiterungen

        private static void ErweiterungenZuXml(XElement e, ErweiterungStore store)
        {
            if (store == null)
            {
                return;
            }
            // Entries are sorted by namespace and then by key with ordinal comparison, which keeps
            // the output stable no matter how the store orders them.
            foreach (var (ns, schluessel, wert) in store
                         .Alle()
                         .OrderBy(t => t.Item1, StringComparer.Ordinal)
                         .ThenBy(t => t.Item2, StringComparer.Ordinal))
            {
                e.Add(new XElement("Erweiterung",
                    new XAttribute("Ns", ns),
                    new XAttribute("Schluessel", schluessel),
                    wert ?? ""));
            }
        }

        private static ErweiterungStore ErweiterungenAusXml(XElement e)
        {
            var store = new ErweiterungStore();
            // Only direct children named Erweiterung are read, so entries inside other child
            // elements such as <AfA> are never picked up.
            foreach (var x in e.Elements("Erweiterung"))
            {
                string ns = (string)x.Attribute("Ns") ?? "";
                string key = (string)x.Attribute("Schluessel") ?? "";
                // An entry without a namespace or key makes the whole read fail; it is not
                // silently skipped.
                if (ns.Length == 0 || key.Length == 0)
                {
                    throw new FormatException("<Erweiterung> ohne Ns oder Schluessel.");
                }
                store.Setze(ns, key, x.Value);
            }
            return store;
        }

        // ------------------------------------------------------------------ Text ↔ XML

        public static string ZuText(XElement wurzel)
        {
            // UTF-8 without a byte order mark, two-space indentation and "\n" line endings.
            // Entitize writes line breaks inside attribute values as character references, so
            // parsing does not turn them into spaces.
            var settings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false),
                Indent = true,
                IndentChars = "  ",
                NewLineChars = "\n",
                NewLineHandling = NewLineHandling.Entitize,
                OmitXmlDeclaration = false,
            };
            using (var ms = new System.IO.MemoryStream())
            {
                using (var writer = XmlWriter.Create(ms, settings))
                {
                    // The writer must be disposed before ms.ToArray() is called, because only then
                    // is all buffered output flushed into the stream.
                    new XDocument(wurzel).Save(writer);
                }
                // The same BOM-less encoding decodes the bytes, and a final "\n" is added so the
                // text ends with a line break.
                return new UTF8Encoding(false).GetString(ms.ToArray()) + "\n";
            }
        }

        public static byte[] ZuBytes(XElement wurzel)
        {
            // The result is exactly the text from ZuText, encoded without a byte order mark.
            return new UTF8Encoding(false).GetBytes(ZuText(wurzel));
        }

        // ------------------------------------------------------------------ Werte

        private static void TextAttr(XElement e, string name, string wert)
        {
            if (!string.IsNullOrEmpty(wert))
            {
                e.Add(new XAttribute(name, wert));
            }
        }

        /// <summary>Euro als Dezimalzahl, Punkt als Trenner, ohne Währungszeichen.</summary>
        private static string Geld(long cent)
        {
            // Always two decimals: 12345 becomes "123.45" and -5 becomes "-0.05". GeldCent turns
            // these back into the same cent values.
            return (cent / 100m).ToString("0.00", Inv);
        }

        private static string Prozent(int promille)
        {
            // Up to three decimals with trailing zeros dropped: 190 becomes "0.19" and 0 becomes
            // "0". Promille multiplies by 1000 to return to 190.
            return (promille / 1000m).ToString("0.###", Inv);
        }

        /// <summary>Datum ohne Uhrzeit, sonst mit.</summary>
        internal static string Datum(DateTime d)
        {
            // Midnight is written as a date only, and any other time to whole seconds, dropping
            // fractions. The reader accepts exactly these two forms.
            return d.TimeOfDay == TimeSpan.Zero
                ? d.ToString("yyyy-MM-dd", Inv)
                : d.ToString("yyyy-MM-dd'T'HH:mm:ss", Inv);
        }

        private static string Text(XElement e, string name)
        {
            // A missing attribute gives "", never null.
            return (string)e.Attribute(name) ?? "";
        }

        internal static int Int(XElement e, string name, int vorgabe)
        {
            // A missing attribute gives vorgabe. A present value that is not an integer, including
            // an empty string, throws with element/@attribute in the message.
            string s = (string)e.Attribute(name);
            if (s == null)
            {
                return vorgabe;
            }
            if (!int.TryParse(s, NumberStyles.Integer, Inv, out int v))
            {
                throw new FormatException(e.Name.LocalName + "/@" + name + ": keine ganze Zahl: \"" + s + "\"");
            }
            return v;
        }

        private static int GeldCent(XElement e, string name)
        {
            string s = (string)e.Attribute(name);
            if (s == null)
            {
                return 0;
            }
            // Only a sign and a decimal point are allowed, so thousands separators and exponents
            // are rejected.
            if (!decimal.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, Inv, out decimal v))
            {
                throw new FormatException(e.Name.LocalName + "/@" + name + ": kein Betrag: \"" + s + "\"");
            }
            // Rounds half away from zero: "12.345" becomes 1234.5 and then 1235 cents, and
            // "-0.005" becomes -1.
            return (int)decimal.Round(v * 100m, 0, MidpointRounding.AwayFromZero);
        }

        private static int Promille(XElement e, string name)
        {
            string s = (string)e.Attribute(name);
            if (s == null)
            {
                return 0;
            }
            // No sign is allowed, so a negative rate is rejected. For example "0.19" becomes 190.
            if (!decimal.TryParse(s, NumberStyles.AllowDecimalPoint, Inv, out decimal v))
            {
                throw new FormatException(e.Name.LocalName + "/@" + name + ": kein Steuersatz: \"" + s + "\"");
            }
            return (int)decimal.Round(v * 1000m, 0, MidpointRounding.AwayFromZero);
        }

        private static DateTime Datum(XElement e, string name)
        {
            string s = (string)e.Attribute(name);
            if (s == null)
            {
                throw new FormatException(e.Name.LocalName + "/@" + name + " fehlt.");
            }
            // Only these two exact patterns are accepted, with no time zone or fractional seconds,
            // which matches what Datum(DateTime) writes.
            if (DateTime.TryParseExact(s, new[] { "yyyy-MM-dd", "yyyy-MM-dd'T'HH:mm:ss" },
                    Inv, DateTimeStyles.None, out DateTime v))
            {
                return v;
            }
            throw new FormatException(e.Name.LocalName + "/@" + name + ": kein Datum: \"" + s + "\"");
        }

        private static Guid LeseId(XElement e, string name)
        {
            string s = (string)e.Attribute(name);
            // A missing value, unparsable text and the all-zero Guid are all rejected in the same
            // way.
            if (s == null || !Guid.TryParse(s, out Guid g) || g == Guid.Empty)
            {
                throw new FormatException(e.Name.LocalName + "/@" + name + ": keine gültige Id: \"" + s + "\"");
            }
            return g;
        }

        private static Buchungsart Art(XElement e)
        {
            // The match is exact and case-sensitive, and a missing attribute ("") throws as well.
            string s = Text(e, "Art");
            if (s == "Einnahme")
            {
                return Buchungsart.Einnahme;
            }
            if (s == "Ausgabe")
            {
                return Buchungsart.Ausgabe;
            }
            throw new FormatException(e.Name.LocalName + "/@Art: \"" + s + "\" (Einnahme/Ausgabe erwartet)");
        }

        private static T Enum<T>(XElement e, string name, T vorgabe) where T : struct
        {
            string s = (string)e.Attribute(name);
            if (s == null)
            {
                return vorgabe;
            }
            // IsDefined rejects numeric text such as "7" that TryParse would accept even when no
            // member has that value; names must match case exactly.
            if (System.Enum.TryParse(s, false, out T v) && System.Enum.IsDefined(typeof(T), v))
            {
                return v;
            }
            throw new FormatException(e.Name.LocalName + "/@" + name + ": unbekannter Wert \"" + s + "\"");
        }
    }
}
