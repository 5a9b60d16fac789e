/*
 * Checks the overtime rules of the daily and period calculators against calendar and module
 * settings. These settings include the 100 % daily limit, the daily norm algorithm, Saturday
 * handling, night overtime and its limit, how time over the period's norm is settled, and
 * balancing. Most tests reduce a calculator's result to its 50 % and 100 % pair and change one
 * setting at a time on the same month, so later asserts depend on earlier changes. Further tests
 * cover the rate for disability degrees and part time, and the exceptions for negative working
 * time, an empty range and a zero-month period.
 */
using dorbenor.general.place.Enum;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;
using Xunit;
using static dorbenor.general.place.Tests.Dane;
using Dobowe = dorbenor.general.place.Nadgodziny;
using Okresowe = dorbenor.general.place.NadgodzinyOkres;

namespace dorbenor.general.place.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Runs the daily calculator for the month and keeps only the 50 % and 100 % totals, so
        /// tests can compare tuples.
        /// </summary>
        private static (Time, Time) Dobowo(Naliczenie.Enova enova)
        {
            var z = Dobowe.NadgodzinyWylicz.NadgodzinyDobaOkres(enova.Miesiac, enova.Pracownik);
            return (z.N50, z.N100);
        }

        /// <summary>
        /// The same reduction as Dobowo, applied to the period calculator's result.
        /// </summary>
        private static (Time, Time) Okresowo(Naliczenie.Enova enova)
        {
            var z = Okresowe.NadgodzinyWylicz.NadgodzinyDobaOkres(enova.Miesiac, enova.Pracownik);
            return (z.N50, z.N100);
        }

        [Fact]
        public void LimitNadgodzin50IAlgorytmyNormyDobowej()
        {
            var enova = Listopad((3, "PRA", 8, 12));
            // 12 h against 8 h leaves 4 h over, all of them at 50 % by default.
            Assert.Equal((H(4), Time.Zero), Dobowo(enova));
            // 100 % not only at night and on holidays: over the daily limit of 2 h at 100 %
            KalendModule.GetInstance(enova.Session).Config.Nadgodziny.Dobowe100 = true;
            // With Dobowe100 on, the first 2 h over stay at 50 % and the other 2 h go to 100 %.
            Assert.Equal((H(2), H(2)), Dobowo(enova));
            Assert.Equal((H(2), H(2)), Okresowo(enova));
            // the larger of the plan and a daily norm of 9 h: 3 h over on the day, the 4th over the period at 50 %
            enova.Kalendarz.Nadgodziny.AlgorytmDobowa = AlgorytmNorma.FaktyczniePresencja;
            enova.Kalendarz.NormaDobowa = new Time(9, 0);
            // Dobowe100 is still on, so the 3 h over on the day split into 2 h at 50 % and 1 h at
            // 100 %. The 4th hour, over the period, adds 1 h at 50 %, giving (3, 1).
            Assert.Equal((H(3), H(1)), Dobowo(enova));
            Assert.Equal((H(3), H(1)), Okresowo(enova));
        }

        [Fact]
        public void SobotyWgKodeksuIZawsze100()
        {
            var enova = Listopad((7, "NP", 8, 6), (14, "NP", 6, 10));
            // up to 8 h at 100 %, beyond 8 h at 50 %
            Assert.Equal((H(2), H(14)), Dobowo(enova));
            new GeneralPlaceConfig(enova.Session).NadgodzinySobotaRozliczenie = NadgodzinySobotaRozliczenie.Zawsze100;
            // With Zawsze100, all 6 + 10 = 16 h go to 100 %.
            Assert.Equal((Time.Zero, H(16)), Dobowo(enova));

            var okres = Listopad((14, "NP_", 6, 10));
            // The period calculator applies the same 8 h split to NP_ entries: 10 h gives (2, 8).
            Assert.Equal((H(2), H(8)), Okresowo(okres));
            new GeneralPlaceConfig(okres.Session).NadgodzinySobotaRozliczenie = NadgodzinySobotaRozliczenie.Zawsze100;
            Assert.Equal((Time.Zero, H(10)), Okresowo(okres));
        }

        [Fact]
        public void NocneNadgodziny100ILimitNocny()
        {
            var enova = Listopad((5, "PRA", 14, 8), (5, "NP", 22, 2));
            // The 2 h of NP after 22:00 are at 50 % until Nocne100 is turned on.
            Assert.Equal((H(2), Time.Zero), Dobowo(enova));
            KalendModule.GetInstance(enova.Session).Config.Nadgodziny.Nocne100 = true;
            Assert.Equal((Time.Zero, H(2)), Dobowo(enova));
            Assert.Equal(H(2), Dobowe.NocneWylicz.Nocne(enova.Miesiac, enova.Pracownik));
            enova.Kalendarz.Nocne.Limit = new Time(1, 0);
            // A night limit of 1 h caps both calculators' night hours at 1 h.
            Assert.Equal((H(1), H(1)), (Dobowe.NocneWylicz.Nocne(enova.Miesiac, enova.Pracownik), Okresowe.NocneWylicz.Nocne(enova.Miesiac, enova.Pracownik)));
        }

        [Fact]
        public void RozliczanieCzasuPonadNormeOkresu()
        {
            // a whole-day absence lowers the period's norm by 8 h, the day worked still counts: 8 h over the norm
            var enova = Listopad((20, "PRA", 8, 8));
            enova.Nieobecnosc(20);
            var n = enova.Kalendarz.Nadgodziny;
            // With the absence, the 8 h worked on the 20th are all over the period norm, at 50 %
            // by default.
            Assert.Equal((H(8), Time.Zero), Dobowo(enova));
            n.Rozliczanie = RozliczanieNadgodzin.N100;
            Assert.Equal((Time.Zero, H(8)), Dobowo(enova));
            n.Rozliczanie = RozliczanieNadgodzin.N50Do2003;
            KalendModule.GetInstance(enova.Session).Config.Nadgodziny.Dobowe100 = true;
            // Under N50Do2003 with Dobowe100 on, the 8 h split into 2 h at 50 % and 6 h at 100 %.
            Assert.Equal((H(2), H(6)), Dobowo(enova));
            Assert.Equal((H(2), H(6)), Okresowo(enova));
        }

        [Fact]
        public void BilansowanieDobowychZOkresem()
        {
            // 2 h over on one day, 2 h short on another: nothing over the period's norm
            var enova = Listopad((3, "PRA", 8, 10), (4, "PRA", 8, 6));
            // By default the +2 h and −2 h net out in both calculators.
            Assert.Equal((Time.Zero, Time.Zero), Dobowo(enova));
            Assert.Equal((Time.Zero, Time.Zero), Okresowo(enova));
            enova.Kalendarz.Nadgodziny.Bilansowanie = BilansowanieNadgodzin.Brak;
            // With no balancing, the 2 h over on the 3rd remain.
            Assert.Equal((H(2), Time.Zero), Dobowo(enova));
            Assert.Equal((H(2), Time.Zero), Okresowo(enova));

            enova.Kalendarz.Nadgodziny.Bilansowanie = BilansowanieNadgodzin._100_SW_50;
            var okresowe = new Dobowe.KalkulatorNadgodzin(enova.Pracownik, new Log())
                { TrybRozliczania = Dobowe.KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoOkresowe };
            // The period-only mode reports the shortfall as −2 h of 50 %.
            Assert.Equal(-H(2), okresowe.Nadgodziny(enova.Miesiac).N50);
            enova.Kalendarz.Nadgodziny.NieujemneBilansowanieOkresowe = true;
            // The non-negative flag floors the same result at zero.
            Assert.Equal(Time.Zero, okresowe.Nadgodziny(enova.Miesiac).N50);
        }

        [Fact]
        public void StawkaPrzyNiepelnosprawnosci()
        {
            var enova = Listopad((3, "PRA", 8, 10));
            enova.Kalendarz.NormaDobowa = new Time(7, 0);
            // A 7 h daily norm alone does not change the rate, which stays 8000 / 160 = 50.00.
            Assert.Equal(50, enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenie50, enova.Nadgodziny50).Podstawa1.Value, 2);
            // degree I: 20 days at 7 h, 140 h
            enova.Historia.StopienNiepelnosp.Stopien = StNiepełnosprawności.I;
            // 8000 / 140 = 57.14.
            Assert.Equal(57.14, enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenie50, enova.Nadgodziny50).Podstawa1.Value, 2);
            // degree II, half time: 70 h
            enova.Historia.StopienNiepelnosp.Stopien = StNiepełnosprawności.II;
            enova.Historia.Etat.Wymiar = new Fraction(1, 2);
            // 8000 / 70 = 114.29.
            Assert.Equal(114.29, enova.Nalicz(WynagrodzienieNadgodziny.WyliczWynagrodzenie50, enova.Nadgodziny50).Podstawa1.Value, 2);
        }

        [Fact]
        public void UjemnyCzasPracyWDniu()
        {
            var enova = Listopad((3, "PRA", 8, 8));
            enova.Pracownik.DniPracy[new Date(2026, 11, 3)].DoPrzeniesienia = H(10);
            // 10 h carried over against 8 h worked makes the day negative. Both calculators throw,
            // and the message names the date.
            Assert.Contains("w dniu 2026-11-03", Assert.ThrowsAny<BusException>(() => Dobowo(enova)).Message);
            Assert.Contains("w dniu 2026-11-03", Assert.ThrowsAny<BusException>(() => Okresowo(enova)).Message);
        }

        [Fact]
        public void UjemnyCzasPracyWOkresie()
        {
            var enova = Listopad((3, "PRA", 8, 8));
            enova.Pracownik.DniPracy[new Date(2026, 11, 3)].DoPrzeniesienia = H(200);
            enova.Kalendarz.Nadgodziny.AlgorytmDobowa = AlgorytmNorma.Brak;
            // With the daily algorithm set to Brak, the 200 h carried over are expected to fail in
            // both calculators with the period message.
            Assert.Contains("w okresie", Assert.ThrowsAny<BusException>(() => Dobowo(enova)).Message);
            Assert.Contains("w okresie", Assert.ThrowsAny<BusException>(() => Okresowo(enova)).Message);
        }

        [Fact]
        public void PustyOkresPracyWNocy()
        {
            var enova = Listopad();
            // Both night calculators reject an empty range.
            Assert.Throws<ArgumentException>(() => Dobowe.NocneWylicz.Nocne(FromTo.Empty, enova.Pracownik));
            Assert.Throws<ArgumentException>(() => Okresowe.NocneWylicz.Nocne(FromTo.Empty, enova.Pracownik));
        }

        [Fact]
        public void ZeroMiesiecyOkresuRozliczeniowego()
        {
            var enova = Listopad();
            enova.Kalendarz.Nadgodziny.DoboweMiesiecznie = true;
            enova.Kalendarz.Nadgodziny.Okres = 0;
            // With monthly daily settlement on, a period of 0 months is out of range for both
            // calculators.
            Assert.Throws<ArgumentOutOfRangeException>(() => Dobowo(enova));
            Assert.Throws<ArgumentOutOfRangeException>(() => Okresowo(enova));
        }
    }
}
