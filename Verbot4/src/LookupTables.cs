/*
 * Three shared static Hashtables, which are null until some code assigns them.
 */
using System.Collections;

internal class LookupTables
{
	internal static Hashtable LanguageTable;
	internal static Hashtable TtsModeTable;
	internal static Hashtable GenericTable;
}
