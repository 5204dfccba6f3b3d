#nullable enable
using Newtonsoft.Json;

namespace Elsa.Services.BoxIntegrationService;

public partial class BoxIntegrationHttpService
{
	/// <summary>
	/// The Box item JSON (file or folder), as MapFileDetail and ToFolderInfo read it. Its Type,
	/// Id, Name and Size properties are in the other part of this class.
	/// </summary>
	private partial class ItemDetail
	{
		private string type = string.Empty;

		private string id = string.Empty;

		private string name = string.Empty;

		[JsonProperty("file_version")]
		public ItemFileVersion? FileVersion { get => fileVersion; set => fileVersion = value; }

		[JsonProperty("sha1")]
		public string? Sha1 { get => sha1; set => sha1 = value; }

		[JsonProperty("modified_at")]
		public string? ModifiedAt { get => modifiedAt; set => modifiedAt = value; }

		[JsonProperty("modified_by")]
		public ItemUser? ModifiedBy { get => modifiedBy; set => modifiedBy = value; }

		[JsonProperty("parent")]
		public ItemParent? Parent { get => parent; set => parent = value; }

		[JsonProperty("lock")]
		public ItemLock? Lock { get => itemLock; set => itemLock = value; }

		[JsonProperty("shared_link")]
		public ItemSharedLink? SharedLink { get => sharedLink; set => sharedLink = value; }
	}

	/// <summary>
	/// file_version: the current version's id and SHA-1.
	/// </summary>
	private class ItemFileVersion
	{
		[JsonProperty("id")]
		public string Id { get; set; } = string.Empty;

		[JsonProperty("sha1")]
		public string? Sha1 { get; set; }
	}

	/// <summary>
	/// parent: the folder holding the item.
	/// </summary>
	private class ItemParent
	{
		[JsonProperty("id")]
		public string Id { get; set; } = string.Empty;
	}

	/// <summary>
	/// A user as it appears in modified_by and lock.created_by.
	/// </summary>
	private class ItemUser
	{
		[JsonProperty("id")]
		public string Id { get; set; } = string.Empty;

		[JsonProperty("name")]
		public string? Name { get; set; }

		[JsonProperty("login")]
		public string? Login { get; set; }
	}

	/// <summary>
	/// lock: who holds it, since and until when, and whether downloads are blocked.
	/// </summary>
	private class ItemLock
	{
		[JsonProperty("created_by")]
		public ItemUser? CreatedBy { get; set; }

		[JsonProperty("created_at")]
		public string? CreatedAt { get; set; }

		[JsonProperty("expired_at")]
		public string? ExpiredAt { get; set; }

		[JsonProperty("is_download_prevented")]
		public bool IsDownloadPrevented { get; set; }
	}

	/// <summary>
	/// shared_link: the link and its settings.
	/// </summary>
	private class ItemSharedLink
	{
		[JsonProperty("url")]
		public string Url { get; set; } = string.Empty;

		[JsonProperty("access")]
		public string? Access { get; set; }

		[JsonProperty("download_url")]
		public string? DownloadUrl { get; set; }

		[JsonProperty("unshared_at")]
		public string? UnsharedAt { get; set; }

		[JsonProperty("permissions")]
		public SharedLinkPermissions? Permissions { get; set; }
	}

	/// <summary>
	/// shared_link.permissions.
	/// </summary>
	private class SharedLinkPermissions
	{
		[JsonProperty("can_download")]
		public bool? CanDownload { get; set; }
	}

	/// <summary>
	/// The user object of the current-user reply.
	/// </summary>
	private class CurrentUser
	{
		[JsonProperty("id")]
		public string Id { get; set; } = string.Empty;

		[JsonProperty("name")]
		public string? Name { get; set; }

		[JsonProperty("login")]
		public string? Login { get; set; }

		[JsonProperty("avatar_url")]
		public string? AvatarUrl { get; set; }
	}
}
