/*
 * Derives overtime-related times from an employee's plan and recorded work days.
 * OdchyłkiDoNadgodzinBezDoplaty sums selected zones on planned working days, excluding Sundays,
 * where the calendar feature NadgodzinyBezDoplaty is on. OdchyłkiDoNadgodzin totals time day by
 * day and subtracts the period norm from the plan calculator. GetNdoAllDayTime supplies the extra
 * zone time that OdchyłkiDoNadgodzin adds for each recorded day. In both period methods the plan
 * calculator must be loaded for the period before days are indexed.
 */
using Soneta.Kalend;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Place;
using System.Linq;
using Soneta.Types;

namespace dorbenor.general.place
{
    public static partial class Tools
    {
        public static Time OdchyłkiDoNadgodzinBezDoplaty(Soneta.Types.FromTo okres, Pracownik pracownik)
        {
            var result = Soneta.Types.Time.Zero;
            KalkulatorPlanu kalk = pracownik.Czasy.KalkPlanu;
            // Loads the plan for the whole period so that kalk[day] and the norm cover every day
            // iterated.
            kalk.LoadOkres(okres);

            // The empty code also counts zones whose definition code is an empty string.
            string[] strefy = { "NDO", "NP", "" };

            foreach (var day in okres)
            {
                var dayPlan = kalk[day];
                var dzienPracy = pracownik.DniPracy[day];
                // The calendar feature is read from the employee's history at that day, so a
                // change of contract mid-period switches days on or off individually.
                if (dzienPracy != null && dayPlan.Definicja.Typ == TypDnia.Pracy && (day.DayOfWeek != System.DayOfWeek.Sunday) && pracownik[day].Etat.Kalendarz.Features.GetBool("NadgodzinyBezDoplaty"))
                {
                    var strefyPracownika = dzienPracy.Strefy.Where(x => strefy.Contains(x.Definicja.Kod));
                    foreach (var strefa in strefyPracownika)
                    {
                        result += strefa.Czas;
                    }
                }
            }
            return result;
        }



        public static Time OdchyłkiDoNadgodzin(Soneta.Types.FromTo okres, Pracownik pracownik)
        {
            var result = Soneta.Types.Time.Zero;
            KalkulatorPlanu kalk = pracownik.Czasy.KalkPlanu;
            kalk.LoadOkres(okres);
            foreach (var day in okres)
            {
                var dayPlan = kalk[day];
                var dzienPracy = pracownik.DniPracy[day];
                if (dzienPracy == null)
                {
                    // A day without a work record counts its planned time in full.
                    result += dayPlan.Czas;
                }
                else
                {
                    // Only partial-day absences add their time; full-day absences contribute
                    // nothing here.
                    foreach (OkresNieobecności nieob in pracownik.Czasy.KalkPracy.Nieobecnosci(new FromTo(day, day), true))
                    {
                        Nieobecnosc nie = (Nieobecnosc)nieob;
                        if (!nie.Całodzienna())
                            result += nie.Czas;
                    }
                    result += dzienPracy.Czas;
                    // Adds the time of the NOD, PNDW and (when found) ZWP zones of the day.
                    result += GetNdoAllDayTime(dzienPracy, pracownik.Session);
                }
            }

            CzasDni norma = kalk.Norma(okres);
            // Example: 176 hours counted against a 168-hour norm gives 8; fewer hours than the
            // norm give a negative result.
            return result - norma.Czas;
        }

        public static Time GetNdoAllDayTime(DzienPracy dzien, Session ses)
        {
            var kadry = KadryModule.GetInstance(ses);


            DefinicjaStrefy nod = kadry.Kalend.DefinicjeStref.WgKodu["NOD"].FirstOrDefault();
            DefinicjaStrefy pndw = kadry.Kalend.DefinicjeStref.WgKodu["PNDW"].FirstOrDefault();
            DefinicjaStrefy zwp = null;
            try
            {
                // First throws when no definition has the code "ZWP"; the catch then looks the
                // definition up by a fixed identifier.
                zwp = kadry.Kalend.DefinicjeStref.WgKodu["ZWP"].First();
            }
            catch
            {
                if (zwp == null)
                    zwp = kadry.Kalend.DefinicjeStref[new System.Guid("d5ad8389-a2aa-4085-842e-0e0a473baa4f")];
            }


            // Without a ZWP definition, only NOD and PNDW zones are summed.
            if (zwp != null)
            {
                return dzien.Strefy.Where(strefa => strefa.Definicja == nod || strefa.Definicja == pndw || strefa.Definicja == zwp).Aggregate(Time.Zero, (current, strefa) => current + strefa.Czas);
            }
            else
            {
                return dzien.Strefy.Where(strefa => strefa.Definicja == nod || strefa.Definicja == pndw).Aggregate(Time.Zero, (current, strefa) => current + strefa.Czas);
            }

        }
    }
}
