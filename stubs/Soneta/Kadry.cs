// Stand-in for enova365: Soneta.Kadry, employees with their contract history, allowances and days.
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Kalend;
using Soneta.Place;
using Soneta.Types;

namespace Soneta.Kadry
{
    public class KadryModule : Module
    {
        private static readonly ModuleInfo info = new ModuleInfo(session => new KadryModule(session));

        private KadryModule(Session session) : base(session) { }
        public static KadryModule GetInstance(ISessionable session) => (KadryModule)session.Session.Modules[info];
        public KalendModule Kalend => KalendModule.GetInstance(Session);

        public abstract class PracHistoriaRow : ISessionable
        {
            protected PracHistoriaRow(Pracownik pracownik) => Pracownik = pracownik;

            public Pracownik Pracownik { get; }
            public Session Session => Pracownik.Session;
            /// <summary>The days in which the record is in force.</summary>
            public FromTo Aktualnosc { get; set; }
            public Niepełnosprawność StopienNiepelnosp { get; } = new Niepełnosprawność();
            public Etat Etat { get; } = new Etat();
        }
    }

    public class PracHistoria : KadryModule.PracHistoriaRow
    {
        public PracHistoria(Pracownik pracownik) : base(pracownik) { }
    }

    public enum StNiepełnosprawności
    {
        Brak,
        I,
        II
    }

    public class Niepełnosprawność
    {
        public StNiepełnosprawności Stopien { get; set; }
    }

    public class Zaszeregowanie
    {
        /// <summary>The monthly rate.</summary>
        public Currency Stawka { get; set; }
    }

    public class Etat
    {
        public Zaszeregowanie Zaszeregowanie { get; } = new Zaszeregowanie();
        public Fraction Wymiar { get; set; } = new Fraction(1, 1);
        public Kalendarz Kalendarz { get; set; }
        public FromTo OkresZatrudnienia { get; set; }
        /// <summary>The calendar's daily norm at the part-time factor.</summary>
        public Time NormaDobowa => Kalendarz.NormaDobowa * (double)Wymiar;
        /// <summary>Five daily norms: the week of the Labour Code.</summary>
        public Time NormaTygodniowa => NormaDobowa * 5;
        public Time NormaDobowaTygodniowa => NormaTygodniowa * (1 / 5.0);
    }

    /// <summary>Records in force by dates: before the first the first, after the last the last.</summary>
    public class Historia<T>
    {
        private readonly List<T> rows = new List<T>();
        private readonly Func<T, FromTo> okres;

        internal Historia(Func<T, FromTo> okres) => this.okres = okres;

        public void Add(T row)
        {
            rows.Add(row);
            rows.Sort((a, b) => okres(a).From.CompareTo(okres(b).From));
        }

        public T this[Date data] => rows.LastOrDefault(r => okres(r).From <= data) ?? rows.FirstOrDefault();
        public IEnumerable<T> GetIntersectedRows(FromTo zakres) => rows.Where(r => (okres(r) * zakres) != FromTo.Empty);
    }

    public class CzasyPracownika
    {
        private readonly Pracownik pracownik;

        internal CzasyPracownika(Pracownik pracownik) => this.pracownik = pracownik;
        public KalkulatorPlanu KalkPlanu => new KalkulatorPlanu(pracownik);
        public KalkulatorPracy KalkPracy => new KalkulatorPracy(pracownik);
    }

    public class Pracownik : ISessionable
    {
        public Pracownik(Session session)
        {
            Session = session;
            Historia = new Historia<PracHistoria>(h => h.Aktualnosc);
            Czasy = new CzasyPracownika(this);
        }

        public Session Session { get; }
        public string Kod { get; set; }
        public Historia<PracHistoria> Historia { get; }
        public PracHistoria this[Date data] => Historia[data];
        public CzasyPracownika Czasy { get; }
        public DniPracy DniPracy { get; } = new DniPracy();
        public List<Nieobecnosc> Nieobecnosci { get; } = new List<Nieobecnosc>();
        public List<ZestawieniePracy> ZestawieniaPracy { get; } = new List<ZestawieniePracy>();
        public List<Dodatek> Dodatki { get; } = new List<Dodatek>();
        public override string ToString() => Kod;
    }

    public class Dodatek
    {
        public Historia<DodatekHistoria> Historia { get; } = new Historia<DodatekHistoria>(h => h.Okres);
    }

    public class DodatekHistoria
    {
        public FromTo Okres { get; set; }
        public DefinicjaElementu Element { get; set; }
        /// <summary>The monthly amount of the allowance.</summary>
        public Currency Podstawa { get; set; }
    }
}
