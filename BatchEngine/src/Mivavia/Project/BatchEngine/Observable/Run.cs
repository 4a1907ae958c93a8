/*
 * Hands one RunData object to subscribed observers in order, stopping at the first point where the
 * data reports it is finished. An observer that ignores the data leaves it unfinished, so the next
 * one gets a turn; the Boolean result tells the caller whether any observer completed it.
 */
using System;
using System.Collections.Generic;
using Mivavia.Logging;
using Mivavia.Project.BatchEngine.Data;

namespace Mivavia.Project.BatchEngine.Observable
{
    class Run : IObservable<RunData>
    {
        private List<IObserver<RunData>> observers = new();
        
        public bool Start(RunData data)
        {
            
	            foreach (var observer in observers)
	            {
                    // Data that was already finished before Start was called makes it return true
                    // with no observer invoked.
                    if (data.IsFinish())
                    {
                        return true;
                    }
                    observer.OnNext(data);
                    if (data.IsFinish())
                    {
                        return true;
                    }

	            }
            
            // False means every subscribed observer ran, or none was subscribed, and none finished
            // the data.
            return false;
        }

        public IDisposable Subscribe(IObserver<RunData> observer)
        {
            if (!observers.Contains(observer))
            {
                observers.Add(observer);
                
            }
            return new Unsubscriber<RunData>(observers, observer);
        }

        internal class Unsubscriber<RunData> : IDisposable
        {
            private List<IObserver<RunData>> _observers;
            private IObserver<RunData> _observer;

            internal Unsubscriber(List<IObserver<RunData>> observers, IObserver<RunData> observer)
            {
                this._observers = observers;
                this._observer = observer;
            }

            public void Dispose()
            {
                if (_observers.Contains(_observer)) _observers.Remove(_observer);
            }
        }
    }
}
