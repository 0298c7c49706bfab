/*
 * Evaluates a formula by recursive descent over the string, with the cursor and variables held in
 * fields for the duration of one call. ParseSum handles + and -, ParseProduct handles * and /,
 * ParseUnary handles signs and ^, and ParseAtom handles parentheses, numbers and variable names.
 * Take skips white space before matching a character, so blanks may appear between any tokens.
 */
using System;
using System.Collections;
using System.Globalization;

namespace info.peltevia.math
{
	/// <summary>
	/// Evaluates an arithmetic formula with + - * / ^ (power, right-associative), parentheses,
	/// unary minus, numbers and variables. Variable names are looked up in lower case; their
	/// values may be numbers or invariant-culture strings. Errors throw ParserException.
	/// </summary>
	public class ExpressionParser
	{
		private string m_Formula;
		private int m_Pos;
		private Hashtable m_Vars;

		public double Parse(string formula, Hashtable vars)
		{
			// The lock keeps concurrent calls on one instance from overwriting each other's cursor
			// and formula.
			lock (this)
			{
				m_Formula = formula;
				m_Pos = 0;
				m_Vars = vars;
				double value = ParseSum();
				SkipBlanks();
				// Anything left after a full sum, such as '2 3' or an unmatched ')', is rejected
				// here rather than ignored.
				if (m_Pos < m_Formula.Length)
					throw new ParserException("Unexpected '" + m_Formula[m_Pos] + "' in: " + formula);
				return value;
			}
		}

		private double ParseSum()
		{
			double value = ParseProduct();
			while (true)
			{
				if (Take('+'))
					value += ParseProduct();
				else if (Take('-'))
					value -= ParseProduct();
				else
					return value;
			}
		}

		private double ParseProduct()
		{
			double value = ParseUnary();
			while (true)
			{
				if (Take('*'))
					value *= ParseUnary();
				else if (Take('/'))
					value /= ParseUnary();
				else
					return value;
			}
		}

		// a power binds tighter than a leading minus: -2^2 = -4
		private double ParseUnary()
		{
			if (Take('-'))
				return -ParseUnary();
			if (Take('+'))
				return ParseUnary();
			double value = ParseAtom();
			// The exponent is parsed by ParseUnary, so 2^3^2 = 2^9 = 512 and 2^-1 = 0.5.
			return Take('^') ? Math.Pow(value, ParseUnary()) : value;
		}

		private double ParseAtom()
		{
			if (Take('('))
			{
				double value = ParseSum();
				if (!Take(')'))
					throw new ParserException("Missing ')' in: " + m_Formula);
				return value;
			}
			int start = m_Pos;
			if (m_Pos < m_Formula.Length && (char.IsDigit(m_Formula[m_Pos]) || m_Formula[m_Pos] == '.'))
			{
				while (m_Pos < m_Formula.Length && (char.IsDigit(m_Formula[m_Pos]) || m_Formula[m_Pos] == '.'))
					m_Pos++;
				// exponent, e.g. 1.5e-3
				if (m_Pos + 1 < m_Formula.Length && char.ToLower(m_Formula[m_Pos]) == 'e'
					&& (char.IsDigit(m_Formula[m_Pos + 1]) || ("+-".IndexOf(m_Formula[m_Pos + 1]) >= 0 && m_Pos + 2 < m_Formula.Length && char.IsDigit(m_Formula[m_Pos + 2]))))
				{
					// An 'e' counts only when a digit, or a sign and a digit, follows; in '2e' the
					// number is 2 and the 'e' is left over to fail the end check.
					m_Pos += 2;
					while (m_Pos < m_Formula.Length && char.IsDigit(m_Formula[m_Pos]))
						m_Pos++;
				}
				return double.Parse(m_Formula.Substring(start, m_Pos - start), CultureInfo.InvariantCulture);
			}
			while (m_Pos < m_Formula.Length && (char.IsLetterOrDigit(m_Formula[m_Pos]) || m_Formula[m_Pos] == '_'))
				m_Pos++;
			if (m_Pos == start)
				throw new ParserException("Value expected at position " + start + " in: " + m_Formula);
			// Names are lowered before lookup, so table keys must be lower case; a null table
			// reports every name as unknown.
			string name = m_Formula.Substring(start, m_Pos - start).ToLower();
			if (m_Vars == null || !m_Vars.ContainsKey(name))
				throw new ParserException("Unknown variable '" + name + "' in: " + m_Formula);
			return Convert.ToDouble(m_Vars[name], CultureInfo.InvariantCulture);
		}

		// skips blanks, then consumes c if it comes next
		private bool Take(char c)
		{
			SkipBlanks();
			if (m_Pos < m_Formula.Length && m_Formula[m_Pos] == c)
			{
				m_Pos++;
				return true;
			}
			return false;
		}

		private void SkipBlanks()
		{
			while (m_Pos < m_Formula.Length && char.IsWhiteSpace(m_Formula[m_Pos]))
				m_Pos++;
		}
	}
}
