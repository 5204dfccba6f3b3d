/*
 * Holds the per-document set of rendering, viewport, data, background-detection and chunk
 * services, the optional menu windows and the backstage observer, and releases all of them
 * together. The constructor receives every piece except the chunk service, which is assigned later
 * through its setter. AttachMenuWindows can replace the vertical and horizontal windows after
 * construction. Dispose walks every held resource in a fixed order.
 */
using System;
using Elsa.Forms.HorizontalMenu;
using Elsa.Forms.VerticalMenu;
using Elsa.Renderer;
using Elsa.Services.DocumentBackgroundDetectionService;
using Elsa.Services.DocumentChunkService;
using Elsa.Services.VirtualDocumentService;
using JetBrains.Annotations;
using Microsoft.Office.Interop.Word;
using Elsa.Forms.MenuWindow;

namespace Elsa.Services.AddinServices;

[UsedImplicitly]
public class DocumentServices : IDisposable {
	/// <summary>
	/// Owned by this object and released in Dispose.
	/// </summary>
	private readonly WindowBackstageObserver _windowObserver;

	public DocumentServices(
		MellatiaRenderer renderer,
		ViewPortDetectorService viewPortDetectorService,
		VirtualDocumentService.VirtualDocumentService documentDataService,
		Document document,
		[CanBeNull] MenuWindow menuWindow,
		IDocumentBackgroundDetectionService backgroundDetectionService,
		[CanBeNull] VerticalMenuWindow verticalMenuWindow,
		[CanBeNull] HorizontalMenuWindow horizontalMenuWindow,
		WindowBackstageObserver observer) {
		Renderer = renderer;
		ViewPortDetectorService = viewPortDetectorService;
		DocumentDataService = documentDataService;
		Document = document;
		MenuWindow = menuWindow;
		IDocumentBackgroundDetectionService = backgroundDetectionService;
		VerticalMenuWindow = verticalMenuWindow;
		HorizontalMenuWindow = horizontalMenuWindow;
		_windowObserver = observer;
	}

	public Document Document { get; }

	[CanBeNull]
	private MenuWindow MenuWindow { get; }

	[CanBeNull]
	private VerticalMenuWindow VerticalMenuWindow { get; set; }

	[CanBeNull]
	private HorizontalMenuWindow HorizontalMenuWindow { get; set; }

	/// <summary>
	/// Each release runs inside its own try with an empty catch, so an exception from one resource
	/// does not stop the rest. The chunk service is released first and the document data service
	/// last. Members that may be null are reached through null-conditional calls.
	/// </summary>
	public void Dispose() {
		void Dispose(Action action) {
			try {
				action();
			} catch { }
		}

		Dispose(() => DocumentChunkService?.Dispose());
		Dispose(Renderer.Dispose);
		Dispose(ViewPortDetectorService.Dispose);
		Dispose(() => MenuWindow?.Dispose());
		Dispose(() => IDocumentBackgroundDetectionService?.Dispose());
		Dispose(() => VerticalMenuWindow?.Dispose());
		Dispose(() => HorizontalMenuWindow?.Dispose());
		Dispose(() => _windowObserver.Dispose());
		Dispose(DocumentDataService.Dispose);
	}

	/// <summary>
	/// The windows held before this call are not disposed here. Only the windows passed in are
	/// released by a later Dispose.
	/// </summary>
	[UsedImplicitly]
	public void AttachMenuWindows(
		VerticalMenuWindow verticalMenuWindow,
		HorizontalMenuWindow horizontalMenuWindow) {
		VerticalMenuWindow = verticalMenuWindow;
		HorizontalMenuWindow = horizontalMenuWindow;
	}

	internal MellatiaRenderer Renderer { get; }

	/// <summary>
	/// The chunks of the window's document (Mellatia mode); null in the other editions.
	/// </summary>
	internal IDocumentChunkService? DocumentChunkService { get; set; }

	internal ViewPortDetectorService ViewPortDetectorService { get; }

	internal VirtualDocumentService.VirtualDocumentService DocumentDataService { get; }

	/// <summary>
	/// The property carries the same name as its interface type, and Dispose refers to it by that
	/// name.
	/// </summary>
	private IDocumentBackgroundDetectionService IDocumentBackgroundDetectionService { get; }
}
