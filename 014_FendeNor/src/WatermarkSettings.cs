using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace FendeNor
{
    /// <summary>
    /// The watermark as the preview shows it: text, colour (#AARRGGBB), font size, rotation and the page size.
    /// </summary>
    internal class WatermarkSettings : INotifyPropertyChanged
    {
        private string _displayText;
        private string _htmlColor;
        private double _fontSize;
        private RotateTransform _rotateTransform = new RotateTransform();
        private double _pageWidth;
        private double _pageHeight;

        public event PropertyChangedEventHandler PropertyChanged;

        public string DisplayText { get => _displayText; set => Set(ref _displayText, value); }

        public string HtmlColor { get => _htmlColor; set => Set(ref _htmlColor, value); }

        public double FontSize { get => _fontSize; set => Set(ref _fontSize, value); }

        public RotateTransform RotateTransform { get => _rotateTransform; set => Set(ref _rotateTransform, value); }

        public double PageWidth { get => _pageWidth; set => Set(ref _pageWidth, value); }

        public double PageHeight { get => _pageHeight; set => Set(ref _pageHeight, value); }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
