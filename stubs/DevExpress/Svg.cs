/* Stand-in for DevExpress's SVG image support: an SvgImage is a blank placeholder that resources make
   from a string through its TypeConverter, and SvgImageBox shows it as an empty area. */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace DevExpress.Utils.Svg
{
    [TypeConverter(typeof(SvgImageConverter))]
    public class SvgImage
    {
        internal SvgImage() { }
    }

    sealed class SvgImageConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value) => value is string ? new SvgImage() : base.ConvertFrom(context, culture, value);
    }
}

namespace DevExpress.XtraEditors
{
    public enum SvgImageSizeMode { Squeeze }

    public class SvgImageBox : Control, ISupportInitialize
    {
        public Utils.Svg.SvgImage? SvgImage { get; set; }
        public SvgImageSizeMode SizeMode { get; set; }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}
