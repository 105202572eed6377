/*
 * Joins the lazy and plain route calculator contracts with disposal, and reports errors through an
 * ErrorOccurred event of type ExceptionHandler.
 */
using System;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Navigation;

namespace NativeInterop
{
    internal interface IRouteCalculatorSession : ILazyRouteCalculator, IRouteCalculator, IDisposable
    {
        event ExceptionHandler ErrorOccurred;
    }
}
