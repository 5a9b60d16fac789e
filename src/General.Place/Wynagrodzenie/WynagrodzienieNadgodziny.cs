/*
 * Fills overtime payroll components. Each method sets Podstawa1 to the grade hourly rate plus the
 * additions' hourly rate, sets a percentage where one applies, and sets the time. With the
 * WgOkresu setting, the rates use the list period and the time is accumulated month by month over
 * the calendar year of element.Okres.From. Otherwise, the rates use the element or component
 * period and one call gives the time. The deviation and no-supplement methods do not consult the
 * configuration.
 */
using dorbenor.general.place.Nadgodziny;
using Soneta.Business;
using Soneta.Place;
using Soneta.Types;

namespace dorbenor.general.place
{
    public static class WynagrodzienieNadgodziny
    {

        public static void WyliczWynagrodzenie50(ref WypSkladnik skladnik, WypElement element)
        { 
            var srodowisko = new GeneralPlaceConfig(skladnik.Session);
            switch (srodowisko.NadgodzinyRodzajRozliczen)
            {
                case Enum.RodzajRozliczen.WgOkresu:
                    skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element, element.OkresListy);
                    skladnik.Podstawa1 += Tools.DodatekDoPostawyDodatek(element, element.OkresListy);
                    skladnik.Procent = new Percent(0.5m);

                    var rokL = new FromTo(element.Okres.From.FirstDayYear(), element.Okres.From.LastDayYear());
                    // The year is split into its twelve months and N50 from each is added onto
                    // skladnik.Czas, so the sum builds on whatever time the component already
                    // holds.
                    foreach (var okres in rokL.ToPeriods().BreakByMonth())
                    {
                        var wynik = NadgodzinyOkres.NadgodzinyWylicz.NadgodzinyDobaOkres(element, skladnik, okres);
                        skladnik.Czas += wynik.N50;
                    }
                    break;

                default:
                    skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element);
                    // The additions part uses skladnik.Okres, while the grade-rate part uses
                    // element.Okres.
                    skladnik.Podstawa1 += Tools.DodatekDoPostawyDodatek(element, skladnik.Okres);
                    skladnik.Procent = new Percent(0.5m);

                    // A single call over the component's own period gives the time, which replaces
                    // the previous value.
                    var wynikDzien = NadgodzinyWylicz.NadgodzinyDobaOkres(element, skladnik);
                    skladnik.Czas = wynikDzien.N50;
                    break;

            }
        }

        public static void WyliczWynagrodzenie100(ref WypSkladnik skladnik, WypElement element)
        {
      

            var srodowisko = new GeneralPlaceConfig(skladnik.Session);

            switch (srodowisko.NadgodzinyRodzajRozliczen)
            {
                case Enum.RodzajRozliczen.WgOkresu:
                    skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element, element.OkresListy);
                    skladnik.Podstawa1 += Tools.DodatekDoPostawyDodatek(element, element.OkresListy);
                    skladnik.Procent = new Percent(1m);

                    var rokL = new FromTo(element.Okres.From.FirstDayYear(), element.Okres.From.LastDayYear());
                    // Same monthly accumulation as the 50% case, but it sums N100.
                    foreach (var okres in rokL.ToPeriods().BreakByMonth())
                    {
                        var wynik = NadgodzinyOkres.NadgodzinyWylicz.NadgodzinyDobaOkres(element, skladnik, okres);
                        skladnik.Czas += wynik.N100;
                    }
                    break;

                default:
                    skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element);
                    skladnik.Podstawa1 += Tools.DodatekDoPostawyDodatek(element, skladnik.Okres);
                    skladnik.Procent = new Percent(1m);

                    var wynikDzien = NadgodzinyWylicz.NadgodzinyDobaOkres(element, skladnik);
                    skladnik.Czas = wynikDzien.N100;
                    break;

            }
        }

        /// <summary>
        /// Sets no percentage; the time is the overtime deviation, which can be negative when work
        /// falls short of the norm.
        /// </summary>
        public static void WyliczWynagrodzenieOdchylki(ref WypSkladnik skladnik, WypElement element)
        {
            skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element);
            skladnik.Podstawa1 += Tools.DodatekDoPostawyDodatek(element, element.Okres);
            skladnik.Czas = Tools.OdchyłkiDoNadgodzin(element.Okres, element.Pracownik);
        }

        public static void WyliczWynagrodzenieNadgodzinyBezDoplaty(ref WypSkladnik skladnik, WypElement element)
        {
            skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element);
            skladnik.Podstawa1 += Tools.DodatekDoPostawyDodatek(element, element.Okres);
            // Paid at 100% for the zone time returned by OdchyłkiDoNadgodzinBezDoplaty.
            skladnik.Procent = new Percent(1m);
            skladnik.Czas = Tools.OdchyłkiDoNadgodzinBezDoplaty(element.Okres, element.Pracownik);
        }

    }
}
