/*
 * Wraps a monthly and an annual trend chart in a floating bordered panel, separated by a thin
 * divider. The panel starts hidden, with display none and zero opacity, and nothing in this class
 * makes it visible. Callers feed it data through UpdateData, which hands a throughput slot's
 * monthly and annual histories to the two charts. Pointer enter and leave keep IsMouseOver current
 * for outside code and drive a delayed fade-out that ends by hiding the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Calrero.FlowMeter.Ui {
    public class FlowMeterTrendWidget : VisualElement {
        public FlowMeterTrendChart MonthlyChart { get; private set; }
        public FlowMeterTrendChart AnnualChart { get; private set; }

        /// <summary>
        /// True while the pointer is inside the panel. The fade-out steps check it, so coming back
        /// in cancels the hiding.
        /// </summary>
        public bool IsMouseOver { get; private set; }

        public FlowMeterTrendWidget() {
            // Outer container of the floating widget with smooth fade-in/out
            style.opacity = 0f;
            style.transitionProperty = new List<StylePropertyName> { "opacity" };
            style.transitionDuration = new List<TimeValue> { new TimeValue(150f, TimeUnit.Millisecond) };

            style.position = Position.Absolute;
            style.left = 0;
            style.width = 480;
            style.display = DisplayStyle.None; // Hidden by default
            style.backgroundColor = new Color(0.18f, 0.19f, 0.21f, 1f); // Industrial dark gray
            style.borderTopColor = new Color(0.65f, 0.55f, 0.25f);      // Gold border
            style.borderBottomColor = new Color(0.65f, 0.55f, 0.25f);
            style.borderLeftColor = new Color(0.65f, 0.55f, 0.25f);
            style.borderRightColor = new Color(0.65f, 0.55f, 0.25f);
            style.borderTopWidth = 1.5f;
            style.borderBottomWidth = 1.5f;
            style.borderLeftWidth = 1.5f;
            style.borderRightWidth = 1.5f;
            style.borderTopLeftRadius = 6;
            style.borderTopRightRadius = 6;
            style.borderBottomLeftRadius = 6;
            style.borderBottomRightRadius = 6;
            style.paddingTop = 16;
            style.paddingBottom = 4;
            style.paddingLeft = 16;
            style.paddingRight = 16;
            style.flexDirection = FlexDirection.Column;

            // Register hover state callbacks
            RegisterCallback<MouseEnterEvent>(OnMouseEnter);
            RegisterCallback<MouseLeaveEvent>(OnMouseLeave);

            // Create monthly and annual chart panels
            MonthlyChart = new FlowMeterTrendChart(false);
            Add(MonthlyChart);

            // Horizontal spacing / divider
            VisualElement spacerLine = new VisualElement();
            spacerLine.style.height = 1;
            spacerLine.style.backgroundColor = new Color(0.25f, 0.25f, 0.25f, 1f);
            spacerLine.style.marginTop = 10;
            spacerLine.style.marginBottom = 15;
            Add(spacerLine);

            AnnualChart = new FlowMeterTrendChart(true);
            Add(AnnualChart);
        }

        /// <summary>
        /// Does nothing for a null slot. productName must not be null, since it is upper-cased for
        /// both chart titles.
        /// </summary>
        public void UpdateData(FlowMeterThroughput slot, string productName) {
            if (slot == null) return;

            string monthTitle = productName.ToUpper() + " MONTHLY AVERAGE THROUGHPUT / 60";
            string yearTitle  = productName.ToUpper() + " ANNUAL AVERAGE THROUGHPUT / 60";

            MonthlyChart.UpdateChart(slot.GetMonthlyHistory(), monthTitle);
            AnnualChart.UpdateChart(slot.GetAnnualHistory(), yearTitle);
        }

        private void OnMouseEnter(MouseEnterEvent evt) {
            IsMouseOver = true;
            // Coming back after the fade has begun brings the panel back to full opacity.
            style.opacity = 1f;
        }

        private void OnMouseLeave(MouseLeaveEvent evt) {
            IsMouseOver = false;

            // Waits 50 ms before fading, then another 150 ms (the length of the opacity
            // transition) before removing the panel from layout. Each step rechecks IsMouseOver,
            // so returning during either wait leaves the panel shown.
            schedule.Execute(() => {
                if (!IsMouseOver) {
                    style.opacity = 0f;
                    schedule.Execute(() => {
                        if (!IsMouseOver) {
                            style.display = DisplayStyle.None;
                        }
                    }).StartingIn(150L);
                }
            }).StartingIn(50L);
        }
    }
}
