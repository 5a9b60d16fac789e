// The example: enova365's part for November 2026, on the stand-in; every figure is computed by the add-on.
using dorbenor.general.place;
using dorbenor.general.place.Enum;
using Soneta.Business;
using Soneta.Place;
using Soneta.Types;
using Dobowe = dorbenor.general.place.Nadgodziny;
using Okresowe = dorbenor.general.place.NadgodzinyOkres;

namespace Naliczenie
{
    public static class Program
    {
        public static void Main()
        {
            // Every later call reads its month and employee from this object, so each section
            // works on November 2026 unless a period is passed explicitly.
            var enova = new Enova(2026, 11);
            // Each call records work on the given day of the month; days 12 and 19 get two entries
            // each, so the calculations also see days that mix entry codes.
            enova.Praca(3, ("PRA", 8, 10));
            enova.Praca(5, ("PRA", 14, 10));
            enova.Praca(7, ("NP", 6, 10));
            enova.Praca(11, ("NP", 20, 4));
            enova.Praca(12, ("PRA", 8, 7), ("ZWP", 15, 1));
            enova.Praca(19, ("PRA", 8, 8), ("NDO", 16, 1));
            // The absence on day 20 follows directly after the two-entry day 19.
            enova.Nieobecnosc(20);
            // The row added for the 50% definition is kept for section 3, where its list of
            // includable elements is printed; the 100% row is added but not kept.
            var wiersz = enova.DodatekDoPodstawy(enova.Nadgodziny50);
            enova.DodatekDoPodstawy(enova.Nadgodziny100);
            // inny is the definition passed to the calculations that do not need an overtime
            // definition, and in section 3 it is the case without an added row.
            var inny = enova.Definicja("Wynagrodzenie zasadnicze", RodzajŹródłaWypłaty.Zwykłe);
            enova.Definicja("Wyrównanie premii", RodzajŹródłaWypłaty.WyrównanieZaspokojone);
            enova.Definicja("Dodanie różnicy premii", RodzajŹródłaWypłaty.DodanieRóżnicyZUprzednichDrukowań);
            // The December period is passed as the third argument only in section 2, where the
            // list is settled by period.
            var grudzien = new FromTo(new Date(2026, 12, 1), new Date(2026, 12, 31));

            Console.WriteLine($"== 1. Algorytmy za {enova.Miesiac}, ustawienia domyślne");
            Drukuj("Nadgodziny 50%", enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenie50, enova.Nadgodziny50));
            Drukuj("Nadgodziny 100%", enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenie100, enova.Nadgodziny100));
            Drukuj("Odchyłki", enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenieOdchylki, enova.Nadgodziny50));
            Drukuj("Nadgodziny bez dopłaty", enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenieNadgodzinyBezDoplaty, enova.Nadgodziny50));
            Drukuj("Praca w nocy", enova.Nalicz(WynagrodzenieNocne.WyliczWynagrodzenieNocne, inny));
            Drukuj("Wyjścia prywatne", enova.Nalicz(WyjsciaPrywatne.PotracenieWyjsciePrywatne, inny));

            Console.WriteLine("== 2. Ustawienia: rozliczenie wg okresu (lista płac za grudzień)");
            // The setting is written through one config object, and a new object on the same
            // session is then created to print the current values.
            new GeneralPlaceConfig(enova.Session).NadgodzinyRodzajRozliczen = RodzajRozliczen.WgOkresu;
            var config = new GeneralPlaceConfig(enova.Session);
            Console.WriteLine($"NadgodzinyRodzajRozliczen={config.NadgodzinyRodzajRozliczen}, NocneRozliczenie={config.NocneRozliczenie}, NadgodzinySobotaRozliczenie={config.NadgodzinySobotaRozliczenie}");
            // Each calculation here runs with settlement by period and the December period.
            Drukuj("Nadgodziny 50%", enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenie50, enova.Nadgodziny50, grudzien));
            Drukuj("Nadgodziny 100%", enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenie100, enova.Nadgodziny100, grudzien));
            Drukuj("Praca w nocy", enova.Nalicz(WynagrodzenieNocne.WyliczWynagrodzenieNocne, inny, grudzien));
            // Settlement by date is restored here, so sections 3 and 4 run with it rather than
            // with the period mode set above.
            config.NadgodzinyRodzajRozliczen = RodzajRozliczen.WgDaty;

            Console.WriteLine("== 3. Dodatki wliczane do podstawy nadgodzin");
            var lista = wiersz.GetListElementWliczany();
            Console.WriteLine("Do wyboru: " + string.Join(", ", (IEnumerable<object>)lista));
            Drukuj("Z wierszem (Nadgodziny 50%)", enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenie50, enova.Nadgodziny50));
            // Uses the same 50% algorithm as the line before, but with a definition that has no
            // added row, so the two printouts can be compared.
            Drukuj("Bez wiersza (Wynagrodzenie zasadnicze)", enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenie50, inny));

            Console.WriteLine("== 4. Zestawienie nadgodzin pracownika " + enova.Pracownik);
            var dobowe = Dobowe.NadgodzinyWylicz.NadgodzinyDobaOkres(enova.Miesiac, enova.Pracownik);
            Console.WriteLine($"Wg daty: {dobowe}; razem {dobowe.Razem}, 100% okresowe {dobowe.N100Okres}");
            var okresowe = Okresowe.NadgodzinyWylicz.NadgodzinyDobaOkres(enova.Miesiac, enova.Pracownik);
            Console.WriteLine($"Wg okresu: {okresowe}; razem {okresowe.Razem}, 100% okresowe {okresowe.N100Okres}");
            Console.WriteLine($"Nocne: {Dobowe.NocneWylicz.Nocne(enova.Miesiac, enova.Pracownik)}, nocne nadgodziny: {Dobowe.NocneWylicz.NocneNadgodziny(enova.Miesiac, enova.Pracownik)}");
            // The Saturday rule is switched to always 100% only for the next printout, and then
            // set back to the code rule before the logged run.
            config.NadgodzinySobotaRozliczenie = NadgodzinySobotaRozliczenie.Zawsze100;
            Console.WriteLine($"Soboty zawsze 100%: {Dobowe.NadgodzinyWylicz.NadgodzinyDobaOkres(enova.Miesiac, enova.Pracownik)}");
            config.NadgodzinySobotaRozliczenie = NadgodzinySobotaRozliczenie.WgKodeksu;
            // The calculator writes into this log while it computes the month, and each line is
            // printed afterwards with a two-space indent.
            var log = new Log();
            new Dobowe.KalkulatorNadgodzin(enova.Pracownik, log).Nadgodziny(enova.Miesiac);
            Console.WriteLine("Log wyliczenia:");
            foreach (var linia in log.Lines) Console.WriteLine("  " + linia);
        }

        /// <summary>
        /// Prints the label followed by the text that Enova.Opis gives for the computed component.
        /// </summary>
        private static void Drukuj(string nazwa, WypSkladnik skladnik) => Console.WriteLine($"{nazwa}: {Enova.Opis(skladnik)}");
    }
}
