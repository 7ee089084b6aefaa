using System;
using System.Text;
using UnityEngine;

namespace StringExtensions
{
	/// <summary>
	/// Reuses one StringBuilder per thread. The returned string is still a new allocation on each
	/// call.
	/// </summary>
	public static class GarbageFreeStringBuilder
    {
        // Every thread has its own StringBuilder. No locking is required.
        [ThreadStatic]
        static StringBuilder s_stringBuilder = new StringBuilder();
        
        // This is the main Format call with the Generic version inferring the parameter types from the calling code.
	    public static string Format<A>(string format_string, A arg1) where A : System.IConvertible
        {
            // Unused slots are padded with int 0 so every overload goes through the four-argument
            // version.
            return Format<A, int, int, int>(format_string, arg1, 0, 0, 0);
        }
        
        // This is the main Format call with the Generic version inferring the parameter types from the calling code.
	    public static string Format<A,B>(string format_string, A arg1, B arg2) where A : System.IConvertible where B : System.IConvertible
        {
            return Format<A, B, int, int>(format_string, arg1, arg2, 0, 0);
        }

        // This is the main Format call with the Generic version inferring the parameter types from the calling code.
        public static string Format<A, B, C>(string format_string, A arg1, B arg2, C arg3) where A : System.IConvertible where B : System.IConvertible where C : System.IConvertible
        {
            return Format<A, B, C, int>(format_string, arg1, arg2, arg3, 0);
        }

        // This is the main Format call with the Generic version inferring the parameter types from the calling code.
        public static string Format<A, B, C, D>(string format_string, A arg1, B arg2, C arg3, D arg4)
            where A : System.IConvertible
            where B : System.IConvertible
            where C : System.IConvertible
            where D : System.IConvertible
        {
            // A ThreadStatic initialiser runs on one thread only, so other threads first see null
            // here.
            if (s_stringBuilder == null)
                s_stringBuilder = new StringBuilder();
            // Length = 0 clears the text but keeps the capacity for reuse.
            s_stringBuilder.Length = 0;
            s_stringBuilder.ConcatFormat(format_string, arg1, arg2, arg3, arg4);
            return s_stringBuilder.ToString();
        }
    }

}
