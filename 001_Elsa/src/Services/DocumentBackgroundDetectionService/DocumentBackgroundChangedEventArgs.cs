using System;

namespace Elsa.Services.DocumentBackgroundDetectionService
{
    /// <summary>
    /// Raised by IDocumentBackgroundDetectionService.BackgroundChanged; the new state is read
    /// through IsDocumentBackgroundDark.
    /// </summary>
    public class DocumentBackgroundChangedEventArgs : EventArgs
    {
    }
}
