// Plain stand-in for FastReport.NET: the formats a TextObject prints its values with.
using System;
using System.Globalization;

namespace FastReport.Format
{
    public abstract class FormatBase
    {
        public abstract string Name { get; }

        public FormatBase Clone()
        {
            return (FormatBase)MemberwiseClone();
        }

        public virtual string FormatValue(object value)
        {
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        protected static string Apply(object value, string format, IFormatProvider provider)
        {
            IFormattable f = value as IFormattable;
            return f != null ? f.ToString(format, provider) : Convert.ToString(value, provider);
        }
    }

    public class GeneralFormat : FormatBase
    {
        public override string Name { get { return "General"; } }
    }

    /// <summary>A .NET format string, e.g. "#,##0.00" or "dd/MM/yyyy".</summary>
    public class CustomFormat : FormatBase
    {
        public string Format { get; set; } = "G";
        public override string Name { get { return "Custom"; } }

        public override string FormatValue(object value)
        {
            return Apply(value, Format, CultureInfo.CurrentCulture);
        }
    }

    public class DateFormat : CustomFormat
    {
        public DateFormat() { Format = "d"; }
        public override string Name { get { return "Date"; } }
    }

    public class TimeFormat : CustomFormat
    {
        public TimeFormat() { Format = "t"; }
        public override string Name { get { return "Time"; } }
    }

    /// <summary>The locale's number format, or the digits, separators and pattern set here when UseLocale is false.</summary>
    public class NumberFormat : FormatBase
    {
        public bool UseLocale { get; set; } = true;
        public int DecimalDigits { get; set; } = 2;
        public string DecimalSeparator { get; set; } = ".";
        public string GroupSeparator { get; set; } = ",";
        public int NegativePattern { get; set; }
        public override string Name { get { return "Number"; } }

        public override string FormatValue(object value)
        {
            NumberFormatInfo info = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            if (!UseLocale) Setup(info);
            return Apply(value, Pattern, info);
        }

        protected virtual string Pattern { get { return "N"; } }

        protected virtual void Setup(NumberFormatInfo info)
        {
            info.NumberDecimalDigits = DecimalDigits;
            info.NumberDecimalSeparator = DecimalSeparator;
            info.NumberGroupSeparator = GroupSeparator;
            info.NumberNegativePattern = NegativePattern;
        }
    }

    public class CurrencyFormat : NumberFormat
    {
        public string CurrencySymbol { get; set; } = "$";
        public int PositivePattern { get; set; }
        public override string Name { get { return "Currency"; } }
        protected override string Pattern { get { return "C"; } }

        protected override void Setup(NumberFormatInfo info)
        {
            info.CurrencyDecimalDigits = DecimalDigits;
            info.CurrencyDecimalSeparator = DecimalSeparator;
            info.CurrencyGroupSeparator = GroupSeparator;
            info.CurrencySymbol = CurrencySymbol;
            info.CurrencyPositivePattern = PositivePattern;
            info.CurrencyNegativePattern = NegativePattern;
        }
    }

    public class PercentFormat : NumberFormat
    {
        public string PercentSymbol { get; set; } = "%";
        public int PositivePattern { get; set; }
        public override string Name { get { return "Percent"; } }
        protected override string Pattern { get { return "P"; } }

        protected override void Setup(NumberFormatInfo info)
        {
            info.PercentDecimalDigits = DecimalDigits;
            info.PercentDecimalSeparator = DecimalSeparator;
            info.PercentGroupSeparator = GroupSeparator;
            info.PercentSymbol = PercentSymbol;
            info.PercentPositivePattern = PositivePattern;
            info.PercentNegativePattern = NegativePattern;
        }
    }

    public class BooleanFormat : FormatBase
    {
        public string TrueText { get; set; } = "True";
        public string FalseText { get; set; } = "False";
        public override string Name { get { return "Boolean"; } }

        public override string FormatValue(object value)
        {
            return value is bool ? ((bool)value ? TrueText : FalseText) : base.FormatValue(value);
        }
    }
}
