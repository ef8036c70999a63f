/*
 * Tracks a list of requests and reports, one poll at a time, whether any of them is still busy.
 * Run is a coroutine created once in the private constructor. Each MoveNext, and each read of
 * IsBusy, runs one pass over the list and then yields. The coroutine ends after a pass in which no
 * request is busy. Build starts a pool with one request, and Add and Remove return the pool so
 * calls can be chained.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixvalin.Networking {
    public sealed class RequestPool : IDisposable, IEnumerator {
        private readonly IEnumerator _handler;
        private readonly List<IRequest> _requests = new List<IRequest>(); 

        private RequestPool() {
            _handler = Run();
        }

        #region Implementation of IEnumerator

        bool IEnumerator.MoveNext() {
            return _handler.MoveNext();
        }

        void IEnumerator.Reset() {
            _handler.Reset();
        }

        object IEnumerator.Current {
            get { return _handler.Current; }
        }

        #endregion

        public bool IsBusy {
            get { return _handler.MoveNext(); }
        }

        public RequestPool Add(IRequest request) {
            _requests.Add(request);
            return this;
        }

        public RequestPool Remove(IRequest request) {
            _requests.Remove(request);
            return this;
        }

        private IEnumerator Run() {
            var busy = true;
            while (busy) {
                // The scan holds a lock on the list object for the whole pass.
                lock (_requests) {
                    busy = false;
                    foreach (IRequest request in _requests) {
                        if (request.IsBusy) {
                            busy = true;
                        } else if (request.Error != null) {
                            
                        }
                    }
                }

                yield return null;
            }
        }

        public void Dispose() {
        }

        public static RequestPool Build(IRequest request) {
            return new RequestPool().Add(request);
        }
    }
}
