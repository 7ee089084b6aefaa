/*
 * Appends a format string to a StringBuilder, putting up to four typed arguments in place of {0}
 * to {3} and copying every other character as it stands.
 */
using System;
using System.Text;

namespace StringExtensions
{
	public static class StringBuilderExtensions
	{
		/// <summary>
		/// Appends format with each {0} to {3} replaced by that argument's text. Example:
		/// ("Lap {0} of {1}", 2, 5, 0, 0) appends "Lap 2 of 5".
		/// </summary>
		public static StringBuilder ConcatFormat<A, B, C, D>(this StringBuilder builder, string format, A arg1, B arg2, C arg3, D arg4)
			where A : IConvertible
			where B : IConvertible
			where C : IConvertible
			where D : IConvertible
		{
			for (int i = 0; i < format.Length; i++)
			{
				// A token is only a brace, one digit from 0 to 3 and a closing brace, so {4}, {10}
				// or a brace near the end are copied as plain text.
				if (format[i] == '{' && i + 2 < format.Length && format[i + 2] == '}' && format[i + 1] >= '0' && format[i + 1] <= '3')
				{
					switch (format[i + 1])
					{
						case '0': builder.Append(arg1.ToString(null)); break;
						case '1': builder.Append(arg2.ToString(null)); break;
						case '2': builder.Append(arg3.ToString(null)); break;
						default: builder.Append(arg4.ToString(null)); break;
					}
					// Skips the digit and the closing brace; the loop's own increment then steps
					// past the token.
					i += 2;
				}
				else
				{
					builder.Append(format[i]);
				}
			}
			return builder;
		}
	}
}
