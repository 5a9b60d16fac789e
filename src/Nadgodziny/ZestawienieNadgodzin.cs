using Soneta.Kalend;
using Soneta.Types;

namespace dorbenor.general.place.Nadgodziny
{
    /// <summary>
    /// Struktura przechowuje informację o ilości nadgotziny 50%, 100%, SW.
    /// </summary>
    public struct ZestawienieNadgodzin
    {
        #region Pola
        /// <summary>
        /// Pusta wartość nadgodzin.
        /// </summary>
        public static ZestawienieNadgodzin Zero;

        /// <summary>
        /// Ilość nadgodzin 50%.
        /// </summary>
        internal Time n50;

        /// <summary>
        /// Ilość nadgodzin 100%.
        /// </summary>
        internal Time n100;

        /// <summary>
        /// Ilość nadgodzin SW (okresowe).
        /// </summary>
        internal Time nSW;

        /// <summary>
        /// Ilość nadgodzin 100% dobowe.
        /// </summary>
        internal Time n100Doba;

        /// <summary>
        /// Wystąpiła sobota/niedziela.
        /// </summary>
        internal bool swSob;
        #endregion

        #region Konstruktory

        static ZestawienieNadgodzin()
        {
            // Zero holds Time.Zero in every counter and no weekend flag. It is the neutral start
            // value for summing with +.
            Zero = new ZestawienieNadgodzin(Time.Zero, Time.Zero, Time.Zero, Time.Zero, false);
        }

        /// <summary>
        /// Zestawienie nadgodzin.
        /// </summary>
        private ZestawienieNadgodzin(Time n50, Time n100, Time nSW, Time n100Doba, bool swSob)
        {
            // The daily 100% part is kept inside n100, not alongside it, which is why Razem does
            // not add n100Doba and N100Okres subtracts it.
            this.n50 = n50;
            this.n100 = n100;
            this.nSW = nSW;
            this.n100Doba = n100Doba;
            this.swSob = swSob;
        }
        #endregion

        #region Właściwości publiczne

        /// <summary>
        /// Czy wystąpiła sobota lub niedziela.
        /// </summary>
        public bool SwSob { get { return this.swSob; } }
        /// <summary>
        /// Nadgodziny 50%.
        /// </summary>
        public Time N50 { get { return this.n50; } }
        /// <summary>
        /// Nadgodziny 100%.
        /// </summary>
        public Time N100 { get { return this.n100; } }
        /// <summary>
        /// Nadgodziny SW.
        /// </summary>
        public Time NSW { get { return this.nSW; } }
        /// <summary>
        /// Nadgodziny 100% dobowe.
        /// </summary>
        public Time N100Doba { get { return this.n100Doba; } }
        /// <summary>
        /// Nadgodziny 100% w okresie.
        /// </summary>
        public Time N100Okres { get { return this.N100 - this.N100Doba; } }
        /// <summary>
        /// Wszystkie razem.
        /// </summary>
        public Time Razem { get { return n50 + n100 + nSW; } }
        #endregion

        #region Metody publiczne

        /// <summary>
        /// Dodaje do siebie wartości nadgodzin.
        /// </summary>
        public static ZestawienieNadgodzin operator +(ZestawienieNadgodzin a, ZestawienieNadgodzin b)
        {
            // Each counter is summed, including the daily 100% part, so N100Okres of the sum
            // equals the sum of the parts. The weekend flag is set if either operand has it.
            return new ZestawienieNadgodzin(a.n50 + b.n50, a.n100 + b.n100, a.nSW + b.nSW, a.n100Doba + b.n100Doba, a.swSob || b.swSob);
        }

        /// <summary>
        /// Odejmuje wartości nadgodzin.
        /// </summary>
        public static ZestawienieNadgodzin operator -(ZestawienieNadgodzin a, ZestawienieNadgodzin b)
        {
            // Each counter is subtracted field by field, including the daily 100% part, so
            // N100Okres stays consistent.
            return new ZestawienieNadgodzin(a.n50 - b.n50, a.n100 - b.n100, a.nSW - b.nSW, a.n100Doba - b.n100Doba, b.swSob);
        }

        /// <summary>
        /// Zwraca tekst opisujący nadgodziny.
        /// </summary>
        public override string ToString()
        {
            // The placeholders are out of order: {3} and {4} show the daily and periodic parts of
            // the 100% counter, and {2} (SW) comes last.
            return string.Format("50%: {0}, 100%: {1} (dobowe: {3}, okresowe: {4}), SW: {2}", this.N50, this.N100, this.NSW, this.N100Doba, this.N100Okres);
        }
        #endregion
    }
}
