/*
 * Builds the game's inspector panel for a flow meter entity: a header with a reset button, a
 * status label and one row per meter slot showing three formatted flow figures. An observer keyed
 * on the entity id and its update trigger drives all refreshes. It either rebuilds every row, when
 * the inspected entity or a slot's product changes, or only rewrites the labels of existing rows.
 * The per-slot arrays are indexed the same way as the entity's throughput data, so entry i of each
 * belongs to data[i]. Hovering a row's icon moves one shared trend widget next to it, and leaving
 * hides it after short delays.
 */
using Calrero.FlowMeter.Core;
using Mafi.Core.Entities;
using Mafi.Unity.Ui;
using Mafi.Unity.Ui.Library.Inspectors;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using Mafi.Unity.UiToolkit.Style;
using Mafi.Localization;
using Mafi;
using Mafi.Unity;
using System;
using Mafi.Core;
using Mafi.Core.Products;
using UnityEngine;
using UnityEngine.UIElements;
using Label = Mafi.Unity.UiToolkit.Library.Label;

using Mafi.Core.Syncers;

using System.Reflection;

namespace Calrero.FlowMeter.Ui
{
	[GlobalDependency(RegistrationMode.AsEverything, false, false)]
	public class FlowMeterInspector : BaseInspector<FlowMeterEntity> 
	{
		private readonly Icon m_clockIcon;
		
		/// <summary>
		/// Returns the wrapper itself if it already is a VisualElement; otherwise it reads, by
		/// reflection, the first public or non-public instance property whose type is VisualElement
		/// or derives from it, and returns null if there is none.
		/// </summary>
		private VisualElement GetNativeElement(object wrapper) 
		{
            if (wrapper is VisualElement native) return native;
            Type type = wrapper.GetType();
            foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (typeof(VisualElement).IsAssignableFrom(prop.PropertyType))
                    return prop.GetValue(wrapper) as VisualElement;
            }
            return null;
        }

		public FlowMeterInspector(UiContext context) : base(context) 
		{
            EmbedStatusToTheTop();

            var statsLabel = new Label().AlignSelfStretch().Value(" ".AsLoc()); 
            _listContainer = new Column(2.pt()).AlignSelfStretch();

            m_clockIcon = new Icon("Assets/Unity/UserInterface/General/ClockPartial.svg")
                .Size(Px.Auto, 14.px())
                .MarginLeft(2.px());

            _floatingWidget = new FlowMeterTrendWidget();

            // Safety net: reset hover state when panel is detached
            var containerVE = GetNativeElement(_listContainer);
            // The floating widget is reparented to the panel root on hover, so this callback takes
            // it out again when the list leaves the panel.
            if (containerVE != null) {
                containerVE.RegisterCallback<DetachFromPanelEvent>(evt => {
                    _floatingWidget?.RemoveFromHierarchy();
                });
            }

            // The body stacks the status label above the row list, and the header gets a button
            // that resets the entity's statistics; stopping click propagation keeps the click from
            // reaching the header.
            AddPanelWithHeader(
                new Column(4.pt())
                    .Add(statsLabel)
                    .Add(_listContainer)
            )
            .Title("Flow Meter Statistics".AsLoc())
            .Header.Add(
                new ButtonIcon(Mafi.Unity.UiToolkit.Library.Button.General, "Assets/Unity/UserInterface/General/Repeat.svg", () => Entity?.ResetStatistics())
                    .Compact().IconSize(14.px())
                    .MarginLeft(4.pt())
                    .Tooltip("Reset Flow Meter History".AsLoc())
                    .OnClick(evt => evt.StopPropagation())
            );

			// Use the time trigger so these values update only when the update cycle fires,
			// rather than continuously every UI tick
			this.Observe(
				() => $"{Entity?.Id}_{Entity?.UiUpdateTrigger}"
			).Do(trigger => {
				if (Entity == null) return;
				
				var data = Entity.GetThroughputData();
				// Nothing is drawn until index 0 exists; the product checks below only look at
				// indices 1 and up.
				if (data == null || data[0] == null) return;

				bool needsRebuild = false;
				// A different entity always forces a rebuild; for the same entity, any slot whose
				// product id differs from the one recorded at row creation forces one, e.g. slot 2
				// going from no product (null) to a product.
				if (_currentEntityId != Entity.Id) {
					needsRebuild = true;
					_currentEntityId = Entity.Id;
				} else {
					for (int i = 1; i < data.Length; i++) {
						string newProductId = data[i]?.Product?.Id.Value;
						if (_renderedProductIds[i] != newProductId) {
							needsRebuild = true;
							break;
						}
					}
				}

				// Clearing the container and nulling every row entry makes the loop below recreate
				// all rows; the widget is hidden because its icon is gone.
				if (needsRebuild) {
					_listContainer.Clear();
					_floatingWidget.style.display = DisplayStyle.None;
					for (int i = 0; i < _rows.Length; i++) {
						_rows[i] = null;
						_renderedProductIds[i] = null;
					}
				}

				int validSlots = 0;
				for (int i = 1; i < data.Length; i++) {
					if (data[i]?.Product != null) validSlots++;
				}
				// Shows the notice only when indices 1 and up hold no product; otherwise the label
				// is blanked.
				statsLabel.Value(validSlots == 0 ? new LocStrFormatted("No product detected.") : new LocStrFormatted(""));

				// If only 1 product is tracked, the split row is redundant with the Total row
				int startIndex = (validSlots == 1) ? 1 : 0;

				// The row arrays hold one entry for each of the meter's slots.
				for (int i = startIndex; i < data.Length; i++) {
					var slot = data[i];
					if (slot == null) continue;

					// Rows are built once per slot and kept until the next rebuild; only the
					// labels are rewritten on later triggers.
					if (_rows[i] == null) {
						_renderedProductIds[i] = slot.Product?.Id.Value;

						_monthlyLabels[i] = new Label().FontBold().FontSize(14);
						_annualLabels[i] = new Label().FontBold().FontSize(14);
                        _totalLabels[i] = new Label().FontBold().FontSize(14);

				        // Columnar flow 
						var monthlyGroup = new Row().Width(95.px());
						// Style goes on the wrapped native element so the labels and clock icon
						// are vertically centred.
						GetNativeElement(monthlyGroup).style.alignItems = Align.Center;
						monthlyGroup.Add(_monthlyLabels[i]);
						monthlyGroup.Add(new Label().Value(" / 60".AsLoc()).MarginRight(2.px()));
						monthlyGroup.Add(new Icon("Assets/Unity/UserInterface/General/ClockPartial.svg").Size(14.px()));

						var annualGroup = new Row().Width(95.px());
						GetNativeElement(annualGroup).style.alignItems = Align.Center;
						annualGroup.Add(_annualLabels[i]);
						annualGroup.Add(new Label().Value(" / 60".AsLoc()).MarginRight(2.px()));
						annualGroup.Add(new Icon("Assets/Unity/UserInterface/General/ClockPartial.svg").Size(14.px()));
						
						// product
						UiComponent iconCtrl;
						// A slot with a product shows its 32px icon; a slot without one shows a
						// fixed-width "Overall" text instead.
						if (slot.Product != null) {
							iconCtrl = new Icon(slot.Product.IconPath)
								.NoTint()
								.Size(32.px())
								.MarginRight(7.pt())
								.MarginLeft(4.pt());
						} else {
							iconCtrl = new Label()
								.Width(60.px())
								.MarginLeft(4.pt())
								.Value("Overall".AsLoc());
						}

                        var mainRow = new Row();
                        GetNativeElement(mainRow).style.alignItems = Align.Center;
                        mainRow
							.Add(monthlyGroup)
							.Add(annualGroup)
							.Add(_totalLabels[i]);

						// Use MarginTop on Row so the background bar extends downward 2px beyond the
						// tightly-packed panel texts to avoid clipping descenders like 'p' or 'g'
						var rowContainer = new Row()
                            .MarginBottom(4.pt())
                            .MarginTop(2.pt());
						GetNativeElement(rowContainer).style.alignItems = Align.Center;
						rowContainer
							.Add(iconCtrl)
							.Add(mainRow);

						// Rows are appended in index order, so when index 0 is shown it sits above
						// the product rows.
						_rows[i] = new PanelRow(6.pt());
						_rows[i].AlignSelfStretch();
						_rows[i].Add(rowContainer);

                        _listContainer.Add(_rows[i]);

                        // Attach hover events manually to an actual VisualElement, bypassing UiToolkit's .Tooltip() wrappers
                        VisualElement iconVe = GetNativeElement(iconCtrl);
                        if (iconVe != null) {
                            // Hover key of this row, "Overall" for a product-less slot; the leave
                            // handler and the refresh below compare it with _hoveredProductId.
                            string thisId = slot.Product?.Id.Value ?? "Overall";
                            
                            iconVe.RegisterCallback<MouseEnterEvent>(_ => {
                                _hoveredProductId = thisId;
                                VisualElement panelRoot = iconVe;
                                // Walks to the topmost ancestor and places the widget there, so
                                // its left/top are set in that root's coordinate space.
                                while (panelRoot.parent != null) { panelRoot = panelRoot.parent; }
                                if (_floatingWidget.parent != panelRoot) {
                                    panelRoot.Add(_floatingWidget);
                                }
                                var name = slot.Product?.Strings.Name.TranslatedString ?? "Overall";
                                _floatingWidget.UpdateData(slot, name);
                                _floatingWidget.style.display = DisplayStyle.Flex;
                                
                                // Position next to the icon within the root panel
                                var panelRect = panelRoot.worldBound;
                                var iconRect = iconVe.worldBound;
                                
                                var localMin = panelRoot.WorldToLocal(new Vector2(iconRect.xMin, iconRect.yMin));
                                var localMax = panelRoot.WorldToLocal(new Vector2(iconRect.xMax, iconRect.yMax));

                                // Fixed widget size used only for the edge checks below.
                                float panelW = 480.0f;
                                float panelH = 365.0f;
                                
                                float left = localMin.x;
                                float top = localMax.y + 5f;
                                
                                // Flips above the icon if it would run past the bottom, e.g. root
                                // height 1000, icon top 780 and bottom 800: 805 + 365 > 1000, so
                                // top = 780 - 365 - 5 = 410.
                                if (top + panelH > panelRect.height) {
                                    top = localMin.y - panelH - 5f;
                                }
                                // If it would run past the right edge, the widget's right edge is
                                // aligned with the icon's right edge instead.
                                if (left + panelW > panelRect.width) {
                                    left = localMax.x - panelW;
                                }
                                
                                // Any negative result from the flips is clamped to a 5px inset.
                                if (left < 0) left = 5f;
                                if (top < 0) top = 5f;

                                _floatingWidget.style.left = left;
                                _floatingWidget.style.top = top;
                                _floatingWidget.style.opacity = 1f;
                            }, TrickleDown.NoTrickleDown);

                            // Hiding waits 50 ms so the pointer can move onto the widget; it only
                            // proceeds if this icon is still the hovered one, so entering another
                            // icon first cancels it.
                            iconVe.RegisterCallback<MouseLeaveEvent>(_ => {
                                iconVe.schedule.Execute(() => {
                                    if (_hoveredProductId == thisId && !_floatingWidget.IsMouseOver) {
                                        _floatingWidget.style.opacity = 0f;
                                        _hoveredProductId = null;
                                        // Display is turned off 150 ms after the fade only if
                                        // opacity is still 0, so a re-entry in between, which sets
                                        // opacity 1, keeps the widget visible.
                                        _floatingWidget.schedule.Execute(() => {
                                            if (_floatingWidget.style.opacity == 0f) {
                                                _floatingWidget.style.display = DisplayStyle.None;
                                            }
                                        }).StartingIn(150);
                                    }
                                }).StartingIn(50);
                            }, TrickleDown.NoTrickleDown);
                        }

                        // Tooltip on the figures row naming the three columns in order.
                        var tooltipName = slot.Product?.Strings.Name.TranslatedString ?? "Overall";
                        mainRow.Tooltip(
                            new LocStrFormatted($"{tooltipName} - Monthly Average Flow - Yearly Average Flow - Total Scanned")
                        );
                    }

					// Update dynamic text values every tick
					_monthlyLabels[i].Value(new LocStrFormatted(FlowMeterUtilities.FormatFlowRate(slot.MonthlyRate) ?? ""));
					_annualLabels[i].Value(new LocStrFormatted(FlowMeterUtilities.FormatFlowRate(slot.AnnualRate) ?? ""));
					_totalLabels[i].Value(new LocStrFormatted(FlowMeterUtilities.FormatFlowRate(slot.LifetimeCount) ?? ""));

                    // While the widget is open for this slot, it is refreshed with the latest slot
                    // object rather than the one captured when the row was built.
                    string expectedHoverKey = slot.Product?.Id.Value ?? "Overall";
                    if (_hoveredProductId == expectedHoverKey && _floatingWidget.style.display == DisplayStyle.Flex) {
                        var name = slot.Product?.Strings.Name.TranslatedString ?? "Overall";
                        _floatingWidget.UpdateData(slot, name);
                    }
				}
			});
		}

		/// <summary>
		/// Each array has one entry per meter slot and shares its index with the throughput data.
		/// </summary>
		private readonly PanelRow[] _rows = new PanelRow[FlowMeterEntity.SLOTS];
		private readonly string[] _renderedProductIds = new string[FlowMeterEntity.SLOTS];
		private readonly Label[] _monthlyLabels = new Label[FlowMeterEntity.SLOTS];
        private readonly Label[] _annualLabels = new Label[FlowMeterEntity.SLOTS];
		private readonly Label[] _totalLabels = new Label[FlowMeterEntity.SLOTS];

		private readonly FlowMeterTrendWidget _floatingWidget;
		/// <summary>
		/// Key of the icon under the pointer, or null after a leave has completed.
		/// </summary>
		private string _hoveredProductId = null;

		/// <summary>
		/// Entity the rows were last built for; compared on each trigger to decide on a rebuild.
		/// </summary>
		private EntityId _currentEntityId;
		private readonly Column _listContainer;
	}
}
