/*
 * Connects to an optimization server over TCP as soon as it is built, and Send then runs a whole
 * session on that connection. Send writes the access data with a BinaryFormatter, reads one reply,
 * and after a login success writes the optimization as XML text and reads messages until a result,
 * an error or an abort arrives. Each message type goes to its own event or to the base class
 * notifications. The run flag is shared between Send and Abort, and a nested binder limits which
 * types the server's replies may become.
 */
using Zalnetec.Library.Controllers;
using zalnetec.awm.Optimizations.Messages;
using zalnetec.awm.Optimizations.Solutions;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace zalnetec.awm.Optimizations
{
    public class OptimizationServerAPI : Verbose
    {
        #region Fields

        /// <summary>
        /// Kept for the object's whole life and sent as the login data at the start of every Send.
        /// </summary>
        private OptimizationServerAccess access;
        /// <summary>
        /// Opened in the constructor, so construction throws if the server cannot be reached, and
        /// Send needs no connect step of its own.
        /// </summary>
        private TcpClient connection;
        /// <summary>
        /// Set by Send after login and cleared by Abort. The loop reads it only before each
        /// blocking Deserialize, so an abort takes effect once the next message has arrived.
        /// </summary>
        private bool run;

        public delegate void OptimizationResultReceivedEventHandler(Solution result);

        #endregion

        #region Constructors

        public OptimizationServerAPI(OptimizationServerAccess access) : base(false)
        {
            this.access = access;

            connection = new TcpClient();
            connection.Connect(access.Hostname, access.Port);
        }
        
        #endregion
        #region Methods

        public void Send(AbstractOptimization optimization)
        {
            using (NetworkStream stream = connection.GetStream())
            {
                // The binder acts only on Deserialize, so every reply is checked against
                // MessageBinder's allowed types.
                BinaryFormatter serializer = new BinaryFormatter() { Binder = new MessageBinder() };

                serializer.Serialize(stream, access);
                // The first reply decides the session: a login success goes on, an ErrorMessage
                // aborts, and any other type ends Send without raising an event.
                OptimizationServerMessage message = (OptimizationServerMessage)serializer.Deserialize(stream);

                if (message is LoginSuccessfulMessage)
                {
                    // The optimization travels as the outer XML string of its serialized document,
                    // not as an object graph.
                    serializer.Serialize(connection.GetStream(), optimization.Serialize().OuterXml);

                    try
                    {
                        run = true;

                        while (run)
                        {
                            message = (OptimizationServerMessage)serializer.Deserialize(stream);

                            if (message is ErrorMessage)
                            {
                                // Thrown into the catch below, so a server error ends in OnAborted
                                // just like an abort.
                                throw (message as ErrorMessage).Exception;
                            }

                            if (message is ResultMessage)
                            {
                                OnOptimizationResultReceived((message as ResultMessage).Result);
                                // The result event is raised before OnFinished, so result handlers
                                // run before the finish notice.
                                OnFinished("Optimierung abgeschlossen");

                                return;
                            }
                            else if (message is OptimizationServerStatusMessage)
                            {
                                OnOptimizationServerStatusMessageReceived(message as OptimizationServerStatusMessage);
                            }
                            else if (message is OptimizationServerProgressMessage)
                            {
                                OnOptimizationServerProgressMessageReceived(message as OptimizationServerProgressMessage);
                            }
                            else
                            {
                                // Any other message type only passes its Message text to the base
                                // class.
                                OnMessageAnnounced(message.Message);
                            }
                        }

                        // Reached only after Abort has cleared run; the catch below reports it
                        // through OnAborted.
                        throw new Exception("Der Prozess wurde abgebrochen");
                    }
                    catch (Exception e)
                    {
                        // Failures from Deserialize, the binder or the casts inside the loop also
                        // end here. Failures during the login exchange are not caught.
                        OnAborted(e);
                    }
                }
                else if (message is ErrorMessage)
                {
                    OnAborted((message as ErrorMessage).Exception);
                }
            }
        }
        #endregion
        #region Events

        public event OptimizationResultReceivedEventHandler OptimizationResultReceived;

        protected void OnOptimizationResultReceived(Solution result)
        {
            // With no subscribers, the result is dropped.
            if (OptimizationResultReceived != null)
            {
                OptimizationResultReceived(result);
            }
        }

        public event DataEventHandler<OptimizationServerStatusMessage> OptimizationServerStatusMessageReceived;

        protected void OnOptimizationServerStatusMessageReceived(OptimizationServerStatusMessage message)
        {
            if (OptimizationServerStatusMessageReceived != null)
            {
                OptimizationServerStatusMessageReceived(this, message);
            }
        }

        public event DataEventHandler<OptimizationServerProgressMessage> OptimizationServerProgressMessageReceived;

        protected void OnOptimizationServerProgressMessageReceived(OptimizationServerProgressMessage message)
        {
            if (OptimizationServerProgressMessageReceived != null)
            {
                OptimizationServerProgressMessageReceived(this, message);
            }
        }
        #endregion
        #region Methods

        public void Abort()
        {
            // Only clears the flag; it neither closes the connection nor interrupts a read in
            // progress.
            run = false;
        }

        #endregion

        /// <summary>
        /// Laesst in den Antworten des Servers nur die Typen der Nachrichten zu: die des Programms und seiner
        /// Bibliotheken, einfache Werte, Auflistungen und Ausnahmen.
        /// </summary>
        private sealed class MessageBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Passing true makes an unresolvable type name throw instead of returning null.
                Type type = Type.GetType(typeName + ", " + assemblyName, true);

                if (!IsMessageType(type))
                {
                    throw new SerializationException("Unerwarteter Typ in der Antwort des Optimierungsservers: " + type.FullName);
                }

                return type;
            }

            /// <summary>
            /// Arrays are judged by their element type and generic collections by each type
            /// argument. List&lt;string[]&gt; passes because string[] reduces to string.
            /// Dictionary&lt;string, object&gt; fails, because object matches none of the cases. A
            /// non-generic collection has no type arguments, so All returns true.
            /// </summary>
            private static bool IsMessageType(Type type)
            {
                if (type.IsArray)
                {
                    return IsMessageType(type.GetElementType());
                }

                string assembly = type.Assembly.GetName().Name;

                // Any exception subtype is allowed, so an ErrorMessage can carry its Exception.
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid)
                    || typeof(Exception).IsAssignableFrom(type)
                    || ((type.Namespace == "System.Collections" || type.Namespace == "System.Collections.Generic") && type.GetGenericArguments().All(IsMessageType))
                    || assembly == typeof(OptimizationServerAPI).Assembly.GetName().Name
                    || assembly.StartsWith("Zalnetec", StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
