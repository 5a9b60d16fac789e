/*
 * Value type holding overtime split into 50%, 100% and SW hours, with the daily share of 100% and
 * a Saturday flag. Results of separate calculator runs are combined with the + and - operators.
 */
using Soneta.Types;

namespace dorbenor.general.place.NadgodzinyOkres
{
    //-100%, -50% - dobowe, -SW - w przypadku przekroczeniu etatu

    public struct ZestawienieNadgodzin
    {
        /// <summary>
        /// Starting value for empty periods: all times are zero and the flag is off.
        /// </summary>
        public static ZestawienieNadgodzin Zero = new ZestawienieNadgodzin(Time.Zero, Time.Zero, Time.Zero, Time.Zero,
            false);

        internal Time n50;
        internal Time n100;
        internal Time nSW;
        internal Time n100Doba;
        internal bool swSob;

        private ZestawienieNadgodzin(Time n50, Time n100, Time nSW, Time n100Doba, bool swSob)
        {
            this.n50 = n50;
            this.n100 = n100;
            this.nSW = nSW;
            this.n100Doba = n100Doba;
            this.swSob = swSob;
        }

        public bool SwSob => swSob;
        public Time N50 => n50;
        public Time N100 => n100;
        public Time NSW => nSW;
        public Time N100Doba => n100Doba;

        /// <summary>
        /// The daily share is part of N100, so the periodic share is the rest: N100 5h with
        /// N100Doba 2h gives 3h.
        /// </summary>
        public Time N100Okres => N100 - N100Doba;

        /// <summary>
        /// Leaves out N100Doba because it is already inside N100.
        /// </summary>
        public Time Razem => N50 + N100 + NSW;


        /// <summary>
        /// Adds field by field; the Saturday flag is set when either side has it.
        /// </summary>
        public static ZestawienieNadgodzin operator +(ZestawienieNadgodzin a, ZestawienieNadgodzin b)
        {
            return new ZestawienieNadgodzin(a.n50 + b.n50, a.n100 + b.n100, a.nSW + b.nSW, a.n100Doba + b.n100Doba,
                a.swSob || b.swSob);
        }

        /// <summary>
        /// Subtracts field by field, but the flag comes from b alone.
        /// </summary>
        public static ZestawienieNadgodzin operator -(ZestawienieNadgodzin a, ZestawienieNadgodzin b)
        {
            return new ZestawienieNadgodzin(a.n50 - b.n50, a.n100 - b.n100, a.nSW - b.nSW, a.n100Doba - b.n100Doba,
                b.swSob);
        }

        public override string ToString()
        {
            // The placeholders run 0, 1, 3, 4, 2, so SW prints last even though it is passed
            // third.
            return string.Format("50%: {0}, 100%: {1} (dobowe: {3}, okresowe: {4}), SW: {2}", N50, N100, NSW, N100Doba, N100Okres);
        }
    }
}
