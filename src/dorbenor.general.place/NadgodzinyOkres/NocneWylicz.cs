/*
 * Sums an employee's night-work hours over a period, day by day, using the night window from the
 * calendar of the post on the period's last day. Nocne counts night time in the day's counted
 * zones and selected work zones and subtracts the night part of overtime zones. NocneNadgodziny
 * counts only the night part of NP overtime zones. Both cap each day at the calendar's limit, add
 * to a running total and trace days with positive time.
 */
using Soneta.Kadry;
using Soneta.Kalend;
using static Soneta.Tools.Bool;
using Soneta.Types;
using System;
using System.Linq;
using System.Diagnostics;

namespace dorbenor.general.place.NadgodzinyOkres
{
    public class NocneWylicz
    {
        /// <summary>
        /// Places the night window on a time axis running past midnight, adding shifted copies so
        /// work on either side of midnight meets it. Example: Od 22:00 and Do 30:00 cross midnight,
        /// so 0:00–6:00 and 46:00–48:00 are added. A window ending before midnight gets a copy 24
        /// hours later; one starting at or after midnight gets a copy 24 hours earlier. Equal Od
        /// and Do mean no window.
        /// </summary>
        private static FromTimes NocOkres(PracHistoria ph)
        {
            var od = ph.Etat.Kalendarz.Nocne.Od;
            var _do = ph.Etat.Kalendarz.Nocne.Do;

            if (od == _do)
                return FromTimes.Empty;

            var p = new FromTime(od, _do - od);

            var result = FromTimes.New(p);
            if (p.From >= Time.Midnight)
                return result.Add(new FromTime(p.From - Time.Midnight, p.Time));

            if (p.To < Time.Midnight)
                return result.Add(new FromTime(p.From + Time.Midnight, p.Time));

            return result.Add(new FromTime(Time.Zero, p.To - Time.Midnight))
                    .Add(new FromTime(Time.Midnight + p.From, Time.Midnight - p.From));
        }

        /// <summary>
        /// Builds the same window as NocOkres for overtime night time.
        /// </summary>
        private static FromTimes NocOkresNadgodziny(PracHistoria ph)
        {
            var od = ph.Etat.Kalendarz.Nocne.Od;
            var _do = ph.Etat.Kalendarz.Nocne.Do;

            if (od == _do)
                return FromTimes.Empty;

            var p = new FromTime(od, _do - od);

            var result = FromTimes.New(p);
            if (p.From >= Time.Midnight)
                return result.Add(new FromTime(p.From - Time.Midnight, p.Time));

            if (p.To < Time.Midnight)
                return result.Add(new FromTime(p.From + Time.Midnight, p.Time));

            return result.Add(new FromTime(Time.Zero, p.To - Time.Midnight))
                    .Add(new FromTime(Time.Midnight + p.From, Time.Midnight - p.From));
        }

        /// <summary>
        /// A calendar without a night window gets a zero limit, so every rebuilt day is capped to
        /// zero.
        /// </summary>
        private static void InitNocne(PracHistoria ph, out DefinicjaStrefy nocne, out Time nocLimit,
            out FromTimes nocOkres, out bool fullLog, KalkulatorPracy kal)
        {
            var module = KalendModule.GetInstance(ph.Pracownik);
            nocne = module.DefinicjeStref[DefinicjaStrefy.Nocne];
            nocLimit = ph.Etat.Kalendarz.Nocne.Limit;
            fullLog = module.Config.Nocne.Log;
            nocOkres = NocOkres(ph);
            if (nocOkres == FromTimes.Empty)
                nocLimit = Time.Zero;
        }

        private static void InitNocneNadgodziny(PracHistoria ph, out Time nocLimit,
            out FromTimes nocOkres)
        {
            nocLimit = ph.Etat.Kalendarz.Nocne.Limit;
            nocOkres = NocOkresNadgodziny(ph);
            if (nocOkres == FromTimes.Empty)
                nocLimit = Time.Zero;
        }

        /// <summary>
        /// A null condition lets every day through; otherwise Evaluate decides.
        /// </summary>
        private static bool Filter(Dzien d, Item[] condition)
        {
            return condition == null || Evaluate(d, condition);
        }

        /// <summary>
        /// Throws ArgumentException for an empty period. A day's night zone already held by the
        /// calculator is used as it is. Only when that zone is empty and Nocne.Rozliczaj is set is
        /// the night time rebuilt from zones.
        /// </summary>
        public static Time Nocne(FromTo okres, Pracownik prac)
        {
            var kal = new KalkulatorPracy(prac);
            var condition = new Item[0];

            var kadry = KadryModule.GetInstance(prac.Session);


            var defD = kadry.Kalend.DefinicjeStref.WgKodu["D"].FirstOrDefault();
            var defOWP = kadry.Kalend.DefinicjeStref.WgKodu["OWP"].FirstOrDefault();
            var defONG = kadry.Kalend.DefinicjeStref.WgKodu["ONG"].FirstOrDefault();
            var defPNDW = kadry.Kalend.DefinicjeStref.WgKodu["PNDW"].FirstOrDefault();
            var strefyLb = kadry.Kalend.DefinicjeStref.WgKodu["LB"].FirstOrDefault();

            if (okres == FromTo.Empty)
                throw new ArgumentException();
            var ph = prac.Historia[okres.To];
            var kalendarz = ph.Etat.Kalendarz;
            kal.LoadOkres(okres);

            DefinicjaStrefy nocne;
            Time nocLimit;
            FromTimes nocOkres;
            bool fullLog;

            InitNocne(ph, out nocne, out nocLimit, out nocOkres, out fullLog, kal);

            var result = Time.Zero;

            for (var d = okres.From; d <= okres.To; d++)
            {
                var dzien = kal[d];
                kal.Test(dzien, okres);

                if (!Filter(dzien, condition)) continue;
                {
                    Time noc;
                    Time czasNocneNadgodzin = Time.Zero;
                    // A day tagged with a work summary covers a span; d jumps to the span's last
                    // day so the loop increment moves past it without counting those days again.
                    if (dzien.Tag is ZestawieniePracy z)
                    {
                        noc = dzien[nocne];
                        d = z.Okres.To;
                        
                    }
                    else
                    {
                        noc = dzien[nocne];
                    }

                    if (noc == Time.Empty && kalendarz.Nocne.Rozliczaj)
                    {
                        // Summary days with no night zone count as zero and are not rebuilt.
                        if (dzien.Tag is ZestawieniePracy)
                        {
                            noc = Time.Zero;
                        }
                        else
                        {
                            var strefy = FromTimes.Empty;
                            var strefyPowPrac = FromTimes.Empty;
                            // Counted calendar zones other than D and LB make up the work set.
                            foreach (Dzien.Strefa strefa in dzien)
                            {
                                if (strefa.Definicja.Wchodzi && strefa.Definicja != defD &&
                                    strefa.Definicja != strefyLb)
                                {
                                    strefy = strefy.Add(strefa);
                                }
                            }


                            var dzienpracy = prac.DniPracy[d];
                            if (dzienpracy != null)
                            {
                                // From the recorded work day, ONG zones go to the overtime set
                                // starting at their OdGodziny feature; OWP zones, with the same
                                // feature, and PNDW zones, with their own start, join the work
                                // set.
                                foreach (StrefaPracy sp in dzienpracy.Strefy)
                                {
                                    if (sp.Definicja == defONG)
                                    {
                                        strefyPowPrac = strefyPowPrac.Add(new FromTime(sp.Features.GetTime("OdGodziny"),
                                            sp.Czas));
                                    }

                                    if (sp.Definicja == defOWP)
                                    {
                                        strefy = strefy.Add(new FromTime(sp.Features.GetTime("OdGodziny"),
                                            sp.Czas));
                                    }

                                    if (sp.Definicja == defPNDW)
                                    {
                                        strefy = strefy.Add(new FromTime(sp.OdGodziny, sp.Czas));
                                    }
                                }
                            

                                var lb = dzienpracy.Strefy.FirstOrDefault(x => x.Definicja == strefyLb);

                                // When the whole recorded day is ONG time, an LB zone exists and
                                // the overtime set ends elsewhere than the work set, the overtime
                                // set is extended from its end by the LB length.
                                if (dzienpracy.Czas == strefyPowPrac.Time && lb != null &&
                                    strefyPowPrac.To != strefy.To)
                                {
                                    strefyPowPrac = strefyPowPrac.Add(new FromTime(strefyPowPrac.To, lb.Czas));
                                }
                            }

                            // Only time inside the night window counts, and each set is capped at
                            // the limit. Example with window 22:00–30:00: work 20:00–24:00 gives
                            // 2h and overtime 23:00–24:00 gives 1h, so the day adds 1h.
                            noc = strefy.Intersection(nocOkres).Time;

                            czasNocneNadgodzin = strefyPowPrac.Intersection(nocOkres).Time;


                            noc = noc <= nocLimit ? noc : nocLimit;
                            czasNocneNadgodzin = czasNocneNadgodzin <= nocLimit ? czasNocneNadgodzin : nocLimit;
                        }
                    }

                    // The result keeps night time outside overtime; czasNocneNadgodzin stays zero
                    // when noc came from the calculator.
                    result += noc;
                    result -=
                        czasNocneNadgodzin;

                    var wynik = noc == Time.Empty ? Time.Zero : noc - czasNocneNadgodzin;

                    if (wynik > Time.Zero)
                    {
                        
                        Log(dzien.Data, wynik);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Throws ArgumentException for an empty period. NP zones are placed from the start hour of
        /// their parent work record, then intersected with the night window, capped, summed and
        /// traced when positive.
        /// </summary>
        public static Time NocneNadgodziny(FromTo okres, Pracownik prac)
        {
            var kal = new KalkulatorPracy(prac);
            Item[] condition = System.Array.Empty<Item>();

            var kadry = KadryModule.GetInstance(prac.Session);


            var defNp = kadry.Kalend.DefinicjeStref.WgKodu["NP"].FirstOrDefault();

            if (okres == FromTo.Empty)
                throw new ArgumentException();
            var ph = prac.Historia[okres.To];
            kal.LoadOkres(okres);

            Time nocLimit;
            FromTimes nocOkres;

            InitNocneNadgodziny(ph, out nocLimit, out nocOkres);

            var result = Time.Zero;

            for (var d = okres.From; d <= okres.To; d++)
            {
                var dzien = kal[d];
                kal.Test(dzien, okres);
                if (!Filter(dzien, condition)) continue;
                {
                    var strefy = FromTimes.Empty;
                    var dzPracy = prac.DniPracy[d];
                    if (dzPracy != null)
                    {
                        foreach (var o in dzPracy.Strefy)
                        {
                            if (o.Definicja == defNp)
                            {
                                strefy = strefy.Add(new FromTime(o.Praca.OdGodziny, o.Czas));
                            }
                        }
                    }
                    

                    var noc = strefy.Intersection(nocOkres).Time;

                    noc = noc <= nocLimit ? noc : nocLimit;
                    result += noc;
                    if (noc > Time.Zero)
                    {
                        Log(d, noc);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes to System.Diagnostics trace under the Naliczenie nocne category.
        /// </summary>
        public static void Log(Date data, Time czasNocne)
        {
            Trace.WriteLine($"Dzień - {data}, Czas Nocne: {czasNocne}", "Naliczenie nocne");
        }
   }
}
