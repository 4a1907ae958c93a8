/*
 * Fans one BuildData object out to every subscribed observer in subscription order, with no early
 * stop, so each observer decides for itself from the data whether to act. Subscribe adds an
 * observer once and returns a handle whose Dispose removes it from the same shared list.
 */
using System;
using System.Collections.Generic;
using Mivavia.Logging;
using Mivavia.Project.BatchEngine.Data;

namespace Mivavia.Project.BatchEngine.Observable
{
    class Build : IObservable<BuildData>
    {
        private List<IObserver<BuildData>> observers = new();
        
        public void Start(BuildData data)
        {
            
	            foreach (var observer in observers)
	            {

                    observer.OnNext(data);



	            }
            
        }

        public IDisposable Subscribe(IObserver<BuildData> observer)
        {
            // A repeat subscription is not added twice, yet still gets its own handle; disposing
            // any such handle removes the single entry.
            if (!observers.Contains(observer))
            {
                observers.Add(observer);
                
            }
            return new Unsubscriber<BuildData>(observers, observer);
        }

        internal class Unsubscriber<BuildData> : IDisposable
        {
            private List<IObserver<BuildData>> _observers;
            private IObserver<BuildData> _observer;

            internal Unsubscriber(List<IObserver<BuildData>> observers, IObserver<BuildData> observer)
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
