/*
 * Two captioned choices for settling night work: WgZasadniczej or WgNominalnej.
 */
using Soneta.Types;

namespace dorbenor.general.place.Enum
{
    public enum NocneRozliczenie
    {
        [Caption("WgZasadniczej")]
        WgZasadniczej = 0,

        [Caption("WgNominalnej")]
        WgNominalnej = 1
    }
}
