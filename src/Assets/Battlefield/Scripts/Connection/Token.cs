/*
 * Wraps a string as an opaque token; GenerateToken makes one from a new random GUID, written as 32
 * hex digits without hyphens.
 */
using System;

namespace GServer.Connection
{
    public class Token
    {
        private readonly string _value;

        public Token(string value)
        {
            _value = value;
        }

        public static Token GenerateToken()
        {
            return new Token(Guid.NewGuid().ToString("N"));
        }

        public override string ToString()
        {
            return _value;
        }
    }
}
