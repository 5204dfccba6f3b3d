using System;

namespace Elsa.Services.DocumentBackgroundDetectionService
{
    /// <summary>
    /// Raised by <see cref="IDocumentBackgroundDetectionService.BackgroundChanged"/>; a subscriber
    /// reads the new state with IsDocumentBackgroundDark().
    /// </summary>
    public class DocumentBackgroundChangedEventArgs : EventArgs
    {
    }
}
