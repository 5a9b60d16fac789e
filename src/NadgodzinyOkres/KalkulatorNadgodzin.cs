/*
 * Computes one employee's overtime for a period, split into a 50% bucket, a 100% bucket and an SW
 * bucket. Nadgodziny is the entry point. It resolves the zone definitions into fields and cuts the
 * period wherever the overtime settings of the employee's calendar change. For each sub-period it
 * either sums overtime already entered in zones (CzytajNadgodziny) or computes it
 * (LiczNadgodziny). Computing means per-day overtime from NadgodzinyDobowe, then comparing the
 * corrected period work time (Podstawa) with the period norm (Norma), balancing the excess against
 * the daily buckets and settling the rest into 50/100. The fields s50, s100, sSW and sPns are
 * valid only while Nadgodziny runs, so the private helpers that read them must be reached through
 * it; an optional session service can override the daily norm, the absence norm and the period
 * base.
 */
using Microsoft.Extensions.DependencyInjection;
using dorbenor.general.place.Enum;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Tools;
using Soneta.Types;
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;

namespace dorbenor.general.place.NadgodzinyOkres
{
    /// <summary>
    /// Derives from ModuleBase under the "Kalendarz" name; Session and Pracownik are both reached
    /// through Praca, so Praca must be set before anything reads them.
    /// </summary>
    public class KalkulatorNadgodzin : ModuleBase, ISessionable
    {
        /// <summary>
        /// Raised by NadgodzinyDobowe when a day's adjusted time (worked time plus ZWP, minus NP,
        /// plus the transfer balance) comes out negative.
        /// </summary>
        private class BilansowanieCzasuDzieńException : BusException
        {
            public BilansowanieCzasuDzieńException(Date data, Soneta.Kadry.Pracownik pracownik) : base(String.Format("Pracownik {0} w dniu {1} ma wprowadzony ujemny czas pracy (po uwzględnieniu przeniesień)", pracownik, data)) { }
        }

        /// <summary>
        /// Raised by Podstawa when the base work time for a whole sub-period is negative before the
        /// daily buckets are taken off.
        /// </summary>
        private class BilansowanieCzasuOkresException : BusException
        {
            public BilansowanieCzasuOkresException(FromTo okres, Soneta.Kadry.Pracownik pracownik) : base(String.Format("Pracownik {0} w okresie {1} ma wprowadzony ujemny czas pracy (po uwzględnieniu przeniesień)", pracownik, okres)) { }
        }

        /// <summary>
        /// Raised by WyliczNormęDobową when the calendar's daily algorithm is none of Faktycznie,
        /// Swiadczone or FaktyczniePresencja.
        /// </summary>
        private class NormaDobowaException : BusException
        {
            public NormaDobowaException() : base("Niedopuszczalna wartość pola 'Norma dobowa'") { }
        }

        /// <summary>
        /// Cutoff for the legacy holiday deduction in NormaTygodniowa2004: weeks starting before it
        /// deduct at most one holiday, and weeks from it onward have no per-week cap.
        /// </summary>
        private static readonly Date zniesienieLimtuŚwiąt = new Date(2006, 12, 01);
        /// <summary>
        /// These zone definitions are assigned at the start of Nadgodziny and set back to null in
        /// its finally block; every per-day lookup such as dzień[s50] depends on them.
        /// </summary>
        private DefinicjaStrefy s100;
        private DefinicjaStrefy s50;
        /// <summary>
        /// Stays null when the session offers no IKalkulatorNadgodzinService; the norm and base
        /// helpers then fall back to the built-in algorithms.
        /// </summary>
        private readonly IKalkulatorNadgodzinService service;
        private DefinicjaStrefy sPns;
        private DefinicjaStrefy sSW;

        /// <summary>
        /// Shares the caller's work calculator, so its loaded periods and its plan are reused;
        /// Praca is assigned first because LoadService reads Session through it.
        /// </summary>
        public KalkulatorNadgodzin(KalkulatorPracy pracaKalkulatorPracy) : base(pracaKalkulatorPracy.Pracownik, pracaKalkulatorPracy.Log, "Kalendarz")
        {
            Praca = pracaKalkulatorPracy;
            service = LoadService();
        }

        /// <summary>
        /// Builds a private KalkulatorPracy that writes to the same log passed to the base class.
        /// </summary>
        public KalkulatorNadgodzin(Soneta.Kadry.Pracownik pracownik, Log log) : base(pracownik, log, "Kalendarz")
        {
            Praca = new KalkulatorPracy(pracownik, base.Log);
            service = LoadService();
        }

        /// <summary>
        /// Walks the parts of the Bilansowanie enum name, split on '_', in order; each 50, 100 or
        /// SW part caps the matching bucket by what is still left in doRozliczenia. For example,
        /// with parts 50 then 100, doRozliczenia 10h, n50 6h and n100 8h: n50 stays 6h and 4h
        /// remain, then n100 is cut to 4h and 0h remain. The order of the parts decides which
        /// bucket is cut first.
        /// </summary>
        private ZestawienieNadgodzin Bilansowanie(Kalendarz kalendarz, ZestawienieNadgodzin dobowe, ref Time doRozliczenia)
        {
            Log.WriteLine("Bilansowanie nadgodzin...");
            using (Log.IncrementIndent())
            {
                Log.WriteLine("Algorytm: {0}", kalendarz.Nadgodziny.Bilansowanie);
                Log.WriteLine("Do rozliczenia: {0}", doRozliczenia);
                foreach (var item in kalendarz.Nadgodziny.Bilansowanie.ToString().Split('_'))
                {
                    switch (item)
                    {
                        case "50":
                            Bilansuj(ref dobowe.n50, ref doRozliczenia);
                            break;
                        case "100":
                            Bilansuj(ref dobowe.n100, ref doRozliczenia);
                            // n100Doba is re-copied from the capped 100 bucket, so the daily-100
                            // figure follows the balanced value.
                            dobowe.n100Doba = dobowe.N100;
                            break;
                        case "SW":
                            Bilansuj(ref dobowe.nSW, ref doRozliczenia);
                            break;
                        // Any part that is not 50, 100 or SW, such as the leading word of the enum
                        // name, is passed over.
                        default:
                            break;
                    }
                }
                Log.WriteLine("Po bilansowaniu: {0}", dobowe);
                return dobowe;
            }
        }

        /// <summary>
        /// If the bucket is below the limit, the bucket is kept and the limit shrinks by it;
        /// otherwise the bucket is cut to the limit and the limit becomes zero. Example: nadgodz 3h
        /// with limit 5h gives 3h and 2h; nadgodz 7h with limit 5h gives 5h and 0h.
        /// </summary>
        private static void Bilansuj(ref Time nadgodz, ref Time limit)
        {
            if (nadgodz < limit)
            {
                limit -= nadgodz;
                return;
            }
            nadgodz = limit;
            limit = Time.Zero;
        }

        /// <summary>
        /// Used when the calendar does not compute overtime: it adds up the 50, 100 and SW zone
        /// times that are already entered for each day. In TylkoOkresowe mode it returns the zero
        /// result without loading any days.
        /// </summary>
        private ZestawienieNadgodzin CzytajNadgodziny(FromTo okres)
        {
            Log.WriteLine("Wyliczanie nadgodzin: wyłączone");
            Log.WriteLine("Tylko nadgodziny wg stref 'Nadgodziny 50', 'Nadgodziny 100' i 'Nadgodziny SW'");
            Log.WriteLine("Tryb rozliczania: " + TrybRozliczania.ToString());
            ZestawienieNadgodzin result = default(ZestawienieNadgodzin);

            if (TrybRozliczania == TrybRozliczaniaNadgodzin.TylkoOkresowe)
            {
                Log.WriteLine("W trybie '" + TrybRozliczania.ToString() + "' nadgodziny nie są odcztywane ze stref");
                return result;
            }

            // The period must be loaded into the work calculator before days are indexed from it.
            Praca.LoadOkres(okres);
            foreach (Date dataOkres in okres)
            {
                var dzien = Praca[dataOkres];
                Praca.Test(dzien, okres);
                var czas = dzien[s50];
                // Time.Empty marks a zone that is absent on the day, which is different from a
                // zone present with zero; only present zones are added.
                if (czas != Time.Empty)
                {
                    result.n50 += czas;
                    Log50(dataOkres, czas, "");
                }
                czas = dzien[s100];
                if (czas != Time.Empty)
                {
                    result.n100 += czas;
                    Log100(dataOkres, czas, "");
                }

                czas = dzien[sSW];
                if (czas != Time.Empty)
                {
                    result.nSW += czas;
                }
            }
            return result;
        }

        /// <summary>
        /// Starts from the daily overtime. In TylkoDobowe mode that is the result. Otherwise it
        /// computes the period norm and the base, lowers the base by the NP zones, and, when a norm
        /// exists, turns the excess of base over norm into extra overtime. Before that extra is
        /// settled, it is balanced against the daily buckets and reduced by time without surcharge,
        /// by daily NP settlements and by work on non-working days.
        /// </summary>
        private ZestawienieNadgodzin LiczNadgodziny(PracHistoria ph, Kalendarz kalendarz, FromTo okres, bool b2003)
        {
            Log.WriteLine("Wyliczanie nadgodzin: włączone");
            Log.WriteLine("Okres: {0}", okres);
            Log.WriteLine("100% tylko w nocy i w święta: {0}", b2003);
            Log.WriteLine("Tryb rozliczania: " + TrybRozliczania.ToString());
            Log.WriteLine("Dobowe miesięcznie: " + kalendarz.Nadgodziny.DoboweMiesiecznie.ToString());
            Log.WriteLine("Świąteczne miesięcznie: " + kalendarz.Nadgodziny.SwiateczneMiesiecznie.ToString());
            Log.WriteLine("Nieujemne bilansowanie okresowe: " + kalendarz.Nadgodziny.NieujemneBilansowanieOkresowe.ToString());

            var dobowe = NadgodzinyDobowe(ph, kalendarz, okres, b2003);

            if (TrybRozliczania == TrybRozliczaniaNadgodzin.TylkoDobowe)
            {
                // Unless SwiateczneMiesiecznie is set, SW hours from the daily pass are dropped
                // from the result.
                if (!kalendarz.Nadgodziny.SwiateczneMiesiecznie)
                {
                    dobowe.nSW = Time.Zero;
                }
                return dobowe;
            }

            // Norma returns Time.Empty for the Brak weekly algorithm, and then the whole periodic
            // settling block below is skipped.
            Time n = Norma(ph, kalendarz, okres);

            Time podstawa = Podstawa(ph, kalendarz, okres, dobowe, out Time bezdopłaty);
            Time doplaty = Time.Zero;
            // Collects the NP zone time of every day as a negative amount, so that adding it at
            // the next step lowers the base.
            foreach (var d in okres)
            {
                var dzien = Praca[d];
                Praca.Test(dzien, okres);
                // The Count guard means days without an NP zone add nothing.
                if (dzien.Count(x => x.Definicja.Kod == "NP") > 0)
                {
                    doplaty -= dzien.Where(x => x.Definicja.Kod == "NP").Aggregate(Time.Zero, (z, zwp) => z + zwp.Czas);
                }
            }

            podstawa += doplaty;
            ZestawienieNadgodzin nadgodzin = dobowe;
            
            // Worked example: base 180h and norm 168h give 12h. If balancing counts a daily n50 of
            // 5h, 7h remain; with bezdopłaty 2h this becomes 5h; with 1h of daily NP settlement
            // and no work on days off, 4h are passed to Rozliczanie.
            if (n != Time.Empty)
            {
                // A base at or below the norm leaves nothing to settle, rather than a negative
                // amount.
                Time doRozliczenia = (podstawa > n) ? podstawa - n : Time.Zero;
                nadgodzin = Bilansowanie(kalendarz, nadgodzin, ref doRozliczenia);
                doRozliczenia = (doRozliczenia > bezdopłaty) ? doRozliczenia - bezdopłaty : Time.Zero;
                // Each subtraction is capped separately at doRozliczenia, so together they can
                // exceed it; the result may then be zero or negative, and Rozliczanie books
                // nothing in that case.
                var toRozliczenia = doRozliczenia - DoRozliczenia(okres, doRozliczenia) - DoWDniaWolena(okres, doRozliczenia);
                nadgodzin = Rozliczanie(kalendarz, nadgodzin, toRozliczenia, b2003);
            }
            // In TylkoOkresowe mode the daily buckets are subtracted, so the result holds only
            // what the periodic settling changed compared with the daily pass.
            if (TrybRozliczania == TrybRozliczaniaNadgodzin.TylkoOkresowe)
            {
                if (!kalendarz.Nadgodziny.SwiateczneMiesiecznie)
                {
                    dobowe.nSW = Time.Zero;
                }
                nadgodzin -= dobowe;

                // With NieujemneBilansowanieOkresowe set, each bucket, including n100Doba, is
                // raised to zero if the subtraction made it negative.
                if (kalendarz.Nadgodziny.NieujemneBilansowanieOkresowe)
                {
                    if (nadgodzin.N50 < Time.Zero)
                    {
                        nadgodzin.n50 = Time.Zero;
                    }

                    if (nadgodzin.N100 < Time.Zero)
                    {
                        nadgodzin.n100 = Time.Zero;
                    }

                    if (nadgodzin.n100Doba < Time.Zero)
                    {
                        nadgodzin.n100Doba = Time.Zero;
                    }

                    if (nadgodzin.NSW < Time.Zero)
                    {
                        nadgodzin.nSW = Time.Zero;
                    }
                }
            }
            return nadgodzin;
        }

        /// <summary>
        /// Writes a separator line to the trace under the given category name.
        /// </summary>
        public static void LogStartEnd(string loger)
        {
            Trace.WriteLine("*******************", loger);
        }

        /// <summary>
        /// Sums the per-day NP settlement time that Tools.GetNPTimeRozliczeniaDobowe reports over
        /// the period, then caps it at doRozliczenia. Example: 3h found with a 2h limit gives 2h.
        /// </summary>
        private Time DoRozliczenia(FromTo okres, Time doRozliczenia)
        {
            Time t = Time.Zero;
            Praca.LoadOkres(okres);
            foreach (var d in okres)
            {
                var dzien = Praca[d];
                t += Tools.GetNPTimeRozliczeniaDobowe(dzien, Praca.Pracownik.Session);
            }

            return t > doRozliczenia ? doRozliczenia : t;
        }

        /// <summary>
        /// Writes to the trace only when the time is positive; znak is printed before the time, and
        /// callers pass "-" when night hours are moved out of the 50 bucket.
        /// </summary>
        public static void Log100(Date data, Time czas, string znak = "")
        {
            if (czas > Time.Zero)
                System.Diagnostics.Trace.WriteLine($"Dzień - {data}, Czas 100: {znak}{czas}", "Naliczenie 100");
        }

        public static void Log50(Date data, Time czas, string znak = "")
        {
            if (czas > Time.Zero)
                System.Diagnostics.Trace.WriteLine($"Dzień - {data}, Czas 50: {znak}{czas}", "Naliczenie 50");
        }

        public static void LogSW(Date data, Time czas, string znak = "")
        {
            if (czas > Time.Zero)
                System.Diagnostics.Trace.WriteLine($"Dzień - {data}, Czas SW: {znak}{czas}", "Naliczenie SW");
        }

        /// <summary>
        /// Pełny runs both the daily and the periodic parts; TylkoDobowe stops after the daily
        /// part; TylkoOkresowe returns periodic minus daily and makes CzytajNadgodziny return zero.
        /// </summary>
        public enum TrybRozliczaniaNadgodzin
        {
            Pełny,
            TylkoDobowe,
            TylkoOkresowe
        }

        public KalkulatorPlanu Plan
        {
            get
            {
                return Praca.Plan;
            }
        }

        public KalkulatorPracy Praca { get; }

        public Soneta.Kadry.Pracownik Pracownik
        {
            get
            {
                return Praca.Pracownik;
            }
        }

        public Session Session
        {
            get
            {
                return Praca.Pracownik.Session;
            }
        }

        /// <summary>
        /// Read by CzytajNadgodziny and LiczNadgodziny, so it has to be set before Nadgodziny is
        /// called; left unset it is Pełny, the first member.
        /// </summary>
        public TrybRozliczaniaNadgodzin TrybRozliczania { get; set; }

        /// <summary>
        /// Looks at days that Praca's plan does not mark as working days, and on each one sums the
        /// zones of the stored DzienPracy that are counted (Wchodzi) and not coded NP. Days with no
        /// stored DzienPracy add nothing, and the total is capped at doRozliczenia.
        /// </summary>
        private Time DoWDniaWolena(FromTo okres, Time doRozliczenia)
        {
            Time t = Time.Zero;
            Praca.LoadOkres(okres);
            foreach (var d in okres)
            {
                if (Praca[d].Definicja.Typ != TypDnia.Pracy)
                {
                    DzienPracy dzien = Pracownik.DniPracy[d];
                    if (dzien != null)
                    {
                        foreach (StrefaPracy sp in dzien.Strefy)
                        {
                            if (sp.Definicja.Kod != "NP" && sp.Definicja.Wchodzi)
                            {
                                t += sp.Czas;
                            }
                        }
                    }
                }
            }

            return t > doRozliczenia ? doRozliczenia : t;
        }

        /// <summary>
        /// Asks the session for the service and logs its assembly-qualified type name when found;
        /// returns null when none is registered.
        /// </summary>
        private IKalkulatorNadgodzinService LoadService()
        {
            IKalkulatorNadgodzinService srv = Session.GetService<IKalkulatorNadgodzinService>();
            if (srv != null)
            {
                Log.WriteLine(String.Format(CoreTools.TranslateIgnore("Załadowano serwis: {0}"), srv.GetType().AssemblyQualifiedName));
            }
            return srv;
        }

        /// <summary>
        /// For each sub-period from OkresyNaliczania, takes the history record at the sub-period's
        /// end, picks computing or reading according to that calendar's Rozliczaj flag, and adds
        /// the outcome to the running total.
        /// </summary>
        public ZestawienieNadgodzin Nadgodziny(FromTo okres)
        {
            try
            {
                Log.WriteLine("-----------------------------------------------------------------------");
                Log.WriteLine("Dopłaty do nadgodzin za okres: {0}", okres);
                using (Log.IncrementIndent())
                {
                    // The calendar at the end of the whole period is used only for the log line
                    // and for the Dobowe100 setting read below; each sub-period uses its own
                    // calendar.
                    Kalendarz kalendarz = Pracownik.Historia[okres.To].Etat.Kalendarz;
                    Log.WriteLine("Kalendarz: {0}", kalendarz.Nazwa);

                    s50 = Module.DefinicjeStref[DefinicjaStrefy.N50];
                    s100 = Module.DefinicjeStref[DefinicjaStrefy.N100];
                    sSW = Module.DefinicjeStref[DefinicjaStrefy.NSW];
                    // The PNS definition is found by its code; FirstOrDefault yields null when no
                    // definition has that code.
                    sPns = Module.DefinicjeStref.WgKodu["PNS"].FirstOrDefault();

                    Periods okresy = OkresyNaliczania(okres);
                    ZestawienieNadgodzin result = ZestawienieNadgodzin.Zero;
                    foreach (FromTo o in okresy)
                    {
                        Log.WriteLine("Nadgodziny za podokres: {0} -------------------------", o);
                        using (Log.IncrementIndent())
                        {
                            PracHistoria ph = Pracownik[o.To];
                            Kalendarz kal = ph.Etat.Kalendarz;
                            Log.WriteLine("Kalendarz: {0}", kal);
                            bool dobowe100 = KalendModule.GetInstance(kalendarz).Config.Nadgodziny.Dobowe100;
                            // b2003 is true when the sub-period ends on or after the threshold
                            // date in this line and Dobowe100 is off; it removes the nadgodz50 cap
                            // on 50% hours both in the daily pass and in N50Do2003 settling.
                            bool b2003 = o.To >= new Date(2003, 01, 01) && !dobowe100;
                            ZestawienieNadgodzin nadgodziny = kal.Nadgodziny.Rozliczaj ?
                                LiczNadgodziny(ph, kal, o, b2003) :
                                CzytajNadgodziny(o);

                            result += nadgodziny;

                            Log.WriteLine("Nadgodziny: {0}", nadgodziny);
                        }
                    }
                    Log.WriteLine("Razem nadgodziny: {0}", result);
                    return result;
                }
            }
            finally
            {
                s50 = null;
                s100 = null;
                sSW = null;
                sPns = null;
            }
        }

        public ZestawienieNadgodzin Nadgodziny(FromTo okres, Time przeniesienie)
        {
            return Nadgodziny(okres);
        }

        /// <summary>
        /// Night overtime for a single day from NocneWylicz, capped at the 50% hours passed in; a
        /// zero or empty night time gives zero. Example: 3h of night time with n50 at 2h gives 2h.
        /// </summary>
        private static Time NocneNadgodziny(Date date, Time n50, Soneta.Kadry.Pracownik prac)
        {
            Time nocne = NocneWylicz.NocneNadgodziny(new FromTo(date, date), prac);
            if (Time.ZeroOrEmpty(nocne))
            {
                return Time.Zero;
            }
            else
            {
                if (nocne > n50)
                {
                    return n50;
                }
                else
                {
                    return nocne;
                }
            }
        }

        /// <summary>
        /// Builds the daily overtime day by day. A day with explicit 50/100/SW zones is taken as
        /// entered and not computed. On other days the adjusted time is checked for a negative
        /// value, then a non-working day books its NP_ zone time, mostly as 100, and a working day
        /// books its excess over the daily norm as 50 up to nadgodz50, with the rest as 100. A PNS
        /// zone then cuts the day's buckets before they are added to the total.
        /// </summary>
        private ZestawienieNadgodzin NadgodzinyDobowe(PracHistoria ph, Kalendarz kalendarz, FromTo okres, bool b2003)
        {
            Log.WriteLine("Wyliczanie nadgodzin dobowych...");
            using (Log.IncrementIndent())
            {
                GeneralPlaceConfig config = new GeneralPlaceConfig(ph.Session);

                // When Nocne100 is on, the night share of a day's 50% hours is moved to 100%.
                bool nocne100 = Module.Config.Nadgodziny.Nocne100;
                // This setting changes how the transfer balance is applied on free days.
                bool priorytetPMD = Module.Config.Nadgodziny.PriorytetDobowychWDniWolne;
                Time nadgodz50 = kalendarz.Nadgodziny.Nadgodz50;

                Log.WriteLine("Algorytm: {0}", kalendarz.Nadgodziny.AlgorytmDobowa);
                Log.WriteLine("Norma dobowa: {0}", ph.Etat.NormaDobowa);
                if (!b2003)
                {
                    Log.WriteLine("Limit nadgodzin 50%: {0}", nadgodz50);
                }
                Log.WriteLine("Nocne zawsze 100%: {0}", nocne100);

                ZestawienieNadgodzin nadgodzin = default(ZestawienieNadgodzin);

                // With the Brak daily algorithm no day is examined, and the daily result stays all
                // zero.
                if (kalendarz.Nadgodziny.AlgorytmDobowa != AlgorytmNorma.Brak)
                {
                    Praca.LoadOkres(okres);
                    foreach (Date date in okres)
                    {
                        var dzień = Praca[date];
                        Praca.Test(dzień, okres);

                        Time czas50 = dzień[s50];
                        if (czas50 != Time.Empty)
                        {
                            nadgodzin.n50 += czas50;
                            Log50(date, czas50, "");
                        }

                        Time czas100 = dzień[s100];
                        if (czas100 != Time.Empty)
                        {
                            nadgodzin.n100 += czas100;
                            Log100(date, czas100, "");
                        }

                        Time czasSW = dzień[sSW];
                        if (czasSW != Time.Empty)
                        {
                            nadgodzin.nSW += czasSW;
                            LogSW(date, czasSW, "");
                        }

                        // Explicit zones take precedence, and a day whose Tag is a
                        // ZestawieniePracy is skipped as well; such days add only their zone
                        // times.
                        if (dzień.Tag is ZestawieniePracy ||
                            czas50 != Time.Empty ||
                            czas100 != Time.Empty ||
                            czasSW != Time.Empty)
                        {
                            continue;
                        }

                        // NDO time for the day is taken separately and joins the calculation only
                        // in the NDO and Saturday branches.
                        Time czasNdo = ToolsNdo.GetNdoTime(dzień, Praca.Pracownik.Session);
                        Time czas = dzień.Czas;
                        if (dzień.Count(x => x.Definicja.Kod == "ZWP") > 0)
                        {
                            czas += dzień.Where(x => x.Definicja.Kod == "ZWP").Aggregate(Time.Zero, (z, zwp) => z + zwp.Czas);
                        }

                        if (dzień.Count(x => x.Definicja.Kod == "NP") > 0)
                        {
                            czas -= dzień.Where(x => x.Definicja.Kod == "NP").Aggregate(Time.Zero, (z, zwp) => z + zwp.Czas);
                        }

                        // czasWMD is transfers in minus transfers out, minus time not counted
                        // toward overtime, minus time without surcharge; it is negative when more
                        // leaves the day than enters it.
                        var czasWMD = dzień.ZPrzeniesienia - dzień.DoPrzeniesienia - dzień.NiewliczaneDoNadgodzin - dzień.BezDopłatyDoNadgodzin;
                        Time norma = Time.Empty;

                        // On a free day with PriorytetDobowychWDniWolne, the norm is worked out
                        // here and the balance applies only beyond it. Example: norm 8h and
                        // czasWMD −10h add −2h; czasWMD −6h changes nothing.
                        if (dzień.Definicja.Typ == TypDnia.Wolny && priorytetPMD)
                        {
                            // norma uwarunkowana wypracowaniem pracy w dniu wolnym
                            norma = WyliczNormęDobową(ph, kalendarz, date, dzień);

                            if (-czasWMD > norma)
                            {
                                czas += norma + czasWMD;
                            }
                        }                        
                        else
                        {
                            // On all other days the transfer balance is applied in full.
                            czas += czasWMD;
                        }
                        

                        if (czas < Time.Zero)
                        {
                            throw new BilansowanieCzasuDzieńException(date, Praca.Pracownik);
                        }

                        ZestawienieNadgodzin dzienneNadgodziny = default(ZestawienieNadgodzin);

                        // On a non-working day the adjusted time is discarded and replaced by the
                        // sum of the NP_ zones of the stored DzienPracy; with no stored day
                        // nothing is booked.
                        if (dzień.Definicja.Typ != TypDnia.Pracy)
                        {
                            czas = Time.Zero;
                            DzienPracy dzieńPracy = ph.Pracownik.DniPracy[date];
                            if (dzieńPracy != null)
                            {
                                foreach (StrefaPracy sp in dzieńPracy.Strefy)
                                {
                                    if (sp.Definicja.Kod == "NP_")
                                    {
                                        czas += sp.Czas;
                                    }
                                }

                                // Under the WgKodeksu Saturday setting, a Saturday or a day with
                                // code DW-5 is measured against an 8h threshold that includes NDO
                                // time.
                                if (config.NadgodzinySobotaRozliczenie == NadgodzinySobotaRozliczenie.WgKodeksu)
                                {
                                    if (date.DayOfWeek == DayOfWeek.Saturday || dzień.Definicja.Kod == "DW-5")
                                    {
                                        var totalTime = czas + czasNdo;
                                        // Below 8h in total, all NP_ time goes to 100. Example: 5h
                                        // of NP_ plus 2h of NDO gives 7h, so n100 gets 5h.
                                        if (totalTime < new Time(8, 0))
                                        {
                                            dzienneNadgodziny.n100 += czas;
                                            Log100(date, czas, "");
                                        }
                                        else
                                        {
                                            // remaining is the part of NP_ plus NDO time above 8h.
                                            var remaining = totalTime - new Time(8, 0);

                                            // For the calendar with this Guid, only NP_ time minus
                                            // remaining goes to 100 and the excess is not booked.
                                            // Example: 6h NP_ plus 4h NDO gives 10h, remaining 2h,
                                            // so n100 gets 4h.
                                            if (Pracownik[date].Etat.Kalendarz.Guid == new Guid("a9691129-b672-47c8-b895-9a8fbcfc6692"))
                                            {
                                                if(remaining > Time.Zero)
                                                {
                                                    dzienneNadgodziny.n100 += czas - remaining;
                                                    Log100(date, (czas - remaining), "");
                                                }
                                                else
                                                {
                                                    dzienneNadgodziny.n100 += czas;
                                                    Log100(date, czas, "");
                                                }
                                            }
                                            else if (remaining > Time.Zero)
                                            {
                                                dzienneNadgodziny.n50 += remaining;
                                                var nocneN50 = NocneNadgodziny(date, dzienneNadgodziny.n50, ph.Pracownik);
                                                dzienneNadgodziny.n50 -= nocneN50;
                                                Log50(date, nocneN50, "-");
                                                dzienneNadgodziny.n100 += nocneN50;

                                                if (czas - remaining > Time.Zero)
                                                {
                                                    dzienneNadgodziny.n100 += czas - remaining;
                                                    Log100(date, (nocneN50 + czas - remaining), "");
                                                }
                                                else
                                                {
                                                    if (nocneN50 > Time.Zero)
                                                    {
                                                        Log100(date, nocneN50, "");
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                dzienneNadgodziny.n100 += czas;
                                                Log100(date, czas, "");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        dzienneNadgodziny.n100 += czas;
                                        Log100(date, czas, "");
                                    }
                                }
                                else
                                {
                                    dzienneNadgodziny.n100 += czas;
                                    Log100(date, czas, "");
                                }
                            }
                        }
                        else
                        {
                            // The norm may already have been worked out in the free-day transfer
                            // branch; otherwise it is computed here.
                            if (norma == Time.Empty)
                            {
                                norma = WyliczNormęDobową(ph, kalendarz, date, dzień);
                            }

                            // With NDO time present, the day is assessed only when the NDO time
                            // reaches the norm; a day with positive NDO time below the norm books
                            // nothing here.
                            if (czasNdo > Time.Zero)
                            {
                                if (czasNdo >= norma)
                                {
                                    if (dzień.Definicja.Typ == TypDnia.Wolny)
                                    {
                                        dzienneNadgodziny.n50 = czas;
                                        Log50(date, czas, "");
                                        if (dzienneNadgodziny.n50 > Time.Zero & nocne100)
                                        {
                                            Time nocneN50 = NocneNadgodziny(date, dzienneNadgodziny.n50, ph.Pracownik);
                                            dzienneNadgodziny.n50 -= nocneN50;
                                            Log50(date, nocneN50, "-");
                                            dzienneNadgodziny.n100 += nocneN50;
                                            Log100(date, nocneN50, "");
                                        }
                                    }
                                    else if (dzień.Definicja.Typ == TypDnia.Święto)
                                    {
                                        dzienneNadgodziny.n100 = czas;
                                        Log100(date, czas, "");
                                        if (dzienneNadgodziny.n50 > Time.Zero & nocne100)
                                        {
                                            Time nocneN50 = NocneNadgodziny(date, dzienneNadgodziny.n50, ph.Pracownik);
                                            dzienneNadgodziny.n50 -= nocneN50;
                                            Log50(date, nocneN50, "-");
                                            dzienneNadgodziny.n100 += nocneN50;
                                            Log100(date, nocneN50, "");
                                        }
                                    }
                                    else if (dzień.Definicja.Typ == TypDnia.Pracy)
                                    {
                                        // NDO time is added to the adjusted time and the excess
                                        // over the norm is split. Example: 3h plus 8h NDO with an
                                        // 8h norm gives a 3h excess; with nadgodz50 2h and b2003
                                        // false this is n50 2h and n100 1h.
                                        czas += czasNdo;
                                        if (czas > norma)
                                        {
                                            czas -= norma;
                                            // The non-short-circuit | means that b2003 alone sends
                                            // the whole excess to 50, with no cap.
                                            if (czas <= nadgodz50 | b2003)
                                            {
                                                dzienneNadgodziny.n50 = czas;
                                                Log50(date, czas, "");
                                            }
                                            else
                                            {
                                                dzienneNadgodziny.n50 = nadgodz50;
                                                Log50(date, nadgodz50, "");
                                                dzienneNadgodziny.n100 = czas - nadgodz50;
                                                Log100(date, (czas - nadgodz50), "");
                                            }
                                        }
                                        // The night share of the 50% hours is moved to 100 when
                                        // Nocne100 is on.
                                        if (dzienneNadgodziny.n50 > Time.Zero & nocne100)
                                        {
                                            Time nocneN50 = NocneNadgodziny(date, dzienneNadgodziny.n50, ph.Pracownik);
                                            dzienneNadgodziny.n50 -= nocneN50;
                                            Log50(date, nocneN50, "-");
                                            dzienneNadgodziny.n100 += nocneN50;
                                            Log100(date, nocneN50, "");
                                        }
                                    }
                                }
                            }
                            else if (czas > Time.Zero)
                            {
                                if (czas > norma && norma > Time.Zero)
                                {
                                    czas -= norma;
                                    if (czas <= nadgodz50 | b2003)
                                    {
                                        dzienneNadgodziny.n50 = czas;
                                        Log50(date, czas, "");
                                    }
                                    else
                                    {
                                        dzienneNadgodziny.n50 = nadgodz50;
                                        Log50(date, nadgodz50, "");
                                        dzienneNadgodziny.n100 = czas - nadgodz50;
                                        Log100(date, (czas - nadgodz50), "");
                                    }
                                    if (dzienneNadgodziny.n50 > Time.Zero & nocne100)
                                    {
                                        Time nocneN50 = NocneNadgodziny(date, dzienneNadgodziny.n50, ph.Pracownik);
                                        dzienneNadgodziny.n50 -= nocneN50;
                                        Log50(date, nocneN50, "-");
                                        dzienneNadgodziny.n100 += nocneN50;
                                        Log100(date, nocneN50, "");
                                    }
                                }
                            }
                        }

                        // PNS time cuts the day's buckets in the order SW, 100, 50, and each
                        // bucket absorbs what it can. Example: PNS 3h, SW 0h, n100 1h and n50 4h
                        // end as n100 0h and n50 2h.
                        Time time = dzień[sPns];
                        if (time != Time.Empty)
                        {
                            PopTime(ref dzienneNadgodziny.nSW, ref time);
                            PopTime(ref dzienneNadgodziny.n100, ref time);
                            PopTime(ref dzienneNadgodziny.n50, ref time);
                        }

                        // n100Doba keeps the day's final 100 figure before the day is added to the
                        // total.
                        dzienneNadgodziny.n100Doba = dzienneNadgodziny.N100;
                        nadgodzin += dzienneNadgodziny;
                    }
                }
                Log.WriteLine("Dobowe: {0}", nadgodzin);
                return nadgodzin;
            }
        }

        /// <summary>
        /// Returns the input unchanged unless its 50% hours are positive and nocne100 is set;
        /// otherwise it moves the night share of the 50% hours into 100 and returns the changed
        /// value.
        /// </summary>
        private static ZestawienieNadgodzin Dodaj100(PracHistoria ph, Date date, ZestawienieNadgodzin nadgodzin2, bool nocne100)
        {
            if (!(nadgodzin2.n50 > Time.Zero & nocne100))
            {
                return nadgodzin2;
            }

            Time t = NocneNadgodziny(date, nadgodzin2.n50, ph.Pracownik);
            nadgodzin2.n50 = nadgodzin2.n50 - t;
            Log50(date, t, "-");
            nadgodzin2.n100 = nadgodzin2.n100 + t;
            Log100(date, t, "");
            return nadgodzin2;
        }

        /// <summary>
        /// Faktycznie takes the plan norm for the period and Swiadczone the norm from
        /// NormaTygodniowa; each is lowered by the absence norm and floored at zero. Brak and any
        /// other algorithm return Time.Empty, which tells LiczNadgodziny to skip periodic settling.
        /// </summary>
        private Time Norma(PracHistoria ph, Kalendarz kalendarz, FromTo okres)
        {
            Log.WriteLine("Wyliczanie normy dla nadgodzin okresowych...");
            using (Log.IncrementIndent())
            {
                Log.WriteLine("Algorytm: {0}", kalendarz.Nadgodziny.AlgorytmTygodniowa);
                Time norm;
                switch (kalendarz.Nadgodziny.AlgorytmTygodniowa)
                {
                    case AlgorytmNorma.Faktycznie:
                        {
                            Time normaPlanu = Plan.Norma(okres).Czas;
                            Log.WriteLine("Norma: {0}", normaPlanu);
                            Time normaOkresNieobecności = WyliczNormęZaOkresNieobecności(ph, kalendarz, okres);
                            Log.WriteLine("Norma w okresie nieobecności: {0}", normaOkresNieobecności);
                            norm = (normaPlanu > normaOkresNieobecności ? normaPlanu - normaOkresNieobecności : Time.Zero);
                        }
                        break;

                    case AlgorytmNorma.Swiadczone:
                        {
                            Time normaTygodniowa = NormaTygodniowa(ph, okres);
                            Log.WriteLine("Norma: {0}", normaTygodniowa);
                            Time normaOkresNieobecności = WyliczNormęZaOkresNieobecności(ph, kalendarz, okres);
                            Log.WriteLine("Norma w okresie nieobecności: {0}", normaOkresNieobecności);
                            norm = (normaTygodniowa > normaOkresNieobecności ? normaTygodniowa - normaOkresNieobecności : Time.Zero);
                        }
                        break;

                    case AlgorytmNorma.Brak:
                    default:
                        norm = Time.Empty;
                        break;
                }
                Log.WriteLine("Norma średniotygodniowa: {0}", norm);
                return norm;
            }
        }

        /// <summary>
        /// Periods ending in the year threshold in this line or later go to NormaTygodniowa2004.
        /// Otherwise it steps through 7-day windows: a partial window counts daily norm × plan
        /// working days, and a full week counts the weekly norm less daily norm × (holidays − 1),
        /// floored at zero. Example: 40h weekly, 8h daily and 3 holidays give 24h.
        /// </summary>
        private Time NormaTygodniowa(PracHistoria ph, FromTo okres)
        {
            if (okres.To.Year >= 2004)
            {
                return NormaTygodniowa2004(ph, okres);
            }
            Time normaDzienna = ph.Etat.NormaDobowaTygodniowa;
            Time normaTygodniowa = ph.Etat.NormaTygodniowa;
            Log.WriteLine("Norma dobowa: {0}", normaDzienna);
            Log.WriteLine("Norma tygodniowa: {0}", normaTygodniowa);

            bool przesunięcieTygodnia = Module.Config.Nadgodziny.PrzesunięcieTygodnia;
            Log.WriteLine("Przesunięcie tygodnia: {0}", przesunięcieTygodnia);
            // With PrzesunięcieTygodnia set, windows are aligned to the first weekday, so the
            // first window may start before the period; the intersection trims it.
            Date from = przesunięcieTygodnia ? okres.From.FirstWeekDay : okres.From;
            Time norma = Time.Zero;
            while (from <= okres.To)
            {
                FromTo tydzień = new FromTo(from, from + 6);
                FromTo przedziałBrzegowy = tydzień.Intersection(okres);
                Time brzegowy;
                if (przedziałBrzegowy.Days != 7)
                {
                    double dni = 0;
                    foreach (Date d in przedziałBrzegowy)
                    {
                        if (Plan[d].Definicja.Typ == TypDnia.Pracy)
                        {
                            dni++;
                        }
                    }
                    brzegowy = normaDzienna * dni;
                    Log.WriteLine("{0}, brzegowy, dni pracy: {1}, norma: {2}", przedziałBrzegowy, dni, brzegowy);
                }
                else
                {
                    double święta = 0.0;
                    foreach (Date date in przedziałBrzegowy)
                    {
                        if (Plan[date].Definicja.Typ == TypDnia.Święto)
                        {
                            święta += 1.0;
                        }
                    }
                    if (święta <= 1.0)
                    {
                        brzegowy = normaTygodniowa;
                        Log.WriteLine("{0}, pełny, norma: {1}", przedziałBrzegowy, brzegowy);
                    }
                    else
                    {
                        brzegowy = normaDzienna * (święta - 1.0);
                        brzegowy = (brzegowy >= normaTygodniowa ? Time.Zero : normaTygodniowa - brzegowy);
                        Log.WriteLine("{0}, niepełny, święta: {1}, norma: {2}", przedziałBrzegowy, święta, brzegowy);
                    }
                }
                norma += brzegowy;
                from += 7;
            }
            Log.WriteLine("Norma średniotygodniowa: {0}", norma);
            return norma;
        }

        /// <summary>
        /// Holidays are read from the Standard calendar of the Kalendarze collection, not from the
        /// employee's plan. Full 7-day windows from the period start each add the weekly norm, and
        /// partial windows add the daily norm per Monday–Friday day; holidays are then deducted.
        /// </summary>
        private Time NormaTygodniowa2004(PracHistoria ph, FromTo okres)
        {
            KalkulatorKalendarza plan = new KalkulatorKalendarza(KalendModule.GetInstance(Pracownik).Kalendarze.Standard);
            plan.LoadOkres(okres);
            Time normaDzienna = ph.Etat.NormaDobowaTygodniowa;
            Time normaTygodniowa = ph.Etat.NormaTygodniowa;
            Log.WriteLine("Norma dobowa: {0}", normaDzienna);
            Log.WriteLine("Norma tygodniowa: {0}", normaTygodniowa);

            Time normaTyg = Time.Zero;
            Log.WriteLine("Wyliczenie normy bez świąt");
            using (Log.IncrementIndent())
            {
                int pełneTygodnie = 0;
                int dniBrzegowe = 0;
                // dniBrzegowe accumulates across all partial windows, so the log line shows a
                // running count.
                for (Date date = okres.From; date <= okres.To; date += 7)
                {
                    FromTo tydzien = new FromTo(date, date + 6);
                    FromTo przedział = tydzien.Intersection(okres);
                    if (przedział.Days == 7)
                    {
                        pełneTygodnie += 1;
                        normaTyg += normaTygodniowa;
                        Log.WriteLine("{0}, pełny", przedział);
                        continue;
                    }
                    foreach (Date date2 in przedział)
                    {
                        DayOfWeek dayOfWeek = date2.DayOfWeek;
                        if (dayOfWeek != DayOfWeek.Sunday && dayOfWeek != DayOfWeek.Saturday)
                        {
                            dniBrzegowe += 1;
                            normaTyg += normaDzienna;
                        }
                    }
                    Log.WriteLine("{0}, brzegowy dni: {1}", przedział, dniBrzegowe);
                }
                Log.WriteLine("Norma: {0} * {1} + {2} * {3} = {4}", pełneTygodnie, normaTygodniowa, dniBrzegowe, normaDzienna, normaTyg);
            }
            // For periods ending in this year or later, each non-Sunday holiday costs one daily
            // norm. Example: 160h over four full weeks with two weekday holidays and an 8h daily
            // norm gives 144h.
            if (okres.To.Year >= 2011)
            {
                double świąteczne;
                Time odchyłka;
                Log.WriteLine("Wyliczenie odchyłki z tytułu dodatkowych świąt (wersja 2011)");
                using (Log.IncrementIndent())
                {
                    świąteczne = 0.0;
                    foreach (Date d in okres)
                    {
                        if (d.DayOfWeek == DayOfWeek.Sunday)
                            continue;

                        // A Saturday holiday is skipped unless it falls in the year written here
                        // or on or after the date in this condition.
                        if (d.DayOfWeek == DayOfWeek.Saturday && d.Year != 2010
                            && d < new Date(2012, 11, 01))
                            continue;

                        if (plan[d].Definicja.Typ == TypDnia.Święto)
                        {
                            świąteczne++;
                        }
                    }
                    odchyłka = normaDzienna * świąteczne;
                    normaTyg -= odchyłka;
                    Log.WriteLine("Norma: {0} - {1} * {2} = {3}", odchyłka + normaTyg, świąteczne, normaDzienna, normaTyg);
                    return normaTyg;
                }
            }
            Log.WriteLine("Wyliczenie odchyłki z tytułu dodatkowych świąt");
            using (Log.IncrementIndent())
            {
                double sumaŚwiąt = 0.0;
                Time odchyłka = Time.Zero;
                // Legacy branch: calendar weeks are taken from the week start, non-Sunday holidays
                // are counted per week, and a week starting before zniesienieLimtuŚwiąt counts at
                // most one.
                for (Date date = okres.From.FirstWeekDay; date <= okres.To; date += 7)
                {
                    FromTo tydzień = new FromTo(date, date + 6);
                    FromTo przedziałBrzegowy = tydzień.Intersection(okres);
                    int święta = 0;
                    foreach (Date date2 in przedziałBrzegowy)
                    {
                        if (date2.DayOfWeek != DayOfWeek.Sunday && plan[date2].Definicja.Typ == TypDnia.Święto)
                        {
                            święta += 1;
                        }
                    }
                    int limit = (przedziałBrzegowy.From < zniesienieLimtuŚwiąt) ? 1 : 999;
                    double doOdchyłki = Math.Min(limit, święta);
                    Log.WriteLine("{0}, święta: {1}, do limitu: {2} (limit: {3})", przedziałBrzegowy, święta, doOdchyłki, (limit == 999) ? "brak" : limit.ToString());
                    if (doOdchyłki > 0.0)
                    {
                        odchyłka += normaDzienna * doOdchyłki;
                        sumaŚwiąt += doOdchyłki;
                    }
                }
                normaTyg -= odchyłka;
                Log.WriteLine("Norma: {0} - {1} * {2} = {3}", odchyłka + normaTyg, sumaŚwiąt, normaDzienna, normaTyg);
                return normaTyg;
            }
        }


        /// <summary>
        /// Finds the settling period that contains the end of okres, using the employment period
        /// and the overtime settings of the calendar valid on that day.
        /// </summary>
        public static FromTo OkresRozliczaniaOkresowych(Soneta.Kadry.Pracownik pracownik, FromTo okres)
        {
            KalendarzBase kalendarzBase = pracownik[okres.To].Etat.Kalendarz;
            return OkresRozliczeniowyOkresowych(pracownik[okres.To].Etat.OkresZatrudnienia, okres, kalendarzBase.Nadgodziny.OdDnia, kalendarzBase.Nadgodziny.Rocznie, kalendarzBase.Nadgodziny.Okres);
        }

        /// <summary>
        /// The anchor month is początek, or January 1900 when it is empty; with yearly cutting, an
        /// earlier anchor moves to January of the target year. k is the number of the miesiące-long
        /// block that holds dobowe.To, so miesiące must be positive. Example: anchor January, 3
        /// months, end in May: 4/3+1 = 2, so the window runs from April through June, trimmed to
        /// employment.
        /// </summary>
        internal static FromTo OkresRozliczeniowyOkresowych(FromTo okresZatrudnienia, FromTo dobowe, Date początek, bool cięcieRoczne, int miesiące)
        {
            YearMonth ymPrac = (początek == Date.Empty) ? new YearMonth(1900, 1) : new YearMonth(początek);
            if (cięcieRoczne)
            {
                if (ymPrac.Year < dobowe.To.Year)
                {
                    ymPrac = new YearMonth(dobowe.To.Year, 1);
                }
            }
            int k = (new YearMonth(dobowe.To) - ymPrac) / miesiące + 1;
            YearMonth ymTo = ymPrac + k * miesiące - 1;
            YearMonth ymFrom = ymTo - miesiące + 1;
            FromTo frt = (new FromTo(ymFrom.FirstDay, ymTo.LastDay)) * okresZatrudnienia;
            if (cięcieRoczne)
            {
                // With yearly cutting, the window is also kept inside the calendar year of
                // dobowe.To.
                frt *= FromTo.Year(dobowe.To);
            }
            return frt;
        }

        /// <summary>
        /// Splits the period at the start of each history record whose calendar differs from the
        /// previous one and whose overtime settings are judged different by the non-public ToSamo
        /// method, called through reflection.
        /// </summary>
        private Periods OkresyNaliczania(FromTo okres)
        {
            Periods periods = Periods.New(okres);
            PracHistoria ph = null;
            foreach (PracHistoria ph2 in Pracownik.Historia.GetIntersectedRows(okres))
            {
                if (ph != null)
                {
                    Kalendarz kadrKalendarz = ph.Etat.Kalendarz;
                    Kalendarz kadrKalendarz2 = ph2.Etat.Kalendarz;
                    if (!(kadrKalendarz == kadrKalendarz2 || (bool)InvokeMethod(kadrKalendarz.Nadgodziny, "ToSamo", kadrKalendarz2.Nadgodziny)))
                    {
                        periods = periods.Add(ph2.Aktualnosc.From);
                    }
                }
                ph = ph2;
            }
            return periods;
        }

        /// <summary>
        /// Looks only for a non-public instance method on the static type T; returns null when none
        /// is found, otherwise returns whatever the invoked method returns.
        /// </summary>
        public static object InvokeMethod<T>(T obj, string methodName, params object[] args)
        {
            System.Reflection.MethodInfo method = typeof(T).GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (method == null)
            {
                return null;
            }
            return method.Invoke(obj, args);
        }

        /// <summary>
        /// Takes the base for the period, rejects a negative value, then subtracts each daily
        /// bucket whose _50, _100 or _SW part is absent from the Bilansowanie enum name, because
        /// those buckets are not balanced later. Example: balancing 50 only with a daily n100 of 3h
        /// lowers the base by 3h.
        /// </summary>
        private Time Podstawa(PracHistoria ph, Kalendarz kalendarz, FromTo okres, ZestawienieNadgodzin dobowe, out Time bezdopłaty)
        {
            Log.WriteLine("Wyliczanie podstawy (korygowanego czasu pracy)...");
            using (Log.IncrementIndent())
            {
                Time pracaBezNDO = WyliczPodstawęZaOkres(ph, kalendarz, okres, out bezdopłaty);
                if (pracaBezNDO < Time.Zero)
                {
                    throw new BilansowanieCzasuOkresException(okres, Praca.Pracownik);
                }
                Time doBilansowania = Time.Zero;
                string bilansowanie = kalendarz.Nadgodziny.Bilansowanie.ToString();
                if (-1 == bilansowanie.IndexOf("_50", StringComparison.Ordinal))
                {
                    doBilansowania += dobowe.n50;
                }
                if (-1 == bilansowanie.IndexOf("_100", StringComparison.Ordinal))
                {
                    doBilansowania += dobowe.n100;
                }
                if (-1 == bilansowanie.IndexOf("_SW", StringComparison.Ordinal))
                {
                    doBilansowania += dobowe.nSW;
                }
                Log.WriteLine("Nadgodziny niepomniejszane: {0}", doBilansowania);
                pracaBezNDO -= doBilansowania;
                Log.WriteLine("Korygowany czas pracy: {0}", pracaBezNDO);
                Log.WriteLine("W tym czas pracy bez dopłaty do nadgodzin: {0}", bezdopłaty);
                return pracaBezNDO;
            }
        }

        /// <summary>
        /// Subtracts t2 from t1, floored at zero, and leaves in t2 what t1 could not absorb.
        /// Example: t1 2h and t2 5h become 0h and 3h.
        /// </summary>
        private void PopTime(ref Time t1, ref Time t2)
        {
            if (t1 < t2)
            {
                t2 = t2 - t1;
                t1 = Time.Zero;
                return;
            }
            t1 = t1 - t2;
            t2 = Time.Zero;
        }

        /// <summary>
        /// Adds a positive amount according to the calendar's Rozliczanie setting: N50 puts all of
        /// it into 50 and N100 all of it into 100. N50Do2003 puts all into 50 when b2003 is set,
        /// and otherwise fills 50 up to nadgodz50 with the rest in 100. Example: 5h with a 2h limit
        /// gives +2h 50 and +3h 100.
        /// </summary>
        private ZestawienieNadgodzin Rozliczanie(Kalendarz kalendarz, ZestawienieNadgodzin dobowe, Time doRozliczenia, bool b2003)
        {
            Log.WriteLine("Rozliczanie nadgodzin...");
            using (Log.IncrementIndent())
            {
                Log.WriteLine("Algorytm: {0}", kalendarz.Nadgodziny.Rozliczanie);
                Log.WriteLine("Do rozliczenia: {0}", doRozliczenia);
                if (doRozliczenia > Time.Zero)
                {
                    switch (kalendarz.Nadgodziny.Rozliczanie)
                    {
                        case RozliczanieNadgodzin.N50:
                            dobowe.n50 += doRozliczenia;
                            break;
                        case RozliczanieNadgodzin.N50Do2003:
                            if (b2003)
                            {
                                dobowe.n50 += doRozliczenia;
                                break;
                            }
                            Time nadgodz50 = kalendarz.Nadgodziny.Nadgodz50;
                            Log.WriteLine("Limit nadgodzin 50%: {0}", nadgodz50);
                            if (doRozliczenia <= nadgodz50)
                            {
                                dobowe.n50 += doRozliczenia;
                                break;
                            }
                            dobowe.n50 += nadgodz50;
                            dobowe.n100 += doRozliczenia - nadgodz50;
                            break;
                        case RozliczanieNadgodzin.N100:
                            dobowe.n100 += doRozliczenia;
                            break;
                    }
                }
                Log.WriteLine("Po rozliczeniu: {0}", dobowe);
                return dobowe;
            }
        }

        /// <summary>
        /// A non-empty value from the service wins. Faktycznie uses the planned time, takes the
        /// employment's daily norm on a holiday with zero plan, and subtracts the day's absences.
        /// Swiadczone uses the employment's daily norm. FaktyczniePresencja uses the planned time,
        /// raised to at least the daily norm.
        /// </summary>
        private Time WyliczNormęDobową(PracHistoria ph, Kalendarz kalendarz, Date data, Dzien dzien)
        {
            if (this.service != null)
            {
                Time time = this.service.WyliczNormęDobową(ph, kalendarz, this.Plan, data);
                if (time != Time.Empty)
                {
                    return time;
                }
            }
            switch (kalendarz.Nadgodziny.AlgorytmDobowa)
            {
                case AlgorytmNorma.Faktycznie:
                    {
                        Time time = this.Plan[data].Czas;
                        if (time == Time.Zero)
                        {
                            if (this.Plan[data]?.Definicja?.Typ == TypDnia.Święto)
                            {
                                time = ph.Etat.NormaDobowa;
                            }
                        }
                        if (dzien == null)
                        {
                            return time;
                        }
                        if (dzien.Nieobecności == null)
                        {
                            return time;
                        }
                        foreach (Nieobecnosc nieobecnosc in dzien.Nieobecności.ToArray())
                        {
                            if (nieobecnosc != null)
                            {
                                time -= nieobecnosc.Czas;
                            }
                        }
                        return time;
                    }
                case AlgorytmNorma.Swiadczone:
                    return ph.Etat.NormaDobowa;
                case AlgorytmNorma.FaktyczniePresencja:
                    {
                        Time time = this.Plan[data].Czas;
                        if (time < ph.Etat.NormaDobowa)
                        {
                            time = ph.Etat.NormaDobowa;
                        }
                        return time;
                    }
                default:
                    throw new KalkulatorNadgodzin.NormaDobowaException();
            }
        }

        /// <summary>
        /// The service value is used unless the service is missing or returns Time.Empty; in both
        /// of those cases the absence norm comes from Praca.NormaNie.
        /// </summary>
        private Time WyliczNormęZaOkresNieobecności(PracHistoria ph, Kalendarz kalendarz, FromTo okres)
        {
            if (service == null)
            {
                return Praca.NormaNie(okres).Czas;
            }
            Time t = service.WyliczNormęZaOkresNieobecności(ph, kalendarz, Praca, okres);
            if (t != Time.Empty)
            {
                return t;
            }
            return Praca.NormaNie(okres).Czas;
        }

        /// <summary>
        /// A service implementing IKalkulatorNadgodzinService2 can supply the base, and bezdopłaty
        /// then stays zero. Otherwise the base is actual work plus transfers in, minus transfers
        /// out, minus time not counted, plus ZWP time, and bezdopłaty comes from the period's
        /// deviations.
        /// </summary>
        private Time WyliczPodstawęZaOkres(PracHistoria ph, Kalendarz kalendarz, FromTo okres, out Time bezdopłaty)
        {
            Time time = Time.Empty;
            bezdopłaty = Time.Zero;
            IKalkulatorNadgodzinService2 kalkulatorNadgodzinService = service as IKalkulatorNadgodzinService2;
            if (kalkulatorNadgodzinService != null)
            {
                time = kalkulatorNadgodzinService.WyliczPodstawęZaOkres(ph, kalendarz, Praca, okres);
            }
            Time czasZWP = Time.Zero;
            // ZWP zone time is summed for every day, but it is used only in the fallback
            // calculation below.
            foreach (Dzien dzien in Praca[okres])
            {
                if (dzien.Count((IStrefaExt x) => x.Definicja.Kod == "ZWP") > 0)
                {
                    czasZWP += (from x in dzien
                              where x.Definicja.Kod == "ZWP"
                              select x).Aggregate(Time.Zero, (Time z, IStrefaExt zwp) => z + zwp.Czas);
                }
            }
            if (time == Time.Empty)
            {
                time = Praca.Praca(okres).Czas;
                Odchylka odchylka = Praca.Odchylki(okres);
                Log.WriteLine("Rzeczywisty czas pracy:       {0}", time);
                Log.WriteLine("W tym:");
                Log.WriteLine(" * niewliczany do nadgodzin:  {0}", odchylka.NiewliczaneDoNadgodzin);
                Log.WriteLine(" * bez dopłaty do nadgodzin:  {0}", odchylka.BezDopłatyDoNadgodzin);
                Log.WriteLine("Przeniesienia z poprzedniego: {0}", odchylka.ZPrzeniesienia);
                Log.WriteLine("Przeniesienia na następny:    {0}", odchylka.DoPrzeniesienia);
                Log.WriteLine("Strefy ZWP, NDO:    {0}", czasZWP);
                time += odchylka.ZPrzeniesienia - odchylka.DoPrzeniesienia - odchylka.NiewliczaneDoNadgodzin + czasZWP;
                bezdopłaty = odchylka.BezDopłatyDoNadgodzin;
            }
            Log.WriteLine("Całkowity czas pracy: {0}", time);
            return time;
        }
    }
}
