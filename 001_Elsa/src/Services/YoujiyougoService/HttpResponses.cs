using Newtonsoft.Json;
using System;

namespace Elsa.Services.YoujiyougoService
{
	// Level child class
	
	/// <summary>
	/// Severity level of an explanation.
	/// </summary>
	public class Level
	{
		/// <summary>
		/// Constructs a new instance of the <see cref="Level"/> class.
		/// </summary>
		/// <param name="type">The value to set on the new Level object.</param>
		public Level(string type)
		{
			Type = type;
		}
		
		/// <summary>
		/// Severity level of an explanation.
		/// </summary>
		public string Type { get; set; }
		
		/// <summary>
		/// Prints indented camel-case JSON, e.g. {"type": ...}, meant for logs and display rather
		/// than for sending.
		/// </summary>
		public override string ToString() => JsonConvert.SerializeObject(this, SerializerSettings);
		
		private static readonly JsonSerializerSettings SerializerSettings = Lib.SharedJsonSerializerSettings.CamelCasePropertyNamesIndented;
	}

	// Span child class
	
	/// <summary>
	/// Position information of a range of strings with a problem.
	/// </summary>
	public class Span
	{
		/// <summary>
		/// Constructs a new instance of the <see cref="Span"/> class.
		/// </summary>
		/// <param name="block">The value to set on the new Span object.</param>
		/// <param name="start">The value to set on the new Span object.</param>
		/// <param name="end">The value to set on the new Span object.</param>
		public Span(int block, int start, int end)
		{
			// Block, Start and End are kept as given, with no range or order check.
			Block = block;
			Start = start;
			End = end;
		}
		
		/// <summary>
		/// Position information of a range of strings with a problem.
		/// </summary>
		public int Block { get; set; }

		/// <summary>
		/// Position information of a range of strings with a problem.
		/// </summary>
		public int Start { get; set; }

		/// <summary>
		/// Position information of a range of strings with a problem.
		/// </summary>
		public int End { get; set; }
		
		public override string ToString() => JsonConvert.SerializeObject(this, SerializerSettings);
		
		private static readonly JsonSerializerSettings SerializerSettings = Lib.SharedJsonSerializerSettings.CamelCasePropertyNamesIndented;
	}

	// Lint child class
	
	/// <summary>
	/// Lint information from the linter.
	/// </summary>
	public class Lint
	{
		/// <summary>
		/// Constructs a new instance of the <see cref="Lint"/> class.
		/// </summary>
		/// <param name="name">The value to set on the new Lint object.</param>
		/// <param name="span">The value to set on the new Lint object.</param>
		/// <param name="level">The value to set on the new Lint object.</param>
		/// <param name="message">The value to set on the new Lint object.</param>
		/// <param name="word">The value to set on the new Lint object.</param>
		public Lint(string name, Span span, Level level, string message, string word)
		{
			Name = name;
			// Span and Level stay null when the answer omits them, so readers of a parsed Lint
			// must check before use.
			Span = span;
			Level = level;
			Message = message;
			Word = word;
		}
		
		/// <summary>
		/// Name of a rule with a problem.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Position information of a range of strings with a problem.
		/// </summary>
		public Span Span { get; set; }

		/// <summary>
		/// Severity level of an explanation.
		/// </summary>
		public Level Level { get; set; }

		/// <summary>
		/// Warning message.
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// Warning target string.
		/// </summary>
		public string Word { get; set; }
		
		public override string ToString() => JsonConvert.SerializeObject(this, SerializerSettings);
		
		private static readonly JsonSerializerSettings SerializerSettings = Lib.SharedJsonSerializerSettings.CamelCasePropertyNamesIndented;
	}

	// YoujiyougoOutput child class
	
	/// <summary>
	/// Youjiyougo output.
	/// </summary>
	public class YoujiyougoOutput
	{
		/// <summary>
		/// Constructs a new instance of the <see cref="YoujiyougoOutput"/> class.
		/// </summary>
		/// <param name="lints">The value to set on the new YoujiyougoOutput object.</param>
		public YoujiyougoOutput(Lint[] lints)
		{
			// The array is kept as given; during parsing it stays null when the answer has no
			// "lints" key.
			Lints = lints;
		}
		
		/// <summary>
		/// Youjiyougo output.
		/// </summary>
		public Lint[] Lints { get; set; }
		
		public override string ToString() => JsonConvert.SerializeObject(this, SerializerSettings);
		
		private static readonly JsonSerializerSettings SerializerSettings = Lib.SharedJsonSerializerSettings.CamelCasePropertyNamesIndented;
	}

	// YoujiyougoCheckResponse child class
	
	/// <summary>
	/// Response of the youjiyougo check API.
	/// </summary>
	public class YoujiyougoCheckResponse
	{
		/// <summary>
		/// Constructs a new instance of the <see cref="YoujiyougoCheckResponse"/> class.
		/// </summary>
		/// <param name="output">The value to set on the new YoujiyougoCheckResponse object.</param>
		public YoujiyougoCheckResponse(YoujiyougoOutput output)
		{
			// The parameter name differs from the property name, so during parsing the
			// "youjiyougo" key reaches this object through the property setter.
			Youjiyougo = output;
		}
		
		/// <summary>
		/// Response of the youjiyougo check API.
		/// </summary>
		public YoujiyougoOutput Youjiyougo { get; set; }
		
		public override string ToString() => JsonConvert.SerializeObject(this, SerializerSettings);

		/// <summary>
		/// Parses a <see cref="YoujiyougoCheckResponse"/> from JSON, or returns null if it cannot be parsed.
		/// </summary>
		/// <param name="resultString"></param>
		/// <returns></returns>
		public static YoujiyougoCheckResponse Parse(string resultString)
		{
			try
			{
				// Newtonsoft matches JSON keys to the constructor parameters by name, because
				// these types have no parameterless constructor, so renaming a constructor
				// parameter changes which keys fill it.
				return JsonConvert.DeserializeObject<YoujiyougoCheckResponse>(resultString, SerializerSettings);
			}
			catch (Exception)
			{
				// Any failure, whether malformed JSON, a null string or a type mismatch, ends
				// here, so callers must check for null rather than catch.
				return null;
			}
		}
		
		/// <summary>
		/// Parsing uses the same camel-case settings as printing, so the answer is read from keys
		/// such as "youjiyougo", "lints" and "span".
		/// </summary>
		private static readonly JsonSerializerSettings SerializerSettings = Lib.SharedJsonSerializerSettings.CamelCasePropertyNamesIndented;
	}

} // namespace Elsa.Services.YoujiyougoService
