/*
 * Draws a twelve-bar throughput chart with a scaled y-axis, three grid lines and a hover readout.
 * The constructor builds the fixed layout once: a title row, a 45 px axis column beside a 110 px
 * bar area, and an x-axis row. The bars start at zero height with no tooltip text. UpdateChart
 * must then be called with each new history array: it picks a rounded scale, rewrites the axis
 * labels, resizes the bars and stores each bar's tooltip in its userData. The hover callbacks read
 * that userData, outline the bar and show its text at the top right.
 */
using System;
using System.Collections.Generic;
using Mafi;
using UnityEngine;
using UnityEngine.UIElements;

namespace Calrero.FlowMeter.Ui {
    public class FlowMeterTrendChart : VisualElement {
        /// <summary>
        /// Pixel height of a bar at full scale. The axis labels and grid lines sit 100, 75, 50 and
        /// 25 px above the bottom, so they line up with bars at those fractions of the scale.
        /// </summary>
        private const float MAX_HEIGHT = 100f;
        /// <summary>
        /// Floor on bar height so that a zero or near-zero period still shows a sliver rather than
        /// vanishing.
        /// </summary>
        private const float MIN_HEIGHT = 1f;

        /// <summary>
        /// Indexed left to right, so index 11 is the rightmost bar, which UpdateChart fills with
        /// the current period.
        /// </summary>
        private readonly VisualElement[] _bars = new VisualElement[12];
        private readonly Label _titleLabel;
        private readonly Label _hoverLabel;

        // Static axis labels
        private readonly Label _y100;
        private readonly Label _y75;
        private readonly Label _y50;
        private readonly Label _y25;

        /// <summary>
        /// Only chooses the period word in tooltips, months or years.
        /// </summary>
        private readonly bool _isAnnual;
        /// <summary>
        /// Index of the bar under the pointer, or -1 when none. UpdateChart uses it to refresh the
        /// visible hover text when data changes while the pointer stays on a bar.
        /// </summary>
        private int _hoveredBarIndex = -1;

        public FlowMeterTrendChart(bool isAnnual = false) {
            _isAnnual = isAnnual;

            style.flexDirection = FlexDirection.Column;
            style.marginBottom = 10;

            // Title and hover label container
            VisualElement titleRow = new VisualElement();
            titleRow.style.flexDirection = FlexDirection.Row;
            titleRow.style.marginBottom = 6;
            titleRow.style.height = 15;

            _titleLabel = new Label();
            _titleLabel.style.color = new Color(0.85f, 0.75f, 0.45f); // Industrial amber/gold
            _titleLabel.style.fontSize = 12;
            _titleLabel.style.unityFontStyleAndWeight = FontStyle.Bold;

            _hoverLabel = new Label();
            _hoverLabel.style.color = new Color(0.7f, 0.7f, 0.7f);
            _hoverLabel.style.fontSize = 12;
            _hoverLabel.style.unityFontStyleAndWeight = FontStyle.Bold;
            // Absolute positioning puts the hover text at the right end of the title row without
            // pushing the title aside. It is shown and hidden by opacity alone, faded over 100 ms.
            _hoverLabel.style.position = Position.Absolute;
            _hoverLabel.style.right = 0;
            _hoverLabel.style.top = 0;
            _hoverLabel.style.opacity = 0f;
            _hoverLabel.style.transitionProperty = new List<StylePropertyName> { "opacity" };
            _hoverLabel.style.transitionDuration = new List<TimeValue> { new TimeValue(100f, TimeUnit.Millisecond) };

            titleRow.Add(_titleLabel);
            titleRow.Add(_hoverLabel);
            Add(titleRow);

            // Main bar chart container
            VisualElement chartFrame = new VisualElement();
            chartFrame.style.flexDirection = FlexDirection.Row;

            // Y-Axis Frame
            VisualElement yAxisFrame = new VisualElement();
            yAxisFrame.style.width = 45;
            yAxisFrame.style.height = 110;
            yAxisFrame.style.position = Position.Relative;

            // Axis labels start empty and get their numbers from UpdateChart.
            _y100 = CreateAxisLabel(100f);
            _y75  = CreateAxisLabel(75f);
            _y50  = CreateAxisLabel(50f);
            _y25  = CreateAxisLabel(25f);

            yAxisFrame.Add(_y100);
            yAxisFrame.Add(_y75);
            yAxisFrame.Add(_y50);
            yAxisFrame.Add(_y25);

            chartFrame.Add(yAxisFrame);

            // Grid and bars area
            VisualElement barsArea = new VisualElement();
            barsArea.style.flexGrow = 1;
            barsArea.style.backgroundColor = new Color(0.08f, 0.08f, 0.08f, 1f);
            barsArea.style.borderTopColor = new Color(0.3f, 0.3f, 0.3f);
            barsArea.style.borderBottomColor = new Color(0.3f, 0.3f, 0.3f);
            barsArea.style.borderLeftColor = new Color(0.3f, 0.3f, 0.3f);
            barsArea.style.borderRightColor = new Color(0.3f, 0.3f, 0.3f);
            barsArea.style.borderTopWidth = 1f;
            barsArea.style.borderBottomWidth = 1f;
            barsArea.style.borderLeftWidth = 1f;
            barsArea.style.borderRightWidth = 1f;
            barsArea.style.flexDirection = FlexDirection.Row;
            // Bars are aligned to the bottom edge so that their height grows upward, and they are
            // spread evenly across the row.
            barsArea.style.alignItems = Align.FlexEnd;
            barsArea.style.justifyContent = Justify.SpaceBetween;
            barsArea.style.height = 110;
            barsArea.style.paddingTop = 5;
            barsArea.style.paddingLeft = 5;
            barsArea.style.paddingRight = 5;

            // Grid lines are absolutely positioned, so they stay out of the flex row and do not
            // shift the spacing of the bars.
            barsArea.Add(CreateHorizontalGridLine(75f));
            barsArea.Add(CreateHorizontalGridLine(50f));
            barsArea.Add(CreateHorizontalGridLine(25f));

            // Initialize 12 bars
            for (int i = 0; i < 12; i++) {
                VisualElement bar = new VisualElement();
                bar.style.backgroundColor = new Color(0.2f, 0.75f, 0.2f); // Green bars
                bar.style.width = 22;
                bar.style.height = 0;
                bar.style.borderTopWidth = 1f;
                bar.style.borderBottomWidth = 1f;
                bar.style.borderLeftWidth = 1f;
                bar.style.borderRightWidth = 1f;
                bar.style.borderTopColor = Color.clear;
                bar.style.borderBottomColor = Color.clear;
                bar.style.borderLeftColor = Color.clear;
                bar.style.borderRightColor = Color.clear;

                // Copy of the loop counter so that each pair of callbacks keeps its own bar index.
                int capturedIndex = i;
                bar.RegisterCallback<MouseEnterEvent>((evt) => {
                    _hoveredBarIndex = capturedIndex;
                    bar.style.borderTopColor = Color.white;
                    bar.style.borderBottomColor = Color.white;
                    bar.style.borderLeftColor = Color.white;
                    bar.style.borderRightColor = Color.white;

                    // Nothing is shown for a bar whose tooltip has not been set yet, which is the
                    // case for every bar before the first UpdateChart call.
                    string tooltip = bar.userData as string;
                    if (tooltip != null) {
                        _hoverLabel.text = tooltip;
                        _hoverLabel.style.opacity = 1f;
                    }
                });

                bar.RegisterCallback<MouseLeaveEvent>((evt) => {
                    // Clears the index only if it still belongs to this bar, so a leave arriving
                    // after another bar's enter does not wipe that bar's hover state.
                    if (_hoveredBarIndex == capturedIndex) {
                        _hoveredBarIndex = -1;
                    }
                    bar.style.borderTopColor = Color.clear;
                    bar.style.borderBottomColor = Color.clear;
                    bar.style.borderLeftColor = Color.clear;
                    bar.style.borderRightColor = Color.clear;
                    _hoverLabel.style.opacity = 0f;
                });

                _bars[i] = bar;
                barsArea.Add(_bars[i]);
            }

            chartFrame.Add(barsArea);
            Add(chartFrame);

            // X-Axis Time points below the bars
            VisualElement xAxisRow = new VisualElement();
            xAxisRow.style.flexDirection = FlexDirection.Row;
            xAxisRow.style.justifyContent = Justify.SpaceBetween;
            xAxisRow.style.marginTop = 4;
            xAxisRow.style.marginLeft = 45; // Align right under the bar area
            // 10 px plus one 33 px bar step (388 px of bar area, twelve 22 px bars), so the first
            // label starts under the second bar.
            xAxisRow.style.paddingLeft = 43;
            xAxisRow.style.paddingRight = 10;

            // Six labels spaced evenly under the last eleven bars mark every second period, from
            // -10 up to the current one.
            string[] timeLabels = { "-10", "-8", "-6", "-4", "-2", "Now" };
            foreach (string label in timeLabels) {
                Label lbl = new Label(label);
                lbl.style.color = new Color(0.6f, 0.6f, 0.6f);
                lbl.style.fontSize = 11;
                xAxisRow.Add(lbl);
            }
            Add(xAxisRow);
        }

        /// <summary>
        /// Reads the first twelve entries of history, with index 0 as the current period and higher
        /// indexes further back. The title is set even when the array is null or shorter than
        /// twelve, and in that case bars and axis labels keep their previous state.
        /// </summary>
        public void UpdateChart(double[] history, string chartTitle) {
            _titleLabel.text = chartTitle;
            if (history == null || history.Length < 12) return;

            // Get max value for auto-scaling
            double maxVal = 1.0;
            for (int i = 0; i < 12; i++) {
                if (history[i] > maxVal) maxVal = history[i];
            }

            // Snap to nice scales to keep axes clean: 30, 60, 100, 200, 400, 800...
            if (maxVal <= 30) maxVal = 30;
            else if (maxVal <= 60) maxVal = 60;
            else {
                // Doubling from 100 gives the smallest of 100, 200, 400 and so on that covers the
                // peak. For a peak of 250 the scale runs 100, 200, 400, so the labels read 400,
                // 300, 200 and 100.
                double scale = 100;
                while (scale < maxVal) scale *= 2;
                maxVal = scale;
            }

            // Update Axis Labels numbers
            _y100.text = FlowMeterUtilities.FormatFlowRate(maxVal);
            _y75.text  = FlowMeterUtilities.FormatFlowRate(maxVal * 0.75);
            _y50.text  = FlowMeterUtilities.FormatFlowRate(maxVal * 0.50);
            _y25.text  = FlowMeterUtilities.FormatFlowRate(maxVal * 0.25);

            for (int i = 0; i < 12; i++) {
                // Reverses the order so the oldest period is on the left and the current one on
                // the right.
                int barIdx = 11 - i;
                // Scales to the 100 px full height: with a scale of 400, a value of 100 gives 25
                // px, level with the lowest grid line. A negative value falls to the 1 px floor on
                // the next line.
                float heightPx = (float)(history[i] / maxVal) * MAX_HEIGHT;

                _bars[barIdx].style.height = Math.Max(heightPx, MIN_HEIGHT);

                string periodName = _isAnnual ? "Year(s)" : "Month(s)";
                // Counts periods back from the current one, so index 3 in a monthly chart reads
                // "-3 Month(s)".
                string timeStr = i == 0 ? "Current" : $"-{i} {periodName}";
                string tooltipText = $"{timeStr}  |  {FlowMeterUtilities.FormatFlowRate(history[i])} / m";
                _bars[barIdx].userData = tooltipText;

                // Keeps the visible hover text in step with new data without waiting for the
                // pointer to move.
                if (_hoveredBarIndex == barIdx) {
                    _hoverLabel.text = tooltipText;
                }
            }
        }

        /// <summary>
        /// bottomPx is measured from the bottom of the 110 px y-axis column, which matches the bar
        /// area height, so a label sits level with a bar of the same value.
        /// </summary>
        internal static Label CreateAxisLabel(float bottomPx) {
            Label lbl = new Label();
            lbl.style.position = Position.Absolute;
            lbl.style.right = 5;
            lbl.style.bottom = bottomPx - 7; // Center text vertically over the line
            lbl.style.fontSize = 11;
            lbl.style.color = new Color(0.55f, 0.55f, 0.55f);
            return lbl;
        }

        /// <summary>
        /// Draws a 1 px line across the full width of its parent, bottomPx above the bottom edge.
        /// </summary>
        internal static VisualElement CreateHorizontalGridLine(float bottomPx) {
            VisualElement line = new VisualElement();
            line.style.position = Position.Absolute;
            line.style.left = 0;
            line.style.right = 0;
            line.style.bottom = bottomPx;
            line.style.height = 1;
            line.style.backgroundColor = new Color(0.2f, 0.2f, 0.2f, 1f);
            return line;
        }
    }
}
