using System;
using System.Collections.Generic;
using System.Text;

namespace ECTEngine
{
    /// <summary>
    /// Zusatzwerte von Erweiterungen, je Namensraum und Schlüssel. Die Pipe-Form hat einen Block je
    /// Namensraum: <c>Ns|Schluessel=Wert|Schluessel=Wert||</c>.
    /// </summary>
    public sealed class ErweiterungStore
    {
        private readonly Dictionary<string, Dictionary<string, string>> _werte =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);

        public string Hole(string ns, string schluessel, string vorgabe)
        {
            return _werte.TryGetValue(ns, out var block) && block.TryGetValue(schluessel, out string wert)
                ? wert : vorgabe;
        }

        /// <summary>Setzt einen Wert; null entfernt den Eintrag.</summary>
        public void Setze(string ns, string schluessel, string wert)
        {
            if (!_werte.TryGetValue(ns, out var block))
            {
                if (wert == null)
                {
                    return;
                }
                block = new Dictionary<string, string>(StringComparer.Ordinal);
                _werte[ns] = block;
            }
            if (wert != null)
            {
                block[schluessel] = wert;
                return;
            }
            // An empty block would be written as a namespace without entries, so it goes too.
            block.Remove(schluessel);
            if (block.Count == 0)
            {
                _werte.Remove(ns);
            }
        }

        public IEnumerable<(string, string, string)> Alle()
        {
            foreach (var block in _werte)
            {
                foreach (var eintrag in block.Value)
                {
                    yield return (block.Key, eintrag.Key, eintrag.Value);
                }
            }
        }

        public static ErweiterungStore AusPipeFormat(string text)
        {
            var store = new ErweiterungStore();
            string ns = null;
            foreach (string feld in (text ?? "").Split('|'))
            {
                // The first field of a block names the namespace, and an empty field closes it.
                if (ns == null)
                {
                    ns = feld.Length > 0 ? feld : null;
                }
                else if (feld.Length == 0)
                {
                    ns = null;
                }
                else
                {
                    // Only the first '=' separates, so a value may contain further ones.
                    int trenner = feld.IndexOf('=');
                    if (trenner > 0)
                    {
                        store.Setze(ns, feld.Substring(0, trenner), feld.Substring(trenner + 1));
                    }
                }
            }
            return store;
        }

        public string ZuPipeFormat()
        {
            var text = new StringBuilder();
            foreach (var block in _werte)
            {
                text.Append(block.Key).Append('|');
                foreach (var eintrag in block.Value)
                {
                    text.Append(eintrag.Key).Append('=').Append(eintrag.Value).Append('|');
                }
                text.Append('|');
            }
            return text.ToString();
        }
    }
}
