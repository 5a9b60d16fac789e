/*
 * Sums the time of a calendar day's zones whose definition is the first one coded "NP" or "PNt".
 * Any total that is not positive is returned as zero.
 */
using Soneta.Business;
using Soneta.Place;
using Soneta.Kalend;
using Soneta.Kadry;
using System.Linq;
using Soneta.Types;

namespace dorbenor.general.place
{
    public static partial class Tools
    {
        public static Time GetNPTimeRozliczeniaDobowe(Soneta.Kalend.Dzien dzien, Session ses)
        {
            var kadry = KadryModule.GetInstance(ses);

            DefinicjaStrefy definicjaNP = kadry.Kalend.DefinicjeStref.WgKodu["NP"].FirstOrDefault();
            DefinicjaStrefy definicjaPNt = kadry.Kalend.DefinicjeStref.WgKodu["PNt"].FirstOrDefault();
            // A zone can match only one of the two definitions when they differ, so its time is
            // added once. If both lookups return the same definition, it is added twice.
            Time result = Time.Zero;
            foreach (Dzien.Strefa strefa in dzien)
            {
                if (strefa.Definicja == definicjaNP)
                {
                    result += strefa.Czas;
                }
                if (strefa.Definicja == definicjaPNt)
                {
                    result += strefa.Czas;
                }
            }

            // Negative or zero totals are clamped to Time.Zero.
            return result <= Time.Zero ? Time.Zero : result;
        }
    }
}
