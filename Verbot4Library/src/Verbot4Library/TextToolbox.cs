using System;
using System.Collections;
using System.Net;
using System.Text.RegularExpressions;

namespace Verbot4Library
{
	public class TextToolbox
	{
		/// <summary>
		/// The position of the '>' that closes the '<' at openPos, counting nested pairs, or -1.
		/// </summary>
		public static int FindNextMatchingChar(string text, int openPos)
		{
			int depth = 0;
			for (int i = openPos; i < text.Length; i++)
			{
				if (text[i] == '<')
				{
					depth++;
				}
				else if (text[i] == '>' && --depth == 0)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// The extension with its dot, in lower case (".ckb"), or "" when the file name has none.
		/// </summary>
		public static string GetFileExtension(string path)
		{
			int dot = path.LastIndexOf('.');
			if (dot == -1 || dot < path.LastIndexOfAny(new char[] { '/', '\\' }))
			{
				return "";
			}
			return path.Substring(dot).ToLower();
		}

		/// <summary>
		/// The page's text, or "" when it can't be fetched.
		/// </summary>
		public static string FetchWebPage(string url)
		{
			try
			{
				using (WebClient client = new WebClient())
				{
					return client.DownloadString(url);
				}
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Splits a command line into the program, unquoted, and the rest, if any.
		/// </summary>
		public static string[] splitOnFirstUnquotedSpace(string text)
		{
			text = (text ?? "").Trim();
			int split;
			string first;
			if (text.StartsWith("\""))
			{
				split = text.IndexOf('"', 1);
				if (split == -1)
				{
					return new string[] { text.Substring(1) };
				}
				first = text.Substring(1, split - 1);
				split++;
			}
			else
			{
				split = text.IndexOf(' ');
				if (split == -1)
				{
					return new string[] { text };
				}
				first = text.Substring(0, split);
			}
			string rest = text.Substring(split).Trim();
			return rest == "" ? new string[] { first } : new string[] { first, rest };
		}

		/// <summary>
		/// Turns each bare "\n" into "\r\n".
		/// </summary>
		public static string AddCarriageReturns(string text)
		{
			return Regex.Replace(text ?? "", "(?<!\r)\n", "\r\n");
		}

		public static ArrayList GetDefaultInputReplacements()
		{
			string[] pairs = {
				"what's", "what is", "whats", "what is", "where's", "where is", "who's", "who is",
				"how's", "how is", "that's", "that is", "it's", "it is", "there's", "there is",
				"i'm", "i am", "im", "i am", "you're", "you are", "youre", "you are",
				"they're", "they are", "we're", "we are", "i've", "i have", "you've", "you have",
				"i'll", "i will", "you'll", "you will", "i'd", "i would", "you'd", "you would",
				"don't", "do not", "dont", "do not", "doesn't", "does not", "didn't", "did not",
				"can't", "can not", "cant", "can not", "won't", "will not", "isn't", "is not",
				"aren't", "are not", "wasn't", "was not", "let's", "let us", "u", "you", "r", "are"
			};
			ArrayList replacements = new ArrayList();
			for (int i = 0; i < pairs.Length; i += 2)
			{
				replacements.Add(new InputReplacement(pairs[i], pairs[i + 1]));
			}
			return replacements;
		}
	}
}
