using System;

namespace ECTEngine
{
    /// <summary>
    /// Bruttobetrag in Cent mit seinem Mehrwertsteuersatz in Tausendstel Prozent (19000 = 19 %).
    /// </summary>
    public readonly struct Betrag
    {
        private Betrag(long cent, int mwstPromille)
        {
            InCent = cent;
            MwstPromille = mwstPromille;
        }

        public long InCent { get; }

        public int MwstPromille { get; }

        /// <summary>Nettobetrag in Cent, kaufmännisch gerundet.</summary>
        public long NettoInCent
        {
            get { return (long)decimal.Round(InCent * 100000m / (100000 + MwstPromille), MidpointRounding.AwayFromZero); }
        }

        public static Betrag AusCent(long cent, int mwstPromille)
        {
            return new Betrag(cent, mwstPromille);
        }
    }
}
