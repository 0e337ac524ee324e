/*
 * Wraps MVVM Light messaging so that events are plain values, optionally paired with an argument.
 * Senders log at Trace level and post the Send call to the UI thread through DispatcherHelper,
 * which must have been initialized. Subscribers register for the message type, filter by event
 * value, and log each match before calling the handler. A send with an argument reaches only
 * Subscribe<T, TArg> with exactly the same T and TArg, because the message type is
 * MessageWithArg<T, TArg>.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using NLog;

namespace Passwarden.App.Helpers
{
    /// <summary>
    /// Carries an event value plus its argument; ToString gives "Event[Arg]", which appears in the
    /// trace lines.
    /// </summary>
    public class MessageWithArg<T, TArg>
    {
        public MessageWithArg(T @event, TArg arg)
        {
            Event = @event;
            Arg = arg;
        }

        public T Event { get; }

        public TArg Arg { get; }

        public override string ToString() => string.Format("{0}[{1}]", Event, Arg);
    }

    public static class MessengerExtensions
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private static readonly Regex StackTraceParser = new Regex(@"\s*(at)?\s*(?<name>[a-zA-Z0-9`\<\>_\.\[\],]+)\((?<args>[^)]*)\)", RegexOptions.Compiled);

        /// <summary>
        /// Declared async void, so the caller cannot await delivery or see exceptions, and handlers
        /// run later on the UI thread. Pairs with Subscribe&lt;T&gt;.
        /// </summary>
        public static async void SendEx<T>(this IMessenger messenger, T msg)
        {
            TraceSendMsg(msg, null);

            await DispatcherHelper.RunAsync(() => messenger.Send(msg));
        }



        public static async void SendEx<T, TArg>(this IMessenger messenger, T msg, TArg arg)
        {
            TraceSendMsg(msg, arg);

            await DispatcherHelper.RunAsync(() => messenger.Send(new MessageWithArg<T, TArg>(msg, arg)));
        }

        /// <summary>
        /// Awaitable form of the argument-carrying send, for callers that need delivery to finish
        /// before they continue.
        /// </summary>
        public static async Task SendExAsync<T, TArg>(this IMessenger messenger, T msg, TArg arg)
        {
            TraceSendMsg(msg, arg);

            await DispatcherHelper.RunAsync(() => messenger.Send(new MessageWithArg<T, TArg>(msg, arg)));
        }

        private static void TraceSendMsg(object msgData, object args)
        {
            // The message text is formatted even when Trace logging is off.
            Logger.Trace(string.Format("Send event {0} : {1}", msgData, args));
        }

        public static void Subscribe<T>(this IMessenger messenger, T eventEnum, object owner, Action handler, bool keepTargetAlive = true)
        {
            if (messenger == null)
            {
                throw new ArgumentNullException("messenger");
            }
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            // Registers for every message of type T for this owner, and only values equal to
            // eventEnum reach the handler. Each call adds its own registration, so several events
            // under one owner and T each get their own filter. keepTargetAlive is passed to
            // Register; true makes the messenger keep the handler alive.
            messenger.Register<T>(owner, (i) =>
            {
                if (Equals(i, eventEnum))
                {
                    Logger.Trace(string.Format("--msg-> Receive event [{0}]: {1}", owner.GetType().Name, i));
                    handler();
                }
            }, keepTargetAlive);
        }

        public static void Subscribe<T, TArg>(this IMessenger messenger, T eventEnum, object owner, Action<TArg> handler, bool keepTargetAlive = true)
        {
            if (messenger == null)
            {
                throw new ArgumentNullException("messenger");
            }
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            // Listens for the wrapper type, so plain SendEx(msg) calls without an argument never
            // reach this handler.
            messenger.Register<MessageWithArg<T, TArg>>(owner, (i) =>
            {
                if (Equals(i.Event, eventEnum))
                {
                    Logger.Trace(string.Format("--msg-> Receive event [{0}]: {1}", owner.GetType().Name, i));
                    handler(i.Arg);
                }
            }, keepTargetAlive);
        }
    }
}
