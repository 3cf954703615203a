using System;
using System.Collections.Generic;

namespace RALROVO.ApplicationModel.View.Sorting
{
	/// <summary>
	/// Class implementing natural sort on strings.
	/// </summary>
	public class NameStringSortComparer : IComparer<string>
	{
		const int CharZero = '0';
		const int CharNine = '9';

		public static readonly NameStringSortComparer Instance = new NameStringSortComparer();

		private NameStringSortComparer()
		{
		}

		#region IComparer

		int IComparer<string>.Compare(string x, string y)
		{
			return Compare(x, y);
		}

		#endregion

		/// <summary>
		/// Null sorts before any string. Runs of digits compare by their numeric value and other
		/// runs compare as text; "a2" comes before "a10".
		/// </summary>
		public static int Compare(string x, string y)
		{
			if (x == null && y == null) //Both are nulls.
			{
				return 0;
			}
			else if (x == null) //If x is null and y is not null, y is greater. 
			{
				return -1;
			}
			else if (y == null) //If x is not null and y is null, x is greater.
			{
				return 1;
			}
			else //Both are not null perform comparison.
			{
				int lenx = 0, leny = 0;

				while (lenx < x.Length && leny < y.Length)
				{
					int xstart = lenx;
					int ystart = leny;

					bool isxnumeric = IsNum(x[lenx]);

					do
					{
						lenx++;
					}
					while (lenx < x.Length && isxnumeric == IsNum(x[lenx]));

					// The y run ends where its digit-ness stops matching x's run, not y's own
					// first character.
					bool isynumeric = IsNum(y[leny]);

					do
					{
						leny++;
					}
					while (leny < y.Length && isxnumeric == IsNum(y[leny]));

					int xlen = lenx - xstart;
					int ylen = leny - ystart;

					int returnresult;

					if (isxnumeric && isynumeric)
					{
						returnresult = GetInt(x, xstart, lenx).CompareTo(GetInt(y, ystart, leny));
					}
					else
					{
						// Compares over the longer of the two run lengths, so text past the end of
						// the shorter run takes part in the comparison.
						returnresult = string.Compare(x, xstart, y, ystart, (ylen > xlen) ? ylen : xlen);
					}

					if (returnresult != 0)
					{
						return returnresult;
					}
					else
					{
						// Equal numbers with different run lengths, such as "01" against "1",
						// order the longer run after the shorter.
						if (xlen != ylen)
						{
							return (xlen > ylen) ? 1 : -1;
						}
					}
				}

				return (x.Length == y.Length) ? 0 : (x.Length > y.Length) ? 1 : -1;
			}
		}

		private static bool IsNum(char c)
		{
			return c >= CharZero && c <= CharNine;
		}

		private static int GetInt(string t, int start, int end)
		{
			int parsedint = 0;

			for (; start < end; start++)
			{
				// Accumulates in an int with no overflow check, so a run of more than nine or ten
				// digits can wrap.
				parsedint = parsedint * 10 + t[start] - CharZero;
			}

			return parsedint;
		}

	} /* /Natural Comparer */
}
