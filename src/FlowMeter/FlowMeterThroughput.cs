using System;
using System.Linq;
using Mafi.Core.Products;

namespace Calrero.FlowMeter
{
    /// <summary>
    /// What one product (or, with no product, everything) did in the current and the last eleven
    /// months and years. Rates are per 60 game seconds (600 ticks).
    /// </summary>
    public class FlowMeterThroughput
    {
        private const int PERIODS = 12;
        private const double TICKS_PER_60_SECONDS = 600;

        /// <summary>Counts and ticks of one kind of period; [0] is the current one.</summary>
        private sealed class History
        {
            public readonly long[] Counts = new long[PERIODS];
            public readonly long[] Ticks = new long[PERIODS];

            public void StartPeriod()
            {
                Array.Copy(Counts, 0, Counts, 1, PERIODS - 1);
                Array.Copy(Ticks, 0, Ticks, 1, PERIODS - 1);
                Counts[0] = 0;
                Ticks[0] = 0;
            }

            public double Rate(int period) => Ticks[period] == 0 ? 0 : Counts[period] * TICKS_PER_60_SECONDS / Ticks[period];
        }

        private readonly History m_months = new History();
        private readonly History m_years = new History();

        public ProductProto Product { get; }
        public long LifetimeCount { get; private set; }
        public double MonthlyRate => m_months.Rate(0);
        public double AnnualRate => m_years.Rate(0);

        /// <summary>
        /// A slot made part-way through a month or year takes the ticks that <paramref name="overall"/>
        /// has counted in them, so its rates average over the whole period.
        /// </summary>
        public FlowMeterThroughput(ProductProto product, FlowMeterThroughput overall = null)
        {
            Product = product;
            if (overall != null)
            {
                m_months.Ticks[0] = overall.m_months.Ticks[0];
                m_years.Ticks[0] = overall.m_years.Ticks[0];
            }
        }

        public double[] GetMonthlyHistory() => Enumerable.Range(0, PERIODS).Select(m_months.Rate).ToArray();
        public double[] GetAnnualHistory() => Enumerable.Range(0, PERIODS).Select(m_years.Rate).ToArray();

        internal void StartPeriods(bool newMonth, bool newYear)
        {
            if (newMonth) m_months.StartPeriod();
            if (newYear) m_years.StartPeriod();
        }

        internal void CountTick()
        {
            m_months.Ticks[0]++;
            m_years.Ticks[0]++;
        }

        internal void Count(int quantity)
        {
            LifetimeCount += quantity;
            m_months.Counts[0] += quantity;
            m_years.Counts[0] += quantity;
        }
    }
}
