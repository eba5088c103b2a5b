/*
 * Implements property-change notification with a lock-free event accessor. The add and remove
 * accessors each retry a compare-and-swap on the handler field until no other thread has replaced
 * it in between. OnPropertyChanged then raises the event to whatever delegate the field holds at
 * that moment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using static System.Runtime.CompilerServices.MethodImplOptions;

namespace Hymn
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler handler;
        public event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(NoInlining)]
            add
            {
                var orig = this.handler;
                for (; ; )
                {
                    // Combine builds a new delegate. CompareExchange stores it only if the field
                    // still holds orig; otherwise it returns the newer value, which becomes the
                    // base for the next try.
                    var prev = Interlocked.CompareExchange(ref this.handler, (PropertyChangedEventHandler)Delegate.Combine(orig, value), orig);
                    if (object.ReferenceEquals(prev, orig))
                        break;
                    orig = prev;
                }
            }
            [MethodImpl(NoInlining)]
            remove
            {
                var orig = this.handler;
                for (; ; )
                {
                    // Removing a handler that is not subscribed leaves the delegate unchanged, and
                    // removing the last one leaves null.
                    var prev = Interlocked.CompareExchange(ref this.handler, (PropertyChangedEventHandler)Delegate.Remove(orig, value), orig);

                    if (object.ReferenceEquals(prev, orig))
                        break;

                    orig = prev;
                }
            }
        }
        [MethodImpl(NoInlining)] public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers the field is null and nothing is raised. CallerMemberName fills
            // in the calling member, so a call from a Title setter passes "Title".
            this.handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
