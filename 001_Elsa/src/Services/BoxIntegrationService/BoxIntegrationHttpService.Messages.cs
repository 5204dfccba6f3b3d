/*
 * Holds the private message types that BoxIntegrationHttpService converts to and from JSON with
 * Newtonsoft.Json. Each JsonProperty attribute binds a PascalCase property to a snake_case key.
 * The service fills in the request classes (upload, file create and update, search, item update
 * and copy, folder creation, link and sharing settings) and serializes them, and it deserializes
 * replies into the response classes. Most responses share a status string and an optional message,
 * and upload and file replies can embed a ConflictInfo. Each property is a plain get/set over a
 * private field, so a key that is absent from the JSON leaves the field's initializer value in
 * place.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elsa.Services.BoxIntegrationService;

public partial class BoxIntegrationHttpService : IBoxIntegrationService, IDisposable
{
	private partial class ItemEntry
	{
		/// <summary>
		/// These fields start as empty strings rather than null, so they read as null only if
		/// something assigns null to them.
		/// </summary>
		private string type = string.Empty;

		private string id = string.Empty;

		private string name = string.Empty;

		/// <summary>
		/// Name is the only member here with a JSON key. With the default contract, the private
		/// fields type and id are neither read nor written.
		/// </summary>
		[JsonProperty("name")]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}
	}

	/// <summary>
	/// Body for an upload call, holding the target folder, the file name and a byte count. FileSize
	/// is unsigned, so a negative size cannot be expressed, and a 1,048,576-byte file is written as
	/// "file_size": 1048576.
	/// </summary>
	private class UploadRequest
	{
		private string folderId = string.Empty;

		private string fileName = string.Empty;

		private ulong fileSize;

		[JsonProperty("folder_id")]
		public string FolderId
		{
			get
			{
				return folderId;
			}
			set
			{
				folderId = value;
			}
		}

		[JsonProperty("file_name")]
		public string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				fileName = value;
			}
		}

		[JsonProperty("file_size")]
		public ulong FileSize
		{
			get
			{
				return fileSize;
			}
			set
			{
				fileSize = value;
			}
		}
	}

	/// <summary>
	/// Carries only a size, under the same file_size key that UploadRequest uses, so both classes
	/// write that value the same way.
	/// </summary>
	private class FileSizeRequest
	{
		private ulong fileSize;

		[JsonProperty("file_size")]
		public ulong FileSize
		{
			get
			{
				return fileSize;
			}
			set
			{
				fileSize = value;
			}
		}
	}

	/// <summary>
	/// Reply to an upload. Status reads as an empty string when its key is missing, and Message and
	/// Conflict stay null unless the reply includes them.
	/// </summary>
	private class UploadResponse
	{
		private string status = string.Empty;

		private string? message;

		private ConflictInfo? conflict;

		[JsonProperty("status")]
		public string Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}

		[JsonProperty("message")]
		public string? Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}

		[JsonProperty("conflict")]
		public ConflictInfo? Conflict
		{
			get
			{
				return conflict;
			}
			set
			{
				conflict = value;
			}
		}
	}

	/// <summary>
	/// Describes a clash with a file that already exists: its id, an optional SHA-1 string and an
	/// error code. Both UploadResponse and FileResponse embed it under the conflict key.
	/// </summary>
	private class ConflictInfo
	{
		private string existingFileId = string.Empty;

		private string? sha1;

		private string errorCode = string.Empty;

		[JsonProperty("existing_file_id")]
		public string ExistingFileId
		{
			get
			{
				return existingFileId;
			}
			set
			{
				existingFileId = value;
			}
		}

		[JsonProperty("sha1")]
		public string? Sha1
		{
			get
			{
				return sha1;
			}
			set
			{
				sha1 = value;
			}
		}

		[JsonProperty("error_code")]
		public string ErrorCode
		{
			get
			{
				return errorCode;
			}
			set
			{
				errorCode = value;
			}
		}
	}

	/// <summary>
	/// Content is a string, so whatever the service puts in it is sent as a single JSON string
	/// value, not as raw bytes.
	/// </summary>
	private class CreateFileRequest
	{
		private string folderId = string.Empty;

		private string fileName = string.Empty;

		private string content = string.Empty;

		[JsonProperty("folder_id")]
		public string FolderId
		{
			get
			{
				return folderId;
			}
			set
			{
				folderId = value;
			}
		}

		[JsonProperty("file_name")]
		public string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				fileName = value;
			}
		}

		[JsonProperty("content")]
		public string Content
		{
			get
			{
				return content;
			}
			set
			{
				content = value;
			}
		}
	}

	/// <summary>
	/// Uses the same file_name and content keys as CreateFileRequest but has no folder_id, so it
	/// carries no target folder.
	/// </summary>
	private class UpdateFileRequest
	{
		private string fileName = string.Empty;

		private string content = string.Empty;

		[JsonProperty("file_name")]
		public string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				fileName = value;
			}
		}

		[JsonProperty("content")]
		public string Content
		{
			get
			{
				return content;
			}
			set
			{
				content = value;
			}
		}
	}

	/// <summary>
	/// FileId and FileName are nullable, so a reply that holds only a status and a message still
	/// deserializes. Callers must check both for null before using them.
	/// </summary>
	private class FileResponse
	{
		private string status = string.Empty;

		private string? fileId;

		private string? fileName;

		private string? message;

		private ConflictInfo? conflict;

		[JsonProperty("status")]
		public string Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}

		[JsonProperty("file_id")]
		public string? FileId
		{
			get
			{
				return fileId;
			}
			set
			{
				fileId = value;
			}
		}

		[JsonProperty("file_name")]
		public string? FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				fileName = value;
			}
		}

		[JsonProperty("message")]
		public string? Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}

		[JsonProperty("conflict")]
		public ConflictInfo? Conflict
		{
			get
			{
				return conflict;
			}
			set
			{
				conflict = value;
			}
		}
	}

	/// <summary>
	/// TotalCount is a plain long here, so a reply without total_count reads as 0. SearchResponse
	/// uses long? for the same key, so there the same reply reads as null.
	/// </summary>
	private class VersionsResponse
	{
		private string status = string.Empty;

		private List<FileVersion>? versions;

		private long totalCount;

		private string? message;

		[JsonProperty("status")]
		public string Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}

		[JsonProperty("versions")]
		public List<FileVersion>? Versions
		{
			get
			{
				return versions;
			}
			set
			{
				versions = value;
			}
		}

		[JsonProperty("total_count")]
		public long TotalCount
		{
			get
			{
				return totalCount;
			}
			set
			{
				totalCount = value;
			}
		}

		[JsonProperty("message")]
		public string? Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}
	}

	/// <summary>
	/// Only Id is non-nullable, and every other detail of a version may be absent. Size is long?,
	/// so a missing size stays null rather than becoming 0.
	/// </summary>
	private class FileVersion
	{
		private string id = string.Empty;

		private string? versionNumber;

		private string? name;

		private long? size;

		private string? modifiedAt;

		private VersionUser? modifiedBy;

		[JsonProperty("id")]
		public string Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		[JsonProperty("version_number")]
		public string? VersionNumber
		{
			get
			{
				return versionNumber;
			}
			set
			{
				versionNumber = value;
			}
		}

		[JsonProperty("name")]
		public string? Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		[JsonProperty("size")]
		public long? Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}

		[JsonProperty("modified_at")]
		public string? ModifiedAt
		{
			get
			{
				return modifiedAt;
			}
			set
			{
				modifiedAt = value;
			}
		}

		[JsonProperty("modified_by")]
		public VersionUser? ModifiedBy
		{
			get
			{
				return modifiedBy;
			}
			set
			{
				modifiedBy = value;
			}
		}
	}

	/// <summary>
	/// Keeps just the name of whoever modified the version. With Newtonsoft's default settings, any
	/// other user keys in the JSON are ignored.
	/// </summary>
	private class VersionUser
	{
		private string? name;

		[JsonProperty("name")]
		public string? Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}
	}

	/// <summary>
	/// Limit and Offset are uint?, which rules out negative values. Under Newtonsoft's default
	/// NullValueHandling.Include, an unset one is written as null rather than left out. For
	/// example, Query "report" with Limit 20 and no Offset gives
	/// {"query":"report","limit":20,"offset":null}.
	/// </summary>
	private class SearchRequest
	{
		private string query = string.Empty;

		private uint? limit;

		private uint? offset;

		[JsonProperty("query")]
		public string Query
		{
			get
			{
				return query;
			}
			set
			{
				query = value;
			}
		}

		[JsonProperty("limit")]
		public uint? Limit
		{
			get
			{
				return limit;
			}
			set
			{
				limit = value;
			}
		}

		[JsonProperty("offset")]
		public uint? Offset
		{
			get
			{
				return offset;
			}
			set
			{
				offset = value;
			}
		}
	}

	/// <summary>
	/// Items is a list of ItemEntry, whose only mapped key is name, so each hit carries just its
	/// name. TotalCount is null when the reply omits it.
	/// </summary>
	private class SearchResponse
	{
		private string status = string.Empty;

		private List<ItemEntry>? items;

		private long? totalCount;

		private string? message;

		[JsonProperty("status")]
		public string Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}

		[JsonProperty("items")]
		public List<ItemEntry>? Items
		{
			get
			{
				return items;
			}
			set
			{
				items = value;
			}
		}

		[JsonProperty("total_count")]
		public long? TotalCount
		{
			get
			{
				return totalCount;
			}
			set
			{
				totalCount = value;
			}
		}

		[JsonProperty("message")]
		public string? Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}
	}

	/// <summary>
	/// Both fields are nullable, so a caller can set only a new name or only a new parent. Under
	/// default settings the other one is still sent as an explicit null.
	/// </summary>
	private class UpdateItemRequest
	{
		private string? name;

		private string? parentId;

		[JsonProperty("name")]
		public string? Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		[JsonProperty("parent_id")]
		public string? ParentId
		{
			get
			{
				return parentId;
			}
			set
			{
				parentId = value;
			}
		}
	}

	/// <summary>
	/// ExpiresAt is a string, not a DateTime, so the serializer sends it exactly as given and
	/// applies no date formatting.
	/// </summary>
	private class LinkSettingsRequest
	{
		private string? expiresAt;

		private bool? isDownloadPrevented;

		[JsonProperty("expires_at")]
		public string? ExpiresAt
		{
			get
			{
				return expiresAt;
			}
			set
			{
				expiresAt = value;
			}
		}

		[JsonProperty("is_download_prevented")]
		public bool? IsDownloadPrevented
		{
			get
			{
				return isDownloadPrevented;
			}
			set
			{
				isDownloadPrevented = value;
			}
		}
	}

	/// <summary>
	/// Holds four optional sharing settings. Under default settings, each one left unset is still
	/// sent as an explicit null.
	/// </summary>
	private class SharedLinkRequest
	{
		private string? access;

		private string? unsharedAt;

		private string? password;

		private bool? canDownload;

		[JsonProperty("access")]
		public string? Access
		{
			get
			{
				return access;
			}
			set
			{
				access = value;
			}
		}

		[JsonProperty("unshared_at")]
		public string? UnsharedAt
		{
			get
			{
				return unsharedAt;
			}
			set
			{
				unsharedAt = value;
			}
		}

		[JsonProperty("password")]
		public string? Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
			}
		}

		[JsonProperty("can_download")]
		public bool? CanDownload
		{
			get
			{
				return canDownload;
			}
			set
			{
				canDownload = value;
			}
		}
	}

	/// <summary>
	/// Unlike UpdateItemRequest and CopyItemRequest, both the name and the parent id here are
	/// non-nullable and default to empty strings.
	/// </summary>
	private class CreateFolderRequest
	{
		private string name = string.Empty;

		private string parentId = string.Empty;

		[JsonProperty("name")]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		[JsonProperty("parent_id")]
		public string ParentId
		{
			get
			{
				return parentId;
			}
			set
			{
				parentId = value;
			}
		}
	}

	/// <summary>
	/// Has the same name and parent_id shape as UpdateItemRequest, with both keys optional.
	/// </summary>
	private class CopyItemRequest
	{
		private string? name;

		private string? parentId;

		[JsonProperty("name")]
		public string? Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		[JsonProperty("parent_id")]
		public string? ParentId
		{
			get
			{
				return parentId;
			}
			set
			{
				parentId = value;
			}
		}
	}

	/// <summary>
	/// Wraps a single ItemDetail under the entry key. Entry stays null when the reply has no entry,
	/// so callers must check Status or Entry before reading the item.
	/// </summary>
	private class ItemResponse
	{
		private string status = string.Empty;

		private ItemDetail? entry;

		private string? message;

		[JsonProperty("status")]
		public string Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}

		[JsonProperty("entry")]
		public ItemDetail? Entry
		{
			get
			{
				return entry;
			}
			set
			{
				entry = value;
			}
		}

		[JsonProperty("message")]
		public string? Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}
	}

	/// <summary>
	/// The smallest reply shape, holding a status and an optional message.
	/// </summary>
	private class StatusResponse
	{
		private string status = string.Empty;

		private string? message;

		[JsonProperty("status")]
		public string Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}

		[JsonProperty("message")]
		public string? Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}
	}

	/// <summary>
	/// Carries the CurrentUser read from the user key, which stays null when the reply omits it.
	/// </summary>
	private class UserResponse
	{
		private string status = string.Empty;

		private CurrentUser? user;

		private string? message;

		[JsonProperty("status")]
		public string Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}

		[JsonProperty("user")]
		public CurrentUser? User
		{
			get
			{
				return user;
			}
			set
			{
				user = value;
			}
		}

		[JsonProperty("message")]
		public string? Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}
	}

	private partial class ItemDetail
	{
		private long? size;

		private string? sha1;

		private ItemFileVersion? fileVersion;

		private string? modifiedAt;

		private ItemUser? modifiedBy;

		private ItemParent? parent;

		private ItemLock? itemLock;

		private ItemSharedLink? sharedLink;

		/// <summary>
		/// Type, Id and Name read and write the fields type, id and name, which are the same field
		/// names ItemEntry uses. Size is the only other key mapped here, and it stays null when
		/// absent.
		/// </summary>
		[JsonProperty("type")]
		public string Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		[JsonProperty("id")]
		public string Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		[JsonProperty("name")]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		[JsonProperty("size")]
		public long? Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}
	}
}
