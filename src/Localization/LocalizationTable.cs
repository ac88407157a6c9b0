/*
 * Maps localization keys to text, as a named Dictionary type.
 */
using System.Collections.Generic;

namespace ZENRIVAN.Common.Localization
{
	public class LocalizationTable : Dictionary<string, string>
	{
	}
}
