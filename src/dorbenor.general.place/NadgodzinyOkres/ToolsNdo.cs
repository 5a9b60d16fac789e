using System.Linq;
using Soneta.Business;
using Soneta.Kalend;
using Soneta.Types;

namespace dorbenor.general.place.NadgodzinyOkres
{
    public class ToolsNdo
    {
        public static Time GetNdoTime(Dzien dzien, Session ses)
        {
            var kadryModule = Soneta.Kadry.KadryModule.GetInstance(ses);

            var ndSob = kadryModule.Kalend.DefinicjeStref.WgKodu["NOD"].FirstOrDefault();
            var ndNp = kadryModule.Kalend.DefinicjeStref.WgKodu["NP"].FirstOrDefault();
            var ndPn = kadryModule.Kalend.DefinicjeStref.WgKodu["PNt"].FirstOrDefault();

            Time czyDoba = Time.Zero;
            Time czyNrod = Time.Zero;


            if ((dzien.Definicja.Typ == TypDnia.Wolny) || (dzien.Definicja.Typ == TypDnia.Święto))
            {
                foreach (Dzien.Strefa strefa in dzien)
                {
                    if (strefa.Definicja == ndSob)
                    {
                        czyDoba = czyDoba + strefa.Czas;
                    }
                    if (strefa.Definicja == ndNp)
                    {
                        czyNrod = czyNrod + strefa.Czas;
                    }
                    if (strefa.Definicja == ndPn)
                    {
                        czyNrod = czyNrod + strefa.Czas;
                    }
                }
            }

            if ((czyNrod > Time.Zero) && (czyDoba > Time.Zero))
            {
                return czyDoba;
            }

            return Time.Zero;
        }
    }
}
