/*
 * Calls Update on registered objects grouped into named contexts, where a null or empty context
 * name means the default context. Register and Deregister only queue requests. When Update runs
 * for a context, that context's queued additions are applied, then its removals, and only then are
 * its objects updated inside a profiler scope. A context exists only once its first addition has
 * been processed. SetUp creates the profiler that Update opens its scope on.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Services;
using Carbon.Core.Utility;
using Carbon.Core.Utility.Profiler;

namespace Carbon.Core
{
    public class UpdateRegistry : IUpdateRegistry, ISetUp
    {
        public enum UpdateRegistryProfilerCategories
        {
            /// <summary>
            /// Profiler category for updates of the default context; every other context uses
            /// CustomContextUpdate.
            /// </summary>
            DefaultContextUpdate,
            CustomContextUpdate
        }


        // Idle mem optimization.
        private const int kUpdateablesEstimate = 20;
        
        public static readonly Name sDefaultContextName;

        /// <summary>
        /// Contexts are added by ProcessAdditions and are never removed here, even once they are
        /// empty.
        /// </summary>
        private readonly Dictionary<Name, UpdateContext> mContexts = new Dictionary<Name, UpdateContext>();

        /// <summary>
        /// Requests waiting for an Update of their context. Entries for a context that is never
        /// updated stay queued.
        /// </summary>
        private readonly Queue<KeyValueTuple<Name, IUpdate>> mPendingAdditions = new Queue<KeyValueTuple<Name, IUpdate>>();

        private readonly Queue<KeyValueTuple<Name, IUpdate>> mPendingRemovals = new Queue<KeyValueTuple<Name, IUpdate>>();

        private ScopeBasedProfiler<UpdateRegistryProfilerCategories> mProfiler;


        private struct UpdateContext
        {
            public Name ContextName;

            public Collection<IUpdate> UpdateObjects;
        }


        static UpdateRegistry()
        {
            // The key used whenever a context name is null or empty.
            sDefaultContextName = new Name(Names.kDefaultUpdateContextKey);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ISetUp.SetUp()
        {
            // The profiler reports its scopes through SeProfilerCallback.
            mProfiler = new ScopeBasedProfiler<UpdateRegistryProfilerCategories>(SeProfilerCallback);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ISetUp.TearDown() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SeProfilerCallback(ScopeBasedProfiler<UpdateRegistryProfilerCategories>.OnProfilerScopeNotify
                scopeStart,
            ScopeBasedProfiler<UpdateRegistryProfilerCategories>.OnProfilerScopeNotify scopeEnd) { }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Register(IUpdate updateable, string contextName = null)
        {
            var contextNameKey = Name.Empty;

            if (string.IsNullOrEmpty(contextName))
                contextNameKey = sDefaultContextName;
            else
                contextNameKey = new Name(contextName);

            // Nothing changes until Update runs for this context, and registering the same object
            // twice queues it twice.
            mPendingAdditions.Enqueue(new KeyValueTuple<Name, IUpdate>(contextNameKey,
                updateable));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Deregister(IUpdate updateable, string contextName = null)
        {
            var contextNameKey = Name.Empty;

            if (string.IsNullOrEmpty(contextName))
                contextNameKey = sDefaultContextName;
            else
                contextNameKey = new Name(contextName);

            mPendingRemovals.Enqueue(new KeyValueTuple<Name, IUpdate>(contextNameKey,
                updateable));
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(string contextNameStr = null)
        {
            Name contextName;

            if (string.IsNullOrEmpty(contextNameStr))
                contextName = sDefaultContextName;
            else
                contextName = new Name(contextNameStr);

            // Additions run before removals, so when an object is registered and deregistered for
            // this context before this Update, the removal is applied after the addition,
            // whichever call came first.
            ProcessAdditions(contextName);
            ProcessRemovals(contextName);

            // The context is still missing only if no addition for this name has ever been
            // processed. In that case the call reports it through Logger.RuntimeLog and returns.
            if (!mContexts.TryGetValue(contextName, out var updateContext))
            {
                Logger.RuntimeLog(
                    $"Update Context with name '{contextName.Text}' doesn't exist.");
                return;
            }

            // Names are compared with sDefaultContextName, so only the default context counts
            // under DefaultContextUpdate.
            using (mProfiler.Scope(sDefaultContextName == contextName
                ? UpdateRegistryProfilerCategories.DefaultContextUpdate
                : UpdateRegistryProfilerCategories.CustomContextUpdate))
            {
                foreach (var updateComponent in updateContext.UpdateObjects)
                    updateComponent.Update();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessAdditions(Name contextName)
        {
            // Entries of other contexts go back in the queue, in their order, for their own update.
            for (int pending = mPendingAdditions.Count; pending > 0; pending--)
            {
                // The count is taken before the loop, so each entry present at the start is looked
                // at exactly once. Entries re-queued in this pass are not seen again until the
                // next call.
                var (key, updateable) = mPendingAdditions.Dequeue();

                if (key != contextName)
                {
                    mPendingAdditions.Enqueue(new KeyValueTuple<Name, IUpdate>(key, updateable));
                    continue;
                }

                if (mContexts.TryGetValue(key, out var context))
                {
                    context.UpdateObjects.Add(updateable);
                }
                else
                {
                    var newContext = new UpdateContext();
                    newContext.ContextName = key;
                    // A new context starts with capacity kUpdateablesEstimate and the first object
                    // already in it.
                    newContext.UpdateObjects = new Collection<IUpdate>(kUpdateablesEstimate) {updateable};

                    mContexts.Add(key, newContext);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessRemovals(Name contextName)
        {
            // Entries of other contexts go back in the queue, in their order, for their own update.
            for (int pending = mPendingRemovals.Count; pending > 0; pending--)
            {
                var (key, updateable) = mPendingRemovals.Dequeue();

                if (key != contextName)
                {
                    mPendingRemovals.Enqueue(new KeyValueTuple<Name, IUpdate>(key, updateable));
                    continue;
                }

                // A removal for a context that doesn't exist yet is dropped rather than re-queued.
                // So a Deregister processed before any Register for that context has no later
                // effect.
                if (mContexts.TryGetValue(key, out var context)) context.UpdateObjects.Remove(updateable);
            }
        }
    }
}
