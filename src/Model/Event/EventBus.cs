using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Velretra.MireZo.Model.Event
{
    /// <summary>
    /// In-process publish/subscribe between the settings dialog and the tray station.
    /// </summary>
    public class EventBus
    {
        private readonly Subject<object> _subject = new Subject<object>();

        public void Post(object e)
        {
            _subject.OnNext(e);
        }

        public IObservable<T> AsObservable<T>()
        {
            return _subject.OfType<T>();
        }
    }
}
