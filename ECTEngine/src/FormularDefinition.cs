/*
 * A tax form as the native program hands it over: a plain XML file with the form's display name
 * and its fields, each adding up the bookings of the accounts it names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ECTEngine
{
    /// <summary>Ein Formularfeld und die Konten, deren Buchungen es summiert.</summary>
    public sealed class FormularFeld
    {
        public int Id { get; internal set; }
        public string Name { get; internal set; }
        public IReadOnlyList<string> Konten { get; internal set; }
    }

    /// <summary>Formular mit Anzeigename und Feldern in Dateireihenfolge.</summary>
    public sealed class FormularDefinition
    {
        public string Anzeigename { get; internal set; }
        public IReadOnlyList<FormularFeld> Felder { get; internal set; }

        /// <summary>
        /// Liest <c>&lt;Formular Anzeigename=".."&gt;&lt;Feld Id=".." Name=".."&gt;&lt;Konto&gt;..&lt;/Konto&gt;&lt;/Feld&gt;&lt;/Formular&gt;</c>.
        /// </summary>
        public static FormularDefinition Lade(string pfad)
        {
            XElement wurzel;
            try
            {
                wurzel = XElement.Load(pfad);
            }
            catch (XmlException ex)
            {
                throw new System.FormatException("Keine gültige Formulardatei: " + ex.Message, ex);
            }
            if (wurzel.Name.LocalName != "Formular")
            {
                throw new System.FormatException("Keine Formulardatei (Wurzelelement Formular erwartet).");
            }
            return new FormularDefinition
            {
                Anzeigename = (string)wurzel.Attribute("Anzeigename") ?? "",
                Felder = wurzel.Elements("Feld")
                    .Select(e => new FormularFeld
                    {
                        Id = BuchungsdateiXml.Int(e, "Id", 0),
                        Name = (string)e.Attribute("Name") ?? "",
                        Konten = e.Elements("Konto").Select(k => k.Value).ToList(),
                    })
                    .ToList(),
            };
        }
    }
}
