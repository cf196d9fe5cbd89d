/*
 * Compiles a text formula into a postfix queue of small stack steps, then runs that queue on
 * either doubles or longs. Parse first tokenizes the string. It then rewrites the tokens: unary
 * minus, the constants pi and e, single uppercase letters A to Z as variables, function names and
 * implicit multiplication. A shunting-yard pass orders the result using each step's Priority and
 * LeftAssociative values. The Execute methods run the stored queue and read variables from the
 * instance's 26-slot array at run time, so values can change between runs without parsing again.
 * Functions live in one static table shared by all instances, and Parse reports failure through
 * its return value and an error string instead of throwing.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;

namespace CytaZa
{
	/// <summary>
	/// Expression parser for C#, evaluates a string expression.
	/// </summary>
	public class ScriptExpression : IErrorEvaluated
	{
		/// <summary>
		/// Signature of a function body run in double mode; args holds the call's arguments in
		/// source order, args[0] first, with exactly the registered parameter count, and the same
		/// array instance is refilled on every run of that call.
		/// </summary>
		public delegate double DoubleFunc(double[] args);
		/// <summary>
		/// Long-mode counterpart of DoubleFunc, with the same argument order, count and array
		/// reuse.
		/// </summary>
		public delegate long LongFunc(long[] args);

		/// <summary>
		/// Source text from the last Parse call, stored even when that parse fails, and used in
		/// error messages and ToString.
		/// </summary>
		private string expression = string.Empty;

		// Token
		private enum OperationTypes
		{
			Add,
			Subtract,
			Multiply,
			Divide,
			/// <summary>
			/// The tokenizer never produces this; AnalyzeTokens turns a Subtract token into Unary
			/// when it starts the expression or follows anything other than a value or ')'.
			/// </summary>
			Unary,
			And,
			Or,
			Xor,
			/// <summary>
			/// Bitwise complement from '~'; LogicalNot comes from a lone '!' that is not followed
			/// by '='.
			/// </summary>
			Not,
			LogicalNot,
			LeftShift,
			RightShift,
			Modular
		}

		/// <summary>
		/// Comparison and logical operators; each compiles to a step that pushes 1 for true and 0
		/// for false.
		/// </summary>
		private enum ConditionTypes
		{
			AndAlso,
			OrElse,
			Equals,
			NotEquals,
			LowerThan,
			LowerThanEquals,
			GreaterThan,
			GreaterThanEquals
		}

		/// <summary>
		/// Value covers every run of letters, digits and '.' as the tokenizer reads it;
		/// AnalyzeTokens later relabels parts of those runs as Constant, Variable or Function.
		/// </summary>
		private enum TokenTypes
		{
			Value,
			Constant,
			Variable,
			Operator,
			Function,
			Condition,
			BracketBegin,
			BracketEnd,
			FunctionParameterSeparator
		}

		/// <summary>
		/// Token is a struct, so a token read from the list is a copy: each rewrite in
		/// AnalyzeTokens edits a local and stores it back with tokens[i] = t, and without that
		/// store the change would be lost.
		/// </summary>
		private struct Token
		{
			public TokenTypes tokenType;
			/// <summary>
			/// For operator and condition tokens this holds the OperationTypes or ConditionTypes
			/// value as an int; for constants it holds the index into s_contantNames; otherwise it
			/// is 0.
			/// </summary>
			public int tokenExtraValue;
			/// <summary>
			/// Text for Value, Variable, Constant and Function tokens; null for brackets,
			/// separators and operators.
			/// </summary>
			public string tokenStr;

			public Token(string value)
			{
				this.tokenType = TokenTypes.Value;
				this.tokenExtraValue = 0;
				this.tokenStr = value;
			}

			public Token(OperationTypes operationType)
			{
				this.tokenType = TokenTypes.Operator;
				this.tokenExtraValue = (int)operationType;
				this.tokenStr = null;
			}

			public Token(ConditionTypes conditionType)
			{
				this.tokenType = TokenTypes.Condition;
				this.tokenExtraValue = (int)conditionType;
				this.tokenStr = null;
			}

			public Token(TokenTypes tokenType)
			{
				this.tokenType = tokenType;
				this.tokenExtraValue = 0;
				this.tokenStr = null;
			}
		}

		// Exec
		private class Compiled
		{
			/// <summary>
			/// Postfix order built by Compile: operands push and each operator pops its inputs, so
			/// after a well-formed run one value is left to return.
			/// </summary>
			private Exec[] queue;

			/// <summary>
			/// Both stacks belong to this object and are reused by every run, so concurrent runs of
			/// one compiled expression would share them.
			/// </summary>
			private Stack<double> dblStack = new Stack<double>(20);
			private Stack<long> longStack = new Stack<long>(20);

			public Compiled(Exec[] queue)
			{
				this.queue = queue;
			}

			/// <summary>
			/// Runs each step in order against the double stack and pops the final value; ExecLong
			/// mirrors this on the long stack.
			/// </summary>
			public double ExecDouble()
			{
				if (this.queue != null)
				{
					for (int i = 0, c = this.queue.Length; i < c; i++)
						this.queue[i].ExecDouble(dblStack);

					return this.dblStack.Pop();
				}

				return 0;
			}

			public long ExecLong()
			{
				if (this.queue != null)
				{
					for (int i = 0, c = this.queue.Length; i < c; i++)
						this.queue[i].ExecLong(longStack);

					return this.longStack.Pop();
				}

				return 0;
			}
		}

		/// <summary>
		/// Compile uses Priority and LeftAssociative in PushOp, and uses RequireCount in its
		/// operand count; at run time only ExecDouble or ExecLong is called. A higher Priority
		/// binds tighter: functions 10; unary -, ~ and ! 6; * / % 5; + - 0; shifts -1; &lt; &lt;=
		/// &gt; &gt;= -2; == != -3; &amp; -5; ^ -6; | -7; &amp;&amp; -8; || -9.
		/// </summary>
		private abstract class Exec
		{
			abstract public int Priority { get; }
			abstract public bool LeftAssociative { get; }
			abstract public int RequireCount { get; }

			public abstract void ExecDouble(Stack<double> stack);
			public abstract void ExecLong(Stack<long> stack);
		}

		/// <summary>
		/// Marker pushed on the operator stack for '(' and after each ',', so PushOp and the
		/// bracket handling in Compile stop popping there. Its run methods do nothing, so a mark
		/// that reaches the queue leaves the stack unchanged.
		/// </summary>
		private class ExecBracketMark : Exec
		{
			public override int Priority
			{
				get { return 0; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 0; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
			}

			public override void ExecLong(Stack<long> stack)
			{
			}
		}

		/// <summary>
		/// A literal kept in both forms, fixed at compile time, so neither run mode converts it.
		/// </summary>
		private class ExecValue : Exec
		{
			private readonly double dblValue;
			private readonly long longValue;

			public override int Priority
			{
				get { return 0; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 0; }
			}

			public ExecValue(double value)
			{
				this.dblValue = value;
				// The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
				this.longValue = (long)value;
			}

			public ExecValue(long value)
			{
				this.dblValue = value;
				this.longValue = value;
			}

			public ExecValue(double dblValue, long longValue)
			{
				this.dblValue = dblValue;
				this.longValue = longValue;
			}

			public override void ExecDouble(Stack<double> stack)
			{
				stack.Push(dblValue);
			}

			public override void ExecLong(Stack<long> stack)
			{
				stack.Push(longValue);
			}

			/// <summary>
			/// Reads a Value token into both forms. Decimal text is tried as a double and as a
			/// long, and whichever parse fails takes its value from the other. So "3.5" gives 3.5
			/// and 3, and "1e3" gives 1000 and 1000 because the integer parse rejects the exponent.
			/// Text starting with a lowercase "0x" is read as hexadecimal, so "0xFF" gives 255 for
			/// both. Text that neither parse accepts, such as a leftover lowercase word, gives 0
			/// for both.
			/// </summary>
			public static ExecValue FromString(string strValue)
			{
				double dblValue;
				long longValue;

				bool dblParseFailed = false;
				if (!strValue.StartsWith("0x"))
				{
					if (!double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dblValue))
					{
						dblParseFailed = true;
						dblValue = 0;
					}

					if (long.TryParse(strValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out longValue))
					{
						if (dblParseFailed)
							dblValue = longValue;
					}
					else
						longValue = (long)dblValue;
				}
				else
				{
					string hexStr = strValue.Substring(2);
					// HexNumber allows no sign, and sixteen hex digits with the top bit set parse
					// as a negative long.
					if (long.TryParse(hexStr, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out longValue))
						dblValue = longValue;
					else
					{
						dblValue = 0;
						longValue = 0;
					}
				}

				return new ExecValue(dblValue, longValue);
			}
		}

		/// <summary>
		/// Holds a reference to the expression's variable array and a slot index and reads the slot
		/// when run, so values set after Parse are seen by every later Execute call.
		/// </summary>
		private class ExecVariable : Exec
		{
			private readonly Variable[] variables;
			private readonly int varIndex;

			public override int Priority
			{
				get { return 0; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 0; }
			}

			public ExecVariable(Variable[] variables, int varIndex)
			{
				this.variables = variables;
				this.varIndex = varIndex;
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val = this.variables[varIndex].dblValue;
				stack.Push(val);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val = this.variables[varIndex].longValue;
				stack.Push(val);
			}
		}

		private class ExecAdd : Exec
		{
			public override int Priority
			{
				get { return 0; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				double result = val1 + val2;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				long result = val1 + val2;
				stack.Push(result);
			}
		}

		private class ExecSubtract : Exec
		{
			public override int Priority
			{
				get { return 0; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			/// <summary>
			/// Binary steps pop the right operand first because it was pushed last: for "7-2" the
			/// stack holds 7 then 2, so val2 is 2, val1 is 7 and 5 is pushed.
			/// </summary>
			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				double result = val1 - val2;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				long result = val1 - val2;
				stack.Push(result);
			}
		}

		private class ExecDivide : Exec
		{
			public override int Priority
			{
				get { return 5; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				double result = val1 / val2;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				// Long division truncates toward zero (7/2 gives 3, -7/2 gives -3) and throws
				// DivideByZeroException when val2 is 0; the double path gives infinity or NaN
				// instead.
				long result = val1 / val2;
				stack.Push(result);
			}
		}

		private class ExecMultiply : Exec
		{
			public override int Priority
			{
				get { return 5; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				double result = val1 * val2;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				long result = val1 * val2;
				stack.Push(result);
			}
		}

		private class ExecUnary : Exec
		{
			public override int Priority
			{
				// Right-associative at priority 6, above *, so "-2*3" negates 2 before
				// multiplying, and "--3" applies both negations.
				get { return 6; }
			}

			public override bool LeftAssociative
			{
				get { return false; }
			}

			public override int RequireCount
			{
				get { return 1; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val = stack.Pop();
				double result = -val;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val = stack.Pop();
				long result = -val;
				stack.Push(result);
			}
		}

		private class ExecLogicalNot : Exec
		{
			public override int Priority
			{
				get { return 6; }
			}

			public override bool LeftAssociative
			{
				get { return false; }
			}

			public override int RequireCount
			{
				get { return 1; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val = stack.Pop();
				// Only values above 0 count as true, so !5 gives 0 while !0 and !(-1) both give 1.
				double result = (val > 0) ? 0 : 1;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val = stack.Pop();
				long result = (val > 0) ? 0 : 1;
				stack.Push(result);
			}
		}

		private class ExecBitwiseAnd : Exec
		{
			public override int Priority
			{
				get { return -5; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				// Double mode truncates both operands to long first: 5.7 & 3 becomes 5 & 3, which
				// is 1.
				double result = (long)val1 & (long)val2;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				long result = val1 & val2;
				stack.Push(result);
			}
		}

		private class ExecBitwiseOr : Exec
		{
			public override int Priority
			{
				// The ordering & above ^ above | is the same as in C#, and all three sit below the
				// comparisons.
				get { return -7; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				double result = (long)val1 | (long)val2;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				long result = val1 | val2;
				stack.Push(result);
			}
		}

		private class ExecBitwiseXor : Exec
		{
			public override int Priority
			{
				get { return -6; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				double result = (long)val1 ^ (long)val2;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				long result = val1 ^ val2;
				stack.Push(result);
			}
		}

		private class ExecBitwiseNot : Exec
		{
			public override int Priority
			{
				get { return 6; }
			}

			public override bool LeftAssociative
			{
				get { return false; }
			}

			public override int RequireCount
			{
				get { return 1; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val = stack.Pop();
				// The complement works on the truncated value, so ~2.5 gives ~2, which is -3.
				double result = ~(long)val;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val = stack.Pop();
				long result = ~val;
				stack.Push(result);
			}
		}

		private class ExecShiftLeft : Exec
		{
			public override int Priority
			{
				get { return -1; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				// The count is cast to int, and C# uses only its low six bits for a long shift, so
				// 1 << 65 gives 2.
				double result = ((long)val1) << ((int)val2);
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				long result = val1 << ((int)val2);
				stack.Push(result);
			}
		}

		private class ExecShiftRight : Exec
		{
			public override int Priority
			{
				get { return -1; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				// >> on a signed long copies the sign bit, so -8 >> 1 gives -4.
				double result = ((long)val1) >> ((int)val2);
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				long result = val1 >> ((int)val2);
				stack.Push(result);
			}
		}

		private class ExecModular : Exec
		{
			public override int Priority
			{
				get { return 5; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				double result = val1 % val2;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				// As with division, long % by 0 throws; the result takes the sign of val1, so -7 %
				// 3 gives -1.
				long result = val1 % val2;
				stack.Push(result);
			}
		}

		private class ExecLowerThan : Exec
		{
			public override int Priority
			{
				get { return -2; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				// Pushes 1 or 0, so "3 < 5" leaves 1 and can feed straight into && or arithmetic.
				double result = val1 < val2 ? 1 : 0;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				long result = val1 < val2 ? 1 : 0;
				stack.Push(result);
			}
		}

		private class ExecLowerThanEquals : Exec
		{
			public override int Priority
			{
				get { return -2; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				double result = val1 <= val2 ? 1 : 0;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				long result = val1 <= val2 ? 1 : 0;
				stack.Push(result);
			}
		}

		private class ExecGreaterThan : Exec
		{
			public override int Priority
			{
				get { return -2; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				double result = val1 > val2 ? 1 : 0;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				long result = val1 > val2 ? 1 : 0;
				stack.Push(result);
			}
		}

		private class ExecGreaterThanEquals : Exec
		{
			public override int Priority
			{
				get { return -2; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				double result = val1 >= val2 ? 1 : 0;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				long result = val1 >= val2 ? 1 : 0;
				stack.Push(result);
			}
		}

		private class ExecEquals : Exec
		{
			public override int Priority
			{
				get { return -3; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				// Doubles are compared exactly, so 0.1 + 0.2 == 0.3 yields 0 in double mode.
				double result = val1 == val2 ? 1 : 0;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				long result = val1 == val2 ? 1 : 0;
				stack.Push(result);
			}
		}

		private class ExecNotEquals : Exec
		{
			public override int Priority
			{
				get { return -3; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				double result = val1 != val2 ? 1 : 0;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				long result = val1 != val2 ? 1 : 0;
				stack.Push(result);
			}
		}

		private class ExecAndAlso : Exec
		{
			public override int Priority
			{
				get { return -8; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				// Both operands were fully evaluated before this step runs, and truth means value
				// > 0, so 2 && -1 gives 0.
				double result = (val1 > 0) && (val2 > 0) ? 1 : 0;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				long result = (val1 > 0) && (val2 > 0) ? 1 : 0;
				stack.Push(result);
			}
		}

		private class ExecOrElse : Exec
		{
			public override int Priority
			{
				get { return -9; }
			}

			public override bool LeftAssociative
			{
				get { return true; }
			}

			public override int RequireCount
			{
				get { return 2; }
			}

			public override void ExecDouble(Stack<double> stack)
			{
				double val2 = stack.Pop();
				double val1 = stack.Pop();
				// Negative values count as false here too, so -1 || 0 gives 0.
				double result = (val1 > 0) || (val2 > 0) ? 1 : 0;
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				long val2 = stack.Pop();
				long val1 = stack.Pop();
				long result = (val1 > 0) || (val2 > 0) ? 1 : 0;
				stack.Push(result);
			}
		}

		private class FunctionExec : Exec
		{
			private readonly Function func;
			private readonly double[] dblArgs;
			private readonly long[] longArgs;

			/// <summary>
			/// Priority 10 and right-associative, so a waiting function is popped by the first
			/// lower operator after its closing ')': in sin(x)*2, sin runs before the multiply.
			/// </summary>
			public override int Priority
			{
				get { return 10; }
			}

			public override bool LeftAssociative
			{
				get { return false; }
			}

			public override int RequireCount
			{
				get { return func.ParamCount; }
			}

			public FunctionExec(Function func)
			{
				this.func = func;
				// The argument buffers are allocated once per call site and refilled on every run.
				this.dblArgs = new double[func.ParamCount];
				this.longArgs = new long[func.ParamCount];
			}

			public override void ExecDouble(Stack<double> stack)
			{
				// Pops from the last argument back to the first, since the last was pushed last;
				// max(1,2) fills args as [1,2].
				for (int i = this.dblArgs.Length - 1; i >= 0; i--)
					this.dblArgs[i] = stack.Pop();

				double result = func.InvokeDouble(this.dblArgs);
				stack.Push(result);
			}

			public override void ExecLong(Stack<long> stack)
			{
				for (int i = this.longArgs.Length - 1; i >= 0; i--)
					this.longArgs[i] = stack.Pop();

				long result = func.InvokeLong(this.longArgs);
				stack.Push(result);
			}
		}

		/// <summary>
		/// Holds a double body, a long body or both under a lowercase name; when the requested mode
		/// has no body, the other body is used with values converted.
		/// </summary>
		private class Function
		{
			private readonly string name;

			private readonly DoubleFunc doubleFunc;
			private readonly LongFunc longFunc;

			private readonly int paramCount;

			public string Name
			{
				get { return this.name; }
			}

			public int ParamCount
			{
				get { return this.paramCount; }
			}

			public Function(string name, DoubleFunc func, int paramCount)
			{
				this.name = name;
				this.doubleFunc = func;
				this.longFunc = null;
				this.paramCount = paramCount;
			}

			public Function(string name, LongFunc func, int paramCount)
			{
				this.name = name;
				this.doubleFunc = null;
				this.longFunc = func;
				this.paramCount = paramCount;
			}

			public Function(string name, DoubleFunc doubleFunc, LongFunc longFunc, int paramCount)
			{
				this.name = name;
				this.doubleFunc = doubleFunc;
				this.longFunc = longFunc;
				this.paramCount = paramCount;
			}

			public double InvokeDouble(double[] args)
			{
				if (this.doubleFunc != null)
					return doubleFunc(args);

				// Long fallback: arguments are truncated before the call, so a long-only function
				// called in double mode sees 2.9 as 2, and its result is widened back.
				if (this.longFunc != null)
				{
					long[] longArgs = new long[args.Length];
					for (int i = 0; i < args.Length; i++)
						longArgs[i] = (long)args[i];

					return longFunc(longArgs);
				}

				// Reached only when neither body was given.
				return 0;
			}

			public long InvokeLong(long[] args)
			{
				if (this.longFunc != null)
					return longFunc(args);

				// Double fallback: the result is truncated, so sqrt(10) under ExecuteLong returns
				// 3.
				if (this.doubleFunc != null)
				{
					double[] dblArgs = new double[args.Length];
					for (int i = 0; i < args.Length; i++)
						dblArgs[i] = args[i];

					return (long)doubleFunc(dblArgs);
				}

				return 0;
			}

			public override string ToString()
			{
				return this.name;
			}
		}

		// Variables

		const int VARIABLE_COUNT = 26;

		/// <summary>
		/// One slot keeps both forms, so either run mode reads it without conversion; the setters
		/// store the long as the truncated double.
		/// </summary>
		internal struct Variable
		{
			public double dblValue;
			public long longValue;
		}

		/// <summary>
		/// Compiled ExecVariable steps hold this same array, so the methods below only overwrite
		/// its elements. Replacing the array would leave an already compiled expression reading the
		/// old one.
		/// </summary>
		Variable[] variables = new Variable[VARIABLE_COUNT];

		/// <summary>
		/// A standalone set of the same 26 slots, filled ahead of time and copied into an
		/// expression with SetVariableValues.
		/// </summary>
		public class VariableSet
		{
			internal Variable[] variables = new Variable[VARIABLE_COUNT];

			public void SetVariableValue(char letter, double value)
			{
				// 'A' to 'Z' map to slots 0 to 25; any other char, lowercase included, is ignored
				// without error.
				if (letter >= 'A' && letter <= 'Z')
					SetVariableValue(letter - 'A', value);
			}

			public void SetVariableValue(char letter, long value)
			{
				if (letter >= 'A' && letter <= 'Z')
					SetVariableValue(letter - 'A', value);
			}

			public void SetVariableValue(int index, double value)
			{
				// Out-of-range indexes are ignored, and the long slot gets the truncated value, so
				// 2.7 is stored as 2.7 and 2.
				if (index >= 0 && index < variables.Length)
				{
					variables[index].dblValue = value;
					variables[index].longValue = (long)value;
				}
			}

			public void SetVariableValue(int index, long value)
			{
				if (index >= 0 && index < variables.Length)
				{
					variables[index].dblValue = value;
					variables[index].longValue = value;
				}
			}
		}

		// Constants

		private static readonly string[] s_contantNames = new[]
			{ "pi", "e" };

		/// <summary>
		/// Parallel to s_contantNames: a Constant token's tokenExtraValue indexes both arrays, so
		/// the two arrays must keep the same order.
		/// </summary>
		private static readonly double[] s_contantValues = new[]
			{ Math.PI, Math.E };

		// Functions

		private static Dictionary<string, Function> s_functions = new Dictionary<string, Function>();

		/// <summary>
		/// Fills the shared table once for all instances. A function name must be letters only,
		/// because AnalyzeTokens turns only all-letter names before '(' into Function tokens, so a
		/// name containing a digit, such as atan2, would never be matched.
		/// </summary>
		static ScriptExpression()
		{
			RegisterFunction("sin", FuncSin, 1);
			RegisterFunction("cos", FuncCos, 1);
			RegisterFunction("tan", FuncTan, 1);

			RegisterFunction("asin", FuncAsin, 1);
			RegisterFunction("acos", FuncAcos, 1);
			RegisterFunction("atan", FuncAtan, 1);
			RegisterFunction("atantwo", FuncAtan2, 2);

			RegisterFunction("exp", FuncExp, 1);
			RegisterFunction("ln", FuncLog, 1);
			RegisterFunction("log", FuncLog10, 1);
			RegisterFunction("pow", FuncPow, 2);
			RegisterFunction("sqrt", FuncSqrt, 1);

			// abs, min, max and sign have long bodies as well; every other built-in goes through
			// the double fallback under ExecuteLong, which truncates its result.
			RegisterFunction("abs", FuncAbsDouble, FuncAbsLong, 1);
			RegisterFunction("ceil", FuncCeil, 1);
			RegisterFunction("floor", FuncFloor, 1);
			RegisterFunction("round", FuncRound, 1);
			RegisterFunction("min", FuncMinDouble, FuncMinLong, 2);
			RegisterFunction("max", FuncMaxDouble, FuncMaxLong, 2);
			RegisterFunction("sign", FuncSignDouble, FuncSignLong, 1);
		}

		// Parsed expr, operations

		private Compiled compiled;

		/// <summary>
		/// null means no error; OnError overwrites it, so only the last message is kept.
		/// </summary>
		private string errorString;
		/// <summary>
		/// Exists only during Parse and is set to null after a successful parse.
		/// </summary>
		private List<Token> tokens;

		public string Expression { get { return this.expression; } }

		/// <summary>
		/// True only after the most recent Parse succeeded, because Parse clears the compiled queue
		/// first.
		/// </summary>
		public bool IsCompiled { get { return this.compiled != null; } }

		public bool HasError { get { return this.errorString != null; } }

		public string ErrorString { get { return this.errorString; } }

		public bool Parse(string expression)
		{
			try
			{
				// Each call starts over, so a failed parse leaves IsCompiled false even if an
				// earlier parse succeeded.
				this.errorString = null;
				this.compiled = null;
				this.tokens = new List<Token>(50);

				this.expression = expression;

				if (!ParseExpression())
					return false;

				if (!Compile())
					return false;

				Optimize();

				this.tokens.Clear();
				this.tokens = null;

				return true;
			}
			catch (Exception ex)
			{
				// Catches exceptions thrown while tokenizing or compiling, such as a null
				// expression or a value run longer than 100 characters, and stores them as an
				// error, so Parse itself does not throw.
				this.errorString = string.Format("Exception: {0}", ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Splits the text in one pass. Letters, digits and '.' collect into a pending run, which
		/// is flushed as a Value token when any other non-space character arrives. Two-character
		/// operators look one character ahead and skip it with i++. Whitespace is skipped without
		/// flushing, so "1 2" becomes the single Value "12".
		/// </summary>
		private bool ParseExpression()
		{
			this.tokens.Clear();

			// Fixed buffer for the pending run; a run longer than 100 characters throws
			// IndexOutOfRangeException, which Parse reports as an error.
			char[] tempTokenChars = new char[100];
			int tempTokenLength = 0;
			int parenRBeginCount = 0;
			int parenREndCount = 0;

			for (int i = 0; i < this.expression.Length; i++)
			{
				char ch = this.expression[i];

				if (char.IsWhiteSpace(ch))
					continue;

				bool notEndOfString = (i + 1) < this.expression.Length;
				bool isValueChar = char.IsLetterOrDigit(ch) || ch == '.';

				if (!isValueChar)
					ParseFinishToken(tempTokenChars, ref tempTokenLength);

				if (ch == '+')
					this.tokens.Add(new Token(OperationTypes.Add));

				else if (ch == '-')
					this.tokens.Add(new Token(OperationTypes.Subtract));

				else if (ch == '*')
					this.tokens.Add(new Token(OperationTypes.Multiply));

				else if (ch == '/')
					this.tokens.Add(new Token(OperationTypes.Divide));

				else if (ch == '&')
				{
					// The pair is checked before the single character, so "&&" becomes one AndAlso
					// token instead of two bitwise ands; '|' works the same way.
					if (notEndOfString && this.expression[i + 1] == '&')
					{
						this.tokens.Add(new Token(ConditionTypes.AndAlso));
						i++;
					}
					else
						this.tokens.Add(new Token(OperationTypes.And));
				}

				else if (ch == '|')
				{
					if (notEndOfString && this.expression[i + 1] == '|')
					{
						this.tokens.Add(new Token(ConditionTypes.OrElse));
						i++;
					}
					else
						this.tokens.Add(new Token(OperationTypes.Or));
				}

				else if (ch == '^')
					this.tokens.Add(new Token(OperationTypes.Xor));

				else if (ch == '~')
					this.tokens.Add(new Token(OperationTypes.Not));

				else if (ch == '%')
					this.tokens.Add(new Token(OperationTypes.Modular));

				else if (ch == '<')
				{
					// "<=" is tested before "<<", and a lone '<' becomes LowerThan; '>' follows
					// the same order.
					if (notEndOfString && this.expression[i + 1] == '=')
					{
						this.tokens.Add(new Token(ConditionTypes.LowerThanEquals));
						i++;
					}
					else
					if (notEndOfString && this.expression[i + 1] == '<')
					{
						this.tokens.Add(new Token(OperationTypes.LeftShift));
						i++;
					}
					else
						this.tokens.Add(new Token(ConditionTypes.LowerThan));
				}

				else if (ch == '>')
				{
					if (notEndOfString && this.expression[i + 1] == '=')
					{
						this.tokens.Add(new Token(ConditionTypes.GreaterThanEquals));
						i++;
					}
					else
					if (notEndOfString && this.expression[i + 1] == '>')
					{
						this.tokens.Add(new Token(OperationTypes.RightShift));
						i++;
					}
					else
						this.tokens.Add(new Token(ConditionTypes.GreaterThan));
				}

				else if (ch == '=')
				{
					if (notEndOfString && this.expression[i + 1] == '=')
					{
						this.tokens.Add(new Token(ConditionTypes.Equals));
						i++;
					}
				}

				else if (ch == '!')
				{
					if (notEndOfString && this.expression[i + 1] == '=')
					{
						this.tokens.Add(new Token(ConditionTypes.NotEquals));
						i++;
					}
					else
						this.tokens.Add(new Token(OperationTypes.LogicalNot));
				}

				else if (ch == '(')
				{
					parenRBeginCount++;
					this.tokens.Add(new Token(TokenTypes.BracketBegin));
				}

				else if (ch == ')')
				{
					parenREndCount++;
					this.tokens.Add(new Token(TokenTypes.BracketEnd));
				}

				else if (ch == ',')
					this.tokens.Add(new Token(TokenTypes.FunctionParameterSeparator));

				else if (isValueChar)
					tempTokenChars[tempTokenLength++] = ch;

				else
				{
					OnError("Invalid expression character [" + ch + "] in expression: " + this.expression);
					return false;
				}
			}

			if (parenRBeginCount != parenREndCount)
			{
				OnError("Not all opened parentheses in the expression was closed in expression: " + this.expression);
				return false;
			}

			// Flushes a value that ends the text, as in "1+2", where "2" is still pending when the
			// loop ends.
			ParseFinishToken(tempTokenChars, ref tempTokenLength);

			// Analyze tokens
			if (!AnalyzeTokens())
				return false;

			return true;
		}

		/// <summary>
		/// Emits nothing for an empty run, so every Value token text is non-empty, which
		/// IsNumberLiteral relies on when it reads str[0].
		/// </summary>
		private void ParseFinishToken(char[] tokenChars, ref int tokenLength)
		{
			if (tokenLength > 0)
			{
				string t = new string(tokenChars, 0, tokenLength);
				tokenLength = 0;
				this.tokens.Add(new Token(t));
			}
		}

		/// <summary>
		/// A hex literal ("0xFF") or a number with an exponent ("1e3") is read whole by
		/// ExecValue.FromString, so its letters are not split off as constants or variables.
		/// </summary>
		private static bool IsNumberLiteral(string str)
		{
			double value;
			// A leading digit or '.' is required, so words such as "Infinity" or "NaN", which
			// double.TryParse accepts, are not treated as numbers.
			return str.StartsWith("0x") || ((char.IsDigit(str[0]) || str[0] == '.') && double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value));
		}

		/// <summary>
		/// Rewrites the raw token list in five ordered passes: unary minus, constants, variables,
		/// function names, then implicit multiplication. Constants are split out before single
		/// uppercase letters, and the multiply pass comes last because it needs the final token
		/// kinds. This method returns true in every case, and malformed input is rejected later by
		/// Compile.
		/// </summary>
		private bool AnalyzeTokens()
		{
			// Is it a negative number?
			for (int i = 0; i < this.tokens.Count; i++)
			{
				if (this.tokens[i].tokenType == TokenTypes.Operator && this.tokens[i].tokenExtraValue == (int)OperationTypes.Subtract)
				{
					// A minus is unary at the start or after an operator, '(' or ','. Constants
					// and variables are still Value tokens at this point, so "x-1" and "A-1" stay
					// subtractions while "2*-3" and "(-1)" become negations.
					if (i == 0 || (this.tokens[i - 1].tokenType != TokenTypes.Value && this.tokens[i - 1].tokenType != TokenTypes.BracketEnd))
					{
						Token t = this.tokens[i];
						t.tokenExtraValue = (int)OperationTypes.Unary;
						this.tokens[i] = t;
					}
				}
			}

			// Analyze special values/contants
			for (int i = 0; i < this.tokens.Count; i++)
			{
				// A function name followed by '(' (such as "exp" or "ceil") is left whole for the
				// function pass.
				bool isFunctionCall = this.tokens[i].tokenType == TokenTypes.Value && i + 1 < this.tokens.Count && this.tokens[i + 1].tokenType == TokenTypes.BracketBegin && s_functions.ContainsKey(this.tokens[i].tokenStr);
				if (this.tokens[i].tokenType == TokenTypes.Value && !isFunctionCall && !IsNumberLiteral(this.tokens[i].tokenStr))
				{
					string exprStr = this.tokens[i].tokenStr;

					for (int j = 0; j < s_contantNames.Length; j++)
					{
						// Names are tried in list order, so "pi" is looked for before "e".
						int contIndex = exprStr.IndexOf(s_contantNames[j]);
						if (contIndex != -1)
						{
							Token tok = this.tokens[i];

							// At the start of the run, the token itself becomes the constant and
							// any rest follows as a new Value, so "pix" gives pi then "x".
							if (contIndex == 0)
							{
								tok.tokenType = TokenTypes.Constant;
								tok.tokenStr = s_contantNames[j];
								tok.tokenExtraValue = j;

								if (exprStr.Length > s_contantNames[j].Length)
								{
									Token cont = new Token(exprStr.Substring(s_contantNames[j].Length));
									this.tokens.Insert(i + 1, cont);
								}
							}
							else
							{
								// Later in the run, the token keeps the prefix, and the constant
								// and any rest are inserted after it in that order.
								tok.tokenStr = exprStr.Substring(0, contIndex);

								Token cont = new Token(s_contantNames[j]);
								cont.tokenType = TokenTypes.Constant;
								cont.tokenExtraValue = j;
								this.tokens.Insert(i + 1, cont);

								if (exprStr.Length > (s_contantNames[j].Length + contIndex))
								{
									Token cont2 = new Token(exprStr.Substring(s_contantNames[j].Length + contIndex));
									this.tokens.Insert(i + 2, cont2);
								}
							}

							this.tokens[i] = tok;
							// Stepping back makes the loop look at position i again. A token now
							// marked Constant is passed over, a shortened prefix is searched again
							// for the other names, and the inserted rest is reached next. So "2pi"
							// gives "2" then pi, and "epi" gives e then pi.
							i--;
							break;
						}
					}
				}
			}

			// Analyze variables
			for (int i = 0; i < this.tokens.Count; i++)
			{
				// Splits each non-numeric Value at its first uppercase ASCII letter into a prefix,
				// a one-letter Variable and a rest. The rest is the next token visited, so "AB"
				// becomes variables A and B, and "xAy" becomes "x", A, "y". Number literals are
				// excluded so the letters in "0xFF" are not read as variables.
				if (this.tokens[i].tokenType == TokenTypes.Value && !IsNumberLiteral(this.tokens[i].tokenStr))
				{
					string exprStr = this.tokens[i].tokenStr;

					for (int j = 0; j < exprStr.Length; j++)
					{
						char c = exprStr[j];

						if (c >= 'A' && c <= 'Z') // Variable
						{
							if (j > 0)
							{
								Token tok = this.tokens[i];
								tok.tokenStr = exprStr.Substring(0, j);
								this.tokens[i] = tok;

								Token tok2 = new Token(char.ToString(c));
								tok2.tokenType = TokenTypes.Variable;
								this.tokens.Insert(i + 1, tok2);
								// Moves onto the new Variable so that the rest is inserted
								// directly after it.
								i++;
							}
							else
							{
								Token tok = this.tokens[i];
								tok.tokenType = TokenTypes.Variable;
								tok.tokenStr = char.ToString(c);
								this.tokens[i] = tok;
							}

							if (j >= (exprStr.Length - 1))
								break;

							Token tok3 = new Token(exprStr.Substring(j + 1));
							this.tokens.Insert(i + 1, tok3);

							break;
						}
					}
				}
			}

			// Variables -> Function call
			for (int i = 1; i < this.tokens.Count; i++)
			{
				// A Value directly before '(' becomes a Function only if every character is a
				// letter. Uppercase letters were already split into variables, so "A(2)" stays a
				// variable and gets a multiply. An unknown word such as "foo" before '(' is still
				// marked Function, and Compile then rejects it.
				if (this.tokens[i].tokenType == TokenTypes.BracketBegin && this.tokens[i - 1].tokenType == TokenTypes.Value)
				{
					string funcName = this.tokens[i - 1].tokenStr;
					bool validName = true;

					for (int j = 0; j < funcName.Length; j++)
					{
						if (!char.IsLetter(funcName[j]))
						{
							validName = false;
							break;
						}
					}

					if (validName)
					{
						Token t = this.tokens[i - 1];
						t.tokenType = TokenTypes.Function;
						this.tokens[i - 1] = t;
					}
				}
			}

			// Balance expression
			for (int i = 1; i < this.tokens.Count; i++)
			{
				Token tok = this.tokens[i];

				// Inserts a Multiply between an operand or ')' and a following operand, function
				// or '('. So "2pi", "2A", "2(3)" and "(1)(2)" all multiply, and i is advanced past
				// the inserted token.
				if (tok.tokenType == TokenTypes.Value
					|| tok.tokenType == TokenTypes.Constant
					|| tok.tokenType == TokenTypes.Variable
					|| tok.tokenType == TokenTypes.Function
					|| tok.tokenType == TokenTypes.BracketBegin)
				{
					Token prevTok = this.tokens[i - 1];

					if (prevTok.tokenType == TokenTypes.Value
						|| prevTok.tokenType == TokenTypes.Constant
						|| prevTok.tokenType == TokenTypes.Variable
						|| prevTok.tokenType == TokenTypes.BracketEnd)
					{
						Token mulTok = new Token(OperationTypes.Multiply);
						this.tokens.Insert(i, mulTok);
						i++;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Shunting-yard: operands go straight to the output, operators wait on opStack until
		/// PushOp or a closing bracket releases them, and whatever is left is appended at the end.
		/// execCount tracks how many values the finished queue would leave: +1 per operand and 1 -
		/// RequireCount per operator or function, so "1+2" counts 1, 0, 1. Any final total other
		/// than 1 is a syntax error, and no queue is stored.
		/// </summary>
		private bool Compile()
		{
			Stack<Exec> opStack = new Stack<Exec>();
			List<Exec> output = new List<Exec>();

			bool error = false;
			int execCount = 0;

			for (int i = 0; i < this.tokens.Count && error != true; i++)
			{
				TokenTypes type = this.tokens[i].tokenType;

				switch (type)
				{
					case TokenTypes.Value:
						execCount += 1;
						output.Add(ExecValue.FromString(this.tokens[i].tokenStr));
						break;

					case TokenTypes.Constant:
						execCount += 1;
						int constIndex = this.tokens[i].tokenExtraValue;
						output.Add(new ExecValue(s_contantValues[constIndex]));
						break;

					case TokenTypes.Variable:
						execCount += 1;
						char c = this.tokens[i].tokenStr[0];
						// Variable tokens hold only 'A' to 'Z', so ci is 0 to 25, matching the
						// slot layout of the setters.
						int ci = c - 'A';
						output.Add(new ExecVariable(this.variables, ci));
						break;

					case TokenTypes.Operator:
						OperationTypes opType = (OperationTypes)this.tokens[i].tokenExtraValue;
						Exec opExec = null;

						switch (opType)
						{
							case OperationTypes.Add: opExec = new ExecAdd(); break;
							case OperationTypes.Subtract: opExec = new ExecSubtract(); break;
							case OperationTypes.Divide: opExec = new ExecDivide(); break;
							case OperationTypes.Multiply: opExec = new ExecMultiply(); break;
							case OperationTypes.Modular: opExec = new ExecModular(); break;

							case OperationTypes.And: opExec = new ExecBitwiseAnd(); break;
							case OperationTypes.Or: opExec = new ExecBitwiseOr(); break;
							case OperationTypes.Xor: opExec = new ExecBitwiseXor(); break;
							case OperationTypes.Not: opExec = new ExecBitwiseNot(); break;
							case OperationTypes.LogicalNot: opExec = new ExecLogicalNot(); break;
							case OperationTypes.LeftShift: opExec = new ExecShiftLeft(); break;
							case OperationTypes.RightShift: opExec = new ExecShiftRight(); break;

							case OperationTypes.Unary: opExec = new ExecUnary(); break;

							default:
								{
									OnError("Failed to compile unhandled operator type: " + opType.ToString());
									error = true;
								}
								break;
						}

						if (opExec != null)
						{
							// A binary step nets -1 and a unary step 0: "2+" ends at 0, while "-3"
							// ends at 1 (0 for the minus, then 1 for the 3).
							execCount -= opExec.RequireCount;
							execCount += 1;

							PushOp(opStack, output, opExec);
						}
						break;

					case TokenTypes.Condition:
						ConditionTypes condType = (ConditionTypes)this.tokens[i].tokenExtraValue;
						Exec condExec = null;

						switch (condType)
						{
							case ConditionTypes.LowerThan: condExec = new ExecLowerThan(); break;
							case ConditionTypes.LowerThanEquals: condExec = new ExecLowerThanEquals(); break;
							case ConditionTypes.GreaterThan: condExec = new ExecGreaterThan(); break;
							case ConditionTypes.GreaterThanEquals: condExec = new ExecGreaterThanEquals(); break;
							case ConditionTypes.Equals: condExec = new ExecEquals(); break;
							case ConditionTypes.NotEquals: condExec = new ExecNotEquals(); break;
							case ConditionTypes.AndAlso: condExec = new ExecAndAlso(); break;
							case ConditionTypes.OrElse: condExec = new ExecOrElse(); break;

							default:
								{
									OnError("Failed to compile unhandled condition type: " + condType.ToString());
									error = true;
								}
								break;
						}

						if (condExec != null)
						{
							execCount -= condExec.RequireCount;
							execCount += 1;

							PushOp(opStack, output, condExec);
						}
						break;

					case TokenTypes.BracketBegin:
						opStack.Push(new ExecBracketMark());
						break;

					case TokenTypes.BracketEnd:
						{
							// Close all operations until bracket mark
							while (opStack.Count > 0)
							{
								Exec closeExec = opStack.Pop();
								if (closeExec is ExecBracketMark == false)
									output.Add(closeExec);
								else
									break;
							}
						}
						break;

					case TokenTypes.Function:
						{
							// Registered names are stored lowercase, so lookup lowercases too.
							string funcName = this.tokens[i].tokenStr.ToLower();

							Function func;
							if (s_functions.TryGetValue(funcName, out func))
							{
								FunctionExec funcExec = new FunctionExec(func);

								// A function nets 1 - ParamCount, and its arguments must make up
								// the rest: max(1) ends at 0 and sin(1,2) at 2, so both are syntax
								// errors.
								execCount -= funcExec.RequireCount;
								execCount += 1;

								PushOp(opStack, output, funcExec);
							}
							else
							{
								error = true;
								OnError("The function [" + funcName + "] does not exist. Expression: " + this.expression);
							}
						}
						break;

					case TokenTypes.FunctionParameterSeparator:
						{
							// Close all operations until bracket mark
							while (opStack.Count > 0)
							{
								Exec closeExec = opStack.Pop();
								if (closeExec is ExecBracketMark == false)
									output.Add(closeExec);
								else
									break;
							}

							// Add bracket mark
							opStack.Push(new ExecBracketMark());
						}
						break;
				}
			}

			if (execCount != 1)
			{
				OnError("Syntax error. Expression: " + this.expression);
				error = true;
			}

			if (!error)
			{
				// Operators still waiting, such as the function in max(1,2) or the + in "1+2", are
				// appended in stack order, top first.
				while (opStack.Count > 0)
				{
					Exec exec = opStack.Pop();
					output.Add(exec);
				}

				this.compiled = new Compiled(output.ToArray());
			}

			return !error;
		}

		private void PushOp(Stack<Exec> opStack, List<Exec> output, Exec op)
		{
			// Before pushing op, moves waiting operators to the output while they bind at least as
			// tightly: a left-associative op pops equal or higher priority, a right-associative op
			// pops only strictly higher. Popping stops at a bracket mark. For "1+2*3" the * waits
			// above the +, giving 1 2 3 * +; for "2*3+1" the + first pops the *, giving 2 3 * 1 +.
			while (opStack.Count > 0)
			{
				Exec opEx = opStack.Peek();
				if (opEx is ExecBracketMark == true || (op.LeftAssociative == true) && (op.Priority > opEx.Priority) || (op.LeftAssociative == false) && (op.Priority >= opEx.Priority))
					break;

				output.Add(opStack.Pop());
			}

			opStack.Push(op);
		}

		private void Optimize()
		{
		}

		// Variable

		public void ResetVariables()
		{
			// Zeroes each slot in place and keeps the array that compiled steps refer to.
			for (int i = 0; i < this.variables.Length; i++)
				this.variables[i] = new Variable();
		}

		public void SetVariableValues(VariableSet variableSet)
		{
			// Copies all 26 slots by value, so later changes to the set reach this expression only
			// when it is copied again.
			for (int i = 0; i < this.variables.Length; i++)
				this.variables[i] = variableSet.variables[i];
		}

		public void SetVariableValues(VariableSet variableSet, int index, int count)
		{
			// Copies slots index through index + count - 1, clipped at 26, so index 2 and count 3
			// copy C, D and E; a negative index throws from the array read.
			int end = index + count;
			for (int i = index; i < this.variables.Length && i < end; i++)
				this.variables[i] = variableSet.variables[i];
		}

		public void SetVariableValue(char letter, double value)
		{
			// 'A' to 'Z' map to slots 0 to 25; other characters are ignored.
			if (letter >= 'A' && letter <= 'Z')
				SetVariableValue(letter - 'A', value);
		}

		public void SetVariableValue(char letter, long value)
		{
			if (letter >= 'A' && letter <= 'Z')
				SetVariableValue(letter - 'A', value);
		}

		public void SetVariableValue(int index, double value)
		{
			if (index >= 0 && index < this.variables.Length)
			{
				this.variables[index].dblValue = value;
				// The long slot keeps the truncated value, so -2.7 is stored as -2.7 and -2.
				this.variables[index].longValue = (long)value;
			}
		}

		public void SetVariableValue(int index, long value)
		{
			if (index >= 0 && index < this.variables.Length)
			{
				this.variables[index].dblValue = value;
				this.variables[index].longValue = value;
			}
		}

		// Execute

		public double ExecuteDouble()
		{
			// Unlike Parse, this throws when there is no compiled queue, for example after a
			// failed Parse; an exception raised by a step while running also propagates out of
			// these methods.
			if (this.compiled == null)
				throw new Exception("Unable to execute before compiling.");

			return this.compiled.ExecDouble();
		}

		public bool ExecuteDoubleAsLogical()
		{
			if (this.compiled == null)
				throw new Exception("Unable to execute before compiling.");

			// Truth is result > 0, the same rule used by !, && and ||, so a negative result counts
			// as false.
			double result = this.compiled.ExecDouble();
			return result > 0;
		}

		public long ExecuteLong()
		{
			if (this.compiled == null)
				throw new Exception("Unable to execute before compiling.");

			// Runs the same queue on longs, where every literal and variable already holds its
			// truncated value, so "7/2" gives 3 here and 3.5 from ExecuteDouble.
			return this.compiled.ExecLong();
		}

		public bool ExecuteLongAsLogical()
		{
			if (this.compiled == null)
				throw new Exception("Unable to execute before compiling.");

			long result = this.compiled.ExecLong();
			return result > 0;
		}

		private void OnError(string errorMessage)
		{
			this.errorString = errorMessage;
		}

		#region IErrorEvaluated

		public bool EvaluateErrors(out string errorText)
		{
			// A stored message means the last Parse failed; it is returned with true.
			if (this.errorString != null)
			{
				errorText = this.errorString;
				return true;
			}

			errorText = null;
			return false;
		}

		public bool EvaluateWarnings(out string errorText)
		{
			// No warnings are ever produced, so this returns false with a null text.
			errorText = null;
			return false;
		}

		#endregion

		public override string ToString()
		{
			return this.expression;
		}

		// Function static helpers

		public static bool RegisterFunction(string funcName, DoubleFunc func, int paramCount)
		{
			// Names are stored lowercase, so the table holds one entry per name regardless of
			// case. A name already present, built-in or not, is kept and false is returned, so
			// registration cannot replace an existing body.
			funcName = funcName.ToLower();

			if (!s_functions.ContainsKey(funcName))
			{
				s_functions.Add(funcName, new Function(funcName, func, paramCount));
				return true;
			}

			return false;
		}

		public static bool RegisterFunction(string funcName, LongFunc func, int paramCount)
		{
			funcName = funcName.ToLower();

			if (!s_functions.ContainsKey(funcName))
			{
				s_functions.Add(funcName, new Function(funcName, func, paramCount));
				return true;
			}

			return false;
		}

		public static bool RegisterFunction(string funcName, DoubleFunc doubleFunc, LongFunc longFunc, int paramCount)
		{
			// Either body may be null; Function then serves that mode from the other body.
			funcName = funcName.ToLower();

			if (!s_functions.ContainsKey(funcName))
			{
				s_functions.Add(funcName, new Function(funcName, doubleFunc, longFunc, paramCount));
				return true;
			}

			return false;
		}

		private static double FuncSin(double[] args)
		{
			// Reads only args[0], which is present because the function was registered with one
			// parameter.
			return Math.Sin(args[0]);
		}

		private static double FuncCos(double[] args)
		{
			return Math.Cos(args[0]);
		}

		private static double FuncTan(double[] args)
		{
			return Math.Tan(args[0]);
		}

		private static double FuncAsin(double[] args)
		{
			return Math.Asin(args[0]);
		}

		private static double FuncAcos(double[] args)
		{
			return Math.Acos(args[0]);
		}

		private static double FuncAtan(double[] args)
		{
			return Math.Atan(args[0]);
		}

		private static double FuncAtan2(double[] args)
		{
			// Math.Atan2 takes y then x, so atantwo(1, 0) gives pi/2.
			return Math.Atan2(args[0], args[1]);
		}

		private static double FuncExp(double[] args)
		{
			return Math.Exp(args[0]);
		}

		private static double FuncLog(double[] args)
		{
			// Registered as "ln" for the natural logarithm, while "log" maps to base 10.
			return Math.Log(args[0]);
		}

		private static double FuncLog10(double[] args)
		{
			return Math.Log10(args[0]);
		}

		private static double FuncPow(double[] args)
		{
			return Math.Pow(args[0], args[1]);
		}

		private static double FuncSqrt(double[] args)
		{
			return Math.Sqrt(args[0]);
		}

		private static double FuncAbsDouble(double[] args)
		{
			return Math.Abs(args[0]);
		}

		private static long FuncAbsLong(long[] args)
		{
			// Math.Abs throws OverflowException for long.MinValue.
			return Math.Abs(args[0]);
		}

		private static double FuncCeil(double[] args)
		{
			return Math.Ceiling(args[0]);
		}

		private static double FuncFloor(double[] args)
		{
			return Math.Floor(args[0]);
		}

		private static double FuncRound(double[] args)
		{
			// Math.Round without a mode rounds halves to even, so round(2.5) gives 2 and
			// round(3.5) gives 4.
			return Math.Round(args[0]);
		}

		private static double FuncMinDouble(double[] args)
		{
			return Math.Min(args[0], args[1]);
		}

		private static long FuncMinLong(long[] args)
		{
			return Math.Min(args[0], args[1]);
		}

		private static double FuncMaxDouble(double[] args)
		{
			return Math.Max(args[0], args[1]);
		}

		private static long FuncMaxLong(long[] args)
		{
			return Math.Max(args[0], args[1]);
		}

		private static double FuncSignDouble(double[] args)
		{
			return Math.Sign(args[0]);
		}

		private static long FuncSignLong(long[] args)
		{
			// Math.Sign returns an int of -1, 0 or 1, which is widened to long.
			return Math.Sign(args[0]);
		}
	}
}
