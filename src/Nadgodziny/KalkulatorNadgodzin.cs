/*
 * Computes an employee's overtime for a period in three buckets (50%, 100% and holiday SW hours),
 * using the Soneta staff and calendar modules. The public Nadgodziny call first splits the period
 * wherever the employee's calendar overtime settings change. For each sub-period it either reads
 * hours already entered in the overtime zones or calculates them. Calculation derives daily
 * overtime day by day; when the calendar has a period norm, it then compares corrected worked time
 * with that norm, balances the daily buckets against the excess and settles the remainder into
 * buckets. TrybRozliczania decides whether the full result, only the daily part or only the part
 * added by period settlement is returned. Zone definitions are cached in fields for one Nadgodziny
 * call only, and an optional session service can override the daily norm, the absence norm and the
 * worked-time base.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using dorbenor.general.place.Enum;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Tools;
using Soneta.Types;
using GuidAttribute = System.Runtime.InteropServices.GuidAttribute;

namespace dorbenor.general.place.Nadgodziny
{
    public class KalkulatorNadgodzin : ModuleBase, ISessionable
    {
        /// <summary>
        /// Zone definition for 100% overtime. Together with s50, sSW and sPns it is looked up at
        /// the start of each Nadgodziny call and set back to null in its finally block. The private
        /// methods that index days by these zones therefore work only while a Nadgodziny call is
        /// running, and overlapping calls on one instance would overwrite each other's values.
        /// </summary>
        private DefinicjaStrefy s100;
        private DefinicjaStrefy s50;
        /// <summary>
        /// Optional calculator service taken from the session. It is null when none is registered,
        /// and every override point then falls back to the built-in calculation.
        /// </summary>
        private readonly IKalkulatorNadgodzinService service;
        /// <summary>
        /// Zone found by the code PNS via FirstOrDefault, so it is null when no such definition
        /// exists. Its time on a day offsets that day's computed overtime.
        /// </summary>
        private DefinicjaStrefy sPns;
        private DefinicjaStrefy sSW;

        /// <summary>
        /// Pełny returns daily plus period-settled overtime. TylkoDobowe returns only the daily
        /// part. TylkoOkresowe returns the period result minus the daily part, and when overtime is
        /// only read from zones it returns an empty summary. Pełny is the property's default
        /// because it is the first member.
        /// </summary>
        public enum TrybRozliczaniaNadgodzin
        {
            Pełny,
            TylkoDobowe,
            TylkoOkresowe
        }

        /// <summary>
        /// Reuses an existing work calculator, so its employee, log and loaded days are shared with
        /// the caller.
        /// </summary>
        public KalkulatorNadgodzin(KalkulatorPracy pracaKalkulatorPracy)
            : base(pracaKalkulatorPracy.Pracownik, pracaKalkulatorPracy.Log, "Kalendarz")
        {
            Praca = pracaKalkulatorPracy;
            service = LoadService();
        }

        /// <summary>
        /// Builds its own work calculator, passing this module's Log property, which is available
        /// once the base constructor has run.
        /// </summary>
        public KalkulatorNadgodzin(Pracownik pracownik, Log log)
            : base(pracownik, log, "Kalendarz")
        {
            Praca = new KalkulatorPracy(pracownik, Log);
            service = LoadService();
        }

        /// <summary>
        /// Balances the daily overtime buckets against the period excess doRozliczenia. The
        /// calendar's Bilansowanie value is turned into its enum name and split on underscores.
        /// Each token 100, SW or 50 balances that bucket in the order it appears, and other tokens
        /// are ignored. Each step caps the bucket at what is left and consumes it, so doRozliczenia
        /// returns to the caller reduced. Example: 10h left, tokens 100 then 50, n100 = 4h and n50
        /// = 8h gives n100 4h, n50 6h and 0h left.
        /// </summary>
        private ZestawienieNadgodzin Bilansowanie(Kalendarz kalendarz, ZestawienieNadgodzin dobowe, ref Time doRozliczenia)
        {
            Log.WriteLine("Bilansowanie nadgodzin...");

            using (Log.IncrementIndent())
            {
                Log.WriteLine("Algorytm: {0}", kalendarz.Nadgodziny.Bilansowanie);
                Log.WriteLine("Do rozliczenia: {0}", doRozliczenia);

                foreach (var sk in kalendarz.Nadgodziny.Bilansowanie.ToString().Split('_'))
                {
                    switch (sk)
                    {
                        case "100":
                            Bilansuj(ref dobowe.n100, ref doRozliczenia);
                            // n100Doba is refreshed from the balanced value so the daily 100%
                            // figure matches the capped bucket.
                            dobowe.n100Doba = dobowe.N100;
                            break;

                        case "SW":
                            Bilansuj(ref dobowe.nSW, ref doRozliczenia);
                            break;

                        case "50":
                            Bilansuj(ref dobowe.n50, ref doRozliczenia);
                            break;
                    }
                }

                Log.WriteLine("Po bilansowaniu: {0}", dobowe);
                return dobowe;
            }
        }


        /// <summary>
        /// Caps nadgodz at limit and takes the used part from limit. Example: 3h against 5h stays
        /// 3h and leaves a 2h limit; 6h against 5h becomes 5h and the limit drops to zero. Equal
        /// values take the else branch, which also zeroes the limit.
        /// </summary>
        private static void Bilansuj(ref Time nadgodz, ref Time limit)
        {
            if (nadgodz < limit)
            {
                limit -= nadgodz;
            }
            else
            {
                nadgodz = limit;
                limit = Time.Zero;
            }
        }

        /// <summary>
        /// Used when the calendar does not calculate overtime: sums the hours already entered on
        /// each day in the 50%, 100% and SW zones. In TylkoOkresowe mode nothing is read and an
        /// empty summary comes back.
        /// </summary>
        private ZestawienieNadgodzin CzytajNadgodziny(FromTo okres)
        {
            Log.WriteLine("Wyliczanie nadgodzin: wyłączone");
            Log.WriteLine("Tylko nadgodziny wg stref 'Nadgodziny 50', 'Nadgodziny 100' i 'Nadgodziny SW'");
            Log.WriteLine("Tryb rozliczania: " + TrybRozliczania);

            var sumaNadgodzin = new ZestawienieNadgodzin();

            if (TrybRozliczania == TrybRozliczaniaNadgodzin.TylkoOkresowe)
            {
                Log.WriteLine("W trybie '" + TrybRozliczania + "' nadgodziny nie są odcztywane ze stref");

                return sumaNadgodzin;
            }

            // Loads the period's days into the work calculator before they are indexed by date
            // below.
            Praca.LoadOkres(okres);

            foreach (var date in okres)
            {
                var dzien = Praca[date];
                Praca.Test(dzien, okres);

                // Liczenie nadgodzin ZAWSZE (niezależnie od ustawień)
                var nadg = (Time)dzien[s50];

                // Time.Empty marks a zone with no entry on that day; only days with an entry are
                // added and traced.
                if (nadg != Time.Empty)
                {
                    sumaNadgodzin.n50 += nadg;
                    Log50(date, nadg);
                }

                nadg = (Time)dzien[s100];

                if (nadg != Time.Empty)
                {
                    sumaNadgodzin.n100 += nadg;
                    Log100(date, nadg);
                }

                nadg = (Time)dzien[sSW];

                // SW hours are added without a trace line, unlike the 50% and 100% hours.
                if (nadg == Time.Empty) 
                    continue;
                sumaNadgodzin.nSW += nadg;
            }

            return sumaNadgodzin;
        }

        /// <summary>
        /// Calculates overtime for one sub-period with a single calendar. Daily overtime comes
        /// first, and TylkoDobowe stops there. Otherwise the period norm and the corrected worked
        /// time are computed, and the worked time is reduced by NP_ zone time. When a norm exists,
        /// the excess over it is balanced against the daily buckets, corrected and settled into
        /// buckets. TylkoOkresowe then subtracts the daily part and may clamp negative buckets to
        /// zero.
        /// </summary>
        private ZestawienieNadgodzin LiczNadgodziny(PracHistoria ph, Kalendarz kalendarz,
            FromTo okres, bool b2003)
        {
            Log.WriteLine("Wyliczanie nadgodzin: włączone");
            Log.WriteLine("Okres: {0}", okres);
            Log.WriteLine("100% tylko w nocy i w święta: {0}", b2003);
            Log.WriteLine("Tryb rozliczania: " + TrybRozliczania);
            Log.WriteLine("Dobowe miesięcznie: " + kalendarz.Nadgodziny.DoboweMiesiecznie);
            Log.WriteLine("Świąteczne miesięcznie: " + kalendarz.Nadgodziny.SwiateczneMiesiecznie);
            Log.WriteLine("Nieujemne bilansowanie okresowe: " + kalendarz.Nadgodziny.NieujemneBilansowanieOkresowe);
            var nadgodzinyDobowe = NadgodzinyDobowe(ph, kalendarz, okres, b2003);

            if (TrybRozliczania == TrybRozliczaniaNadgodzin.TylkoDobowe)
            {
                // Holiday hours are dropped from the daily-only result unless the calendar settles
                // them monthly.
                if (!kalendarz.Nadgodziny.SwiateczneMiesiecznie)
                {
                    nadgodzinyDobowe.nSW = Time.Zero;
                }
                return nadgodzinyDobowe;
            }

            // Time.Empty here means the calendar's weekly algorithm yields no norm. The period
            // balancing below is then skipped and the daily result passes through.
            var n = Norma(ph, kalendarz, okres);
            int i;
            // bezdopłaty receives the worked time without overtime supplement. It is taken off the
            // excess further down rather than off the base.
            var podst = Podstawa(ph, kalendarz, okres, nadgodzinyDobowe, out var bezdopłaty);

            Time doplaty = Time.Zero;

            // Collects NP_ zone time over the period as a negative sum so it can be added to the
            // base. The count check only skips days that have no NP_ zones.
            foreach (var date in okres)
            {
                var dzien = Praca[date];
                Praca.Test(dzien, okres);
                i = (from x in dzien where x.Definicja.Kod == "NP_" select x).Count();


                if (i <= 0)
                    continue;

                doplaty = doplaty - (from x in dzien where x.Definicja.Kod == "NP_" select x).Aggregate(Time.Zero, (z, zwp) => z + zwp.Czas);
            }

            // Example: a base of 170h with 6h in NP_ zones becomes 164h.
            podst += doplaty;


            var nadgodzin = nadgodzinyDobowe;

            if (n != Time.Empty)
            {
                // The excess over the norm never goes below zero. Example: a 172h base against a
                // 160h norm gives 12h; a 150h base gives 0h.
                var doRozl = podst > n ? podst - n : Time.Zero;

                // Balancing reduces doRozl by the daily overtime already counted in the listed
                // buckets, so those hours are not settled again from the excess.
                nadgodzin = Bilansowanie(kalendarz, nadgodzin, ref doRozl);

                // korekta o czas pracy bez dopłaty do nadgodzin
                doRozl = doRozl > bezdopłaty ? doRozl - bezdopłaty : Time.Zero;

                // kolejna korekta o dobowe rozliczone wg NP ze stref dziennych
                // oraz dni wolne od pracy z przeniesień
                var np = DoRozliczenia(okres, doRozl);
                // np and wd are each capped at the same doRozl, so their sum can exceed it and
                // leave doRozl negative. Rozliczanie adds nothing when the value is not positive.
                var wd = DoWDniaWolena(okres, doRozl);
                doRozl = doRozl - np - wd;

                nadgodzin = Rozliczanie(kalendarz, nadgodzin, doRozl, b2003);
            }

            // In Pełny mode the combined daily and settled result is returned as is.
            if (TrybRozliczania != TrybRozliczaniaNadgodzin.TylkoOkresowe)
            {
                return nadgodzin;
            }
            // Odejmowane są nadgodziny dobowe (świąteczne tylko przy rozliczaniu miesięcznym)
            if (!kalendarz.Nadgodziny.SwiateczneMiesiecznie)
            {
                nadgodzinyDobowe.nSW = Time.Zero;
            }
            // What remains is the overtime produced by period settlement alone. Buckets can go
            // negative here when balancing cut the daily overtime.
            nadgodzin -= nadgodzinyDobowe;

            // Without the non-negative setting, negative buckets are returned as they are.
            if (!kalendarz.Nadgodziny.NieujemneBilansowanieOkresowe)
            {
                return nadgodzin;
            }

            // Clamping covers the 50%, 100%, daily 100% and SW buckets one by one.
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

            return nadgodzin;
        }

        // Nadgodziny rozliczone dobowo wg stref NP w poszczególnych dniach
        private Time DoRozliczenia(
            FromTo okres, Time doRozliczenia)
        {
            // Sums the per-day NP time settled daily, as reported by
            // Tools.GetNPTimeRozliczeniaDobowe, and caps the total at doRozliczenia. Example: 5h
            // of such time against 3h to settle returns 3h.
            var suma = Time.Zero;
            Praca.LoadOkres(okres);

            foreach (var date in okres)
            {
              var dzien = Praca[date];
              suma = suma + Tools.GetNPTimeRozliczeniaDobowe(dzien, Praca.Pracownik.Session);
            }
            return suma > doRozliczenia ? doRozliczenia : suma;
        }

        // Czas ze stref wchodzących do czasu pracy (poza NP) w dniach innych niż robocze
        private Time DoWDniaWolena(FromTo okres, Time doRozliczenia)
        {
            // Only days whose definition type is not Pracy count. On them, every zone of the
            // stored work day that enters working time, except code NP, is summed. Days with no
            // stored work record are skipped, and the total is capped at doRozliczenia.
            Praca.LoadOkres(okres);
            var suma = Time.Zero;

            foreach (var date in okres)
            {
                if (Praca[date].Definicja.Typ == TypDnia.Pracy)
                {
                    continue;
                }

                var pr = Praca.Pracownik.DniPracy[date];

                if (pr == null)
                    continue;
                foreach (var sp in pr.Strefy)
                {
                    if (sp.Definicja.Kod != "NP" && sp.Definicja.Wchodzi)
                    {
                        suma += sp.Czas;
                    }
                }
            }

            return suma > doRozliczenia ? doRozliczenia : suma;
        }

        /// <summary>
        /// Looks up the optional service in the session and logs which type was loaded. Returns
        /// null when none is registered.
        /// </summary>
        private IKalkulatorNadgodzinService LoadService()
        {
            var symulacja = Session.GetService<IKalkulatorNadgodzinService>();

            if (symulacja != null)
            {
                Log.WriteLine(CoreTools.TranslateIgnore("Załadowano serwis: {0}"), symulacja.GetType().AssemblyQualifiedName);
            }

            return symulacja;
        }

        /// <summary>
        /// Entry point: returns overtime for okres, summed over sub-periods. The calendar at
        /// okres.To supplies the Dobowe100 configuration for every sub-period. Each sub-period uses
        /// the calendar of the history row at its own end date for the actual calculation. The zone
        /// definitions are resolved here and cleared in finally, even when an exception leaves the
        /// method.
        /// </summary>
        public ZestawienieNadgodzin Nadgodziny(FromTo okres)
        {
            try
            {
                Log.WriteLine("-----------------------------------------------------------------------");
                Log.WriteLine("Dopłaty do nadgodzin za okres: {0}", okres);

                using (Log.IncrementIndent())
                {
                    Kalendarz kalendarz = Pracownik.Historia[okres.To].Etat.Kalendarz;
                    Log.WriteLine("Kalendarz: {0}", kalendarz.Nazwa);
                    s50 = Module.DefinicjeStref[DefinicjaStrefy.N50];
                    s100 = Module.DefinicjeStref[DefinicjaStrefy.N100];
                    sSW = Module.DefinicjeStref[DefinicjaStrefy.NSW];
                    sPns = Module.DefinicjeStref.WgKodu["PNS"].FirstOrDefault();

                    // Sub-periods are split where the calendar overtime settings change, so each
                    // part is calculated under one set of rules.
                    Periods periods = OkresyNaliczania(okres);
                    var nadgodzin = ZestawienieNadgodzin.Zero;

                    foreach (FromTo podOkres in periods)
                    {
                        Log.WriteLine("Nadgodziny za podokres: {0} -------------------------", podOkres);

                        using (Log.IncrementIndent())
                        {
                            // Each sub-period takes the history row at its end date, so its
                            // calendar is the one the split was made for.
                            PracHistoria ph = Pracownik[podOkres.To];
                            Kalendarz kalendarz2 = ph.Etat.Kalendarz;
                            Log.WriteLine("Kalendarz: {0}", kalendarz2);
                            bool dobowe100 = KalendModule.GetInstance(kalendarz).Config.Nadgodziny.Dobowe100;
                            // b2003 is true for sub-periods ending on or after the threshold date,
                            // unless the calendar configuration's Dobowe100 flag is set. When it
                            // is true, daily and settled excess go to 50% without the Nadgodz50
                            // limit.
                            bool b2003 = podOkres.To >= new Date(2003, 1, 1) && !dobowe100;
                            // Rozliczaj selects calculation; otherwise the hours entered in zones
                            // are read.
                            var nadgodzin2 = kalendarz2.Nadgodziny.Rozliczaj
                                ? LiczNadgodziny(ph, kalendarz2, podOkres, b2003)
                                : CzytajNadgodziny(podOkres);

                            nadgodzin += nadgodzin2;
                            Log.WriteLine("Nadgodziny: {0}", nadgodzin2);
                        }
                    }
                    Log.WriteLine("Razem nadgodziny: {0}", nadgodzin);
                    return nadgodzin;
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

        /// <summary>
        /// Returns the same summary as the one-argument overload.
        /// </summary>
        public ZestawienieNadgodzin Nadgodziny(FromTo okres, Time przeniesienie)
        {
            return Nadgodziny(okres);
        }

        /// <summary>
        /// Night overtime for the single day from NocneWylicz, capped at n50, or zero when there is
        /// none. Example: 3h of night work against 2h at 50% gives 2h to move to 100%.
        /// </summary>
        private static Time NocneNadgodziny(Date date, Time n50, Pracownik prac)
        {
            Time nocne = NocneWylicz.NocneNadgodziny(new FromTo(date, date), prac);
            return !Time.ZeroOrEmpty(nocne) ? nocne <= n50 ? nocne : n50 : Time.Zero;
        }

        /// <summary>
        /// Computes overtime day by day. Hours entered in the 50%, 100% and SW zones are always
        /// summed. Days carrying any of these zones, or whose Tag holds a ZestawieniePracy, get no
        /// further calculation. For other days the worked time is corrected. Non-working days then
        /// put their NP zone time into 100%, with special Saturday rules, and working days compare
        /// worked time plus NDO time with the daily norm. Each day's PNS time finally offsets its
        /// SW, 100% and 50% hours. When the daily algorithm is the enum default, no day is
        /// processed.
        /// </summary>
        private ZestawienieNadgodzin NadgodzinyDobowe(PracHistoria ph, Kalendarz kalendarz, FromTo okres, bool b2003)
        {
            Log.WriteLine("Wyliczanie nadgodzin dobowych...");

            using (Log.IncrementIndent())
            {
                // Read per call from the session. Its Saturday setting chooses between the
                // Saturday rules and treating all NP time on non-working days as 100%.
                GeneralPlaceConfig placeConfig = new GeneralPlaceConfig(ph.Session);
                bool nocne100 = Module.Config.Nadgodziny.Nocne100;
                // When set, free days apply only the part of a negative correction that exceeds
                // the daily norm, instead of the full correction.
                bool dobowePrzedTygodnio = Module.Config.Nadgodziny.PriorytetDobowychWDniWolne;
                
                // ReSharper disable TooWideLocalVariableScope
                int i;
                // ReSharper restore TooWideLocalVariableScope
                Log.WriteLine("Algorytm: {0}", kalendarz.Nadgodziny.AlgorytmDobowa);
                // Daily 50% limit. Excess over the norm above this limit goes to 100%, except when
                // b2003 is true.
                var limitN50 = kalendarz.Nadgodziny.Nadgodz50;
                Log.WriteLine("Norma dobowa: {0}", ph.Etat.NormaDobowa);

                if (!b2003)
                {
                    Log.WriteLine("Limit nadgodzin 50%: {0}", limitN50);
                }

                Log.WriteLine("Nocne zawsze 100%: {0}", nocne100);
                var suma = new ZestawienieNadgodzin();

                if (kalendarz.Nadgodziny.AlgorytmDobowa != default(AlgorytmNorma))
                {
                    Praca.LoadOkres(okres);

                    foreach (var date in okres)
                    {
                        var dzien = Praca[date];
                        Praca.Test(dzien, okres);

                        // Liczenie nadgodzin ZAWSZE (niezależnie od ustawień)
                        var nadg50 = (Time)dzien[s50];

                        if (nadg50 != Time.Empty)
                        {
                            suma.n50 += nadg50;
                            Log50(date, nadg50);
                        }

                        var nadg100 = (Time)dzien[s100];

                        if (nadg100 != Time.Empty)
                        {
                            suma.n100 += nadg100;
                            Log100(date, nadg100);
                        }

                        var nadgSW = (Time)dzien[sSW];

                        if (nadgSW != Time.Empty)
                        {
                            suma.nSW += nadgSW;
                            LogSW(date, nadgSW);
                        }

                        // Liczenie nadgodzin dobowych tylko dla dni bez stref nadgodzin
                        if ((dzien.Tag is ZestawieniePracy) ||
                            (nadg50 != Time.Empty) ||
                            (nadg100 != Time.Empty) ||
                            (nadgSW != Time.Empty)) continue;

                        // Days reaching here have no entered overtime zones and no
                        // ZestawieniePracy tag. czasNdo is the day's NDO time from ToolsNdo, which
                        // working days add to worked time when comparing with the norm.
                        var czasNdo = ToolsNdo.GetNdoTime(dzien, Praca.Pracownik.Session);
                        var praca = dzien.Czas;
                        // Worked time is raised by ZWP zone time and lowered by NP_ zone time. The
                        // counts only avoid aggregating on days with no such zones.
                        i = (from x in dzien where x.Definicja.Kod == "ZWP" select x).Count();

                        if (i > 0)
                        {
                            praca += (from x in dzien where x.Definicja.Kod == "ZWP" select x).Aggregate(Time.Zero, (z, zwp) => z + zwp.Czas);
                        }

                        i = (from x in dzien where x.Definicja.Kod == "NP_" select x).Count();

                        if (i > 0)
                        {
                            praca = praca - (from x in dzien where x.Definicja.Kod == "NP_" select x).Aggregate(Time.Zero, (z, zwp) => z + zwp.Czas);
                        }

                        // Net correction from transfers: time carried in from another day is
                        // added; time carried out, time not counted toward overtime and time
                        // without overtime supplement are taken off. Example: 2h in, 3h out and 1h
                        // not counted gives -2h.
                        var pracaKorygowana = dzien.ZPrzeniesienia - dzien.DoPrzeniesienia -
                                              dzien.NiewliczaneDoNadgodzin - dzien.BezDopłatyDoNadgodzin;
                        var nw = Time.Empty;

                        // Normally the correction applies in full. On a free day with the priority
                        // setting, only the part of a negative correction beyond the daily norm
                        // applies. Example: with an 8h norm, a -10h correction subtracts 2h and a
                        // -5h correction subtracts nothing.
                        if (dzien.Definicja.Typ != TypDnia.Wolny || !dobowePrzedTygodnio)
                        {
                            praca += pracaKorygowana;
                        }
                        else
                        {
                            nw = WyliczNormęDobową(ph, kalendarz, date, dzien);

                            if (-pracaKorygowana > nw)
                            {
                                praca += nw + pracaKorygowana;
                            }
                        }

                        // A negative day after corrections cannot be split into overtime, so it
                        // aborts the whole calculation with a business exception.
                        if (praca < Time.Zero)
                        {
                            throw new BilansowanieCzasuDzieńException(date, Praca.Pracownik);
                        }

                        var zNadgodzin = new ZestawienieNadgodzin();

                        // Non-working day: the corrected figure is replaced by the sum of NP zones
                        // on the stored work day. With no stored record the day adds nothing.
                        if (dzien.Definicja.Typ != TypDnia.Pracy)
                        {
                            praca = Time.Zero;
                            var pr = ph.Pracownik.DniPracy[date];

                            if (pr != null)
                            {
                                foreach (StrefaPracy strefie in pr.Strefy)
                                {
                                    if (strefie.Definicja.Kod == "NP")
                                    {
                                        praca += strefie.Czas;
                                    }
                                }

                                // The Saturday rules apply only while the configuration holds its
                                // default value; any other value sends all NP time to 100%.
                                if (placeConfig.NadgodzinySobotaRozliczenie == default(NadgodzinySobotaRozliczenie)) // soboty rozliczane inaczej niż standardowo
                                {
                                    // A Saturday, or a day whose definition code is DW-5, uses the
                                    // 8-hour rule: when NP plus NDO time is below 8h, all NP time
                                    // is 100%.
                                    if (date.DayOfWeek == DayOfWeek.Saturday || dzien.Definicja.Kod == "DW-5")
                                    {
                                        var prTotal = praca + czasNdo;
                                        if (prTotal < new Time(8, 0))
                                        {
                                            zNadgodzin.n100 += praca;
                                            Log100(date, praca);
                                        }
                                        else
                                        {
                                            // prTotal8H is the combined time above 8h. Example: 6h
                                            // of NP and 4h of NDO give 10h, so 2h above.
                                            var prTotal8H = prTotal - new Time(8, 0);
                                            // For the calendar with this identifier, only the NP
                                            // time up to the 8h mark is 100%, which is 4h in the
                                            // example above. A total of exactly 8h gives all NP
                                            // time to 100%.
                                            if (Pracownik[date].Etat.Kalendarz.Guid == new Guid("a9691129-b672-47c8-b895-9a8fbcfc6692")) // rozliczenie godzinowe sobota
                                            {
                                                if (prTotal8H > Time.Zero) // rozliczenie po 8h
                                                {
                                                    zNadgodzin.n100 += (praca - prTotal8H);
                                                    Log100(date, (praca - prTotal8H));
                                                }
                                                else
                                                {
                                                    zNadgodzin.n100 += praca;
                                                    Log100(date, praca);
                                                }
                                            }
                                            else // rozliczenie domyślne od 8h w soboty
                                            {
                                                // Otherwise the hours above 8h go to 50% less any
                                                // night overtime, which moves to 100%, and NP time
                                                // up to the 8h mark is 100%. Example: 10h NP, no NDO
                                                // and no night work give 2h at 50% and 8h at 100%.
                                                // With 2h NP and 8h NDO, the 2h above 8h still go to
                                                // 50% and nothing goes to 100%.
                                                if (prTotal8H > Time.Zero)
                                                {
                                                    // jeżeli czas pracy + odbiory powyżej 8 godzin
                                                    zNadgodzin.n50 += prTotal8H;
                                                    var nocneN50 = NocneNadgodziny(date, zNadgodzin.n50, ph.Pracownik);
                                                    zNadgodzin.n50 = zNadgodzin.n50 - nocneN50;
                                                    Log50(date, nocneN50, "-");
                                                    zNadgodzin.n100 += nocneN50;
                                                    if ((praca - prTotal8H) > Time.Zero)
                                                    {
                                                        zNadgodzin.n100 += (praca - prTotal8H);
                                                        Log100(date, (nocneN50 + (praca - prTotal8H)));
                                                    }
                                                    else
                                                    {
                                                        if (nocneN50 > Time.Zero)
                                                        {
                                                            Log100(date, nocneN50);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    zNadgodzin.n100 += praca;
                                                    Log100(date, praca);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        zNadgodzin.n100 += praca;
                                        Log100(date, praca);
                                    }
                                }
                                else
                                {
                                    zNadgodzin.n100 += praca;
                                    Log100(date, praca);
                                }
                            }
                        }
                        else
                        {
                            // Working-type day: the daily norm is computed here when it is still
                            // empty.
                            if (nw == Time.Empty)
                            {
                                nw = WyliczNormęDobową(ph, kalendarz, date, dzien);
                            }

                            // When NDO time exists but is shorter than the norm, the day
                            // contributes nothing at all, PNS offset included, because continue
                            // skips the end of the loop.
                            if (czasNdo > Time.Zero)
                            {
                                if (czasNdo < nw)
                                {
                                    continue;
                                }

                                if (dzien.Definicja.Typ == TypDnia.Wolny)
                                {
                                    zNadgodzin.n50 = praca;
                                    Log50(date, praca);

                                    if (zNadgodzin.n50 > Time.Zero && nocne100)
                                    {
                                        var nn = NocneNadgodziny(date, zNadgodzin.n50, ph.Pracownik);
                                        zNadgodzin.n50 = zNadgodzin.n50 - nn;
                                        Log50(date, nn, "-");
                                        zNadgodzin.n100 += nn;
                                        Log100(date, nn);
                                    }
                                }
                                else if (dzien.Definicja.Typ == TypDnia.Święto)
                                {
                                    zNadgodzin.n100 = praca;
                                    Log100(date, praca);

                                    if (zNadgodzin.n50 > Time.Zero && nocne100)
                                    {
                                        var nn = NocneNadgodziny(date, zNadgodzin.n50, ph.Pracownik);
                                        zNadgodzin.n50 = zNadgodzin.n50 - nn;
                                        Log50(date, nn, "-");
                                        zNadgodzin.n100 += nn;
                                        Log100(date, nn);
                                    }
                                }
                                else if (dzien.Definicja.Typ == TypDnia.Pracy)
                                {
                                    // NDO time counts together with worked time against the norm.
                                    praca = praca + czasNdo;

                                    if (praca > nw)
                                    {
                                        praca = praca - nw;

                                        // Excess over the norm is split at limitN50. Example: an
                                        // 8h norm, 11h worked and a 2h limit with b2003 false give
                                        // 2h at 50% and 1h at 100%; with b2003 true, all 3h are
                                        // 50%.
                                        if (praca <= limitN50 || b2003)
                                        {
                                            zNadgodzin.n50 = praca;
                                            Log50(date, praca);
                                        }
                                        else
                                        {
                                            zNadgodzin.n50 = limitN50;
                                            Log50(date, limitN50);
                                            zNadgodzin.n100 = praca - limitN50;
                                            Log100(date, praca - limitN50);
                                        }
                                    }

                                    // With the Nocne100 setting, night overtime moves from 50% to
                                    // 100%, capped at the 50% hours.
                                    if (zNadgodzin.n50 > Time.Zero && nocne100)
                                    {
                                        var nn = NocneNadgodziny(date, zNadgodzin.n50, ph.Pracownik);
                                        zNadgodzin.n50 = zNadgodzin.n50 - nn;
                                        Log50(date, nn, "-");
                                        zNadgodzin.n100 += nn;
                                        Log100(date, nn);
                                    }
                                }
                            }
                            else
                            {
                                // Without NDO time, only time above a positive norm counts, so a
                                // zero norm yields no daily overtime for the day.
                                if ((praca > nw) && (nw > Time.Zero))
                                {
                                    praca -= nw;

                                    if (praca <= limitN50 || b2003)
                                    {
                                        zNadgodzin.n50 = praca;
                                        Log50(date, praca);
                                    }
                                    else
                                    {
                                        zNadgodzin.n50 = limitN50;
                                        Log50(date, limitN50);
                                        zNadgodzin.n100 = praca - limitN50;
                                        Log100(date, praca - limitN50);
                                    }
                                }

                                if (zNadgodzin.n50 > Time.Zero && nocne100)
                                {
                                    var nn = NocneNadgodziny(date, zNadgodzin.n50, ph.Pracownik);
                                    zNadgodzin.n50 = zNadgodzin.n50 - nn;
                                    Log50(date, nn, "-");
                                    zNadgodzin.n100 += nn;
                                    Log100(date, nn);
                                }
                            }
                        }

                        // PNS zone time offsets the day's overtime through PopTime: SW first, then
                        // 100%, then 50%. Example: 3h of PNS with 1h SW, 1h at 100% and 4h at 50%
                        // leaves 0h, 0h and 3h.
                        var r = dzien[sPns];

                        if (r != Time.Empty)
                        {
                            PopTime(ref zNadgodzin.nSW, ref r);
                            PopTime(ref zNadgodzin.n100, ref r);
                            PopTime(ref zNadgodzin.n50, ref r);
                        }

                        // n100Doba records the day's 100% hours before they are added to the sum.
                        zNadgodzin.n100Doba = zNadgodzin.N100;
                        suma += zNadgodzin;
                    }
                }

                Log.WriteLine("Dobowe: {0}", suma);
                return suma;
            }
        }

        /// <summary>
        /// Moves night overtime from 50% to 100% when nocne100 is set and the 50% hours are
        /// positive; otherwise returns the summary unchanged.
        /// </summary>
        private static ZestawienieNadgodzin Dodaj100(PracHistoria ph, Date date, ZestawienieNadgodzin nadgodzin2, bool nocne100)
        {
            if (!(nadgodzin2.n50 > Time.Zero & nocne100))
            {
                return nadgodzin2;
            }

            var nn = NocneNadgodziny(date, nadgodzin2.n50, ph.Pracownik);
            nadgodzin2.n50 = nadgodzin2.n50 - nn;
            Log50(date, nn, "-");
            nadgodzin2.n100 = nadgodzin2.n100 + nn;
            Log100(date, nn);
            return nadgodzin2;
        }

        /// <summary>
        /// Period norm for the weekly algorithm. Faktycznie starts from the planned norm and
        /// Swiadczone from the weekly-norm calculation; both subtract the norm falling on absences
        /// and floor the result at zero. Any other algorithm returns Time.Empty, which makes
        /// LiczNadgodziny skip period settlement.
        /// </summary>
        private Time Norma(PracHistoria ph, Kalendarz kalendarz, FromTo okres)
        {
            Log.WriteLine("Wyliczanie normy dla nadgodzin okresowych...");

            using (Log.IncrementIndent())
            {
                Time norma;
                Log.WriteLine("Algorytm: {0}", kalendarz.Nadgodziny.AlgorytmTygodniowa);

                switch (kalendarz.Nadgodziny.AlgorytmTygodniowa)
                {
                    case AlgorytmNorma.Faktycznie:
                        var normaPlanu = Plan.Norma(okres).Czas;
                        Log.WriteLine("Norma: {0}", normaPlanu);
                        var normaOkresNieobecności = WyliczNormęZaOkresNieobecności(ph, kalendarz, okres);
                        Log.WriteLine("Norma w okresie nieobecności: {0}", normaOkresNieobecności);
                        norma = normaPlanu > normaOkresNieobecności ? normaPlanu - normaOkresNieobecności : Time.Zero;
                        break;

                    case AlgorytmNorma.Swiadczone:
                        var normaTygodniowa = NormaTygodniowa(ph, okres);
                        Log.WriteLine("Norma: {0}", normaTygodniowa);
                        var normaOkresNieobecności2 = WyliczNormęZaOkresNieobecności(ph, kalendarz, okres);
                        Log.WriteLine("Norma w okresie nieobecności: {0}", normaOkresNieobecności2);
                        norma = normaTygodniowa > normaOkresNieobecności2 ? normaTygodniowa - normaOkresNieobecności2 : Time.Zero;
                        break;

                    default:
                        norma = Time.Empty;
                        break;
                }

                Log.WriteLine("Norma średniotygodniowa: {0}", norma);
                return norma;
            }
        }

        /// <summary>
        /// Weekly-style norm; from the cutoff year onward NormaTygodniowa2004 is used instead.
        /// Otherwise the period is walked in 7-day windows, starting at the week's first day when
        /// the shift setting is on. A partial window earns the daily norm per planned working day.
        /// A full window earns the weekly norm, reduced by the daily norm for each holiday after
        /// the first. Example: weekly 40h, daily 8h and 3 holidays give 40h - 16h = 24h.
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
            var przesuniecieTygodnia = Module.Config.Nadgodziny.PrzesunięcieTygodnia;
            Log.WriteLine("Przesunięcie tygodnia: {0}", przesuniecieTygodnia);
            Date date = przesuniecieTygodnia ? okres.From.FirstWeekDay : okres.From;
            var norma = Time.Zero;

            // The first window can start before okres.From; only its intersection with the period
            // counts, so it may be partial.
            while (date <= okres.To)
            {
                var fromTo = new FromTo(date, date + 6);
                var intersection = fromTo.Intersection(okres);
                Time brzegowy;

                if (intersection.Days != 7)
                {
                    var dni = 0.0;

                    foreach (Date item in intersection)
                    {
                        if (Plan[item].Definicja.Typ == TypDnia.Pracy)
                        {
                            dni += 1.0;
                        }
                    }

                    brzegowy = normaDzienna * dni;
                    Log.WriteLine("{0}, brzegowy, dni pracy: {1}, norma: {2}", intersection, dni, brzegowy);
                }
                else
                {
                    var święta = 0.0;

                    foreach (Date item2 in intersection)
                    {
                        if (Plan[item2].Definicja.Typ == TypDnia.Święto)
                        {
                            święta += 1.0;
                        }
                    }

                    if (święta <= 1.0)
                    {
                        brzegowy = normaTygodniowa;
                        Log.WriteLine("{0}, pełny, norma: {1}", intersection, brzegowy);
                    }
                    else
                    {
                        brzegowy = normaDzienna * (święta - 1.0);
                        // The holiday reduction never turns the week's norm negative.
                        brzegowy = brzegowy >= normaTygodniowa ? Time.Zero : normaTygodniowa - brzegowy;
                        Log.WriteLine("{0}, niepełny, święta: {1}, norma: {2}", intersection, święta, brzegowy);
                    }
                }

                norma += brzegowy;
                date += 7;
            }

            Log.WriteLine("Norma średniotygodniowa: {0}", norma);
            return norma;
        }

        /// <summary>
        /// Uses the standard calendar, not the employee's. Windows start at okres.From: full 7-day
        /// windows earn the weekly norm, and a trailing partial window earns the daily norm per
        /// Monday-to-Friday day. Example: 31 days at weekly 40h and daily 8h give 160h for four
        /// full weeks, plus 24h if the three remaining days are weekdays, 184h in total. Holidays
        /// are then subtracted by one of two rules, chosen by the year of okres.To.
        /// </summary>
        private Time NormaTygodniowa2004(PracHistoria ph, FromTo okres)
        {
            var plan = new KalkulatorKalendarza(KalendModule.GetInstance(Pracownik).Kalendarze.Standard);
            plan.LoadOkres(okres);
            Time normaDzienna = ph.Etat.NormaDobowaTygodniowa;
            Time normaTygodniowa = ph.Etat.NormaTygodniowa;
            Log.WriteLine("Norma dobowa: {0}", normaDzienna);
            Log.WriteLine("Norma tygodniowa: {0}", normaTygodniowa);
            var normaTyg = Time.Zero;
            Log.WriteLine("Wyliczenie normy bez świąt");

            using (Log.IncrementIndent())
            {
                var pełneTygodnie = 0;
                var dniBrzegowe = 0;

                for (var date = okres.From; date <= okres.To; date += 7)
                {
                    var fromTo = new FromTo(date, date + 6);
                    var intersection = fromTo.Intersection(okres);

                    if (intersection.Days == 7)
                    {
                        pełneTygodnie++;
                        normaTyg += normaTygodniowa;
                        Log.WriteLine("{0}, pełny", intersection);
                        continue;
                    }

                    foreach (Date item in intersection)
                    {
                        switch (item.DayOfWeek)
                        {
                            case DayOfWeek.Saturday:
                            case DayOfWeek.Sunday:
                                continue;
                        }

                        dniBrzegowe++;
                        normaTyg += normaDzienna;
                    }

                    Log.WriteLine("{0}, brzegowy dni: {1}", intersection, dniBrzegowe);
                }
                Log.WriteLine("Norma: {0} * {1} + {2} * {3} = {4}", pełneTygodnie, normaTygodniowa, dniBrzegowe, normaDzienna, normaTyg);
            }

            // Newer rule: each standard-calendar holiday in the period subtracts the daily norm.
            // Holidays on Sundays are skipped, and holidays on Saturdays are skipped before the
            // cutoff in the condition, except in the one year it exempts. Example: 184h with 2
            // counted holidays at a daily 8h gives 168h.
            if (okres.To.Year >= 2011)
            {
                Log.WriteLine("Wyliczenie odchyłki z tytułu dodatkowych świąt (wersja 2011)");

                using (Log.IncrementIndent())
                {
                    var świąteczne = 0.0;

                    foreach (Date item2 in okres)
                    {
                        if (item2.DayOfWeek == DayOfWeek.Sunday
                            || (item2.DayOfWeek == DayOfWeek.Saturday
                                && item2.Year != 2010 && item2 < new Date(2012, 11, 1))
                            || (plan[item2].Definicja.Typ != TypDnia.Święto))
                        {
                            continue;
                        }

                        świąteczne += 1.0;
                    }

                    var odchyłka = normaDzienna * świąteczne;
                    normaTyg -= odchyłka;
                    Log.WriteLine("Norma: {0} - {1} * {2} = {3}", odchyłka + normaTyg, świąteczne, normaDzienna, normaTyg);
                }

                return normaTyg;
            }

            // Older rule: calendar weeks from the first week day are scanned and non-Sunday
            // holidays counted per week, with weeks starting before zniesienieLimtuŚwiąt counting
            // at most one. Example: such a week with two holidays subtracts one daily norm, 8h,
            // while a later week with two subtracts 16h.
            Log.WriteLine("Wyliczenie odchyłki z tytułu dodatkowych świąt");
            using (Log.IncrementIndent())
            {
                var sumaŚwiąt = 0.0;
                var odchyłka = Time.Zero;

                for (var date2 = okres.From.FirstWeekDay; date2 <= okres.To; date2 += 7)
                {
                    var fromTo = new FromTo(date2, date2 + 6);
                    var intersection2 = fromTo.Intersection(okres);
                    var święta = 0;

                    foreach (Date item3 in intersection2)
                    {
                        if (item3.DayOfWeek != DayOfWeek.Sunday && plan[item3].Definicja.Typ == TypDnia.Święto)
                        {
                            święta++;
                        }
                    }

                    int limit = (intersection2.From < zniesienieLimtuŚwiąt) ? 1 : 999;
                    double doOdchyłki = Math.Min(limit, święta);
                    Log.WriteLine("{0}, święta: {1}, do limitu: {2} (limit: {3})",
                        intersection2, święta, doOdchyłki, (limit == 999) ? "brak" : limit.ToString());
                    if (doOdchyłki > 0.0)
                    {
                        odchyłka += normaDzienna * doOdchyłki;
                        sumaŚwiąt += doOdchyłki;
                    }
                }

                normaTyg -= odchyłka;
                Log.WriteLine("Norma: {0} - {1} * {2} = {3}", odchyłka + normaTyg, sumaŚwiąt, normaDzienna, normaTyg);
            }
            return normaTyg;
        }

        /// <summary>
        /// Settlement period that contains okres.To, using the employee's contract calendar and
        /// employment period on that date.
        /// </summary>
        public static FromTo OkresRozliczaniaOkresowych(Pracownik pracownik, FromTo okres)
        {
            KalendarzBase kalendarz = pracownik[okres.To].Etat.Kalendarz;

            return OkresRozliczeniowyOkresowych(pracownik[okres.To].Etat.OkresZatrudnienia, okres,
                kalendarz.Nadgodziny.OdDnia, kalendarz.Nadgodziny.Rocznie, kalendarz.Nadgodziny.Okres);
        }

        /// <summary>
        /// Finds the block of miesiące months that contains dobowe.To. Blocks are counted from the
        /// month of początek, or from a fixed early month when początek is empty. The block is
        /// intersected with the employment period and, with annual cutting, with the year of
        /// dobowe.To. Annual cutting also restarts counting from January of that year when początek
        /// lies in an earlier year. miesiące must be positive for this arithmetic to hold.
        /// </summary>
        internal static FromTo OkresRozliczeniowyOkresowych(FromTo okresZatrudnienia, FromTo dobowe, Date początek,
            bool cięcieRoczne, int miesiące)
        {
            var ym = (początek == Date.Empty) ? new YearMonth(1900, 1) : new YearMonth(początek);

            if (cięcieRoczne)
            {
                if (ym.Year < dobowe.To.Year)
                {
                    ym = new YearMonth(dobowe.To.Year, 1);
                }
            }

            // Example: counting from January in 3-month blocks with dobowe.To in May, the months
            // are 4 apart, 4 / 3 = 1 and num = 2, so the block runs from April to June.
            var num = (new YearMonth(dobowe.To) - ym) / miesiące + 1;
            var ymTo = ym + num * miesiące - 1;
            var ymFrom = ymTo - miesiące + 1;
            var fromTo = new FromTo(ymFrom.FirstDay, ymTo.LastDay) * okresZatrudnienia;

            if (cięcieRoczne)
            {
                fromTo *= FromTo.Year(dobowe.To);
            }

            return fromTo;
        }

        /// <summary>
        /// Starts with one period and adds a split at the start of each history row whose calendar
        /// differs from the previous row's and whose overtime settings the non-public ToSamo method
        /// does not report as equal. Rows with different calendars but equal settings stay in one
        /// sub-period.
        /// </summary>
        private Periods OkresyNaliczania(FromTo okres)
        {
            Periods periods = Periods.New(okres);
            PracHistoria pracHistoriaPop = null;
            foreach (PracHistoria item in Pracownik.Historia.GetIntersectedRows(okres))
            {
                if (pracHistoriaPop != null)
                {
                    Kalendarz kalendarz = pracHistoriaPop.Etat.Kalendarz;
                    Kalendarz kalendarz2 = item.Etat.Kalendarz;

                    if (kalendarz != kalendarz2 &&
                        !(bool)InvokeMethod(kalendarz?.Nadgodziny, "ToSamo",
                          kalendarz2?.Nadgodziny))
                    {
                        periods = periods.Add(item.Aktualnosc.From);
                    }
                }
                pracHistoriaPop = item;
            }
            return periods;
        }

        /// <summary>
        /// Calls a non-public instance method found on the declared type T, not on the runtime
        /// type. Returns null when no such method exists.
        /// </summary>
        public static object InvokeMethod<T>(T obj, string methodName, params object[] args)
        {
            var method = typeof(T).GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            return method == null ? null : method.Invoke(obj, args);
        }

        /// <summary>
        /// Corrected worked time for the period; a negative base throws. Daily overtime in buckets
        /// that the Bilansowanie name does not mention with a leading underscore is subtracted
        /// here. Example: if the name mentions only _100, and the day sums show 3h at 50% and 2h
        /// SW, a 170h base becomes 165h.
        /// </summary>
        private Time Podstawa(PracHistoria ph, Kalendarz kalendarz, FromTo okres, ZestawienieNadgodzin dobowe, out Time bezdopłaty)
        {
            Log.WriteLine("Wyliczanie podstawy (korygowanego czasu pracy)...");
            using (Log.IncrementIndent())
            {
                Time time = WyliczPodstawęZaOkres(ph, kalendarz, okres, out bezdopłaty);
                if (time < Time.Zero)
                {
                    throw new BilansowanieCzasuOkresException(okres, Pracownik);
                }

                var nadgodzinyNiepomniejszane = Time.Zero;
                var bilansowanie = kalendarz.Nadgodziny.Bilansowanie.ToString();

                if (-1 == bilansowanie.IndexOf("_50", StringComparison.Ordinal))
                {
                    nadgodzinyNiepomniejszane += dobowe.n50;
                }

                if (-1 == bilansowanie.IndexOf("_100", StringComparison.Ordinal))
                {
                    nadgodzinyNiepomniejszane += dobowe.n100;
                }

                if (-1 == bilansowanie.IndexOf("_SW", StringComparison.Ordinal))
                {
                    nadgodzinyNiepomniejszane += dobowe.nSW;
                }

                Log.WriteLine("Nadgodziny niepomniejszane: {0}", nadgodzinyNiepomniejszane);
                time -= nadgodzinyNiepomniejszane;
                Log.WriteLine("Korygowany czas pracy: {0}", time);
                Log.WriteLine("W tym czas pracy bez dopłaty do nadgodzin: {0}", bezdopłaty);
                return time;
            }
        }

        /// <summary>
        /// Offsets two times against each other: the smaller is removed from both, which leaves the
        /// difference in the larger and zero in the other. Example: 2h against 5h leaves 0h and 3h.
        /// </summary>
        private void PopTime(ref Time t1, ref Time t2)
        {
            if (t1 < t2)
            {
                t2 -= t1;
                t1 = Time.Zero;
            }
            else
            {
                t1 -= t2;
                t2 = Time.Zero;
            }
        }

        /// <summary>
        /// Adds the remaining excess to buckets by the calendar's settlement rule: all to 50%, all
        /// to 100%, or 50% up to Nadgodz50 and the rest to 100% unless b2003 is true. A zero or
        /// negative excess, or a rule not listed, leaves the summary unchanged. Example: 5h of
        /// excess with a 2h limit gives 2h at 50% and 3h at 100%.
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
                            }
                            else
                            {
                                var limitN50 = kalendarz.Nadgodziny.Nadgodz50;
                                Log.WriteLine("Limit nadgodzin 50%: {0}", limitN50);
                                if (doRozliczenia <= limitN50)
                                {
                                    // do limitu nadgodziny rozliczane są na 50%, nadwyżka na 100%
                                    dobowe.n50 += doRozliczenia;
                                }
                                else
                                {
                                    dobowe.n50 += limitN50;
                                    dobowe.n100 += doRozliczenia - limitN50;
                                }
                            }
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
        /// Daily norm for a date; a service value wins when it is not Empty. Faktycznie uses the
        /// planned time, or the contract daily norm when a working day has zero planned time, minus
        /// the day's absences. Swiadczone uses the contract daily norm, FaktyczniePresencja the
        /// larger of plan and contract norm, and any other algorithm throws. Example: 8h planned
        /// with a 3h absence gives 5h under Faktycznie.
        /// </summary>
        private Time WyliczNormęDobową(PracHistoria ph, Kalendarz kalendarz, Date data, Dzien dzien)
        {
            Time time;

            if (service != null)
            {
                time = service.WyliczNormęDobową(ph, kalendarz, Plan, data);

                if (time != Time.Empty)
                {
                    return time;
                }
            }

            switch (kalendarz.Nadgodziny.AlgorytmDobowa)
            {
                case AlgorytmNorma.Faktycznie:
                    time = Plan[data].Czas;

                    if (time == Time.Zero && Plan[data].Definicja?.Typ == TypDnia.Pracy)
                    {
                        time = ph.Etat.NormaDobowa;
                    }

                    if (dzien == null)
                    {
                        return time;
                    }

                    if (dzien.Nieobecności == null)
                    {
                        return time;
                    }

                    foreach (var item in dzien.Nieobecności.ToArray())
                    {
                        if (item != null)
                        {
                            time -= item.Czas;
                        }
                    }

                    return time;
                case AlgorytmNorma.Swiadczone:
                    return ph.Etat.NormaDobowa;
                case AlgorytmNorma.FaktyczniePresencja:
                    time = Plan[data].Czas;

                    if (time < ph.Etat.NormaDobowa)
                    {
                        time = ph.Etat.NormaDobowa;
                    }

                    return time;
                default:
                    throw new NormaDobowaException();
            }
        }

        /// <summary>
        /// Norm on absence days: the service value when a service exists and returns a non-Empty
        /// time, otherwise the work calculator's NormaNie for the period.
        /// </summary>
        private Time WyliczNormęZaOkresNieobecności(PracHistoria ph, Kalendarz kalendarz, FromTo okres)
        {
            return (service == null)
                ? Praca.NormaNie(okres).Czas
                : service.WyliczNormęZaOkresNieobecności(ph, kalendarz, Praca, okres)
                    is var v2 && v2 != Time.Empty
                        ? v2
                        : Praca.NormaNie(okres).Czas;
        }

        /// <summary>
        /// Worked-time base for the period, which an IKalkulatorNadgodzinService2 service may
        /// supply. If the service returns Empty, the base is actual work plus transfers in, minus
        /// transfers out and time not counted toward overtime, plus ZWP zone time. bezdopłaty is
        /// filled only in that fallback path and stays zero when the service answers. ZWP time is
        /// summed in both paths but used only in the fallback.
        /// </summary>
        private Time WyliczPodstawęZaOkres(PracHistoria ph, Kalendarz kalendarz, FromTo okres, out Time bezdopłaty)
        {
            var time = Time.Empty;
            bezdopłaty = Time.Zero;

            if (service is IKalkulatorNadgodzinService2 kalkulatorNadgodzinService2)
            {
                time = kalkulatorNadgodzinService2.WyliczPodstawęZaOkres(ph, kalendarz, Praca, okres);
            }

            var czasZWP = Time.Zero;

            foreach (Dzien dzien in Praca[okres])
            {
                if ((from x in dzien where x.Definicja.Kod == "ZWP" select x).Count() <= 0)
                    continue;

                czasZWP += (from x in dzien where x.Definicja.Kod == "ZWP" select x).Aggregate(Time.Zero, (z, zwp) => z + zwp.Czas);
            }

            if (time == Time.Empty)
            {
                time = Praca.Praca(okres).Czas;
                var odchylka = Praca.Odchylki(okres);
                Log.WriteLine("Rzeczywisty czas pracy:       {0}", time);
                Log.WriteLine("W tym:");
                Log.WriteLine(" * niewliczany do nadgodzin:  {0}", odchylka.NiewliczaneDoNadgodzin);
                Log.WriteLine(" * bez dopłaty do nadgodzin:  {0}", odchylka.BezDopłatyDoNadgodzin);
                Log.WriteLine("Przeniesienia z poprzedniego: {0}", odchylka.ZPrzeniesienia);
                Log.WriteLine("Przeniesienia na następny:    {0}", odchylka.DoPrzeniesienia);
                Log.WriteLine("Strefy ZWP, NDO:    {0}", czasZWP);
                time = time + odchylka.ZPrzeniesienia - odchylka.DoPrzeniesienia - odchylka.NiewliczaneDoNadgodzin + czasZWP;
                bezdopłaty = odchylka.BezDopłatyDoNadgodzin;
            }

            Log.WriteLine("Całkowity czas pracy: {0}", time);

            return time;
        }

        /// <summary>
        /// Trace line for 100% hours on a day, written only for positive times. znak prefixes the
        /// value, as '-' does when hours are removed.
        /// </summary>
        public static void Log100(Date data, Time czas, string znak = "")
        {
            if (czas > Time.Zero)
            {
                System.Diagnostics.Trace.WriteLine($"Dzień - {data}, Czas 100: {znak}{czas}", "Naliczenie 100");
            }
        }

        /// <summary>
        /// Writes a separator line under the given trace category.
        /// </summary>
        public static void LogStartEnd(string loger)
        {
            System.Diagnostics.Trace.WriteLine("*******************", loger);
        }

        /// <summary>
        /// Same as Log100, for 50% hours.
        /// </summary>
        public static void Log50(Date data, Time czas, string znak = "")
        {
            if (czas > Time.Zero)
            {
                System.Diagnostics.Trace.WriteLine($"Dzień - {data}, Czas 50: {znak}{czas}", "Naliczenie 50");
            }
        }

        /// <summary>
        /// Same as Log100, for SW hours.
        /// </summary>
        public static void LogSW(Date data, Time czas, string znak = "")
        {
            if (czas > Time.Zero)
            {
                System.Diagnostics.Trace.WriteLine($"Dzień - {data}, Czas SW: {znak}{czas}", "Naliczenie SW");
            }
        }

        /// <summary>
        /// Plan, Pracownik and Session all come from the work calculator, so both constructors give
        /// them the same source.
        /// </summary>
        public KalkulatorPlanu Plan => Praca.Plan;

        public KalkulatorPracy Praca { get; }

        public Pracownik Pracownik => Praca.Pracownik;

        public Session Session => Praca.Pracownik.Session;

        /// <summary>
        /// Read by the calculation methods during each call, so set it before calling Nadgodziny.
        /// </summary>
        public TrybRozliczaniaNadgodzin TrybRozliczania { get; set; }

        /// <summary>
        /// Raised when a day's worked time is negative after transfer corrections; the message
        /// names the employee and the date.
        /// </summary>
        private class BilansowanieCzasuDzieńException : BusException
        {
            public BilansowanieCzasuDzieńException(Date data, Pracownik pracownik) : base($"Pracownik {pracownik} " + $"w dniu {data} ma wprowadzony ujemny czas pracy (po uwzględnieniu przeniesień)")
            {
            }
        }

        /// <summary>
        /// Same check for the whole period's base.
        /// </summary>
        private class BilansowanieCzasuOkresException : BusException
        {
            public BilansowanieCzasuOkresException(FromTo okres, Pracownik pracownik) : base($"Pracownik {pracownik} " + $"w okresie {okres} ma wprowadzony ujemny czas pracy (po uwzględnieniu przeniesień)")
            {
            }
        }

        /// <summary>
        /// Raised when the calendar's daily algorithm has a value that WyliczNormęDobową does not
        /// handle.
        /// </summary>
        private class NormaDobowaException : BusException
        {
            public NormaDobowaException() : base("Niedopuszczalna wartość pola 'Norma dobowa'")
            {
            }
        }

        /// <summary>
        /// Weeks starting before this date count at most one holiday under the older norm rule;
        /// later weeks have no limit.
        /// </summary>
        private static readonly Date zniesienieLimtuŚwiąt = new Date(2006, 12, 1);
    }
}
