// The host's part: what enova365 holds and does for the add-on (zones, calendars, one employee,
// payroll elements, the add-on's table), set up on the stand-in. It holds no rule of the add-on.
using dorbenor.general.place.Model;
using dorbenor.general.place.PlaceGeneral;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Place;
using Soneta.Types;

namespace Naliczenie
{
    /// <summary>
    /// An algorithm under test gets the component by reference, so it may fill it or put another in
    /// its place.
    /// </summary>
    public delegate void Algorytm(ref WypSkladnik skladnik, WypElementDodatekAutomatyczny element);

    /// <summary>
    /// Sets up a session with one employee for one month; Praca, Nieobecnosc and DodatekDoPodstawy
    /// then add days and table rows, and Nalicz runs an algorithm on them.
    /// </summary>
    public class Enova
    {
        public readonly Session Session = new Session();
        public readonly FromTo Miesiac;
        public readonly Kalendarz Kalendarz;
        public readonly Pracownik Pracownik;
        public readonly PracHistoria Historia;
        public readonly DefinicjaElementu Nadgodziny50, Nadgodziny100, DodatekFunkcyjny;

        private static readonly string[] KodyWchodzace = { "PRA", "NP", "NP_", "PNt", "PNDW", "OWP", "ONG", "D", "LB", "PNS" };
        private static readonly string[] KodyNiewchodzace = { "NOD", "NDO", "ZWP" };

        public Enova(int rok, int miesiac)
        {
            // From the first to the last day of the month: 2024 and 2 give 1 to 29 February.
            Miesiac = new FromTo(new YearMonth(rok, miesiac).FirstDay, new YearMonth(rok, miesiac).LastDay);
            var kalend = KalendModule.GetInstance(Session);
            // The overtime zones get fixed IDs and count into work time; the night zone gets its
            // ID but not Wchodzi, so it does not count.
            kalend.DefinicjeStref.Add(new DefinicjaStrefy { ID = DefinicjaStrefy.N50, Kod = "N50", Wchodzi = true });
            kalend.DefinicjeStref.Add(new DefinicjaStrefy { ID = DefinicjaStrefy.N100, Kod = "N100", Wchodzi = true });
            kalend.DefinicjeStref.Add(new DefinicjaStrefy { ID = DefinicjaStrefy.NSW, Kod = "NSW", Wchodzi = true });
            kalend.DefinicjeStref.Add(new DefinicjaStrefy { ID = DefinicjaStrefy.Nocne, Kod = "Nocne" });
            // These zones must exist before the calendars are built, as NowyKalendarz looks up PRA
            // by code.
            foreach (var kod in KodyWchodzace) kalend.DefinicjeStref.Add(new DefinicjaStrefy { Kod = kod, Wchodzi = true });
            foreach (var kod in KodyNiewchodzace) kalend.DefinicjeStref.Add(new DefinicjaStrefy { Kod = kod });

            kalend.Kalendarze.Standard = NowyKalendarz("Standard", rok);
            Kalendarz = NowyKalendarz("Pracownik 8h", rok);
            Kalendarz.Features["NadgodzinyBezDoplaty"] = true;
            var n = Kalendarz.Nadgodziny;
            n.Rozliczaj = true;
            n.AlgorytmDobowa = AlgorytmNorma.Faktycznie;
            n.AlgorytmTygodniowa = AlgorytmNorma.Faktycznie;
            n.Bilansowanie = BilansowanieNadgodzin._100_SW_50;
            n.Rozliczanie = RozliczanieNadgodzin.N50;
            // Two hours, the daily limit of overtime at 50 %.
            n.Nadgodz50 = new Time(2, 0);
            // The end is before the start, so Do reads it on the next day: eight hours, the same
            // as the limit.
            Kalendarz.Nocne.Od = new Time(22, 0);
            Kalendarz.Nocne.Do = new Time(6, 0);
            Kalendarz.Nocne.Limit = new Time(8, 0);
            Kalendarz.Nocne.Rozliczaj = true;

            Pracownik = new Pracownik(Session) { Kod = "Kowalski Jan" };
            // One record from 2020 with no end, so each date of the month finds it; its calendar
            // is the one the plan calculators read.
            Historia = new PracHistoria(Pracownik) { Aktualnosc = new FromTo(new Date(2020, 1, 1), new Date(9999, 12, 31)) };
            Historia.Etat.Zaszeregowanie.Stawka = new Currency(8000m);
            Historia.Etat.Kalendarz = Kalendarz;
            Historia.Etat.OkresZatrudnienia = Historia.Aktualnosc;
            Pracownik.Historia.Add(Historia);

            var place = PlaceModule.GetInstance(Session);
            Nadgodziny50 = Definicja("Nadgodziny 50%", RodzajŹródłaWypłaty.Zwykłe);
            Nadgodziny100 = Definicja("Nadgodziny 100%", RodzajŹródłaWypłaty.Zwykłe);
            DodatekFunkcyjny = Definicja("Dodatek funkcyjny", RodzajŹródłaWypłaty.Zwykłe);
            var dodatek = new Dodatek();
            // The allowance is in force for the whole year of Miesiac.From, at 800 a month.
            dodatek.Historia.Add(new DodatekHistoria { Okres = FromTo.Year(Miesiac.From), Element = DodatekFunkcyjny, Podstawa = new Currency(800m) });
            Pracownik.Dodatki.Add(dodatek);
        }

        public DefinicjaElementu Definicja(string nazwa, RodzajŹródłaWypłaty rodzaj)
        {
            var definicja = new DefinicjaElementu { Nazwa = nazwa, Algorytm = nazwa, RodzajZrodla = rodzaj };
            PlaceModule.GetInstance(Session).DefElementow.Add(definicja);
            return definicja;
        }

        /// <summary>
        /// The lookup is rebuilt on each call; a code with no zone makes First throw, and of zones
        /// sharing a code the first added wins.
        /// </summary>
        public DefinicjaStrefy Strefa(string kod) => KalendModule.GetInstance(Session).DefinicjeStref.WgKodu[kod].First();

        /// <summary>
        /// Monday to Friday get one PRA zone from 8:00 for eight hours; Saturday is free and Sunday
        /// a holiday. The year's public holidays go into Dni with no zones, and Plan takes Dni
        /// ahead of the weekday: in 2024, Friday 1 November plans no hours.
        /// </summary>
        private Kalendarz NowyKalendarz(string nazwa, int rok)
        {
            var kalendarz = new Kalendarz(Session) { Nazwa = nazwa };
            var pracy = new DefinicjaDnia { Kod = "P", Typ = TypDnia.Pracy };
            // One day definition is shared by Monday to Friday.
            for (var d = DayOfWeek.Monday; d <= DayOfWeek.Friday; d++)
                kalendarz.Tydzien[d] = new Dzien(pracy, new Dzien.Strefa(Strefa("PRA"), new Time(8, 0), new Time(8, 0)));
            kalendarz.Tydzien[DayOfWeek.Saturday] = new Dzien(new DefinicjaDnia { Kod = "DW-5", Typ = TypDnia.Wolny });
            kalendarz.Tydzien[DayOfWeek.Sunday] = new Dzien(new DefinicjaDnia { Kod = "N", Typ = TypDnia.Święto });
            foreach (var swieto in KalkulatorKodeksowy.Święta(rok))
                kalendarz.Dni[swieto] = new Dzien(new DefinicjaDnia { Kod = "S", Typ = TypDnia.Święto });
            return kalendarz;
        }

        /// <summary>A day of work: each zone by its code, the hour it starts and its length in hours.</summary>
        public DzienPracy Praca(int dzien, params (string kod, int od, int godziny)[] strefy)
        {
            // dzien counts from 1: day 3 is Miesiac.From + 2. Each zone is a code, a start hour
            // and a length, e.g. ("N50", 16, 2); a second day of one date throws in DniPracy.
            var dp = new DzienPracy(Miesiac.From + (dzien - 1),
                strefy.Select(s => new StrefaPracy(Strefa(s.kod), new Time(s.od, 0), new Time(s.godziny, 0))).ToArray());
            Pracownik.DniPracy.Add(dp);
            return dp;
        }

        public void Nieobecnosc(int dzien) =>
            Pracownik.Nieobecnosci.Add(new Nieobecnosc { Okres = new FromTo(Miesiac.From + (dzien - 1), Miesiac.From + (dzien - 1)) });

        /// <summary>A row of the add-on's table: the allowance's element counts into the element's base.</summary>
        public DodatekPodstawa DodatekDoPodstawy(DefinicjaElementu element)
        {
            // The row is added before ElementWliczany is set, so it already has its table, ID and
            // record then.
            var wiersz = new DodatekPodstawa(element);
            PlaceGeneralModule.GetInstance(Session).DodatkiPodstawa.AddRow(wiersz);
            wiersz.ElementWliczany = DodatekFunkcyjny;
            return wiersz;
        }

        /// <summary>Calls an algorithm for a payroll element of the month, as enova365 does for a payroll.</summary>
        public WypSkladnik Nalicz(Algorytm algorytm, DefinicjaElementu definicja, FromTo? okresListy = null)
        {
            // okresListy defaults to the month when it is not given.
            var element = new WypElementDodatekAutomatyczny
            {
                Pracownik = Pracownik, Definicja = definicja, Okres = Miesiac, OkresListy = okresListy ?? Miesiac
            };
            var skladnik = new WypSkladnik(element);
            // ref lets the algorithm replace skladnik; the one it leaves is returned.
            algorytm(ref skladnik, element);
            return skladnik;
        }

        public static string Opis(WypSkladnik s) => $"Podstawa1={s.Podstawa1}, Czas={s.Czas}, Procent={s.Procent}";
    }
}
