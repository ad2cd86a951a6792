/*
 * Maps each short message type to one callback in a shared static dictionary; adding a type twice
 * throws, so callers clear it before re-registering, and dispatching an unregistered type throws.
 */
using System.Collections.Generic;

namespace Assets.Battlefield.Scripts.Connection
{
    public static class HandlerController
    {
        public delegate void Handler(Message msg);

        private static Dictionary<short, Handler> _handlers = new Dictionary<short, Handler>();

        public static void AddHandler(short type, Handler handler)
        {
            _handlers.Add(type, handler);
        }

        public static void InvokeHandler(Message msg)
        {
            _handlers[msg.type].Invoke(msg);
        }

        public static void Clear()
        {
            _handlers.Clear();
        }
    }
}
