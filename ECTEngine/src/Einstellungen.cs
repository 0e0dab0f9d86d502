/*
 * The program settings that the bridge asks for: account and business names and the balance
 * accounts. They come from a plain XML file next to the engine assembly, read on first use.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ECTEngine
{
    /// <summary>Bestandskonto mit seinem Saldo je Jahr.</summary>
    public sealed class Bestandskonto
    {
        public string Name { get; internal set; }
        public IReadOnlyDictionary<int, decimal> Saldo { get; internal set; }
    }

    /// <summary>Konten, Betriebe und Bestandskonten aus der Einstellungsdatei.</summary>
    public static class Einstellungen
    {
        public const string Dateiname = "Einstellungen.xml";

        private static IReadOnlyList<string> _einnahmenKonten;
        private static IReadOnlyList<string> _ausgabenKonten;
        private static IReadOnlyList<string> _betriebe;
        private static IReadOnlyList<Bestandskonto> _bestandskonten;

        public static IReadOnlyList<string> EinnahmenKonten
        {
            get { LadeBeiBedarf(); return _einnahmenKonten; }
        }

        public static IReadOnlyList<string> AusgabenKonten
        {
            get { LadeBeiBedarf(); return _ausgabenKonten; }
        }

        public static IReadOnlyList<string> Betriebe
        {
            get { LadeBeiBedarf(); return _betriebe; }
        }

        public static IReadOnlyList<Bestandskonto> Bestandskonten
        {
            get { LadeBeiBedarf(); return _bestandskonten; }
        }

        /// <summary>Liest die Einstellungen aus einer Datei; ohne Datei sind alle Listen leer.</summary>
        public static void Lade(string pfad)
        {
            XElement wurzel = File.Exists(pfad) ? XElement.Load(pfad) : new XElement("Einstellungen");
            _einnahmenKonten = Namen(wurzel, "EinnahmenKonto");
            _ausgabenKonten = Namen(wurzel, "AusgabenKonto");
            _betriebe = Namen(wurzel, "Betrieb");
            _bestandskonten = wurzel.Elements("Bestandskonto")
                .Select(e => new Bestandskonto
                {
                    Name = (string)e.Attribute("Name") ?? "",
                    Saldo = e.Elements("Saldo").ToDictionary(
                        s => BuchungsdateiXml.Int(s, "Jahr", 0),
                        s => decimal.Parse((string)s.Attribute("Betrag") ?? "0", NumberStyles.Number, CultureInfo.InvariantCulture)),
                })
                .ToList();
        }

        private static void LadeBeiBedarf()
        {
            if (_bestandskonten == null)
            {
                Lade(Path.Combine(Path.GetDirectoryName(typeof(Einstellungen).Assembly.Location), Dateiname));
            }
        }

        private static IReadOnlyList<string> Namen(XElement wurzel, string element)
        {
            return wurzel.Elements(element).Select(e => e.Value).ToList();
        }
    }
}
