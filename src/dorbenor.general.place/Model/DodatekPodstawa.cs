/*
 * Table and row classes for an allowance base record tied to a payroll element definition, built
 * on the module's base types; the row also supplies a lookup list of element definitions.
 */
using Soneta.Business;
using Soneta.Place;
using dorbenor.general.place.PlaceGeneral;

namespace dorbenor.general.place.Model
{
    public class DodatkiPodstawa : PlaceGeneralModule.DodatekPodstawaTable
    {
        public DodatkiPodstawa() : base()
        { }
    }

    public class DodatekPodstawa : PlaceGeneralModule.DodatekPodstawaRow
    {
        public DodatekPodstawa(RowCreator creator) : base(creator)
        {
        }

        public DodatekPodstawa([Required()] DefinicjaElementu elementwyplaty) : base(elementwyplaty)
        {
        }

        public object GetListElementWliczany()
        {

            // Only definitions whose source kind is WyrównanieZaspokojone or
            // DodanieRóżnicyZUprzednichDrukowań are listed; the two equality conditions are joined
            // with OR and applied to the WgKodu index before the view is created.
            RowCondition rc = new FieldCondition.Equal("RodzajZrodla", RodzajŹródłaWypłaty.WyrównanieZaspokojone);
            rc |= new FieldCondition.Equal("RodzajZrodla", RodzajŹródłaWypłaty.DodanieRóżnicyZUprzednichDrukowań);

            return PlaceModule.GetInstance(Session).DefElementow.WgKodu[rc].CreateView();
        }
    }
}
