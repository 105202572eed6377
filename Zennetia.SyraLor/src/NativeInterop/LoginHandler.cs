/*
 * Delegate that takes a username, a password and a Guid token, and returns a string.
 */
namespace NativeInterop
{
    using System;
    
    
    internal delegate string LoginHandler(string username, string password, System.Guid loginToken);
}
