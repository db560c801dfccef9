/*
 * Runs a subscribe action immediately in Create and returns a disposable that runs the matching
 * unsubscribe action on Dispose, suited to using blocks.
 */
using System;

namespace Daldario.Unix.Ssh
{
    public class Subscription : IDisposable
    {
        private readonly Action _unsubscribe;

        public static Subscription Create(Action subscribe, Action unsubscribe)
        {
            subscribe();
            return new Subscription(unsubscribe);
        }

        private Subscription(Action unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            _unsubscribe();
        }
    }
}
