/*
 * Returns a day's NOD time only on a free day or holiday that also has NP or PNt time, and zero
 * otherwise.
 */
using System.Linq;
using Soneta.Business;
using Soneta.Kalend;
using Soneta.Types;

namespace dorbenor.general.place.NadgodzinyOkres
{
    public class ToolsNdo
    {
        /// <summary>
        /// Looks up the three zone definitions by code on every call. Example: on a holiday with
        /// NOD 3h and NP 1h the result is 3h; with NOD 3h and no NP or PNt it is 0; on a working
        /// day it is 0.
        /// </summary>
        public static Time GetNdoTime(Dzien dzien, Session ses)
        {
            var kadryModule = Soneta.Kadry.KadryModule.GetInstance(ses);

            var nod = kadryModule.Kalend.DefinicjeStref.WgKodu["NOD"].FirstOrDefault();
            var np = kadryModule.Kalend.DefinicjeStref.WgKodu["NP"].FirstOrDefault();
            var pn = kadryModule.Kalend.DefinicjeStref.WgKodu["PNt"].FirstOrDefault();

            Time czasNdo = Time.Zero;
            Time czasNPcalosc = Time.Zero;


            if ((dzien.Definicja.Typ == TypDnia.Wolny) || (dzien.Definicja.Typ == TypDnia.Święto))
            {
                foreach (Dzien.Strefa strefa in dzien)
                {
                    if (strefa.Definicja == nod)
                    {
                        czasNdo = czasNdo + strefa.Czas;
                    }
                    if (strefa.Definicja == np)
                    {
                        czasNPcalosc = czasNPcalosc + strefa.Czas;
                    }
                    if (strefa.Definicja == pn)
                    {
                        czasNPcalosc = czasNPcalosc + strefa.Czas;
                    }
                }
            }

            if ((czasNPcalosc > Time.Zero) && (czasNdo > Time.Zero))
            {
                return czasNdo;
            }

            return Time.Zero;
        }
    }
}
