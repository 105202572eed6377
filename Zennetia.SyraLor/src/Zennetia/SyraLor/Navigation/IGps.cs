/*
 * GPS source contract: power it up or down, read its position, and receive update and exception
 * events.
 */
using System;

namespace Zennetia.SyraLor.Navigation
{
    public interface IGps
    {
        void PowerUp();
        void PowerDown();
        Boolean PoweredUp { get; }
        Position Position { get; }

        event EventHandler Update;
        event Action<Exception> GPSException;
    }
}
