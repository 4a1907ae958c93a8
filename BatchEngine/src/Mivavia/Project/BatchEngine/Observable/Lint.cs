/*
 * Passes one LintData object to subscribed observers in order until one of them marks it finished,
 * and tells the caller whether that happened. Subscribe and the nested handle share one list, so
 * disposing a handle removes that observer from later Start calls.
 */
using System;
using System.Collections.Generic;
using Mivavia.Logging;
using Mivavia.Project.BatchEngine.Data;

namespace Mivavia.Project.BatchEngine.Observable
{
    class Lint : IObservable<LintData>
    {
        private List<IObserver<LintData>> observers = new();
        
        /// <summary>
        /// Returns true as soon as the data reports finished, checked before and after each
        /// observer; returns false when every observer ran without finishing it, including when
        /// none are subscribed.
        /// </summary>
        public bool Start(LintData data)
        {
            
	            foreach (var observer in observers)
	            {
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

            return false;
        }

        public IDisposable Subscribe(IObserver<LintData> observer)
        {
            if (!observers.Contains(observer))
            {
                observers.Add(observer);
                
            }
            return new Unsubscriber<LintData>(observers, observer);
        }

        internal class Unsubscriber<LintData> : IDisposable
        {
            private List<IObserver<LintData>> _observers;
            private IObserver<LintData> _observer;

            internal Unsubscriber(List<IObserver<LintData>> observers, IObserver<LintData> observer)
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
