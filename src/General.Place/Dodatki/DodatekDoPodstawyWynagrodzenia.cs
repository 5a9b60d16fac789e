using System.Linq;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Place;
using dorbenor.general.place.Model;
using Soneta.Types;
using System.Globalization;
using dorbenor.general.place.PlaceGeneral;

namespace dorbenor.general.place
{
    public static partial class Tools
    {
        /// <summary>
        /// The employee's history record at element.Okres.To supplies the rate, disability degree
        /// and contract. The month of element.Okres supplies the norm.
        /// </summary>
        internal static DoubleCy PodstawaNormaKodeksowa(WypElement element)
        {
            // The grade rate is converted to double by formatting it and parsing it back in the
            // current culture.
            double stawkaPracownika = double.Parse(element.Pracownik[element.Okres.To].Etat.Zaszeregowanie.Stawka.Value.ToString(CultureInfo.CurrentCulture));
            var pracHistoria = element.Pracownik[element.Okres.To];
            if (pracHistoria.StopienNiepelnosp.Stopien == StNiepełnosprawności.I || pracHistoria.StopienNiepelnosp.Stopien == StNiepełnosprawności.II)
            {
                // The fraction and the daily norm are passed into NormaWym, so its hours are used
                // directly with no further scaling.
                var normaPracownika = Soneta.Kalend.KalkulatorKodeksowy.NormaWym(pracHistoria.Etat.Wymiar,
                    pracHistoria.Etat.Kalendarz.NormaDobowa, element.Okres.ToYearMonth());

                if (normaPracownika.Czas == Time.Zero)
                {
                    return DoubleCy.Zero;
                }

                return new DoubleCy(stawkaPracownika / normaPracownika.Czas.TotalHours);
            }
            else
            {
                var normaPracownika = Soneta.Kalend.KalkulatorKodeksowy.Norma(element.Okres.ToYearMonth());

                if (normaPracownika.Czas == Time.Zero)
                {
                    return DoubleCy.Zero;
                }

                // Example: rate 6000 with a 168-hour norm at half time gives 6000 / (168 * 0.5) =
                // 6000 / 84 ≈ 71.43 per hour.
                return new DoubleCy(stawkaPracownika / (normaPracownika.Czas.TotalHours * (double)element.Pracownik[element.Okres.To].Etat.Wymiar));
            }


        }

        /// <summary>
        /// Same calculation, but the history record is taken at okres.To and the norm is taken for
        /// the month of okres.
        /// </summary>
        internal static DoubleCy PodstawaNormaKodeksowa(WypElement element, FromTo okres)
        {
            double stawkaPracownika = double.Parse(element.Pracownik[okres.To].Etat.Zaszeregowanie.Stawka.Value.ToString(CultureInfo.CurrentCulture));
            var pracHistoria = element.Pracownik[okres.To];
            if (pracHistoria.StopienNiepelnosp.Stopien == StNiepełnosprawności.I || pracHistoria.StopienNiepelnosp.Stopien == StNiepełnosprawności.II)
            {
                var normaPracownika = Soneta.Kalend.KalkulatorKodeksowy.NormaWym(pracHistoria.Etat.Wymiar,
                    pracHistoria.Etat.Kalendarz.NormaDobowa, okres.ToYearMonth());

                if (normaPracownika.Czas == Time.Zero)
                {
                    return DoubleCy.Zero;
                }

                return new DoubleCy(stawkaPracownika / normaPracownika.Czas.TotalHours);
            }
            else
            {
                var normaPracownika = Soneta.Kalend.KalkulatorKodeksowy.Norma(okres.ToYearMonth());

                if (normaPracownika.Czas == Time.Zero)
                {
                    return DoubleCy.Zero;
                }

                return new DoubleCy(stawkaPracownika / (normaPracownika.Czas.TotalHours * (double)element.Pracownik[okres.To].Etat.Wymiar));
            }
        }

        public static DoubleCy DodatekDoPostawyDodatek(WypElement element, FromTo okres)
        {
            // The payroll element types configured as counted into the base for this element's
            // definition.
            var pozycje = PlaceGeneralModule.GetInstance(element.Session).DodatkiPodstawa.WgElementWyplaty[element.Definicja].ToList().Select(x => x.ElementWliczany);
            var dodatki = element.Pracownik.Dodatki.Cast<Soneta.Kadry.Dodatek>().ToArray();
            double val = 0.0;
            foreach (var dodatek in dodatki)
            {
                FromTo dodatekOkres = dodatek.Historia[okres.To].Okres;
                // An addition counts only if its history record at okres.To covers the whole okres
                // and points to an element that has an algorithm.
                if (dodatekOkres.Contains(okres) && dodatek?.Historia[okres.To]?.Element?.Algorytm != null)
                {
                    if (pozycje.Contains(dodatek.Historia[okres.To].Element))
                    {
                        // Adds the addition's base amount, converted through current-culture text
                        // like the grade rate.
                        val += double.Parse(dodatek.Historia[okres.To].Podstawa.Value.ToString(CultureInfo.CurrentCulture));
                    }
                }
            }
            var pracHistoria = element.Pracownik[okres.To];
            if (pracHistoria.StopienNiepelnosp.Stopien == StNiepełnosprawności.I || pracHistoria.StopienNiepelnosp.Stopien == StNiepełnosprawności.II)
            {
                var normaPracownika = Soneta.Kalend.KalkulatorKodeksowy.NormaWym(pracHistoria.Etat.Wymiar,
                 pracHistoria.Etat.Kalendarz.NormaDobowa,
                 okres.ToYearMonth());

                if (normaPracownika.Czas == Time.Zero)
                {
                    return DoubleCy.Zero;
                }

                // Example: additions summing 840 over a 168-hour norm give 5 per hour.
                return new DoubleCy(val / normaPracownika.Czas.TotalHours);
            }
            else
            {
                var normaPracownika = Soneta.Kalend.KalkulatorKodeksowy.Norma(okres.ToYearMonth());

                if (normaPracownika.Czas == Time.Zero)
                {
                    return DoubleCy.Zero;
                }

                // Divided like the grade rate, so 840 at half time with a 168-hour norm gives 840
                // / 84 = 10.
                return new DoubleCy(val / (normaPracownika.Czas.TotalHours * (double)element.Pracownik[okres.To].Etat.Wymiar));
            }
        }
    }
}
