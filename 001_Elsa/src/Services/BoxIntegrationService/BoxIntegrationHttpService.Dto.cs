#nullable enable
using Newtonsoft.Json;

namespace Elsa.Services.BoxIntegrationService;

public partial class BoxIntegrationHttpService
{
	/// <summary>
	/// The Box item JSON (file or folder). The one-letter members are the names MapFileDetail
	/// reads; A, a, B and b share their values with Type, Id, Name and Size and are not
	/// serialized a second time.
	/// </summary>
	private partial class l
	{
		private string hei = string.Empty;

		private string hej = string.Empty;

		private string hek = string.Empty;

		[JsonIgnore]
		public string A { get => hei; set => hei = value; }

		[JsonIgnore]
		public string a { get => hej; set => hej = value; }

		[JsonIgnore]
		public string B { get => hek; set => hek = value; }

		[JsonIgnore]
		public long? b { get => size; set => size = value; }

		[JsonProperty("file_version")]
		public M? c { get => heo; set => heo = value; }

		[JsonProperty("sha1")]
		public string? C { get => hem; set => hem = value; }

		[JsonProperty("modified_at")]
		public string? D { get => hep; set => hep = value; }

		[JsonProperty("modified_by")]
		public N? d { get => heq; set => heq = value; }

		[JsonProperty("parent")]
		public m? E { get => her; set => her = value; }

		[JsonProperty("lock")]
		public n? e { get => hes; set => hes = value; }

		[JsonProperty("shared_link")]
		public O? F { get => het; set => het = value; }
	}

	/// <summary>
	/// file_version: the current version's id and SHA-1.
	/// </summary>
	private class M
	{
		[JsonProperty("id")]
		public string A { get; set; } = string.Empty;

		[JsonProperty("sha1")]
		public string? a { get; set; }
	}

	/// <summary>
	/// parent: the folder holding the item.
	/// </summary>
	private class m
	{
		[JsonProperty("id")]
		public string A { get; set; } = string.Empty;
	}

	/// <summary>
	/// A user as it appears in modified_by and lock.created_by.
	/// </summary>
	private class N
	{
		[JsonProperty("id")]
		public string A { get; set; } = string.Empty;

		[JsonProperty("name")]
		public string? a { get; set; }

		[JsonProperty("login")]
		public string? B { get; set; }
	}

	/// <summary>
	/// lock: who holds it, since and until when, and whether downloads are blocked.
	/// </summary>
	private class n
	{
		[JsonProperty("created_by")]
		public N? A { get; set; }

		[JsonProperty("created_at")]
		public string? a { get; set; }

		[JsonProperty("expired_at")]
		public string? B { get; set; }

		[JsonProperty("is_download_prevented")]
		public bool b { get; set; }
	}

	/// <summary>
	/// shared_link: the link and its settings.
	/// </summary>
	private class O
	{
		[JsonProperty("url")]
		public string A { get; set; } = string.Empty;

		[JsonProperty("access")]
		public string? a { get; set; }

		[JsonProperty("download_url")]
		public string? B { get; set; }

		[JsonProperty("unshared_at")]
		public string? b { get; set; }

		[JsonProperty("permissions")]
		public o? C { get; set; }
	}

	/// <summary>
	/// shared_link.permissions.
	/// </summary>
	private class o
	{
		[JsonProperty("can_download")]
		public bool? A { get; set; }
	}

	/// <summary>
	/// The user object of the current-user reply.
	/// </summary>
	private class P
	{
		[JsonProperty("id")]
		public string A { get; set; } = string.Empty;

		[JsonProperty("name")]
		public string? a { get; set; }

		[JsonProperty("login")]
		public string? B { get; set; }

		[JsonProperty("avatar_url")]
		public string? b { get; set; }
	}
}
