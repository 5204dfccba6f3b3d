/*
 * Immutable outcome of dispatching a message: success flag and replace outcome, plus an optional
 * operation id, source tag and "virtual document already updated" flag, which default to null,
 * null and false.
 */
namespace Elsa.Forms.Messages
{
	public readonly struct MessageDispatchResult
	{
		public MessageDispatchResult(bool succeeded, ReplaceDispatchOutcome replaceOutcome, int? operationId = null, bool virtualDocumentAlreadyUpdated = false, string? source = null)
		{
			Succeeded = succeeded;
			ReplaceOutcome = replaceOutcome;
			OperationId = operationId;
			VirtualDocumentAlreadyUpdated = virtualDocumentAlreadyUpdated;
			Source = source;
		}

		public bool Succeeded { get; }
		public ReplaceDispatchOutcome ReplaceOutcome { get; }
		public int? OperationId { get; }
		public bool VirtualDocumentAlreadyUpdated { get; }
		public string? Source { get; }
	}
}
