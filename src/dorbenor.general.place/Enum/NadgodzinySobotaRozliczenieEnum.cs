/*
 * Two captioned options for settling Saturday overtime: WgKodeksu or always at 100%.
 */
using Soneta.Types;

namespace dorbenor.general.place.Enum
{
    public enum NadgodzinySobotaRozliczenie
    {
        [Caption("WgKodeksu")]
        WgKodeksu = 0,

        [Caption("Zawsze 100%")]
        Zawsze100 = 1
    }
}
