/*
 * Sets the night-work component's hourly base, grade rate plus additions, and its time. With the
 * WgOkresu setting, both rates are taken over the list period, and the time comes from the
 * NocneWylicz class in the NadgodzinyOkres namespace. Any other setting uses element.Okres and the
 * NocneWylicz class in the Nadgodziny namespace. In both cases the time is computed for
 * element.Okres.
 */
using dorbenor.general.place.Nadgodziny;
using Soneta.Business;
using Soneta.Place;
using Soneta.Types;

namespace dorbenor.general.place
{
    public class WynagrodzenieNocne
    {
        public static void WyliczWynagrodzenieNocne(ref WypSkladnik skladnik, WypElement element)
        {
            var srodowisko = new GeneralPlaceConfig(skladnik.Session);

            switch (srodowisko.NadgodzinyRodzajRozliczen)
            {
                case Enum.RodzajRozliczen.WgOkresu:
                    skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element, element.OkresListy);
                    skladnik.Podstawa1 += Tools.DodatekDoPostawyDodatek(element, element.OkresListy);

                    skladnik.Czas = NadgodzinyOkres.NocneWylicz.Nocne(element.Okres, element.Pracownik);
                    break;

                default:
                    skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element);
                    skladnik.Podstawa1 += Tools.DodatekDoPostawyDodatek(element, element.Okres);

                    skladnik.Czas = Nadgodziny.NocneWylicz.Nocne(element.Okres, element.Pracownik);
                    break;
            }
        }
    }
}
