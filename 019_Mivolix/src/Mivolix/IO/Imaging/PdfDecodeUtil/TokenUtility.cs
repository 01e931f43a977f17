/*
 * Index scanners over PDF text. Each scanner takes a start position and returns where a dictionary
 * ends, where an array ends, or where the next value begins.
 */
namespace Mivolix.IO.Imaging.PdfDecodeUtil
{
	static class TokenUtility
	{
		public static int FindDictionaryEnd(string dictionaryString, int startIndex)
		{
			// Counts '>' up and '<' down, starting just after the opening "<<". From 0 in "/A
			// 1>>", the count reaches 2 at index 5. An inner "<<…>>" cancels itself out.
			int bracket = 0;

			while (startIndex < dictionaryString.Length)
			{
				if (dictionaryString[startIndex] == '>')
				{
					bracket++;
				}
				else if (dictionaryString[startIndex] == '<')
				{
					bracket--;
				}

				if (bracket == 2)
				{
					return startIndex;
				}
				startIndex++;
			}
			// Returns the string length when no closing pair is found.
			return dictionaryString.Length;
		}

		public static int FindArrayTail(string arrayString, int valueHead)
		{
			int bracket = 0;

			// Starts inside the array. In "1 [2] 3]" from 0, the inner brackets balance, so the
			// result is 8, just past the final ']'.
			while (arrayString.Length > valueHead)
			{
				if (arrayString[valueHead] == '[')
				{
					bracket++;
				}
				else if (arrayString[valueHead] == ']')
				{
					if (bracket == 0)
					{
						/*判定した最後の]も含むので、+1だけインデックスを進める。*/
						valueHead++;
						return valueHead;
					}
					else
					{
						bracket--;
					}
				}
				valueHead++;
			}
			return -1;
		}

		public static int FindValue(string valueString, int valueIndex)
		{
			while (valueIndex < valueString.Length)
			{
				// Skips whitespace and closing delimiters. Opening characters such as '(', '<',
				// '[' and '/' are returned as the start of a value. Returns -1 if only skippable
				// characters remain.
				switch (valueString[valueIndex])
				{
					case '\x00':        // NUL      Null character
					case '\x09':        // HT       Horizontal tab
					case '\x0A':        // LF       Line feed
					case '\x0C':        // FF       Form feed
					case '\x0D':        // CR       Carriage return
					case ' ':
						// PDF delimiter
					case ')':
					case '>':
					case ']':
					case '{':
					case '}':
					case '%':
						valueIndex++;
						break;
					default:
						return valueIndex;
				}
			}
			return -1;
		}
	}
}
