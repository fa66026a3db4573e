/*
 * Lets a type describe its wire format once. A subclass overrides Serialize and calls Serialized
 * on each field in order. Write and Read set the shared stream and direction, so the same calls
 * either write each field or read into it through ref. stream and writing are valid only for the
 * duration of one Write or Read call, so Serialized is meant to be called only from within
 * Serialize. Generic arrays are prefixed with an int element count.
 */
namespace EvvoVo
{
    //////////////////////////////////////////////////////////////////////////
    // NetSerializable
    ////////////////////////////////////////////////////////////////////////// 

    public class NetSerializable
    {
        /// <summary>
        /// Non-null only while Write or Read is running.
        /// </summary>
        protected NetByteStream stream;
        protected bool          writing;

        //////////////////////////////////////////////////////////////////////////

        public NetSerializable()
        {
        }

        //////////////////////////////////////////////////////////////////////////

        public void Write(NetByteStream _stream)
        {
            stream = _stream;
            writing = true;
            Serialize();
            stream = null;
            writing = false;
        }

        public void Read(NetByteStream _stream)
        {
            stream = _stream;
            // Both paths reset writing to false afterwards, so the direction defaults to reading
            // between calls.
            writing = false;
            Serialize();
            stream = null;
            writing = false;
        }

        //////////////////////////////////////////////////////////////////////////

        protected void Serialized(ref byte[] arg)
        {
            // Every overload below follows this pattern: one call site serves both directions,
            // writing the value or reading into the ref argument.
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref NetByteStream arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref NetAddress arg)
        {
            if (writing)
                stream.Write(arg);
            else
                arg = (NetAddress)stream.Read(arg.GetType());
        }

        protected void Serialized(ref string arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref byte arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref sbyte arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref char arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref bool arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref short arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref ushort arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref int arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref uint arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref long arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref ulong arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref float arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref double arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref UnityEngine.Vector2 arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref UnityEngine.Vector3 arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref UnityEngine.Vector4 arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref UnityEngine.Color arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref UnityEngine.Quaternion arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized(ref PacketType arg)
        {
            if (writing)
                stream.Write(arg);
            else
                stream.Read(ref arg);
        }

        protected void Serialized<T>(ref T[] arg)
        {
            if (writing)
            {
                // A null array is written as count 0, so it reads back as an empty array rather
                // than null.
                int size = arg != null ? arg.Length : 0;
                stream.Write(size);
                for (int i = 0; i < size; ++i)
                    stream.Write(arg[i]);
            }
            else
            {
                int size = 0;
                stream.Read(ref size);
                // Rejects negative counts and counts larger than the bytes left before allocating.
                // For example, a count of 1000 with 40 bytes left logs an error and yields an
                // empty array, leaving those bytes unread.
                if (size < 0 || size > stream.GetLeftReadLength())
                {
                    Networking.InternalLogError("NetSerializable.Serialized: array size " + size + " - not enough data in buffer for read");
                    size = 0;
                }
                arg = new T[size];
                for (int i = 0; i < size; ++i)
                    arg[i] = stream.Read<T>();
            }
        }

        //////////////////////////////////////////////////////////////////////////
        // Virtual methods

        protected virtual void Serialize()
        {
        }
    }
}
