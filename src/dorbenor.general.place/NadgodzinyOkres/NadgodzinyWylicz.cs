/*
 * Computes an employee's overtime for a period by splitting it into daily overtime and overtime
 * settled over a longer period. Each NadgodzinyDobaOkres overload asks
 * OkresRozliczeniowyNadgodzinOkresowych for the matching settlement period. It then either runs
 * the overtime calculator once in full mode, or runs it daily-only over the given period and adds
 * a periodic-only run over the settlement period. The calendar of the employee's post on the
 * period's last day decides whether monthly settlement applies, and new calculators are built for
 * every run.
 */
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;
using Soneta.Place;

namespace dorbenor.general.place.NadgodzinyOkres
{
    public class NadgodzinyWylicz
    {
        /// <summary>
        /// Derives the settlement period from the calendar's overtime settings; dobowe is passed by
        /// ref but only read. With monthly settlement off, okresowe equals dobowe, which callers
        /// treat as one full run. Otherwise okresowe is the month holding dobowe.To, cut to the
        /// employment period. It is cleared unless it ends on the same day as dobowe, so a period
        /// ending mid-month gets no periodic overtime.
        /// </summary>
        private static void OkresRozliczeniowyNadgodzinOkresowych(ref FromTo dobowe, out FromTo okresowe,
            Pracownik prac)
        {
            var kalendarz = prac[dobowe.To].Etat.Kalendarz;
            var okres = prac[dobowe.To].Etat.OkresZatrudnienia;

            if (kalendarz.Nadgodziny.DoboweMiesiecznie == false)
            {
                okresowe = dobowe;
                return;
            }

            okresowe = OkresRozliczeniowyOkresowych(okres, dobowe,
                kalendarz.Nadgodziny.OdDnia,
                kalendarz.Nadgodziny.Rocznie,
                kalendarz.Nadgodziny.Okres);

            if (okresowe.To != dobowe.To)
                okresowe = FromTo.Empty;
        }

        /// <summary>
        /// Returns the window of length miesiące that holds dobowe.To, counted from the month of
        /// początek or from January 1900 when it is empty, cut to the employment period and, with
        /// cięcieRoczne, to the year of dobowe.To.
        /// </summary>
        private static FromTo OkresRozliczeniowyOkresowych(
            FromTo okresZatrudnienia,
            FromTo dobowe,
            Date początek,
            bool cięcieRoczne,
            int miesiące)
        {
            if (miesiące <= 0)
            {
                throw new System.ArgumentOutOfRangeException("miesiące");
            }

            miesiące = 1; // Dodane, bo w Sonecie jest przewidziana możliwość definiowania okresów wielomiesięcznych
            
            var pocz = początek == Date.Empty ? new YearMonth(1900, 1) : new YearMonth(początek);


            // Restarting the count at January of the target year keeps windows inside that year
            // when the start month lies in an earlier year.
            if (cięcieRoczne)
            {
                if (pocz.Year < dobowe.To.Year)
                {
                    pocz = new YearMonth(dobowe.To.Year, 1);
                }
            }
            // Example with miesiące at 1: pocz is January and dobowe.To falls in March, so index =
            // 2 / 1 + 1 = 3, end = January + 3 - 1 = March, start = March, and the window is that
            // whole month.
            int index = (new YearMonth(dobowe.To) - pocz) / miesiące + 1;

            var end = pocz + index * miesiące - 1;
            var start = end - miesiące + 1;

            var result = new FromTo(start.FirstDay, end.LastDay) * okresZatrudnienia;
            
            // Intersecting with the year trims a window that would reach into another year.
            if (cięcieRoczne)
                result *= FromTo.Year(dobowe.To);
            return result;
        }

        /// <summary>
        /// Full mode counts daily and periodic overtime in a single run.
        /// </summary>
        private static ZestawienieNadgodzin Nadgodziny(FromTo okres, Pracownik prac)
        {
            return Nadgodziny(okres, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.Pełny, prac);
        }

        private static ZestawienieNadgodzin Nadgodziny(FromTo okres,
            KalkulatorNadgodzin.TrybRozliczaniaNadgodzin trybRozliczania, Pracownik prac)
        {
            var kal = new KalkulatorPracownika(prac);

            var kn = new KalkulatorNadgodzin(kal.KalkPracy);
            kn.TrybRozliczania = trybRozliczania;

            return kn.Nadgodziny(okres, Time.Zero);
        }

        /// <summary>
        /// Uses the pay component's period. An empty period gives Zero, and a period equal to its
        /// settlement period gets one full run.
        /// </summary>
        public static ZestawienieNadgodzin NadgodzinyDobaOkres(WypElement element, WypSkladnik składnik)
        {
            var okresDnia = składnik.Okres;
            FromTo okresOkres;

            OkresRozliczeniowyNadgodzinOkresowych(ref okresDnia, out okresOkres, element.Pracownik);
            if (okresDnia == FromTo.Empty)
                return ZestawienieNadgodzin.Zero;

            if (okresDnia == okresOkres)
                return Nadgodziny(okresDnia, element.Pracownik);

            var ndoDzien = Nadgodziny(okresDnia, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoDobowe,
                element.Pracownik);
            // An empty settlement period means the period does not close a month, so only daily
            // overtime is returned.
            if (okresOkres != FromTo.Empty)
            {
                var ndoOkres = Nadgodziny(okresOkres, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoOkresowe,
                    element.Pracownik);
                ndoDzien += ndoOkres;
            }
            return ndoDzien;
        }

        /// <summary>
        /// Same steps as the overload above, but the period is passed in rather than read from the
        /// component.
        /// </summary>
        public static ZestawienieNadgodzin NadgodzinyDobaOkres(WypElement element, WypSkladnik składnik, FromTo okres)
        {
            var okresDnia = okres;
            FromTo okresOkres;

            OkresRozliczeniowyNadgodzinOkresowych(ref okresDnia, out okresOkres, element.Pracownik);

            if (okresDnia == FromTo.Empty)
                return ZestawienieNadgodzin.Zero;

            if (okresDnia == okresOkres)
                return Nadgodziny(okresDnia, element.Pracownik);

            var ndoDzien = Nadgodziny(okresDnia, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoDobowe,
                element.Pracownik);


            if (okresOkres != FromTo.Empty)
            {
                var ndoOkres = Nadgodziny(okresOkres, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoOkresowe,
                    element.Pracownik);
                ndoDzien += ndoOkres;
            }
            return ndoDzien;
        }

        /// <summary>
        /// Same steps for a bare employee and period, with no payroll element or component.
        /// </summary>
        public static ZestawienieNadgodzin NadgodzinyDobaOkres(FromTo okres_p, Pracownik pracownik)
        {
            var okresDnia = okres_p;
            FromTo okresOkres;

            OkresRozliczeniowyNadgodzinOkresowych(ref okresDnia, out okresOkres, pracownik);
            if (okresDnia == FromTo.Empty)
                return ZestawienieNadgodzin.Zero;

            if (okresDnia == okresOkres)
                return Nadgodziny(okresDnia, pracownik);

            var ndoDzien = Nadgodziny(okresDnia, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoDobowe, pracownik);
            if (okresOkres != FromTo.Empty)
            {
                var ndoOkres = Nadgodziny(okresOkres, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoOkresowe,
                    pracownik);
                ndoDzien += ndoOkres;
            }
            return ndoDzien;
        }
    }
}
