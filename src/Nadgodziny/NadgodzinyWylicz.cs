/*
 * Splits an employee's overtime into daily and periodic parts for a settlement period and returns
 * the total as a ZestawienieNadgodzin. Both public NadgodzinyDobaOkres overloads take a period and
 * ask OkresRozliczeniowyNadgodzinOkresowych for the matching periodic settlement window, based on
 * the employee's calendar. They then call Nadgodziny either once in full mode, or twice
 * (daily-only and periodic-only) and add the results. No state is kept between calls, and each
 * Nadgodziny call builds its own calculators.
 */
using System;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Types;
using Soneta.Place;
using Soneta.Kalend;

namespace dorbenor.general.place.Nadgodziny
{
    /// <summary>
    /// Program wylicza nadgodziny.
    /// </summary>
    public class NadgodzinyWylicz
    {
        #region Metody prywatne
        /// <summary>
        /// Zwraca okres do rozliczenia nadgodzin okresowych. Gdy okres rozliczenia nie kończy się razem z okresem dobowym,
        /// zwraca FromTo.Empty.
        /// </summary>
        /// <param name="prac">Pracownik.</param>
        private static void OkresRozliczeniowyNadgodzinOkresowych(ref FromTo dobowe, out FromTo okresowe, Pracownik prac)
        {
            // Employment data and the calendar are read as of the period's last day, so the
            // settings in force on that day apply to the whole period.
            var etat = prac[dobowe.To].Etat;
            FromTo okresZatrudnienia = etat.OkresZatrudnienia;
            var kalendarz = etat.Kalendarz;

            // When the calendar does not settle daily overtime monthly, the periodic window equals
            // the given period, which sends the caller down the single full-mode branch.
            if (kalendarz.Nadgodziny.DoboweMiesiecznie == false)
            {
                okresowe = dobowe;
                return;
            }

            okresowe = OkresRozliczeniowyOkresowych(okresZatrudnienia, dobowe,
               kalendarz.Nadgodziny.OdDnia,
               kalendarz.Nadgodziny.Rocznie,
               kalendarz.Nadgodziny.Okres);

            // Periodic overtime is counted only in the period that closes the settlement window;
            // any other period gets FromTo.Empty, so the caller adds no periodic part.
            if (okresowe.To != dobowe.To)
            {
                okresowe = FromTo.Empty;
            }
        }

        /// <summary>
        /// Zwraca okres rozliczeniowy dla nadgodzin okresowych, ograniczony do okresu zatrudnienia.
        /// </summary>
        /// <param name="okresZatrudnienia">Okres zatrudnienia.</param>
        /// <param name="dobowe">Okres dobowy.</param>
        /// <param name="początek">Data początek okresu rozliczenia.</param>
        /// <param name="miesiące">Liczba miesięcy okresu rozliczenia.</param>
        private static FromTo OkresRozliczeniowyOkresowych(
            FromTo okresZatrudnienia, FromTo dobowe, Date początek, bool cięcieRoczne, int miesiące)
        {
            // Month counts of zero or less are rejected before anything is computed.
            if (miesiące <= 0) throw new ArgumentOutOfRangeException("miesiące");
            miesiące = 1;

            // With no start date set, windows are counted from January 1900.
            YearMonth lewa = początek == Date.Empty
                                 ? new YearMonth(1900, 1)
                                 : new YearMonth(początek);

            if (cięcieRoczne)
            {
                // With yearly cutting, a start in an earlier year is moved to January of the year
                // of dobowe.To, so windows start again each calendar year.
                if (lewa.Year < dobowe.To.Year)
                {
                    lewa = new YearMonth(dobowe.To.Year, 1);
                }
            }

            // ofs is the 1-based index of the window that holds the month of dobowe.To. With
            // miesiące at 1 here, a start five months earlier gives ofs = 5 + 1 = 6, prawa = lewa
            // + 5 (the month of dobowe.To), and lewaPo equal to prawa.
            var ofs = (new YearMonth(dobowe.To) - lewa) / miesiące + 1;
            YearMonth prawa = lewa + ofs * miesiące - 1;
            YearMonth lewaPo = prawa - miesiące + 1;
            // The window runs from the first day of lewaPo to the last day of prawa and is clipped
            // to the employment period by the FromTo * operator.
            FromTo nowyOkres = new FromTo(lewaPo.FirstDay, prawa.LastDay) * okresZatrudnienia;

            if (cięcieRoczne)
            {
                // Yearly cutting also clips the window to the calendar year of dobowe.To.
                nowyOkres *= FromTo.Year(dobowe.To);
            }

            return nowyOkres;
        }

        /// <summary>
        /// Liczy nadgodziny danego pracownika.
        /// </summary>
        /// <param name="okres">Okres rozliczeniowy.</param>
        /// <param name="prac">Pracownik.</param>
        private static ZestawienieNadgodzin Nadgodziny(FromTo okres, Pracownik prac)
        {
            return Nadgodziny(okres, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.Pełny, prac);
        }

        /// <summary>
        /// Liczy nadgodziny danego pracownika.
        /// </summary>
        /// <param name="okres">Okres rozliczeniowy.</param>
        /// <param name="trybRozliczania">Tryb rozliczania nadgodzin.</param>
        /// <param name="prac">Pracownik.</param>
        private static ZestawienieNadgodzin Nadgodziny(FromTo okres, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin trybRozliczania,
                                                       Pracownik prac)
        {
            // Each call builds fresh calculators for the employee, and the mode decides whether
            // daily overtime, periodic overtime or both are counted.
            KalkulatorPracownika kalkulator = new KalkulatorPracownika(prac);
            KalkulatorNadgodzin nk = new KalkulatorNadgodzin(kalkulator.KalkPracy) { TrybRozliczania = trybRozliczania };
            return nk.Nadgodziny(okres, Time.Zero);
        }
        #endregion

        #region Metody publiczne

        /// <summary>
        /// Zwraca nadgodziny dobowe oraz okresowe dla podanego dokumentu zbiorczego oraz składnika.
        /// </summary>
        public static ZestawienieNadgodzin NadgodzinyDobaOkres(WypElement element, WypSkladnik składnik)
        {
            var dobowe = składnik.Okres;
            FromTo okresowe;

            OkresRozliczeniowyNadgodzinOkresowych(ref dobowe, out okresowe, element.Pracownik);

            // The helper never assigns dobowe, so this is true only when the caller passed
            // FromTo.Empty.
            if (dobowe == FromTo.Empty)
            {
                return ZestawienieNadgodzin.Zero;
            }

            // Equal windows need no split, and full mode counts both kinds of overtime in one
            // pass. Otherwise the daily part is counted on the given period, and the periodic part
            // is added only when a settlement window ends with it.
            if (dobowe == okresowe)
            {
                return Nadgodziny(dobowe, element.Pracownik);
            }

            ZestawienieNadgodzin n = Nadgodziny(dobowe, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoDobowe, element.Pracownik);

            if (okresowe != FromTo.Empty)
            {
                n += Nadgodziny(okresowe, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoOkresowe, element.Pracownik);
            }

            return n;
        }

        /// <summary>
        /// Zwraca nadgodziny dobowe oraz okresowe dla podanego pracownika i danego okresu.
        /// </summary>
        public static ZestawienieNadgodzin NadgodzinyDobaOkres(FromTo okres_p, Pracownik pracownik)
        {
            var dobowe = okres_p;
            FromTo okresowe;

            OkresRozliczeniowyNadgodzinOkresowych(ref dobowe, out okresowe, pracownik);

            // Same steps as the overload above, with the period and employee given directly
            // instead of taken from a payroll component and element.
            if (dobowe == FromTo.Empty)
            {
                return ZestawienieNadgodzin.Zero;
            }

            if (dobowe == okresowe)
            {
                return Nadgodziny(dobowe, pracownik);
            }

            ZestawienieNadgodzin n = Nadgodziny(dobowe, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoDobowe, pracownik);

            if (okresowe != FromTo.Empty)
            {
                n += Nadgodziny(okresowe, KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoOkresowe, pracownik);
            }

            return n;
        }
        #endregion
    }
}
