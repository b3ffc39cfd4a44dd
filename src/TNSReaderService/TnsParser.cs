/*
 * Turns tnsnames.ora text into TnsEntry objects. ParseFile blanks comment lines, joins the rest
 * and passes the text to ParseTextNew. ParseTextNew strips all whitespace, cuts the text at each
 * DESCRIPTION keyword and pairs the alias list before each cut with the parenthesised block after
 * it. It then reads HOST, PORT, SID, SERVICE_NAME and PROTOCOL from that block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PulsarNetUpdater.TNSReaderService;

public class TnsParser
{
	public TnsEntry[] ParseFile(string fileName)
	{
		string[] lines = File.ReadAllLines(fileName);
		for (int i = 0; i < lines.Length; i++)
		{
			// Only lines whose first non-blank character is # are emptied; a # that appears later
			// in a line is kept.
			if (lines[i].Trim().StartsWith("#")) lines[i] = string.Empty;
		}

		// Joining with no separator does no harm, because ParseTextNew removes all whitespace
		// anyway.
		string text = string.Join(string.Empty, lines);
		TnsEntry[] tnsEntries = ParseTextNew(text);
		foreach (var item in tnsEntries)
		{
			// Each entry records the full path of the parsed file in TnsNamesFilePath and HomePath.
			item.TnsNamesFilePath = item.HomePath = new FileInfo(fileName).FullName;
		}
		return tnsEntries;
	}

	/// <summary>
	/// Regex-based parsing: a name followed by = (DESCRIPTION starts a new entry, and each later
	/// PROTOCOL, HOST, PORT, SID or SERVICE_NAME match fills in the newest entry; keywords before
	/// the first name are ignored.
	/// </summary>
	private TnsEntry[] ParseText(string text)
	{
		List<TnsEntry> result = [];
		TnsEntry currentEntry = null;

		var matches = Regex.Matches(text, "(?<name>[A-Z0-9\\-_]+(\\.WORLD)?)\\s*=\\s*\\(\\s*DESCRIPTION" +
			"|(PROTOCOL\\s*=\\s*(?<protocol>[A-Z]+))" +
			"|(HOST\\s*=\\s*(?<host>[\\w.]+))" +
			"|(PORT\\s*=\\s*(?<port>[0-9]+))" +
			"|(SID\\s*=\\s*(?<sid>[A-Za-z0-9.\\-_]+))" +
			"|(SERVICE_NAME\\s*=\\s*(?<service>[A-Za-z0-9.\\-_]+))" +
			"|", RegexOptions.IgnoreCase);

		foreach (Match match in matches)
		{
			string name = match.Groups["name"].Value;
			string protocol = match.Groups["protocol"].Value;
			string host = match.Groups["host"].Value;
			string port = match.Groups["port"].Value;
			string serviceName = match.Groups["service"].Value;
			string sid = match.Groups["sid"].Value;

			if (!string.IsNullOrEmpty(name))
			{
				currentEntry = new TnsEntry { Name = name.Replace(" =", string.Empty) };
				result.Add(currentEntry);
			}
			else if (currentEntry != null)
			{
				if (!string.IsNullOrEmpty(protocol)) currentEntry.Protocol = protocol;
				else if (!string.IsNullOrEmpty(host)) currentEntry.Host = host;
				else if (!string.IsNullOrEmpty(port)) currentEntry.Port = Convert.ToInt32(port);
				else if (!string.IsNullOrEmpty(serviceName)) currentEntry.ServiceName = serviceName;
				else if (!string.IsNullOrEmpty(sid)) currentEntry.SystemIdentifier = sid;
			}
		}

		return result.ToArray();
	}

	private TnsEntry[] ParseTextNew(string text)
	{
		List<TnsEntry> result = [];
		// Example: "A,B=(DESCRIPTION=(...(HOST=h)...))C=(DESCRIPTION=(...))" splits into "A,B=(",
		// "=(...(HOST=h)...))C=(" and "=(...))", so piece i-1 holds the names for the block in
		// piece i. A failover list "A=(DESCRIPTION_LIST=(DESCRIPTION=...)(DESCRIPTION=...))" is read
		// as "A=((DESCRIPTION=...)(DESCRIPTION=...))", so A gets its first description.
		var pieces = Regex.Replace(text, @"\s+", string.Empty).ToUpper().Replace("DESCRIPTION_LIST=(", "(").Split(["DESCRIPTION"], StringSplitOptions.RemoveEmptyEntries);
		List<Tuple<string, string>> namesAndBlocks = new();

		if (pieces.Length > 1)
		{
			for (int i = 1; i < pieces.Length; i++)
			{
				string block = string.Empty;
				string namesPiece = pieces[i - 1];
				string descriptionPiece = pieces[i];
				// Names lie between the last ')' of the previous piece (or its start, since
				// -1+1=0) and its last '='. In the example, "A,B=(" gives "A,B", and the second
				// piece gives "C". A piece whose last '=' lies before its last ')' ends inside an
				// entry with several descriptions and gives no names.
				int namesStart = namesPiece.LastIndexOf(')') + 1;
				int namesEnd = namesPiece.LastIndexOf('=');
				string[] nameStrings = namesPiece.Substring(namesStart, Math.Max(0, namesEnd - namesStart)).Split(',', StringSplitOptions.RemoveEmptyEntries);

				// The block runs from the first '(' to the last ')', which cuts off the trailing
				// "C=(" that belongs to the next entry.
				int blockStart = descriptionPiece.IndexOf('(');
				int blockEnd = descriptionPiece.LastIndexOf(')') + 1;
				block = descriptionPiece.Substring(blockStart, blockEnd - blockStart);

				foreach (string namePart in nameStrings.Distinct())
				{
					namesAndBlocks.Add(Tuple.Create(namePart.Trim(), block));
				}
			}
		}

		foreach (var nameAndBlock in namesAndBlocks)
		{
			string host = string.Empty;
			int port = 1521;
			string serviceName = string.Empty;
			string sid = string.Empty;
			string protocol = "TCP";

			// Splitting on both parentheses leaves KEY=VALUE fragments. The first fragment for
			// each key wins, so only the first address's HOST and PORT are used.
			var parts = nameAndBlock.Item2.Split(['(', ')'], StringSplitOptions.RemoveEmptyEntries)
												.Where(p => p.Contains('='))
												.ToArray();
			var hostPart = parts.FirstOrDefault(p => p.StartsWith("HOST="));
			if (hostPart is not null)
				host = hostPart.Split('=').LastOrDefault();

			var portPart = parts.FirstOrDefault(p => p.StartsWith("PORT="));
			// A failed parse leaves port at 0, so it is reset to the 1521 default.
			if (portPart is not null && !int.TryParse(portPart.Split('=').LastOrDefault(), out port))
				port = 1521;

			var sidPart = parts.FirstOrDefault(p => p.StartsWith("SID="));
			if (sidPart is not null)
				sid = sidPart.Split('=').LastOrDefault();

			var serviceNamePart = parts.FirstOrDefault(p => p.StartsWith("SERVICE_NAME="));
			if (serviceNamePart is not null)
				serviceName = serviceNamePart.Split('=').LastOrDefault();

			var protocolPart = parts.FirstOrDefault(p => p.StartsWith("PROTOCOL="));
			if (protocolPart is not null)
			{
				protocol = protocolPart.Split('=').LastOrDefault();
				if (string.IsNullOrEmpty(protocol)) protocol = "TCP";
			}

			var entry = new TnsEntry
			{
				Host = host,
				Port = port,
				ServiceName = serviceName,
				SystemIdentifier = sid,
				Name = nameAndBlock.Item1,
				Protocol = protocol,
			};

			// Entries that lack a host, or lack both a service name and a SID, are dropped.
			if (!string.IsNullOrWhiteSpace(entry.Host) && !string.IsNullOrWhiteSpace(entry.ServiceNameOrSid))
				result.Add(entry);
		}

		return result.ToArray();
	}
}
