using System;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Products;
using Mafi.Core.Simulation;

namespace Calrero.FlowMeter
{
    /// <summary>
    /// The meter: sits inline on a transport, passes what it receives on to <see cref="Output"/> and
    /// counts what passed, overall and for up to 16 products.
    /// </summary>
    public class FlowMeterEntity : LayoutEntity, IEntityWithSimUpdate, IProductReceiver
    {
        public const int SLOTS = 17;
        private const int TICKS_PER_UI_UPDATE = 10;

        private readonly FlowMeterThroughput[] m_slots = new FlowMeterThroughput[SLOTS];
        private GameDate m_lastDate;
        private long m_ticks;

        /// <summary>The receiver after the meter, set when the transport is connected.</summary>
        public IProductReceiver Output { get; set; }

        /// <summary>Never reset: the view plays the scan whenever it rises.</summary>
        public long TotalItemsScanned { get; private set; }

        /// <summary>Rises every game second and on reset, so the inspector refreshes.</summary>
        public int UiUpdateTrigger { get; private set; }

        public FlowMeterEntity(LayoutEntityProto prototype) : base(prototype)
        {
            m_slots[0] = new FlowMeterThroughput(null);
            m_lastDate = FlowMeterCalendarBridge.Instance.CurrentDate;
        }

        /// <summary>[0] Overall, [1..16] products in the order first seen, null beyond.</summary>
        public FlowMeterThroughput[] GetThroughputData() => m_slots;

        public int ReceiveAsMuchAs(ProductProto product, int quantity)
        {
            int passed = Output?.ReceiveAsMuchAs(product, quantity) ?? 0;
            if (passed > 0)
            {
                TotalItemsScanned += passed;
                m_slots[0].Count(passed);
                GetOrAddSlot(product)?.Count(passed);
            }
            return passed;
        }

        /// <summary>Null once all product slots are taken: the product counts in Overall only.</summary>
        private FlowMeterThroughput GetOrAddSlot(ProductProto product)
        {
            for (int i = 1; i < SLOTS; i++)
            {
                if (m_slots[i] == null)
                {
                    return m_slots[i] = new FlowMeterThroughput(product, m_slots[0]);
                }
                if (m_slots[i].Product == product) return m_slots[i];
            }
            return null;
        }

        public void SimUpdate()
        {
            GameDate date = FlowMeterCalendarBridge.Instance.CurrentDate;
            bool newMonth = date != m_lastDate;
            bool newYear = date.Year != m_lastDate.Year;
            m_lastDate = date;
            foreach (FlowMeterThroughput slot in m_slots)
            {
                slot?.StartPeriods(newMonth, newYear);
                slot?.CountTick();
            }
            if (++m_ticks % TICKS_PER_UI_UPDATE == 0) UiUpdateTrigger++;
        }

        public void ResetStatistics()
        {
            Array.Clear(m_slots);
            m_slots[0] = new FlowMeterThroughput(null);
            UiUpdateTrigger++;
        }
    }
}
