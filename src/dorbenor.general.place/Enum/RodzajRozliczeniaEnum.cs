/*
 * Two captioned settlement kinds, WgDaty and WgOkresu, with implicit values 0 and 1.
 */
using Soneta.Types;

namespace dorbenor.general.place.Enum
{
    public enum RodzajRozliczen
    {
        [Caption("WgDaty")]
        WgDaty,

        [Caption("WgOkresu")]
        WgOkresu
    }
}
