using System;
using System.Linq;
using System.Reflection;
using MisaNor.Core.Annotations;
using Prinonor.Common.Debugging;
using Newtonsoft.Json;

namespace MisaNor.Core.Models.Rest.TreeMember
{
	/// <summary>
	/// Beinhaltet Werte der Datenbank. Key muss mit dem IDOC-Feldnamen übereinstimmen. Beispiel: Letztes Bild-Update für ein Icon-Feld namens ZZDA_XYZ --> z.B. Key = "ZZDA_XYZ", Value = "2020-01-10"
	/// </summary>
	public class IdocJsonTreeLeaf : IIdocJsonTreeMember
	{
		public string Key { get; private set; }
		public string TimeFormat { get; set; }
		public string DateFormat { get; set; }
		public bool NullStringIsEmpty { get; set; }
		public bool StringToUppercase { get; set; }
		public int MaxLength { get; set; }

		/// <summary>
		/// The token type is derived from the runtime type of Value. Enums are written as integers
		/// and TimeSpan as a string. Any other type falls to Raw.
		/// </summary>
		public JsonToken TokenType
		{
			get
			{
				if (Value == null)
					return JsonToken.Null;
				if (Value is string)
					return JsonToken.String;
				if (Value is int || Value is long || Value is byte)
					return JsonToken.Integer;
				if (Value is float || Value is decimal || Value is double)
					return JsonToken.Float;
				if (Value is bool)
					return JsonToken.Boolean;
				if (Value is DateTime)
					return JsonToken.Date;
				if (Value is Enum)
					return JsonToken.Integer;
				if (Value is TimeSpan)
					return JsonToken.String;
				return JsonToken.Raw;
			}
		}

		public object Value { get; private set; }

		/// <summary>
		/// A MaxLength of -1 means no truncation.
		/// </summary>
		public IdocJsonTreeLeaf(string key, object value)
		{
			Key = key;
			Value = value;
			MaxLength = -1;
		}

		/// <summary>
		/// Leaves have no children, so this always throws.
		/// </summary>
		public IIdocJsonTreeMember SetChild(IIdocJsonTreeMember member)
		{
			throw new Exception($"{nameof(member.Key)}={member.Key}::An einem Blatt können keine Knoten angehängt werden.");
		}

		public IIdocJsonTreeMember GetChild(string key)
		{
			return key == Key ? this : null;
		}

		public void WriteJson(JsonWriter writer)
		{
			writer.WritePropertyName(Key);
			// A null "docnum" is always sent as an empty string, whatever NullStringIsEmpty says.
			if (!string.IsNullOrWhiteSpace(Key) && Key.ToLower() == "docnum" && Value == null)
				Value = string.Empty;
			var overrideValue = Value;
			var overrideTokenType = this.TokenType;
			// Looks among the public fields of the value's type for an IdocConverterAttribute
			// whose Value equals this value, and sends its IdocValue as a string instead, or null
			// if it has none. The first match ends the loop.
			if (Value != null)
			{
				var type = Value.GetType();
				bool isNull = false;
				int i = 0;
				var members = type.GetFields().ToList();
				while (!isNull && i < members.Count)
				{
					var member = members[i++];
					var attrib = member.GetCustomAttribute<IdocConverterAttribute>();
					if (attrib == null)
						continue;

					var enumValue = attrib.Value;
					if (!enumValue.Equals(Value))
						continue;

					isNull = true;
					overrideValue = attrib.IdocValue;
					overrideTokenType = overrideValue != null ? JsonToken.String : JsonToken.Null;
				}
			}
			// The date and time formats below start again from Value, so they replace any value
			// found above.
			if (Value is DateTime && !string.IsNullOrWhiteSpace(DateFormat)) // Datumsformatierung für IDOC muss gegebenenfalls vorgenommen werden.
			{
				var dateValue = (DateTime)Value;
				overrideTokenType = JsonToken.String;
				overrideValue = dateValue.ToString(DateFormat);
			}
			if (Value is TimeSpan && !string.IsNullOrWhiteSpace(TimeFormat))// Zeitformatierung für IDOC muss gegebenenfalls vorgenommen werden.
			{
				//24:00:00 would be saved in timespan property as "1.0:00:00" and would cause a format exception (OverflowException)
				var timeOptimized = (TimeSpan)Value;
				//TimeFormat = "hh':'mm':'ss"; hh... must be lower case; removing the spaces to set the correct format
				var timeFormatOptimized = TimeFormat.ToLower().Replace(" ", "");
				//surpressing the format exception by setting the dividers inside quotes (no double quotes used; this might lead to an additional format exception)
				var timeInQuotesOptimized = timeFormatOptimized.Replace(":", "\\:");
				overrideValue = timeOptimized.ToString(timeInQuotesOptimized);
				// A span of 24 hours or more is capped at "24:00", which keeps a whole day within
				// a field of hours.
				if (timeOptimized.TotalHours >= 24)
					overrideValue = "24:00";
			}
			// Null becomes an empty string only when no converter produced a non-string token.
			if (NullStringIsEmpty && Value == null && (overrideTokenType == JsonToken.String || overrideTokenType == JsonToken.Null))
			{
				overrideTokenType = JsonToken.String;
				overrideValue = string.Empty;
			}
			// Upper-casing uses the value as formatted or converted above, so a formatted date,
			// time or converter value is kept.
			if (StringToUppercase && overrideValue != null && overrideTokenType == JsonToken.String) // Wenn String, alles in Großbuchstaben
				overrideValue = overrideValue.ToString().ToUpper();
			// Truncation counts characters, not digits. For Float, "123.456" with MaxLength 5
			// becomes 123.4. For Integer, only string values are shortened.
			if (MaxLength > 0)
			{
				switch (overrideTokenType)
				{
					case JsonToken.String:
						if (overrideValue is string sValue && sValue.Length > MaxLength)
						{
							overrideValue = sValue.Substring(0, MaxLength);
						}
						break;
					case JsonToken.Float:
						string fValue = Value?.ToString();
						if (fValue != null && fValue.Length > MaxLength)
						{
							decimal fParsed = 0;
							fValue = fValue.Substring(0, MaxLength);
							if (decimal.TryParse(fValue, out fParsed))
							{
								overrideValue = fParsed;
							}
						}
						break;
					case JsonToken.Integer:
						if (overrideValue is string iValue && iValue.Length > MaxLength)
						{
							long iParsed = 0;
							iValue = iValue.Substring(0, MaxLength);
							if (long.TryParse(iValue, out iParsed))
							{
								overrideValue = iParsed;
							}
						}
						break;
				}
			}
			// Schreibe Blatt in IDOC-Json
			writer.WriteToken(overrideTokenType, overrideValue);
		}

		public string Log(int level)
		{
			var result = string.Empty;
			for (var i = 0; i < level; i++)
			{
				result += "->";
			}
			result += this.ToString();
			return result;
		}

		public void Log(Severity severity = Severity.Debug)
		{
			Logger.Log(ToString(), severity);
		}

		public override string ToString()
		{
			return $"LEAF [KEY={Key}; VALUE={Value}; TYPE={TokenType}]";
		}
	}
}
