using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Helpers the game calls on strings: validity, prefixes, hashes and URL queries.
/// </summary>
public static class StringExtensions
{
	/// <summary>
	/// True when the string holds at least one character.
	/// </summary>
	public static bool Valid(this string str)
	{
		return !string.IsNullOrEmpty(str);
	}

	/// <summary>
	/// The string without prefix at its start; unchanged when it does not start with it.
	/// </summary>
	public static string TrimPrefix(this string str, string prefix)
	{
		if (str == null || string.IsNullOrEmpty(prefix) || !str.StartsWith(prefix, StringComparison.Ordinal))
		{
			return str;
		}
		return str.Substring(prefix.Length);
	}

	/// <summary>
	/// The SHA-1 hash of the string's UTF-8 bytes, as 40 lowercase hex digits.
	/// </summary>
	public static string SHA1HashToString(this string str)
	{
		byte[] hash;
		using (SHA1 sha1 = SHA1.Create())
		{
			hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(str ?? string.Empty));
		}
		StringBuilder sb = new StringBuilder(hash.Length * 2);
		foreach (byte b in hash)
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}

	/// <summary>
	/// The name/value pairs of the query of a URL (after '?', before '#'), unescaped;
	/// null when the URL has no query. A name without '=' gets an empty value.
	/// </summary>
	public static Dictionary<string, string> parseQueryString(this string url)
	{
		if (url == null)
		{
			return null;
		}
		int start = url.IndexOf('?');
		if (start < 0)
		{
			return null;
		}
		string query = url.Substring(start + 1);
		int fragment = query.IndexOf('#');
		if (fragment >= 0)
		{
			query = query.Substring(0, fragment);
		}

		Dictionary<string, string> result = new Dictionary<string, string>();
		foreach (string pair in query.Split('&'))
		{
			if (pair.Length == 0)
			{
				continue;
			}
			int eq = pair.IndexOf('=');
			string name = eq < 0 ? pair : pair.Substring(0, eq);
			string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
			result[Unescape(name)] = Unescape(value);
		}
		return result;
	}

	private static string Unescape(string str)
	{
		return Uri.UnescapeDataString(str.Replace('+', ' '));
	}
}
