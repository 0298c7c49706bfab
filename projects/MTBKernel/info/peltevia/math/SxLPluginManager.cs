using System;

namespace info.peltevia.math
{
	/// <summary>
	/// Holds one parser operator's symbol, argument count and precedence, all set once by the
	/// constructor and only read afterwards.
	/// </summary>
	internal class Operator
	{
		private int args;
		private string op = "";
		private int prec = int.MaxValue;

		internal Operator(string _operator, int arguments, int precedence)
		{
			op = _operator;
			args = arguments;
			prec = precedence;
		}

		/// <summary>
		/// Get the precedence of this operator. 1 is the most tightly binding (like + in 1+2*3) and higher numbers are less binding (like
		/// + in 1*2+3).
		/// </summary>
		/// <returns> </returns>
		internal int precedence()
		{
			return prec;
		}

		/// <summary>
		/// Get the string representing this operator.
		/// </summary>
		/// <returns> </returns>
		internal string getOperator()
		{
			return op;
		}

		/// <summary>
		/// Get the number of arguments for this operator.
		/// </summary>
		/// <returns> </returns>
		internal int arguments()
		{
			return args;
		}
	}

    /// <summary>
    /// Signals a parse error; the constructors mirror Exception's so callers can add a message and
    /// wrap an inner cause.
    /// </summary>
    public class ParserException : Exception
    {
        public ParserException()
            : base()
        {
        }

        public ParserException(string message)
            : base(message)
        {
        }

        public ParserException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

}
