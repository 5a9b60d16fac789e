// Stand-in for enova365: Soneta.Place, the payroll element definitions, elements and components.
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Kadry;
using Soneta.Types;

namespace Soneta.Place
{
    public enum RodzajŹródłaWypłaty
    {
        Zwykłe,
        WyrównanieZaspokojone,
        DodanieRóżnicyZUprzednichDrukowań
    }

    public class PlaceModule : Module
    {
        private static readonly ModuleInfo info = new ModuleInfo(session => new PlaceModule(session));

        private PlaceModule(Session session) : base(session) { }
        public static PlaceModule GetInstance(ISessionable session) => (PlaceModule)session.Session.Modules[info];
        public DefinicjeElementow DefElementow { get; } = new DefinicjeElementow();
    }

    public class DefinicjaElementu : IRow
    {
        public string Nazwa { get; set; }
        /// <summary>The name of the algorithm that computes the element.</summary>
        public string Algorytm { get; set; }
        public RodzajŹródłaWypłaty RodzajZrodla { get; set; }
        public override string ToString() => Nazwa;
    }

    public class DefinicjeElementow
    {
        private readonly List<DefinicjaElementu> definicje = new List<DefinicjaElementu>();

        public void Add(DefinicjaElementu definicja) => definicje.Add(definicja);
        public DefinicjeWgNazwy WgKodu => new DefinicjeWgNazwy(definicje.OrderBy(d => d.Nazwa));
    }

    /// <summary>The definitions in the order of their names.</summary>
    public class DefinicjeWgNazwy
    {
        private readonly IEnumerable<DefinicjaElementu> definicje;

        internal DefinicjeWgNazwy(IEnumerable<DefinicjaElementu> definicje) => this.definicje = definicje;
        public SubTable<DefinicjaElementu> this[RowCondition warunek] => new SubTable<DefinicjaElementu>(definicje.Where(warunek.IsTrue));
    }

    public class WypElement
    {
        public Pracownik Pracownik { get; set; }
        public Session Session => Pracownik.Session;
        public DefinicjaElementu Definicja { get; set; }
        public FromTo Okres { get; set; }
        /// <summary>The period of the payroll list.</summary>
        public FromTo OkresListy { get; set; }
    }

    public class WypElementDodatekAutomatyczny : WypElement
    {
    }

    public class WypSkladnik
    {
        public WypSkladnik(WypElement element)
        {
            Session = element.Session;
            Okres = element.Okres;
        }

        public Session Session { get; }
        public FromTo Okres { get; set; }
        /// <summary>The hourly rate.</summary>
        public DoubleCy Podstawa1 { get; set; }
        public Time Czas { get; set; }
        public Percent Procent { get; set; }
    }
}
