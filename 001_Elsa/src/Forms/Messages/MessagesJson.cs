/*
 * Plain data shapes for messages and their payloads. Each message class implements
 * IBaseMessageType through a settable Type string. All except two (BaseMessageType and
 * ReadyEventMessage) also pair it with one payload object. Payloads carry ranges, from/to text,
 * message and operation ids, a render generation or popover keys. Constructors take non-null
 * payloads and ranges, yet most of these properties are declared nullable and settable, so code
 * reading them must check for null.
 */
using Elsa.Models;
using System.Collections.Generic;

namespace Elsa.Forms.Messages
{
	/// <summary>
	/// Carries nothing but Type, for messages that need no payload.
	/// </summary>
	public class BaseMessageType : IBaseMessageType
	{
		public BaseMessageType(string type) { Type = type; }
		public string Type { get; set; }
	}

	/// <summary>
	/// Same shape as BaseMessageType but a distinct class, so it can be told apart by its CLR type
	/// as well as by Type.
	/// </summary>
	public class ReadyEventMessage : IBaseMessageType
	{
		public ReadyEventMessage(string type) { Type = type; }
		public string Type { get; set; }
	}

	public class SelectRangeMessage : IBaseMessageType
	{
		public SelectRangeMessage(SelectRangeMessagePayload payload, string type) { Payload = payload; Type = type; }
		public SelectRangeMessagePayload? Payload { get; set; }
		public string Type { get; set; }
	}

	public class SelectRangeByRangeMessage : IBaseMessageType
	{
		public SelectRangeByRangeMessage(SelectRangeByRangeMessagePayload payload, string type) { Payload = payload; Type = type; }
		public SelectRangeByRangeMessagePayload? Payload { get; set; }
		public string Type { get; set; }
	}

	public class SelectBlockMessage : IBaseMessageType
	{
		public SelectBlockMessage(SelectBlockMessagePayload payload, string type) { Payload = payload; Type = type; }
		public SelectBlockMessagePayload? Payload { get; set; }
		public string Type { get; set; }
	}

	public class ReplaceTextMessage : IBaseMessageType
	{
		public ReplaceTextMessage(ReplaceTextMessagePayload payload, string type) { Payload = payload; Type = type; }
		public ReplaceTextMessagePayload? Payload { get; set; }
		public string Type { get; set; }
	}

	public class BatchReplaceTextMessage : IBaseMessageType
	{
		public BatchReplaceTextMessage(BatchReplaceTextMessagePayload payload, string type) { Payload = payload; Type = type; }
		public BatchReplaceTextMessagePayload? Payload { get; set; }
		public string Type { get; set; }
	}

	public class CheckMessage : IBaseMessageType
	{
		public CheckMessage(CheckMessagePayload payload, string type) { Payload = payload; Type = type; }
		public CheckMessagePayload? Payload { get; set; }
		public string Type { get; set; }
	}

	public class SelectRangeMessagePayload
	{
		public SelectRangeMessagePayload(ParagraphRange paragraphRange) { ParagraphRange = paragraphRange; }
		public ParagraphRange? ParagraphRange { get; set; }
	}

	/// <summary>
	/// No constructor here, so Range stays null until set.
	/// </summary>
	public class SelectRangeByRangeMessagePayload
	{
		public OffsetRange? Range { get; set; }
	}

	public class SelectBlockMessagePayload
	{
		/// <summary>
		/// Defaults to 0 when never assigned.
		/// </summary>
		public int Block { get; set; }
	}

	public class ReplaceTextMessagePayload
	{
		/// <summary>
		/// Only range, from and to are required; operation id, message id and source default to
		/// null.
		/// </summary>
		public ReplaceTextMessagePayload(SplittedOffsetRange range, string from, string to, int? operationId = null, int? messageId = null, string? source = null)
		{
			Range = range;
			From = from;
			To = to;
			OperationId = operationId;
			MessageId = messageId;
			Source = source;
		}
		public SplittedOffsetRange? Range { get; set; }
		public string? From { get; set; }
		public string? To { get; set; }
		public int? OperationId { get; set; }
		public int? MessageId { get; set; }
		public string? Source { get; set; }
	}

	/// <summary>
	/// One MessageId and optional OperationId cover the whole batch, while each item brings its own
	/// paragraph range and from/to text.
	/// </summary>
	public class BatchReplaceTextMessagePayload
	{
		public BatchReplaceTextMessagePayload(int messageId, List<BatchReplaceTextMessageItem> items, int? operationId = null, string? source = null)
		{
			MessageId = messageId;
			Items = items;
			OperationId = operationId;
			Source = source;
		}
		public int MessageId { get; set; }
		/// <summary>
		/// Nullable, so an empty batch may arrive as null rather than as an empty list.
		/// </summary>
		public List<BatchReplaceTextMessageItem>? Items { get; set; }
		public int? OperationId { get; set; }
		public string? Source { get; set; }
	}

	public class BatchReplaceTextMessageItem
	{
		public BatchReplaceTextMessageItem(ParagraphRange paragraphRange, string from, string to)
		{
			ParagraphRange = paragraphRange;
			From = from;
			To = to;
		}
		public ParagraphRange? ParagraphRange { get; set; }
		public string? From { get; set; }
		public string? To { get; set; }
	}

	public class CheckMessagePayload
	{
		public int MessageId { get; set; }
	}

	/// <summary>
	/// Pairs a render generation number with the operation ids it covers; OperationIds may be null.
	/// </summary>
	public class LintResultRenderedMessagePayload
	{
		public int RenderGeneration { get; set; }
		public List<int>? OperationIds { get; set; }
	}

	public class LintResultRenderedMessage : IBaseMessageType
	{
		public LintResultRenderedMessage(LintResultRenderedMessagePayload payload, string type) { Payload = payload; Type = type; }
		public LintResultRenderedMessagePayload? Payload { get; set; }
		public string Type { get; set; }
	}

	public class OpenPopoverMessage : IBaseMessageType
	{
		/// <summary>
		/// Takes type first and payload second, the reverse of the other message constructors;
		/// Payload here is declared non-nullable.
		/// </summary>
		public OpenPopoverMessage(string type, OpenPopoverMessagePayload payload) { Type = type; Payload = payload; }
		public OpenPopoverMessagePayload Payload { get; set; }
		public string Type { get; set; }
	}

	public class OpenPopoverMessagePayload
	{
		public OpenPopoverMessagePayload(List<string> keys) { Keys = keys; }
		public List<string> Keys { get; set; }
	}
}
