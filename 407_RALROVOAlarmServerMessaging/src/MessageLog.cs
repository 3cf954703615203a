/*
 * Appends messages to month-based CSV files and reads them back for a time range. WriteMessage
 * picks the file from the message's UTC timestamp; ReadMessages walks the month files from the
 * month of from through to, deserializes each record and keeps those whose timestamp lies within
 * the inclusive range. The file name is appended directly to MessageLogDirectory, so that path
 * needs a trailing separator.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.VisualBasic.FileIO;

namespace RALROVO.AlarmServer.Messaging {
	public static class MessageLog {
		public static string MessageLogDirectory = @"C:\";

		public static void WriteMessage(Message message) {
			string fileName = CreateFilename(message.Timestamp);
			FileStream fileStream;
			if (File.Exists(MessageLogDirectory + fileName))
				fileStream = new FileStream(MessageLogDirectory + fileName, FileMode.Append);
			else
				fileStream = new FileStream(MessageLogDirectory + fileName, FileMode.CreateNew);
			using (StreamWriter streamWriter = new StreamWriter(fileStream))
				streamWriter.Write(Message.Serialize(message));
			fileStream.Close();
		}

		public static List<Message> ReadMessages(DateTime from, DateTime to) {
			List<Message> messages = new List<Message>();
			// Starting on day one of from's month means a mid-March to early-May range visits the
			// March, April and May files.
			DateTime monthDate = new DateTime(from.Year, from.Month, 1);
			do {
				string fileName = CreateFilename(monthDate);
				if (File.Exists(MessageLogDirectory + fileName)) {
					using (var textReader = new TextFieldParser(MessageLogDirectory + fileName)) {
						textReader.HasFieldsEnclosedInQuotes = true;
						textReader.Delimiters = new[] { "," };
						while (!textReader.EndOfData) {
							// Deserialize returns null for a line without seven fields, so reading
							// its Timestamp throws; the catch logs it and reading continues.
							try {
								var message = Message.Deserialize(textReader.ReadFields());
								if (message.Timestamp >= from && message.Timestamp <= to)
									messages.Add(message);
							} catch (Exception e) {
								Console.WriteLine(e.Source + " " + e.Message + " " + (e.InnerException?.ToString()));
							}
						}
					}
				}
				monthDate = monthDate.AddMonths(1);
			} while (monthDate <= to);
			Console.WriteLine("Loaded messages" + messages.Count);
			return messages;
		}

		private static string CreateFilename(DateTime timestamp) {
			// Month 3 of year 2024 gives "2024_03.csv".
			string fileName = timestamp.Year.ToString("D4") + "_" + timestamp.Month.ToString("D2") + ".csv";
			return fileName;
		}
	}
}
