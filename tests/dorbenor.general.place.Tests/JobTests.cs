/*
 * Each test builds a November month of work entries, runs one payroll algorithm through Nalicz,
 * and checks the resulting component's rate, hours and percent. Most cases use the default
 * per-date settlement. The others switch to per-period settlement and pass October, whose 176 h
 * norm changes the hourly rate. The last test calls the daily and period overtime calculators
 * directly and reads their summary text and log.
 */
using dorbenor.general.place.Enum;
using Soneta.Place;
using Soneta.Types;
using Xunit;
using static dorbenor.general.place.Tests.Dane;
using Dobowe = dorbenor.general.place.Nadgodziny;
using Okresowe = dorbenor.general.place.NadgodzinyOkres;

namespace dorbenor.general.place.Tests
{
    public class JobTests
    {
        [Fact]
        public void Nadgodziny50WgDaty()
        {
            var enova = Listopad((3, "PRA", 8, 10));
            // 10 h worked from 8:00 against an 8 h day leaves 2 h over, at 8000 / 160 = 50.00 and
            // 50 %.
            Rowne(enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenie50, enova.Nadgodziny50), 50, 2, 0.5m);
        }

        [Fact]
        public void Nadgodziny100WgDaty()
        {
            var enova = Listopad((11, "NP", 8, 4));
            // The 4 h of NP on the 11th are paid at 100 %.
            Rowne(enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenie100, enova.Nadgodziny100), 50, 4, 1m);
            // the hour in a PNS zone is taken off that day's overtime
            enova.Praca(15, ("NP", 8, 4), ("PNS", 12, 1));
            // The total is cumulative: 4 h from the 11th plus 4 h on the 15th, minus the 1 PNS
            // hour, gives 7 h.
            Rowne(enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenie100, enova.Nadgodziny100), 50, 7, 1m);
        }

        [Fact]
        public void NadgodzinyWgOkresuZeStawkaListyPlac()
        {
            var enova = Listopad((3, "PRA", 8, 10), (7, "NP_", 8, 4), (7, "PNS", 12, 1));
            WgOkresu(enova);
            // Pairs the allowance with the 50 % element only, which is why the two October rates
            // differ.
            enova.DodatekDoPodstawy(enova.Nadgodziny50);
            // October 2026: 22 working days, 176 h: 8000 / 176, with the allowance (8000 + 800) / 176
            Rowne(enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenie50, enova.Nadgodziny50, Pazdziernik), 50, 2, 0.5m);
            // The 4 h of NP_ on the 7th, less the 1 PNS hour, leave 3 h at 100 %.
            Rowne(enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenie100, enova.Nadgodziny100, Pazdziernik), 45.45, 3, 1m);
        }

        [Fact]
        public void OdchylkiDoNadgodzin()
        {
            var enova = Listopad((3, "PRA", 8, 10));
            // The same 2 h of deviation are paid at the plain rate: percent 0.
            Rowne(enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenieOdchylki, enova.Nadgodziny50), 50, 2, 0m);
        }

        [Fact]
        public void NadgodzinyBezDoplaty()
        {
            var enova = Listopad((19, "PRA", 8, 8), (19, "NDO", 16, 1));
            // The NDO hour after an 8 h shift is paid as 1 h at the full rate (percent 1).
            Rowne(enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenieNadgodzinyBezDoplaty, enova.Nadgodziny50), 50, 1, 1m);
            enova.Kalendarz.Features["NadgodzinyBezDoplaty"] = false;
            // With the calendar feature turned off, the same algorithm produces no hours.
            Assert.Equal(Time.Zero, enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenieNadgodzinyBezDoplaty, enova.Nadgodziny50).Czas);
        }

        [Fact]
        public void PracaWNocyWgDatyIWgOkresu()
        {
            var enova = Listopad((5, "PRA", 14, 10));
            // a monthly summary of Nov 3 and 4 with 1 h at night, then the night hours of the next day
            enova.Pracownik.ZestawieniaPracy.Add(new Soneta.Kalend.ZestawieniePracy
                { Okres = new FromTo(new Date(2026, 11, 3), new Date(2026, 11, 4)), Strefy = { new Soneta.Kalend.Dzien.Strefa(enova.Strefa("Nocne"), H(22), H(1)) } });
            // The expected 3 h include the summary's 1 h in the night zone.
            Rowne(enova.Nalicz(WynagrodzenieNocne.WyliczWynagrodzenieNocne, enova.Nadgodziny50), 50, 3, 0m);
            WgOkresu(enova);
            // Per period the hours stay at 3, but the rate drops to 8000 / 176 = 45.45, because
            // this test adds no allowance.
            Rowne(enova.Nalicz(WynagrodzenieNocne.WyliczWynagrodzenieNocne, enova.Nadgodziny50, Pazdziernik), 45.45, 3, 0m);
        }

        [Fact]
        public void PotracenieZaWyjsciePrywatne()
        {
            var enova = Listopad((12, "PRA", 8, 7), (12, "ZWP", 15, 1));
            // The 1 h ZWP private exit after 7 h of work is deducted at 50.00 with percent 0.
            Rowne(enova.Nalicz(WyjsciaPrywatne.PotracenieWyjsciePrywatne, enova.Nadgodziny50), 50, 1, 0m);
        }

        [Fact]
        public void UstawieniaZapisaneIOdczytane()
        {
            var enova = Listopad();
            var config = new GeneralPlaceConfig(enova.Session);
            // Shows the defaults of a fresh session.
            Assert.Equal((RodzajRozliczen.WgDaty, NocneRozliczenie.WgZasadniczej, NadgodzinySobotaRozliczenie.WgKodeksu),
                (config.NadgodzinyRodzajRozliczen, config.NocneRozliczenie, config.NadgodzinySobotaRozliczenie));
            config.NadgodzinyRodzajRozliczen = RodzajRozliczen.WgOkresu;
            config.NocneRozliczenie = NocneRozliczenie.WgNominalnej;
            config.NadgodzinySobotaRozliczenie = NadgodzinySobotaRozliczenie.Zawsze100;
            // A second config object reads back the changed values, so the settings are stored in
            // the session and not held in the object.
            var odczyt = new GeneralPlaceConfig(enova.Session);
            Assert.Equal((RodzajRozliczen.WgOkresu, NocneRozliczenie.WgNominalnej, NadgodzinySobotaRozliczenie.Zawsze100),
                (odczyt.NadgodzinyRodzajRozliczen, odczyt.NocneRozliczenie, odczyt.NadgodzinySobotaRozliczenie));
        }

        [Fact]
        public void DodatkiWliczaneDoPodstawy()
        {
            var enova = Listopad((3, "PRA", 8, 10));
            var wiersz = enova.DodatekDoPodstawy(enova.Nadgodziny50);
            enova.Definicja("Wyrównanie", RodzajŹródłaWypłaty.WyrównanieZaspokojone);
            enova.Definicja("Dodanie różnicy", RodzajŹródłaWypłaty.DodanieRóżnicyZUprzednichDrukowań);
            // the allowance of 800 over 160 h adds 5.00 to the paired element only
            Rowne(enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenie50, enova.Nadgodziny50), 55, 2, 0.5m);
            // The 100 % element has no allowance paired, so it keeps 50.00 even when it is
            // computed by the 50 % algorithm.
            Rowne(enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenie50, enova.Nadgodziny100), 50, 2, 0.5m);
            // The expected list of counted definitions holds the two created above, in this order.
            Assert.Equal(new[] { "Dodanie różnicy", "Wyrównanie" },
                ((IEnumerable<object>)wiersz.GetListElementWliczany()).Select(d => d.ToString()));
        }

        [Fact]
        public void ZestawienieNadgodzinPracownika()
        {
            var enova = Listopad((3, "PRA", 8, 10), (11, "NP", 20, 4));
            // Day 3 gives 10 − 8 = 2 h at 50 %. The 4 h of NP from 20:00 on the 11th go to 100 %.
            // Together that is 6 h.
            var dobowe = Dobowe.NadgodzinyWylicz.NadgodzinyDobaOkres(enova.Miesiac, enova.Pracownik);
            Assert.Equal((H(2), H(4), H(6)), (dobowe.N50, dobowe.N100, dobowe.Razem));
            // The summary text splits the 100 % into daily and period parts, then adds SW.
            Assert.Equal("50%: 2:00, 100%: 4:00 (dobowe: 4:00, okresowe: 0:00), SW: 0:00", dobowe.ToString());
            // the period calculator takes free-day work from NP_ zones and leaves out NP zones
            var okresowe = Okresowe.NadgodzinyWylicz.NadgodzinyDobaOkres(enova.Miesiac, enova.Pracownik);
            Assert.Equal((H(2), Time.Zero), (okresowe.N50, okresowe.N100));
            // Both night calculators report 2 h for this month.
            Assert.Equal((H(2), H(2)), (Dobowe.NocneWylicz.Nocne(enova.Miesiac, enova.Pracownik), Okresowe.NocneWylicz.NocneNadgodziny(enova.Miesiac, enova.Pracownik)));
            var log = new Soneta.Business.Log();
            new Dobowe.KalkulatorNadgodzin(enova.Pracownik, log).Nadgodziny(enova.Miesiac);
            // Nadgodziny writes the same summary to the log, indented by two spaces.
            Assert.Contains("  Razem nadgodziny: 50%: 2:00, 100%: 4:00 (dobowe: 4:00, okresowe: 0:00), SW: 0:00", log.Lines);
        }
    }
}
