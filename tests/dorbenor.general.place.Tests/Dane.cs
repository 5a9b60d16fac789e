/*
 * Fixtures shared by the tests, built around a November 2026 host. Listopad creates the month and
 * records the given work entries. WgOkresu switches the overtime settlement mode to per period.
 * Rowne checks a pay component's base rate, time and percent. H turns whole hours into a Time.
 * Pazdziernik is the October range that the period-based cases pass in.
 */
using dorbenor.general.place;
using dorbenor.general.place.Enum;
using Naliczenie;
using Soneta.Place;
using Soneta.Types;
using Xunit;

namespace dorbenor.general.place.Tests
{
    /// <summary>What the tests share: the host's data of November 2026 (norm 160 h, rate 8000, so 50.00 an hour).</summary>
    internal static class Dane
    {
        public static readonly FromTo Pazdziernik = new FromTo(new Date(2026, 10, 1), new Date(2026, 10, 31));

        public static Enova Listopad(params (int dzien, string kod, int od, int godziny)[] praca)
        {
            var enova = new Enova(2026, 11);
            // Entries for the same day are grouped, so each day gets one Praca call that carries
            // all its (kod, od, godziny) zones together.
            foreach (var dzien in praca.GroupBy(p => p.dzien))
                enova.Praca(dzien.Key, dzien.Select(p => (p.kod, p.od, p.godziny)).ToArray());
            return enova;
        }

        public static void WgOkresu(Enova enova) =>
            new GeneralPlaceConfig(enova.Session).NadgodzinyRodzajRozliczen = RodzajRozliczen.WgOkresu;

        public static void Rowne(WypSkladnik skladnik, double podstawa1, int godziny, decimal procent)
        {
            // The base rate is compared to two decimal places, so 45.45 matches 8000 / 176 =
            // 45.4545...
            Assert.Equal(podstawa1, skladnik.Podstawa1.Value, 2);
            Assert.Equal(new Time(godziny, 0), skladnik.Czas);
            Assert.Equal(procent, skladnik.Procent.Value);
        }

        public static Time H(int godziny) => new Time(godziny, 0);
    }
}
