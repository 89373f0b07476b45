using Microsoft.Practices.Composite.Presentation.Events;

namespace BelneLia.ZALRONIX.Infrastructure.Events
{
    /// <summary>Adds a line to the message panel.</summary>
    public class MessagePanelEvent : CompositePresentationEvent<MessagePanelEventArgs>
    {
    }

    public class MessagePanelEventArgs
    {
        public string MessageToAdd { get; set; }
    }

    /// <summary>A case file was created or opened.</summary>
    public class FileOpenedEvent : CompositePresentationEvent<FileOpenedEventArgs>
    {
    }

    public class FileOpenedEventArgs
    {
    }

    /// <summary>The case file was closed.</summary>
    public class FileClosedEvent : CompositePresentationEvent<FileClosedEventArgs>
    {
    }

    public class FileClosedEventArgs
    {
    }
}
