// Stand-in for enova365: Soneta.Kalend, zone and day definitions, calendars with their plans and
// settings, the days worked, and the calculators of plan, work time and the Labour Code norm.
using System.Collections;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Kadry;
using Soneta.Types;

namespace Soneta.Kalend
{
    public enum TypDnia
    {
        Pracy,
        Wolny,
        Święto
    }

    public enum AlgorytmNorma
    {
        Brak = 0,
        Faktycznie,
        Swiadczone,
        FaktyczniePresencja
    }

    public enum RozliczanieNadgodzin
    {
        N50,
        N50Do2003,
        N100
    }

    /// <summary>The balancing order of the daily overtime against the period's: the names list it.</summary>
    public enum BilansowanieNadgodzin
    {
        Brak,
        _50,
        _100,
        _100_50,
        _100_SW_50,
        _50_SW_100
    }

    public class KalendModule : Module
    {
        private static readonly ModuleInfo info = new ModuleInfo(session => new KalendModule(session));

        private KalendModule(Session session) : base(session) { }
        public static KalendModule GetInstance(ISessionable session) => (KalendModule)session.Session.Modules[info];

        public DefinicjeStref DefinicjeStref { get; } = new DefinicjeStref();
        public KalendConfig Config { get; } = new KalendConfig();
        public Kalendarze Kalendarze { get; } = new Kalendarze();
    }

    public class KalendConfig
    {
        public NadgodzinyConfig Nadgodziny { get; } = new NadgodzinyConfig();
        public NocneConfig Nocne { get; } = new NocneConfig();
    }

    public class NadgodzinyConfig
    {
        public bool Dobowe100 { get; set; }
        public bool Nocne100 { get; set; }
        public bool PriorytetDobowychWDniWolne { get; set; }
        public bool PrzesunięcieTygodnia { get; set; }
    }

    public class NocneConfig
    {
        public bool Log { get; set; }
    }

    public class Kalendarze
    {
        public Kalendarz Standard { get; set; }
    }

    public class DefinicjaStrefy
    {
        public const int N50 = 1, N100 = 2, NSW = 3, Nocne = 4;

        public int ID { get; set; }
        public Guid Guid { get; set; } = Guid.NewGuid();
        public string Kod { get; set; }
        /// <summary>Whether the zone counts into work time.</summary>
        public bool Wchodzi { get; set; }
    }

    public class DefinicjeStref
    {
        private readonly List<DefinicjaStrefy> definicje = new List<DefinicjaStrefy>();

        public void Add(DefinicjaStrefy definicja) => definicje.Add(definicja);
        public DefinicjaStrefy this[int id] => definicje.FirstOrDefault(d => d.ID == id);
        public DefinicjaStrefy this[Guid guid] => definicje.FirstOrDefault(d => d.Guid == guid);
        public ILookup<string, DefinicjaStrefy> WgKodu => definicje.ToLookup(d => d.Kod);
    }

    public class DefinicjaDnia
    {
        public string Kod { get; set; }
        public TypDnia Typ { get; set; }
    }

    public interface IStrefaExt
    {
        DefinicjaStrefy Definicja { get; }
        Time Czas { get; }
    }

    /// <summary>A planned or worked day: its definition and its zones.</summary>
    public class Dzien : IEnumerable<IStrefaExt>
    {
        private readonly List<Strefa> strefy;

        public Dzien(DefinicjaDnia definicja, params Strefa[] strefy) : this(definicja, (IEnumerable<Strefa>)strefy) { }

        internal Dzien(DefinicjaDnia definicja, IEnumerable<Strefa> strefy)
        {
            Definicja = definicja;
            this.strefy = strefy.ToList();
        }

        public class Strefa : IStrefaExt
        {
            public Strefa(DefinicjaStrefy definicja, Time od, Time czas)
            {
                Definicja = definicja;
                Od = od;
                Czas = czas;
            }

            public DefinicjaStrefy Definicja { get; }
            public Time Od { get; }
            public Time Czas { get; }
            public static implicit operator FromTime(Strefa strefa) => new FromTime(strefa.Od, strefa.Czas);
        }

        public Date Data { get; internal set; }
        public DefinicjaDnia Definicja { get; }
        /// <summary>The monthly summary of work that covers the day, if any.</summary>
        public object Tag { get; internal set; }
        public Time ZPrzeniesienia { get; internal set; }
        public Time DoPrzeniesienia { get; internal set; }
        public Time NiewliczaneDoNadgodzin { get; internal set; }
        public Time BezDopłatyDoNadgodzin { get; internal set; }
        public IEnumerable<Nieobecnosc> Nieobecności { get; internal set; } = Array.Empty<Nieobecnosc>();

        /// <summary>The time of the zones of that definition, or Empty where there are none.</summary>
        public Time this[DefinicjaStrefy definicja] =>
            definicja == null || !strefy.Any(s => s.Definicja == definicja)
                ? Time.Empty
                : strefy.Where(s => s.Definicja == definicja).Aggregate(Time.Zero, (t, s) => t + s.Czas);

        /// <summary>The zones that count into work time.</summary>
        public Time Czas => strefy.Where(s => s.Definicja.Wchodzi).Aggregate(Time.Zero, (t, s) => t + s.Czas);

        internal Dzien Na(Date data) => new Dzien(Definicja, strefy) { Data = data };

        /// <summary>The zones less the time of an absence, cut from the end of the day's work.</summary>
        internal IEnumerable<Strefa> Bez(Time nieobecność)
        {
            var result = new List<Strefa>();
            foreach (var s in Enumerable.Reverse(strefy))
            {
                var cięcie = s.Definicja.Wchodzi ? (nieobecność < s.Czas ? nieobecność : s.Czas) : Time.Zero;
                nieobecność -= cięcie;
                if (s.Czas > cięcie) result.Insert(0, new Strefa(s.Definicja, s.Od, s.Czas - cięcie));
            }
            return result;
        }

        public IEnumerator<IStrefaExt> GetEnumerator() => strefy.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The overtime settings of a calendar.</summary>
    public class NadgodzinyKalendarza
    {
        public bool Rozliczaj { get; set; }
        public AlgorytmNorma AlgorytmDobowa { get; set; }
        public AlgorytmNorma AlgorytmTygodniowa { get; set; }
        public BilansowanieNadgodzin Bilansowanie { get; set; }
        public RozliczanieNadgodzin Rozliczanie { get; set; }
        /// <summary>The daily limit of overtime at 50 % where 100 % is not only for nights and holidays.</summary>
        public Time Nadgodz50 { get; set; }
        public bool DoboweMiesiecznie { get; set; }
        public bool SwiateczneMiesiecznie { get; set; }
        public bool NieujemneBilansowanieOkresowe { get; set; }
        public Date OdDnia { get; set; }
        public bool Rocznie { get; set; }
        /// <summary>The settlement period in months.</summary>
        public int Okres { get; set; } = 1;

        internal bool ToSamo(NadgodzinyKalendarza other) =>
            GetType().GetProperties().All(p => Equals(p.GetValue(this), p.GetValue(other)));
    }

    /// <summary>The night hours of a calendar; an end before the start falls on the next day.</summary>
    public class NocneKalendarza
    {
        private Time @do;

        public Time Od { get; set; }
        public Time Do { get => @do < Od ? @do + Time.Midnight : @do; set => @do = value; }
        /// <summary>The most night time counted in a day.</summary>
        public Time Limit { get; set; }
        public bool Rozliczaj { get; set; }
    }

    public abstract class KalendarzBase : ISessionable
    {
        protected KalendarzBase(Session session) => Session = session;

        public Session Session { get; }
        public string Nazwa { get; set; }
        public Guid Guid { get; set; } = Guid.NewGuid();
        public Time NormaDobowa { get; set; } = new Time(8, 0);
        public Features Features { get; } = new Features();
        /// <summary>The plan of each day of the week, and of the dates that differ from it.</summary>
        public Dictionary<DayOfWeek, Dzien> Tydzien { get; } = new Dictionary<DayOfWeek, Dzien>();
        public Dictionary<Date, Dzien> Dni { get; } = new Dictionary<Date, Dzien>();
        public NadgodzinyKalendarza Nadgodziny { get; } = new NadgodzinyKalendarza();
        public NocneKalendarza Nocne { get; } = new NocneKalendarza();

        internal Dzien Plan(Date data) => (Dni.TryGetValue(data, out var dzien) ? dzien : Tydzien[data.DayOfWeek]).Na(data);
        public override string ToString() => Nazwa;
    }

    public class Kalendarz : KalendarzBase
    {
        public Kalendarz(Session session) : base(session) { }
    }

    public readonly struct CzasDni
    {
        public CzasDni(Time czas, int dni)
        {
            Czas = czas;
            Dni = dni;
        }

        public Time Czas { get; }
        public int Dni { get; }
    }

    /// <summary>The plan of a calendar, day by day.</summary>
    public class KalkulatorKalendarza
    {
        private readonly Func<Date, KalendarzBase> kalendarz;
        private readonly Dictionary<Date, Dzien> dni = new Dictionary<Date, Dzien>();

        public KalkulatorKalendarza(KalendarzBase kalendarz) : this(_ => kalendarz) { }
        internal KalkulatorKalendarza(Func<Date, KalendarzBase> kalendarz) => this.kalendarz = kalendarz;

        public void LoadOkres(FromTo okres)
        {
            foreach (var data in okres) dni[data] = kalendarz(data).Plan(data);
        }

        public Dzien this[Date data] => dni.TryGetValue(data, out var dzien) ? dzien : dni[data] = kalendarz(data).Plan(data);
    }

    /// <summary>The plan of an employee: each day from the calendar of the record in force.</summary>
    public class KalkulatorPlanu : KalkulatorKalendarza
    {
        public KalkulatorPlanu(Pracownik pracownik) : base(data => pracownik[data].Etat.Kalendarz) { }

        /// <summary>The planned time of the period and its working days.</summary>
        public CzasDni Norma(FromTo okres) =>
            new CzasDni(okres.Aggregate(Time.Zero, (t, d) => t + this[d].Czas), okres.Count(d => this[d].Definicja.Typ == TypDnia.Pracy));
    }

    public class ZestawieniePracy
    {
        public FromTo Okres { get; set; }
        /// <summary>The zones worked in the whole period, booked on its first day.</summary>
        public List<Dzien.Strefa> Strefy { get; } = new List<Dzien.Strefa>();
    }

    public class OkresNieobecności
    {
        public FromTo Okres { get; set; }
    }

    public class Nieobecnosc : OkresNieobecności
    {
        /// <summary>The hours of an absence of part of a day; none for whole days.</summary>
        public Time Czas { get; set; }
        public bool Całodzienna() => Time.ZeroOrEmpty(Czas);
    }

    public class StrefaPracy
    {
        public StrefaPracy(DefinicjaStrefy definicja, Time odGodziny, Time czas)
        {
            Definicja = definicja;
            OdGodziny = odGodziny;
            Czas = czas;
        }

        public DefinicjaStrefy Definicja { get; }
        public Time OdGodziny { get; }
        public Time Czas { get; }
        public Features Features { get; } = new Features();
        /// <summary>The work that the zone records.</summary>
        public StrefaPracy Praca => this;
    }

    public class DzienPracy
    {
        public DzienPracy(Date data, params StrefaPracy[] strefy)
        {
            Data = data;
            Strefy = strefy.ToList();
        }

        public Date Data { get; }
        public List<StrefaPracy> Strefy { get; }
        public Time Czas => Strefy.Where(s => s.Definicja.Wchodzi).Aggregate(Time.Zero, (t, s) => t + s.Czas);
        public Time ZPrzeniesienia { get; set; }
        public Time DoPrzeniesienia { get; set; }
        public Time NiewliczaneDoNadgodzin { get; set; }
        public Time BezDopłatyDoNadgodzin { get; set; }
    }

    public class DniPracy
    {
        private readonly SortedDictionary<Date, DzienPracy> dni = new SortedDictionary<Date, DzienPracy>();

        public void Add(DzienPracy dzien) => dni.Add(dzien.Data, dzien);
        public DzienPracy this[Date data] => dni.TryGetValue(data, out var dzien) ? dzien : null;
        public IEnumerable<DzienPracy> this[FromTo okres] => dni.Values.Where(d => d.Data >= okres.From && d.Data <= okres.To);
    }

    public readonly struct Odchylka
    {
        public Odchylka(Time zPrzeniesienia, Time doPrzeniesienia, Time niewliczane, Time bezDopłaty)
        {
            ZPrzeniesienia = zPrzeniesienia;
            DoPrzeniesienia = doPrzeniesienia;
            NiewliczaneDoNadgodzin = niewliczane;
            BezDopłatyDoNadgodzin = bezDopłaty;
        }

        public Time ZPrzeniesienia { get; }
        public Time DoPrzeniesienia { get; }
        public Time NiewliczaneDoNadgodzin { get; }
        public Time BezDopłatyDoNadgodzin { get; }
    }

    /// <summary>The work time of an employee, day by day.</summary>
    public class KalkulatorPracy
    {
        public KalkulatorPracy(Pracownik pracownik) : this(pracownik, new Log()) { }

        public KalkulatorPracy(Pracownik pracownik, Log log)
        {
            Pracownik = pracownik;
            Log = log;
            Plan = new KalkulatorPlanu(pracownik);
        }

        public Pracownik Pracownik { get; }
        public Log Log { get; }
        public KalkulatorPlanu Plan { get; }

        public void LoadOkres(FromTo okres) => Plan.LoadOkres(okres);

        /// <summary>Checks that the day belongs to the period being calculated.</summary>
        public void Test(Dzien dzien, FromTo okres)
        {
            if (dzien.Data < okres.From || dzien.Data > okres.To)
                throw new ArgumentException($"Dzień {dzien.Data} jest poza okresem {okres}");
        }

        /// <summary>
        /// The worked day: the plan's definition with the zones of that day's work, of the monthly summary
        /// that starts on it, or else the plan's zones less the absences.
        /// </summary>
        public Dzien this[Date data]
        {
            get
            {
                var plan = Plan[data];
                var zestawienie = Pracownik.ZestawieniaPracy.FirstOrDefault(z => data >= z.Okres.From && data <= z.Okres.To);
                var nieobecności = Pracownik.Nieobecnosci.Where(n => data >= n.Okres.From && data <= n.Okres.To).ToArray();
                var praca = Pracownik.DniPracy[data];
                IEnumerable<Dzien.Strefa> strefy;
                if (zestawienie != null)
                    strefy = data == zestawienie.Okres.From ? zestawienie.Strefy : Enumerable.Empty<Dzien.Strefa>();
                else if (praca != null)
                    strefy = praca.Strefy.Select(s => new Dzien.Strefa(s.Definicja, s.OdGodziny, s.Czas));
                else
                    strefy = plan.Bez(NieobecnośćWDniu(plan, nieobecności));
                return new Dzien(plan.Definicja, strefy)
                {
                    Data = data,
                    Tag = zestawienie,
                    Nieobecności = nieobecności,
                    ZPrzeniesienia = praca?.ZPrzeniesienia ?? Time.Zero,
                    DoPrzeniesienia = praca?.DoPrzeniesienia ?? Time.Zero,
                    NiewliczaneDoNadgodzin = praca?.NiewliczaneDoNadgodzin ?? Time.Zero,
                    BezDopłatyDoNadgodzin = praca?.BezDopłatyDoNadgodzin ?? Time.Zero
                };
            }
        }

        public IEnumerable<Dzien> this[FromTo okres] => okres.Select(d => this[d]).ToArray();

        private static Time NieobecnośćWDniu(Dzien plan, Nieobecnosc[] nieobecności) =>
            nieobecności.Any(n => n.Całodzienna()) ? plan.Czas : nieobecności.Aggregate(Time.Zero, (t, n) => t + n.Czas);

        /// <summary>The work time of the period and the days worked.</summary>
        public CzasDni Praca(FromTo okres)
        {
            var dni = this[okres].ToArray();
            return new CzasDni(dni.Aggregate(Time.Zero, (t, d) => t + d.Czas), dni.Count(d => d.Czas > Time.Zero));
        }

        public Odchylka Odchylki(FromTo okres)
        {
            var dni = this[okres].ToArray();
            Time Suma(Func<Dzien, Time> czas) => dni.Aggregate(Time.Zero, (t, d) => t + czas(d));
            return new Odchylka(Suma(d => d.ZPrzeniesienia), Suma(d => d.DoPrzeniesienia),
                Suma(d => d.NiewliczaneDoNadgodzin), Suma(d => d.BezDopłatyDoNadgodzin));
        }

        /// <summary>The planned time of the absence days of the period.</summary>
        public CzasDni NormaNie(FromTo okres)
        {
            var czas = Time.Zero;
            var dni = 0;
            foreach (var data in okres)
            {
                var nieobecności = Pracownik.Nieobecnosci.Where(n => data >= n.Okres.From && data <= n.Okres.To).ToArray();
                if (nieobecności.Length == 0) continue;
                czas += NieobecnośćWDniu(Plan[data], nieobecności);
                dni++;
            }
            return new CzasDni(czas, dni);
        }

        /// <summary>The absences that fall in the period, whole days and parts of days alike.</summary>
        public IEnumerable<OkresNieobecności> Nieobecnosci(FromTo okres, bool wszystkie) =>
            Pracownik.Nieobecnosci.Where(n => (n.Okres * okres) != FromTo.Empty);
    }

    public class KalkulatorPracownika
    {
        public KalkulatorPracownika(Pracownik pracownik) => KalkPracy = new KalkulatorPracy(pracownik);
        public KalkulatorPracy KalkPracy { get; }
    }

    /// <summary>The base of the host's calculators: their log and the calendar module.</summary>
    public abstract class ModuleBase
    {
        protected ModuleBase(ISessionable session, Log log, string name)
        {
            Log = log;
            Module = KalendModule.GetInstance(session);
        }

        public Log Log { get; }
        public KalendModule Module { get; }
    }

    /// <summary>Rules of the overtime calculation that the host hands in through the session's services.</summary>
    public interface IKalkulatorNadgodzinService
    {
        Time WyliczNormęDobową(PracHistoria ph, Kalendarz kalendarz, KalkulatorPlanu plan, Date data);
        Time WyliczNormęZaOkresNieobecności(PracHistoria ph, Kalendarz kalendarz, KalkulatorPracy praca, FromTo okres);
    }

    public interface IKalkulatorNadgodzinService2 : IKalkulatorNadgodzinService
    {
        Time WyliczPodstawęZaOkres(PracHistoria ph, Kalendarz kalendarz, KalkulatorPracy praca, FromTo okres);
    }

    /// <summary>The Labour Code norm of a month in Poland.</summary>
    public static class KalkulatorKodeksowy
    {
        public static CzasDni Norma(YearMonth miesiąc) => NormaWym(new Fraction(1, 1), new Time(8, 0), miesiąc);

        /// <summary>The days of the norm at the daily norm times the part-time factor.</summary>
        public static CzasDni NormaWym(Fraction wymiar, Time normaDobowa, YearMonth miesiąc)
        {
            var okres = new FromTo(miesiąc.FirstDay, miesiąc.LastDay);
            var święta = Święta(miesiąc.Year);
            var dni = okres.Count(d => d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday)
                      - okres.Count(d => d.DayOfWeek != DayOfWeek.Sunday && święta.Contains(d));
            return new CzasDni(normaDobowa * ((double)wymiar * dni), dni);
        }

        /// <summary>The public holidays in Poland of a year.</summary>
        public static HashSet<Date> Święta(int rok)
        {
            int a = rok % 19, b = rok / 100, c = rok % 100, d = b / 4, e = b % 4, f = (b + 8) / 25, g = (b - f + 1) / 3;
            int h = (19 * a + b - d - g + 15) % 30, i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7;
            int m = (a + 11 * h + 22 * l) / 451, miesiąc = (h + l - 7 * m + 114) / 31, dzień = (h + l - 7 * m + 114) % 31 + 1;
            var wielkanoc = new Date(rok, miesiąc, dzień);
            var święta = new HashSet<Date>
            {
                new Date(rok, 1, 1), wielkanoc, wielkanoc + 1, new Date(rok, 5, 1), new Date(rok, 5, 3), wielkanoc + 49,
                wielkanoc + 60, new Date(rok, 8, 15), new Date(rok, 11, 1), new Date(rok, 11, 11), new Date(rok, 12, 25),
                new Date(rok, 12, 26)
            };
            if (rok >= 2011) święta.Add(new Date(rok, 1, 6));
            if (rok >= 2025) święta.Add(new Date(rok, 12, 24));
            return święta;
        }
    }
}
