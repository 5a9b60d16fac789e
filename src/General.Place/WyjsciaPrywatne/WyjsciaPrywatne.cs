/*
 * Fills a private-exit deduction component. It sums the time of zones defined as "ZWP" over the
 * work days in the component's period and sets the rate from PodstawaNormaKodeksowa.
 */
using Soneta.Place;
using Soneta.Business;
using Soneta.Kalend;
using Soneta.Kadry;
using System.Linq;
using Soneta.Types;

namespace dorbenor.general.place
{
    public static class WyjsciaPrywatne
    {
        public static void PotracenieWyjsciePrywatne(ref WypSkladnik skladnik, WypElementDodatekAutomatyczny element)
        {
            var mod = KalendModule.GetInstance(element.Session);

            var defStrefyWyjsciePrywatne = mod.DefinicjeStref.WgKodu["ZWP"].FirstOrDefault();
            // Without a ZWP definition the component is returned unchanged.
            if (defStrefyWyjsciePrywatne == null)
                return;

            // Only work days that contain at least one ZWP zone are visited.
            var dni = element.Pracownik.DniPracy[skladnik.Okres].Where(x => x.Strefy.Count(y => y.Definicja == defStrefyWyjsciePrywatne) > 0);

            Time wyjściePrywatne = Time.Zero;
            foreach (DzienPracy dp in dni)
            {
                foreach (Soneta.Kalend.StrefaPracy sp in dp.Strefy)
                {
                    if (sp.Definicja == defStrefyWyjsciePrywatne) wyjściePrywatne += sp.Czas;
                }
            }

            // The rate uses element.Okres, while the time uses skladnik.Okres.
            skladnik.Podstawa1 = Tools.PodstawaNormaKodeksowa(element);
            skladnik.Czas = wyjściePrywatne;
        }
    }
}
