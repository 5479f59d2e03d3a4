using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Pooling;
using Carbon.Core.Utility.Logging;

namespace Carbon.Core
{
    /// <summary>
    /// TraceLogger provides a system for logging trace messages in a hierarchical fashion.
    /// </summary>
    public sealed class TraceLogger
    {
        private const int kInitialScopeStackAllocation = 8;
        private const int kDefaultIndentationLevel = 2;
        private const char kDefaultIndentationCharacter = ' ';
        
        private static Log.Channel sTraceChannels;
        private object mLock;
        
        private Log.Channel mRootChannel;
        private string mTraceName;
        private char mIndentChar;
        private int mCharsPerIndent;

        private class NullTraceObject : IScopedTraceObject, System.IDisposable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Trace(string message) {}

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Trace<T1>(string format, T1 t1) {}

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Trace<T1, T2>(string format, T1 t1, T2 t2) {}

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Trace<T1, T2, T3>(string format, T1 t1, T2 t2, T3 t3) {}

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Trace<T1, T2, T3, T4>(string format, T1 t1, T2 t2, T3 t3, T4 t4) {}

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Dispose() {}
        }

        private class ScopedTraceObject : IScopedTraceObject, System.IDisposable
        {
            private TraceLogger mOwner;
            private string mPrefix;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Initialize(TraceLogger owner, string scopeName, string indentPrefix)
            {
                mOwner = owner;
                mPrefix = indentPrefix;
                
                if (scopeName != null)
                {
                    Trace(scopeName);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Trace(string message)
            {
                mOwner.DoTrace($"{mPrefix}{message}");
            }
            
            [MethodImpl(MethodImplOptions.NoInlining)]
            public  void Trace<T1>(string format, T1 t1)
            {
                mOwner.DoTrace(BuildTraceString(format, t1));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public  void Trace<T1, T2>(string format, T1 t1, T2 t2)
            {
                mOwner.DoTrace(BuildTraceString(format, t1, t2));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public  void Trace<T1, T2, T3>(string format, T1 t1, T2 t2, T3 t3)
            {
                mOwner.DoTrace(BuildTraceString(format, t1, t2, t3));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public  void Trace<T1, T2, T3, T4>(string format, T1 t1, T2 t2, T3 t3, T4 t4)
            {
                mOwner.DoTrace(BuildTraceString(format, t1, t2, t3, t4));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public  void Dispose()
            {
                mOwner.PopScope(this);
                mOwner = null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private string BuildTraceString(string format, params object[] args)
            {
                return $"{mPrefix}{string.Format(format, args)}";   
            }
        }
        
        public const Log.Channel kNoChannels = ((Log.Channel)0);
        public const Log.Channel kAllChannels = ((Log.Channel)(~0));
        
        private static readonly NullTraceObject kNullObject = new NullTraceObject();
        private readonly Stack<ScopedTraceObject> mScopeStack;
        private readonly StackPool<ScopedTraceObject> mScopePool;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TraceLogger(string traceName, Log.Channel rootChannel, char indentChar = kDefaultIndentationCharacter, int charsPerIndent = kDefaultIndentationLevel)
        {
            mTraceName = traceName;
            mRootChannel = rootChannel;
            mIndentChar = indentChar;
            mCharsPerIndent = charsPerIndent;
            mLock = new object();
            mScopeStack = new Stack<ScopedTraceObject>(kInitialScopeStackAllocation);
            mScopePool = new StackPool<ScopedTraceObject>(kInitialScopeStackAllocation, kInitialScopeStackAllocation);
        }

        public static Log.Channel ChannelsToTrace
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return sTraceChannels; }
        }

        public IScopedTraceObject CurrentScope
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (mScopeStack.Count == 0) ? null : mScopeStack.Peek(); }
        }

        static TraceLogger()
        {
            #if UNITY_EDITOR
            sTraceChannels = kAllChannels;
            #endif
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceChannel(Log.Channel channel, bool enableTrace)
        {
            if (enableTrace)
            {
                sTraceChannels |= channel;
            }
            else
            {
                sTraceChannels &= ~channel;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IScopedTraceObject OpenScope(string scopeName)
        {
            // A logger whose channel is not traced hands out the null scope, which traces nothing.
            if ((sTraceChannels & mRootChannel) == 0)
            {
                return kNullObject;
            }

            var scopedTrace = mScopePool.Reserve();
            scopedTrace.Initialize(this, scopeName, new string(mIndentChar, (mScopeStack.Count + 1) * mCharsPerIndent));
            
            PushScope(scopedTrace);
            return scopedTrace;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PushScope(ScopedTraceObject traceObj)
        {
            lock (mLock)
            {
                mScopeStack.Push(traceObj);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopScope(ScopedTraceObject traceObj)
        {
            lock (mLock)
            {
                if(mScopeStack.Peek() == traceObj) 
                {
                    mScopeStack.Pop();
                }
                else
                {
                    System.Diagnostics.Trace.TraceError("Unbalanced Scope Traces Detected!");
                }
            }

            mScopePool.Release(traceObj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoTrace(string message)
        {
            lock (mLock)
            {
                Log.Info(message, mRootChannel);
            }
        }
    }
}
