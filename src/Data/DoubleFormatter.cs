/*
 * Formats doubles to a fixed number of decimal places when passed as the provider to
 * string.Format. GetFormat returns this object only when asked for an ICustomFormatter. Format
 * then handles each argument: non-double values fall back to their own formatting.
 */
using System;
using System.Text;
using System.ServiceModel;
using System.Diagnostics.Contracts;
using System.ServiceModel.Channels;
using System.Linq;



namespace Alrinor.Scanning.Data
{
    public class DoubleFormatter : IFormatProvider, ICustomFormatter
	{
        /// <summary>
        /// Number of zeros placed after the decimal point when no explicit format is given; the
        /// constructor stores it unchecked.
        /// </summary>
        private readonly int m_Decimals;

        public DoubleFormatter(int decimals = 3)
        {
            m_Decimals = decimals;
        }

        /// <summary>
        /// A null arg formats as an empty string.
        /// </summary>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // Check whether this is an appropriate callback
            if (!(arg is double))
            {
                if(arg is IFormattable)
                {
                    return ((IFormattable)arg).ToString(format, formatProvider);
                }

                return arg == null ? string.Empty : arg.ToString();
            }

            // With no format, a pattern such as "{0:0.000}" is built with one zero per decimal, so
            // with 3 decimals 1.23456 becomes 1.235.
            if (string.IsNullOrEmpty(format))
            {
                var sb = new StringBuilder("{0:0.");
                for (int i = 0; i < m_Decimals; i++)
                {
                    sb.Append("0");
                }
                sb.Append("}");

                return string.Format(sb.ToString(), arg);
            }

            // An explicit format string is passed straight to double.ToString.
            return ((double)arg).ToString(format);
        }

        public object GetFormat(Type formatType)
		{
            return formatType == typeof(ICustomFormatter) ? this : null;
		}
    }
}
