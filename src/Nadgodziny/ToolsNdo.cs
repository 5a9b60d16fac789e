/*
 * Returns the NOD zone time of a free day or holiday, but only when the same day also has NP or
 * PNt zone time; any other day type gives zero. Zone definitions are looked up by code from the
 * session on every call.
 */
using System.Diagnostics;
using System.Linq;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;

namespace dorbenor.general.place.Nadgodziny
{
    public class ToolsNdo
    {
        /// <summary>
        /// Zwraca NDO dla pracownika na podstawie definicji stref NOD, NP, PNt
        /// </summary>
        public static Time GetNdoTime(Dzien dzien, Session ses)
        {

            var km = KadryModule.GetInstance(ses);

            DefinicjaStrefy nod = km.Kalend.DefinicjeStref.WgKodu["NOD"].FirstOrDefault();
            DefinicjaStrefy np = km.Kalend.DefinicjeStref.WgKodu["NP"].FirstOrDefault();
            DefinicjaStrefy pn = km.Kalend.DefinicjeStref.WgKodu["PNt"].FirstOrDefault();

            Time czasNdo = Time.Zero;
            Time czasNPcalosc = Time.Zero;

            switch (dzien.Definicja.Typ)
            {
                case TypDnia.Wolny:
                case TypDnia.Święto:
                    {
                        foreach (Dzien.Strefa element in dzien)
                        {
                            if (element.Definicja == nod)
                            {
                                czasNdo = czasNdo + element.Czas;
                            } // END IF -> Dodawanie NOD

                            if (element.Definicja == np)
                            {
                                czasNPcalosc = czasNPcalosc + element.Czas;
                            } // END IF -> Dodawanie NP

                            if (element.Definicja == pn)
                            {
                                czasNPcalosc = czasNPcalosc + element.Czas;
                            } // END If -> Dodawanie godzin za prace w nocy                           
                        }
                        // Both the NOD total and the combined NP and PNt total must be positive.
                        // For example, 4 hours of NOD with no NP or PNt gives zero, while 4 hours
                        // of NOD with 1 hour of NP gives 4 hours.
                        if (czasNPcalosc > Time.Zero && czasNdo > Time.Zero)
                        { return czasNdo; }
                        else
                        { return Time.Zero; }
                    }

                default: return Time.Zero;
            } // END Switch -> dzien.Definicja
        } // END GetNdoTime
    }
}
