/*
 * Creates worker threads through a replaceable factory. CreateThread calls the static
 * constructorFun, which NetThread_Generic.Initialize sets. Initialize must therefore run first, or
 * CreateThread invokes a null delegate and throws NullReferenceException. NetThread_Generic wraps
 * System.Threading.Thread: it runs the given delegate on Start, aborts on Kill, and sleeps for
 * both wait methods. The base class's virtual methods do nothing.
 */
using System.Threading;

namespace EvvoVo
{
    //////////////////////////////////////////////////////////////////////////
    // NetThread
    ////////////////////////////////////////////////////////////////////////// 

    public class NetThread
    {
        public delegate void NetThreadStart();

        protected delegate NetThread ConstructorFun(NetThreadStart start);

        protected NetThreadStart threadFun;

        protected NetThread(NetThreadStart start)
        {
            threadFun = start;
        }

        public static NetThread CreateThread(NetThreadStart start)
        {
            return constructorFun(start);
        }

        public virtual void Start() { }
        public virtual void Kill() { }
        public virtual void WaitInsideThread(int ms) { }
        public virtual void WaitMainThread(int ms) { }

        /// <summary>
        /// Shared by every NetThread type, so the most recent Initialize call decides which
        /// subclass CreateThread builds.
        /// </summary>
        protected static ConstructorFun constructorFun = null;
    }

    //////////////////////////////////////////////////////////////////////////
    // NetThread_Generic
    ////////////////////////////////////////////////////////////////////////// 

    public class NetThread_Generic : NetThread
    {
        protected Thread thread;

        public NetThread_Generic(NetThreadStart start)
            : base(start)
        {
            // The thread is created here but not started. ThreadProc runs the stored delegate once
            // Start is called.
            thread = new Thread(ThreadProc);
        }

        public static void Initialize()
        {
            constructorFun = Constructor;
        }

        protected static NetThread Constructor(NetThreadStart start)
        {
            return new NetThread_Generic(start);
        }

        protected void ThreadProc()
        {
            threadFun();
        }

        public override void Start()
        {
            thread.Start();
        }

        public override void Kill()
        {
            thread.Abort();
        }

        public override void WaitInsideThread(int ms)
        {
            Thread.Sleep(ms);
        }

        public override void WaitMainThread(int ms)
        {
            // Both wait methods just sleep the calling thread for ms milliseconds and differ only
            // in name.
            Thread.Sleep(ms);
        }
    }

    //////////////////////////////////////////////////////////////////////////
}
