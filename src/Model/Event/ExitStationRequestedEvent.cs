/*
 * Carries no data; EventBus.AsObservable<T> selects messages by type alone.
 */
namespace Velretra.MireZo.Model.Event
{
    public class ExitStationRequestedEvent
    {
    }
}
