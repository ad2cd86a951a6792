/*
 * Wraps one network message made of a short type code, a token and an optional byte body.
 * Serialize writes these in that order with BinaryWriter, putting the body's Int32 length before
 * it, or a zero when there is no body. Deserialize and ReadFromDs read the same layout back,
 * either from a byte array or from a DataStorage cursor that later messages share.
 */
using System;
using System.IO;
using GServer.Connection;
using GServer.Containers;
using UnityEngine;

namespace Assets.Battlefield.Scripts.Connection
{
    public class Message
    {
        public short type;
        public Token token;
        public byte[] Body;

        public Message()
        {
        }

        public Message(short _type, byte[] _body)
        {
            type = _type;
            Body = _body;
        }

        public Message(short _type)
        {
            type = _type;
        }

        public byte[] Serialize()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    bw.Write(type);
                    // An empty token is replaced by a freshly generated one before writing.
                    if (string.IsNullOrEmpty(token.ToString()))
                    {
                        token = Token.GenerateToken();
                    }
                    bw.Write(token.ToString());
                    if (Body != null)
                    {
                        bw.Write(Body.Length);
                        bw.Write(Body);
                    }
                    else
                    {
                        // A null body is encoded as length 0, which reads back as an empty array
                        // rather than null.
                        bw.Write(0);
                    }

                }
                return ms.ToArray();
            }
        }

        public static Message Deserialize(byte[] buffer)
        {
            Message msg = new Message();
            using (MemoryStream ms = new MemoryStream(buffer))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    msg.type = br.ReadInt16();
                    msg.token = new Token(br.ReadString());
                    msg.Body = new byte[br.ReadInt32()];
                    // ReadBytes returns fewer bytes than requested if the buffer ends early, so
                    // Body can be shorter than the declared length.
                    msg.Body = br.ReadBytes(msg.Body.Length);

                }
            }
            return msg;

        }

        public void ReadFromDs(DataStorage ds)
        {
            // A read failure is only logged; fields read before it keep their new values and the
            // rest keep their old ones.
            try
            {
                type = ds.ReadInt16();
                token = new Token(ds.ReadString());
                int length = ds.ReadInt32();
                Body = ds.ReadBytes(length);
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
            }
        }

    }
}
