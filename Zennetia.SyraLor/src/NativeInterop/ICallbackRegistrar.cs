/*
 * Contract with one method that registers an Action as a completion callback.
 */
using System;

namespace NativeInterop
{
    internal interface ICallbackRegistrar
    {
        void RegisterCompletion(Action callback);
    }
}
