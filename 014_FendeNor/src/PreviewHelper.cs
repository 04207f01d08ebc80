/*
 * Builds a WPF preview of a watermark: a white page-sized Grid holding a centered, rotatable
 * TextBlock, wrapped in a Viewbox. The Viewbox scales that page to whatever space it is placed in.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FendeNor
{
    internal class PreviewHelper
    {
        /// <summary>
        /// Every visual value comes from bindings to the data object's DisplayText, HtmlColor,
        /// FontSize, RotateTransform, PageWidth and PageHeight. A missing property leaves its
        /// default rather than throwing.
        /// </summary>
        public static Viewbox GenerateViewBox(WatermarkSettings data)
        {
            TextBlock textBlock = new TextBlock
            {
                FontFamily = new FontFamily("Arial"),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                RenderTransformOrigin = new Point(.5, .5)
            };

            Grid grid = new Grid { Background = Brushes.White, Margin = new Thickness(8) };
            Viewbox viewbox = new Viewbox { Child = grid };

            grid.Children.Add(textBlock);
            // Setting the DataContext on the grid lets the TextBlock inherit it, so both the grid
            // and text bindings resolve against the same data.
            grid.DataContext = data;

            textBlock.SetBinding(TextBlock.TextProperty, "DisplayText");
            textBlock.SetBinding(TextBlock.ForegroundProperty, "HtmlColor");
            textBlock.SetBinding(TextBlock.FontSizeProperty, "FontSize");
            textBlock.SetBinding(TextBlock.RenderTransformProperty, "RotateTransform");

            grid.SetBinding(Grid.WidthProperty, "PageWidth");
            grid.SetBinding(Grid.HeightProperty, "PageHeight");

            return viewbox;
        }
    }
}
