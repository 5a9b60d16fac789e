/*
 * Computes night-work time for an employee over a period, day by day from a KalkulatorPracy, and
 * separately the night part of overtime. The night window and a daily cap come from the calendar's
 * Nocne settings in force on the period's last day, and are set up by InitNocne or
 * InitNocneNadgodziny. Nocne counts night time in work zones and subtracts the night part of
 * overtime zones, while NocneNadgodziny counts only zones with code NP. Days with a positive
 * result are written through Log to the trace output.
 */
using System;
using System.Diagnostics;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Types;
using Soneta.Place;
using Soneta.Kalend;
using Soneta.Tools;
using System.Linq;

namespace dorbenor.general.place.Nadgodziny
{
    public class NocneWylicz
    {
        #region Metody prywatne
        /// <summary>
        /// Builds the night window as a set of intervals; Od equal to Do means no night time and an
        /// empty set, which InitNocne turns into a zero limit. Next to the base interval, a copy
        /// shifted by Time.Midnight is added: back when the interval starts at or after midnight,
        /// forward when it ends before midnight. When it crosses midnight, two extra pieces are
        /// added instead, on either side of the boundary.
        /// </summary>
        private static FromTimes NocOkres(PracHistoria ph)
        {
            var Od = ph.Etat.Kalendarz.Nocne.Od;
            var Do = ph.Etat.Kalendarz.Nocne.Do;

            if (Od == Do) return FromTimes.Empty;

            var ftN = new FromTime(Od, Do - Od);
            FromTimes ftsn = FromTimes.New(ftN);

            // do końca dnia
            if (ftN.From >= Time.Midnight)
            { return ftsn.Add(new FromTime(ftN.From - Time.Midnight, ftN.Time)); }
            // od początku okresu
            if (ftN.To < Time.Midnight)
            { return ftsn.Add(new FromTime(ftN.From + Time.Midnight, ftN.Time)); }
            // i do końca
            return ftsn.Add(new FromTime(Time.Zero, ftN.To - Time.Midnight)).Add(new FromTime(Time.Midnight + ftN.From, Time.Midnight - ftN.From));
        }
        /// <summary>
        /// Builds the same window as NocOkres from the same calendar settings, for use in
        /// night-overtime counting.
        /// </summary>
        private static FromTimes NocOkresNadgodziny(PracHistoria ph)
        {
            var Od = ph.Etat.Kalendarz.Nocne.Od;
            var Do = ph.Etat.Kalendarz.Nocne.Do;

            if (Od == Do) return FromTimes.Empty;

            var ftN = new FromTime(Od, Do - Od);
            FromTimes ftsn = FromTimes.New(ftN);

            // do końca dnia
            if (ftN.From >= Time.Midnight)
            { return ftsn.Add(new FromTime(ftN.From - Time.Midnight, ftN.Time)); }
            // od początku okresu
            if (ftN.To < Time.Midnight)
            { return ftsn.Add(new FromTime(ftN.From + Time.Midnight, ftN.Time)); }
            // i do końca
            return ftsn.Add(new FromTime(Time.Zero, ftN.To - Time.Midnight)).Add(new FromTime(Time.Midnight + ftN.From, Time.Midnight - ftN.From));
        }

        /// <summary>
        /// Reads the night zone definition, the daily limit and the log flag; an empty window
        /// forces the limit to zero.
        /// </summary>
        private static void InitNocne(PracHistoria ph, out DefinicjaStrefy nocne, out Time nocLimit, out FromTimes nocOkres, out bool fullLog, KalkulatorPracy kal)
        {
            KalendModule km = KalendModule.GetInstance(ph.Pracownik);
            nocne = km.DefinicjeStref[DefinicjaStrefy.Nocne];
            nocLimit = ph.Etat.Kalendarz.Nocne.Limit;
            fullLog = km.Config.Nocne.Log;

            nocOkres = NocOkres(ph);
            if (nocOkres == FromTimes.Empty) nocLimit = Time.Zero;
        }

        /// <summary>
        /// Night-overtime variant that sets up only the limit and the window, with the same zero
        /// limit for an empty window.
        /// </summary>
        private static void InitNocneNadgodziny(PracHistoria ph, out Time nocLimit, out FromTimes nocOkres)
        {
            nocLimit = ph.Etat.Kalendarz.Nocne.Limit;
            nocOkres = NocOkresNadgodziny(ph);
            if (nocOkres == FromTimes.Empty) nocLimit = Time.Zero;
        }
        /// <summary>
        /// A null condition lets every day through; otherwise the day is tested with Bool.Evaluate.
        /// </summary>
        private static bool Filter(Dzien d, Bool.Item[] condition)
        {
            return condition == null || Bool.Evaluate(d, condition);
        }
        #endregion


        #region Metody publiczne


        /// <summary>
        /// Metoda stworzona na wzór <code>Soneta.Place.WypElement.NocneBudujSkladniki()</code>
        /// </summary>
        public static Time Nocne(FromTo okres, Pracownik prac)
        {
            KalkulatorPracy kal = new KalkulatorPracy(prac);
            Bool.Item[] filterExpr = Array.Empty<Bool.Item>();

            var km = KadryModule.GetInstance(prac.Session);

            // Zone definitions are looked up by code in the session's calendar module. A missing
            // code gives null, which equals no zone definition in the comparisons below.
            DefinicjaStrefy dziennik = km.Kalend.DefinicjeStref.WgKodu["D"].FirstOrDefault();
            DefinicjaStrefy dodgodz = km.Kalend.DefinicjeStref.WgKodu["OWP"].FirstOrDefault();
            DefinicjaStrefy nadgodz = km.Kalend.DefinicjeStref.WgKodu["ONG"].FirstOrDefault();
            DefinicjaStrefy pndwstref = km.Kalend.DefinicjeStref.WgKodu["PNDW"].FirstOrDefault();
            DefinicjaStrefy strefyLb = km.Kalend.DefinicjeStref.WgKodu["LB"].FirstOrDefault();

            // An empty period is rejected, though only after the lookups above.
            if (okres == FromTo.Empty) throw new ArgumentException();

            // The calendar in force on the period's last day decides, for the whole period,
            // whether night time is settled (kdr.Nocne.Rozliczaj).
            PracHistoria cur = prac.Historia[okres.To];
            Kalendarz kdr = cur.Etat.Kalendarz;

            // The calculator is loaded with the whole period before any day is read from it.
            kal.LoadOkres(okres);

            DefinicjaStrefy nocne;
            Time nocLimit;
            FromTimes nocOkres;
            bool fullLog;
            InitNocne(cur, out nocne, out nocLimit, out nocOkres, out fullLog, kal);

            Time ret = Time.Zero;
            for (Date d1 = okres.From; d1 <= okres.To; d1++)
            {
                // Each day comes from the loaded calculator and is checked with Test against the
                // period.
                Dzien d = kal[d1];
                kal.Test(d, okres);

                if (Filter(d, filterExpr))
                {
                    Time czasNocne;
                    Time czasNocneNadgodzin = Time.Zero;
                    ZestawieniePracy zestPracy = d.Tag as ZestawieniePracy;
                    // A day whose Tag is a ZestawieniePracy stands for a summary spanning several
                    // days. Its night time is read once and d1 jumps to the summary's last day, so
                    // the loop's increment resumes after it and those days are not counted again.
                    if (zestPracy != null)
                    {
                        czasNocne = d[nocne];
                        d1 = zestPracy.Okres.To;
                    }
                    else
                    {
                        czasNocne = d[nocne];
                    }

                    // Night time is computed from zones only for a day with no stored night value,
                    // and only when the calendar settles night time; a summary day then counts as
                    // zero.
                    if ((czasNocne == Time.Empty) && kdr.Nocne.Rozliczaj)
                    {
                        if (d.Tag is Soneta.Kalend.ZestawieniePracy)
                        {
                            czasNocne = Time.Zero;
                        }
                        else
                        {
                            FromTimes fts = FromTimes.Empty;
                            FromTimes ftsn = FromTimes.Empty;

                            // Night-eligible work is built from calendar zones that count toward
                            // the work record (Wchodzi), apart from the D and LB zones.
                            foreach (Dzien.Strefa stref in d)
                            {
                                // Bierzemy pod uwagę tylko strefy wchodzące do dziennika
                                if (stref.Definicja.Wchodzi
                                    && (stref.Definicja != dziennik)
                                    && (stref.Definicja != strefyLb))
                                {
                                    fts = fts.Add(stref);
                                }
                            } // END Foreach -> Sumowanie stref dzienika
                              // Kwestia strefy INWENTARYZACJA OWALANIA i NOCNE GODZINY
                            DzienPracy dp = prac.DniPracy[d1];
                            // From the day's work entry, ONG zones go to the overtime set ftsn,
                            // while OWP and PNDW zones are added to the regular set fts. ONG and
                            // OWP take their start from the OdGodziny feature, PNDW from its
                            // OdGodziny property.
                            if (dp != null)
                            {
                                foreach (StrefaPracy ds in dp.Strefy)
                                {
                                    if (ds.Definicja == nadgodz)
                                    {
                                        ftsn = ftsn.Add(new FromTime(ds.Features.GetTime("OdGodziny"), ds.Czas));
                                    } // END If -> Ujmowana w czasie NG

                                    if (ds.Definicja == dodgodz)
                                    {
                                        fts = fts.Add(new FromTime(ds.Features.GetTime("OdGodziny"), ds.Czas));
                                    } // END If -> Ujmowana w czasie OWP

                                    if (ds.Definicja == pndwstref)
                                    {
                                        fts = fts.Add(new FromTime(ds.OdGodziny, ds.Czas));
                                    } // END IF -> Ujmowana w czasie PNDW
                                } // END ForEach -> Ustawia czasy stref dodatkowych

                                StrefaPracy lb = dp.Strefy.FirstOrDefault(x => x.Definicja == strefyLb);
                                // The overtime set is extended from its end by the LB zone's
                                // length when three things hold: the day's whole work time equals
                                // the overtime span, an LB zone exists, and the overtime and
                                // regular sets end at different times.
                                if (dp.Czas == ftsn.Time && lb != null && ftsn.To != fts.To)
                                {
                                    ftsn = ftsn.Add(new FromTime(ftsn.To, lb.Czas));
                                }// END If - sprawdza czy to dzień z godzinami dodatkowymi oraz zwiększonym czasem z LB
                            }
                            // Both sets are intersected with the night window, and each result is
                            // capped separately at the daily limit; for example, 3 hours of night
                            // work with a 2-hour limit gives 2 hours.
                            czasNocne = fts.Intersection(nocOkres).Time;
                            czasNocneNadgodzin = ftsn.Intersection(nocOkres).Time;

                            czasNocne = czasNocne <= nocLimit ? czasNocne : nocLimit;
                            czasNocneNadgodzin = czasNocneNadgodzin <= nocLimit ? czasNocneNadgodzin : nocLimit;
                        }
                    }
                    // The running total adds night time and subtracts the night part of overtime,
                    // so 2 hours of night work, 1 of them overtime, adds 1 hour for the day.
                    ret += czasNocne;
                    ret -= czasNocneNadgodzin;

                    // A Time.Empty night value is logged as zero, so only positive net night time
                    // reaches the log.
                    Time czasNocneLog = czasNocne == Time.Empty ? Time.Zero : czasNocne - czasNocneNadgodzin;
                    if (czasNocneLog > Time.Zero)
                    {
                        Log(d.Data, czasNocneLog);
                    }
                } // END if - filter
            } // END For - Pętla po dniach od data do data2 z uwzględnieniem przesuwającego się okna czasowego !!!!
            return ret;
        }

        /// <summary>
        /// Wylicza nadgodziny noce dla pracownika
        /// </summary>
        /// <param name="okres">Okres naliczania</param>
        /// <param name="prac">Pracownik</param>
        /// <returns>Ilość nadgodzin nocnych</returns>
        public static Time NocneNadgodziny(FromTo okres, Pracownik prac)
        {
            // Uses the calendar settings in force on the period's last day and, unlike Nocne, does
            // not check whether night time is settled.
            KalkulatorPracy kal = new KalkulatorPracy(prac);
            Bool.Item[] filterExpr = Array.Empty<Bool.Item>();

            // Only zones with code NP count; a missing definition gives null, and then no zone is
            // counted.
            DefinicjaStrefy nocneNadgodziny =
               KadryModule.GetInstance(prac.Session).Kalend.DefinicjeStref.WgKodu["NP"].FirstOrDefault();

            if (okres == FromTo.Empty) throw new ArgumentException();

            PracHistoria cur = prac.Historia[okres.To];

            kal.LoadOkres(okres);

            Time nocLimit;
            FromTimes nocOkres;
            InitNocneNadgodziny(cur, out nocLimit, out nocOkres);

            Time ret = Time.Zero;
            for (Date d1 = okres.From; d1 <= okres.To; d1++)
            {
                Dzien d = kal[d1];
                kal.Test(d, okres);
                if (Filter(d, filterExpr))
                {
                    FromTimes fts = FromTimes.Empty;
                    // Each NP zone adds an interval that starts at its work entry's OdGodziny and
                    // lasts the zone's time.
                    DzienPracy dp = prac.DniPracy[d1];
                    if (dp != null)
                    {
                        foreach (var ds in dp.Strefy)
                            if (ds.Definicja == nocneNadgodziny)
                                fts = fts.Add(new FromTime(ds.Praca.OdGodziny, ds.Czas));
                    }
                    // The day's NP time inside the night window is capped at the daily limit
                    // before it is added and logged.
                    Time czasNocneNadgodziny = fts.Intersection(nocOkres).Time;
                    czasNocneNadgodziny = czasNocneNadgodziny <= nocLimit ? czasNocneNadgodziny : nocLimit;
                    ret += czasNocneNadgodziny;
                    if (czasNocneNadgodziny > Time.Zero)
                    {
                        Log(d1, czasNocneNadgodziny);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Metoda używana do zapisywania logów z obliczeń nocnych.
        /// </summary>
        public static void Log(Date data, Time czasNocne)
        {
            // Writes through System.Diagnostics trace under the given category, so the output
            // appears only where trace listeners are configured.
            Trace.WriteLine($"Dzień - {data}, Czas Nocne: {czasNocne}", "Naliczenie nocne");
        }
        #endregion
    }
}
