/*
 * Builds the row template for a list of splits. Each row is a two-column grid: the left label
 * shows the item's Item2 to three decimals, and the right, bold label shows Item1 as minutes and
 * seconds. Unit suffixes come from rootGrid's binding context, so rootGrid must exist before rows
 * are created.
 */
using Plugin.StoreReview;
using System;
using TrackerApp.Controls;
using TrackerApp.Models;
using TrackerApp.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrackerApp.Views
{
    public partial class WorkoutDetailsView : ContentPage
    {
        private DataTemplate CreateSplitItemTemplate()
        {
            // The factory runs once for each created cell, so every row gets its own labels and
            // grid.
            return new DataTemplate(() =>
            {
                var distanceLabel = CreateSplitLabel(FontAttributes.None);
                Grid.SetColumn(distanceLabel, 0);
                distanceLabel.FormattedText = new FormattedString
                {
                    Spans =
                    {
                        CreateBoundSpan(new Binding("Item2", stringFormat: "{0:F3}")),
                        CreateBoundSpan(new Binding("BindingContext.MeasureDistanceDescription", source: rootGrid))
                    }
                };

                var timeLabel = CreateSplitLabel(FontAttributes.Bold);
                Grid.SetColumn(timeLabel, 1);
                timeLabel.FormattedText = new FormattedString
                {
                    Spans =
                    {
                        CreateBoundSpan(new Binding("Item1", stringFormat: "{0:mm\\:ss}")),
                        CreateBoundSpan(new Binding("BindingContext.MeasurePaceDistanceDescription", source: rootGrid))
                    }
                };

                var grid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                grid.Children.Add(distanceLabel);
                grid.Children.Add(timeLabel);

                return new ViewCell { View = grid };
            });
        }

        private static AutoScaleLabel CreateSplitLabel(FontAttributes fontAttributes)
        {
            var label = new AutoScaleLabel();
            // The style is applied first, and the properties set after it override the style's
            // values.
            label.SetDynamicResource(VisualElement.StyleProperty, "numbersSmall");
            label.TextColor = Color.Black;
            label.FontAttributes = fontAttributes;
            label.VerticalOptions = LayoutOptions.Center;
            label.FontSize = 18;
            return label;
        }

        private static Span CreateBoundSpan(BindingBase binding)
        {
            var span = new Span();
            span.SetBinding(Span.TextProperty, binding);
            return span;
        }
    }
}
