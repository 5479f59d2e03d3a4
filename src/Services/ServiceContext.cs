/*
 * Holds services keyed by Type and a list of dependent objects, and wires the two together. A
 * dependent declares the services it needs by implementing IUse<T>. Each IUse<T> is turned, once
 * per type, into a BindingInfo that calls the interface's Bind and Unbind methods through
 * reflection. Dependents are added while the context is Initialized. BindAndSetUp then binds and
 * sets up each one in insertion order, lets subsystems add more dependents, sets up child
 * contexts, and finally calls PostSetUp. TearDownAndUnbind repeats this in reverse. Service
 * lookups fall back to the parent context chain. The mState field gates which additions are
 * accepted at each phase.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.ExtensionMethods;
using Carbon.Core.Debugging;

namespace Carbon.Core.Services
{
    /// <summary> Maintains a list of service-oriented objects (interfaces and concrete implementations) made available to dependent objects. </summary>
    public sealed partial class ServiceContext
    {
        /// <summary>
        /// If binding goes over this threshold a warning is logged
        /// </summary>
        private readonly TimeSpan kBindThreshold = TimeSpan.FromMilliseconds(0.2);

        /// <summary>
        /// If setups go over this threshold a warning is logged
        /// </summary>
        private readonly TimeSpan kSetupThreshold = TimeSpan.FromMilliseconds(0.5);

        /// <summary>
        /// Used only in error and warning text; a null name is printed as an empty string.
        /// </summary>
        private string mName;

        /// <summary>
        /// Guards compare states by declared order, so the order of these members is part of the
        /// logic.
        /// </summary>
        private enum State
        {
            Initialized, // Object is constructed
            BindAndSetUp, // Bound to provider services
            AddSubsystemDependents, // Dependents added to parent subsystem init lists
            TearDownAndUnbind, // Unbound from providers
            /// <summary>
            /// SetUpComplete is the only state ordered above TearDownAndUnbind, so every "mState
            /// &gt; State.TearDownAndUnbind" guard tests for it.
            /// </summary>
            SetUpComplete,
        }

        private const int kDefaultCapacity = 200;
        private const int kExpectedTypeCount = 500;
        private const int kMaxExpectedChildren = 5;

        /// <summary> Describes an object that requires initialization, may be placeholder, which just adds dependents if we already have dependencies in state SetUpComplete. </summary>
        private struct InitInfo
        {
            /// <summary>
            /// The object to bind, set up and tear down. Services, child contexts and plain
            /// dependents are all stored here.
            /// </summary>
            public readonly object Subject;
            public readonly BindingInfo[] Dependencies;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public InitInfo(object dependent)
            {
                Subject = dependent;
                Dependencies = null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public InitInfo(object dependent, BindingInfo[] dependencies)
            {
                Subject = dependent;
                Dependencies = dependencies;
            }

            /// <summary>
            /// A placeholder has no resolved bindings yet. Callers resolve it with GetDependencies
            /// before binding, because InitBind reads Dependencies.Length.
            /// </summary>
            public bool Placeholder
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get => Dependencies == null;
            }
        }

        /// <summary> Describes one service interface a dependent uses and how to hand it the service. </summary>
        private struct BindingInfo
        {
            public readonly Type ServiceType;
            private readonly MethodInfo BindMethod;
            private readonly MethodInfo UnbindMethod;
            /// <summary>
            /// This single array is shared by every BindingInfo, so Bind and Unbind calls must not
            /// overlap.
            /// </summary>
            private static object[] sServiceInjectionParameters = new object[1];

            [MethodImpl(MethodImplOptions.NoInlining)]
            public BindingInfo(Type useInterfaceType)
            {
                // The service type is the interface's single generic argument: IUse<IFoo> gives
                // IFoo.
                ServiceType = useInterfaceType.GetGenericArguments()[0];
                BindMethod = useInterfaceType.GetMethod("Bind");
                UnbindMethod = useInterfaceType.GetMethod("Unbind");
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Bind(object dependent, object service)
            {
                sServiceInjectionParameters[0] = service;
                BindMethod.Invoke(dependent, sServiceInjectionParameters);
                // Clearing the slot keeps the static array from holding the last service alive.
                sServiceInjectionParameters[0] = null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Unbind(object dependent, object service)
            {
                sServiceInjectionParameters[0] = service;
                UnbindMethod.Invoke(dependent, sServiceInjectionParameters);
                sServiceInjectionParameters[0] = null;
            }
        }

        // Resolved and created by initting dependents, 
        // cached for bind, init, unbind, and deinit of dependents
        private static readonly BindingInfo[] kZeroDependencies = new BindingInfo[0];

        // Cache of a given type's dependencies.
        private static Dictionary<Type, BindingInfo[]> sTypeDependenciesCache =
            new Dictionary<Type, BindingInfo[]>(kExpectedTypeCount);

        /// <summary>
        /// Lookups that miss here continue in this parent; it is set once by
        /// AddSubsystemChildContext.
        /// </summary>
        private ServiceContext mParent;

        private ServiceContext.State mState = State.Initialized;

        // List of dependents, order of insertion has to be observed
        private readonly Collection<InitInfo> mInitList = new Collection<InitInfo>(kDefaultCapacity);
        private readonly Collection<InitInfo> mInitOrder = new Collection<InitInfo>(kDefaultCapacity);
        /// <summary>
        /// Index in mInitList where entries added by subsystems begin; entries before it were bound
        /// in BindAndSetUpDependents.
        /// </summary>
        private int mFirstSubsystemDependent;

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mName;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mName = value;
        }

        public ServiceContext Parent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mParent;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mParent = value;
        }

        /// <summary>
        /// The key is whatever ReflectionServices.GetType returns for the instance, not necessarily
        /// TService.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddService<TService>(TService service, bool addToDependents = true) where TService : class
        {
            AddService(ReflectionServices.GetType(service), service, addToDependents);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddService(Type serviceType, object service, bool addToDependents = true)
        {
            // Adding is refused only once the context reaches SetUpComplete.
            if (mState > State.TearDownAndUnbind)
            {
                Exceptions.BadOperation("cannot add service to a completed context: " +
                                        (ReferenceEquals(null, Name) ? "" : Name));
            }
            // A null service is neither registered nor added as a dependent.
            if (!ReferenceEquals(null, service))
            {
                mServices.CheckedAdd(serviceType, service);
            }

            // At this point if a user attempt to re-add the same service this would add it as a dependent twice.
            if (!addToDependents || ReferenceEquals(null, service))
            {
                return;
            }
            // Before setup the service is stored as a placeholder, and its bindings are resolved
            // when BindAndSetUp runs.
            if (mState == State.Initialized)
            {
                mInitList.Add(new InitInfo(service));
            }
            else if (mState <= State.BindAndSetUp)
            {
                InitInfo initInfo;

                // The entry gets resolved bindings at once but is only appended, not bound or set
                // up here.
                initInfo = new InitInfo(service, GetDependencies(service.GetType()));

                mInitList.Add(initInfo);
                InitAddSubsystemDependencies(service);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddDependent(object dependent)
        {
            if (mState > State.TearDownAndUnbind)
            {
                Exceptions.BadOperation(
                    "can only add dependents before a context is torn down with something.TearDown call");
            }

            if (ReferenceEquals(null, dependent))
            {
                return;
            }

            // Dependents added in any state other than Initialized or BindAndSetUp, including
            // while subsystems add theirs, are silently dropped.
            if (mState == State.Initialized)
            {
                mInitList.Add(new InitInfo(dependent));
            }
            else if (mState == State.BindAndSetUp)
            {
                InitInfo initInfo = new InitInfo(dependent, GetDependencies(dependent.GetType()));

                mInitList.Add(initInfo);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddSubsystemDependent(object dependent)
        {
            if (mState > State.TearDownAndUnbind)
            {
                Exceptions.BadOperation(
                    "Can only add dependents before a context is torn down with something.TearDown call");
            }

            if (ReferenceEquals(null, dependent))
            {
                return;
            }

            // Entries appended while subsystems add their dependents land after
            // mFirstSubsystemDependent and are bound in AddSubsystemInitList.
            mInitList.Add(new InitInfo(dependent));

            // Only a specific state has dependents until the current dependents are fully setup themselves.
            // This branches a dependent's things to go through parent context boundaries.
            if (mState == State.SetUpComplete)
            {
                // In SetUpComplete state the object gets a second, resolved entry after its
                // placeholder, so later passes over the list visit it twice.
                mInitList.Add(new InitInfo(dependent, GetDependencies(dependent.GetType())));
            }
        }

        ///<summary>
        /// Adds an init list entry for <paramref name="subject"/>. When specifying <paramref name="isPlaceholder"/>
        /// the later addition must supply the actual dependency values.
        ///</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddInitListEntry(object subject, bool isPlaceholder)
        {
            // A placeholder stores null dependencies; a full entry resolves them now from the type
            // cache.
            InitInfo init = new InitInfo(subject, isPlaceholder ? null : GetDependencies(subject.GetType()));

            mInitList.Add(init);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool InitListEntryAlreadyAdded(object subject, bool placeholder)
        {
            for (int i = 0; i < mInitList.Count; ++i)
            {
                InitInfo initInfo = mInitList[i];
                // Both the reference and the placeholder flag must match, so a placeholder never
                // counts as a resolved entry.
                if (ReferenceEquals(initInfo.Subject, subject) && initInfo.Placeholder == placeholder)
                {
                    return true;
                }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddSubsystemChildContext(ServiceContext child)
        {
            if (child == null)
            {
                Exceptions.NullArgument(nameof(child));
            }

            if (child.Parent != null)
            {
                Exceptions.BadOperation("child already has parent context");
            }

            // True in every state except BindAndSetUp, including Initialized.
            bool isAddingContextAfterSetup = mState != State.BindAndSetUp;

            child.Parent = this;

            // A child that is already complete is not added to this init list; it is only recorded
            // as a child.
            if (child.mState <= State.TearDownAndUnbind)
            {
                mInitList.Add(new InitInfo(child));

                if (isAddingContextAfterSetup)
                {
                    // The resolved entry binds the child context itself to any IUse<T> it
                    // implements.
                    mInitList.Add(new ServiceContext.InitInfo(child, ServiceContext.GetDependencies(child.GetType())));
                }
            }

            // Child contexts are set up in this order and torn down in reverse.
            mSubsystemChildContexts.Add(child);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BindAndSetUp()
        {
            if (mState > State.TearDownAndUnbind)
            {
                Exceptions.BadOperation(
                    "can't call twice, was already setup: "
                    + (ReferenceEquals(null, mName)
                        ? ""
                        : mName));
            }

            // Setup runs only from Initialized. Calling it again while in another state below
            // SetUpComplete reaches Exceptions.NotImplemented.
            if (mState == State.Initialized)
            {
                mState = State.BindAndSetUp;

                BindAndSetUpDependents();
                // Subsystem dependents are gathered only after every earlier dependent is bound
                // and set up, so subsystems can rely on their own services.
                AddSubsystemInitList(mInitList);
            }
            else
            {
                Exceptions.NotImplemented(this, "  Debug whatever calls this twice...");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TearDownAndUnbind()
        {
            TearDownAndUnbindDependents();
        }

        /// <summary>
        /// Binds and sets up one object without adding it to the init list, so context teardown
        /// never reaches it. Pair it with TearDownAndUnbind(object).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BindAndSetUp(object dependent)
        {
            if (ReferenceEquals(null, dependent))
            {
                Debug.LogWarning("dependent is null: " + (ReferenceEquals(null,
                                                              Name)
                                     ? ""
                                     : Name));
                return;
            }

            // Nothing happens before the context is set up. ISetUp objects that already have a
            // resolved init entry are skipped, so SetUp is not called on them a second time.
            if (mState < State.BindAndSetUp || (dependent is ISetUp && InitListEntryAlreadyAdded(dependent, false)))
            {
                return;
            }

            InitBind(new InitInfo(dependent, GetDependencies(dependent.GetType())));
            InitSetUp(dependent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TearDownAndUnbind(object dependent)
        {
            if (mState < State.BindAndSetUp)
            {
                return;
            }

            BindingInfo[] dependencies = GetDependencies(dependent.GetType());
            // Teardown comes before unbinding, the mirror of bind-then-set-up, so TearDown can
            // still use its services.
            InitTearDown(dependent);
            InitUnbind(dependent, dependencies);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TService GetService<TService>(bool required = true) where TService : class
        {
            TService ret;
            // Service.TryGet is consulted before this context's own services.
            if (Service.TryGet(out ret))
            {
                return ret;
            }

            ret = (TService)GetService(ReflectionServices.GetType<TService>(), true);
            // With required false, a missing service comes back as null.
            if ((!ReferenceEquals(null, ret)) || (!required))
            {
                return ret;
            }

            // An unnamed context reports the missing service through NotFound; a named one goes
            // through BadOperation.
            if (ReferenceEquals(null, Name))
            {
                Exceptions.NotFound(
                    "Context " + GetType().Name + " is missing service " +
                    ReflectionServices.GetTypeFriendlyName(typeof(TService)));
            }

            Exceptions.BadOperation(Name + " is missing service " +
                                    ReflectionServices.GetTypeFriendlyName(typeof(TService)));
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<TService> GetServices<TService>(bool consultParentContext = true) where TService : class
        {
            ServiceContext context = this;
            // The enumeration is lazy: contexts are walked only as results are consumed. It yields
            // this context's matches first, then each ancestor's.
            while (!ReferenceEquals(null, context))
            {
                foreach (var sub in context.mServices)
                {
                    // A service matches if it casts to TService, so one instance stored under
                    // several keys is yielded once per key.
                    TService service = sub.Value as TService;
                    if (!ReferenceEquals(null, service))
                    {
                        yield return service;
                    }
                }

                if (!consultParentContext)
                {
                    yield break;
                }

                context = context.mParent;
            }
        }

        /// <summary> Returns the service bindings a type declares through the use interface, cached per type. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static BindingInfo[] GetDependencies(Type type)
        {
            BindingInfo[] dependencies;
            // The cache is static, so every context shares resolved bindings for a type.
            if (sTypeDependenciesCache.TryGetValue(type, out dependencies))
            {
                return dependencies;
            }

            var bindings = new List<BindingInfo>();
            foreach (Type interfaceType in type.GetInterfaces())
            {
                // Only closed IUse<> interfaces count. A type implementing IUse<IA> and IUse<IB>
                // gets two bindings.
                if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == kIUseInterfaceType)
                {
                    bindings.Add(new BindingInfo(interfaceType));
                }
            }

            // Types with no IUse<> share the one empty array instead of each getting a new one.
            dependencies = bindings.Count == 0 ? kZeroDependencies : bindings.ToArray();
            sTypeDependenciesCache.Add(type, dependencies);
            return dependencies;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BindAndSetUpDependents()
        {
            InitInfo currInitInfo;
            // Count is read each pass, so entries appended during a SetUp call are bound in this
            // same loop.
            for (int i = 0; i < mInitList.Count; i++)
            {
                currInitInfo = mInitList[i];
                if (currInitInfo.Placeholder)
                {
                    // Only the local copy is resolved; the list entry stays a placeholder.
                    currInitInfo = new InitInfo(currInitInfo.Subject, GetDependencies(currInitInfo.Subject.GetType()));
                }

                // When the loop ends, mFirstSubsystemDependent is set to the list length, marking
                // where subsystem entries will start.
                InitBindAndSetUp(null, currInitInfo);
            }
            // This jumps us right up to where we left off in the main BindAndSubSetUp for loop.
            mFirstSubsystemDependent = mInitList.Count;
        }

        /// <summary>
        /// Lets each subsystem add its dependents, binds and sets those up, sets up the child
        /// contexts, then post-sets-up every dependent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddSubsystemInitList(Collection<InitInfo> initList)
        {
            // Switching state here makes AddService register services without adding init entries
            // while subsystems run.
            mState = State.AddSubsystemDependents;
            // Only dependents bound in the first pass are asked to add subsystem dependents.
            for (int i = 0; i < mFirstSubsystemDependent; i++)
            {
                (initList[i].Subject as IDependentSubsystem)?.AddSubsystemDependents(this);
            }

            // Count is re-read, so entries appended while these are set up are handled in the same
            // pass.
            for (int i = mFirstSubsystemDependent; i < initList.Count; i++)
            {
                object subject = initList[i].Subject;
                InitBindAndSetUp(null, initList[i].Placeholder ? new InitInfo(subject, GetDependencies(subject.GetType())) : initList[i]);
            }

            // Children are set up after all of this context's dependents, so they can find the
            // parent's services through lookup fallback.
            foreach (ServiceContext child in mSubsystemChildContexts)
            {
                child.BindAndSetUp();
            }

            // PostSetUp runs once per init entry, so an object with two entries gets it twice.
            for (int i = 0; i < initList.Count; i++)
            {
                (initList[i].Subject as IPostSetUp)?.PostSetUp();
            }

            // Returning to BindAndSetUp is required by TearDownAndUnbindDependents, which expects
            // that state.
            mState = State.BindAndSetUp;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitBindAndSetUp(Core.Collections.SELRENEXHashSet<object> notYetBoundServices, InitInfo initInfo)
        {
            // Binding precedes SetUp so SetUp can use the injected services.
            InitBind(initInfo);
            InitSetUp(initInfo.Subject);
        }

        /// <summary> Tears down and unbinds every dependent, child contexts first, in the reverse order of set up. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TearDownAndUnbindDependents()
        {
            // A context that was never set up has nothing to tear down.
            if (mState < State.BindAndSetUp)
            {
                return;
            }

            Exceptions.Conditional(mState != State.BindAndSetUp,
                                   "method currently expects TearDownAndUnbindDependents and BindAndSetUpDependents to be called on the same object... keeps this object's dependency model simple.");

            // From here on AddService and AddDependent no longer add init entries.
            mState = State.TearDownAndUnbind;

            // Children go first, in reverse order of addition, so they release parent services
            // before the parent's dependents tear down.
            for (int i = mSubsystemChildContexts.Count - 1; i >= 0; i--)
            {
                mSubsystemChildContexts[i].TearDownAndUnbind();
            }

            // Every PreTearDown runs, newest entry first, before any TearDown.
            for (int i = mInitList.Count - 1; i >= 0; i--)
            {
                (mInitList[i].Subject as IPostSetUp)?.PreTearDown();
            }

            for (int i = mInitList.Count - 1; i >= 0; i--)
            {
                // Bindings are looked up again from the type cache, so placeholder entries are
                // unbound too.
                BindingInfo[] dependencies = GetDependencies(mInitList[i].Subject.GetType());
                InitTearDown(mInitList[i].Subject);
                InitUnbind(mInitList[i].Subject, dependencies);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitBind(InitInfo initInfo)
        {
            /*
            PROCESS STATE BINDING
            */
            BindingInfo[] prereqs = initInfo.Dependencies;
            for (int prereqIndex = 0; prereqIndex < prereqs.Length; ++prereqIndex)
            {
                // The lookup includes parent contexts. A missing service arrives at Bind as null.
                var service = GetService(prereqs[prereqIndex].ServiceType, true);
                prereqs[prereqIndex].Bind(initInfo.Subject, service);
            }
        }

        ///<summary>
        /// Adds <see cref="InitInfo.Subject"/> to the parent context sibling to this context if this one is longer valid for the subject.
        ///</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitAddSubsystemDependencies(object dependent)
        {
            // Forwarding happens only when the dependent already has a resolved entry in this
            // context.
            if (!InitListEntryAlreadyAdded(dependent, false))
            {
                return;
            }
            // The subject is already in this context's init list; a completed parent adds it as well.
            if (mParent != null && mParent.mState == State.SetUpComplete)
            {
                mParent.AddSubsystemDependent(dependent);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitSetUp(object subject)
        {
            ISetUp setupDependant = subject as ISetUp;
            if (setupDependant != null)
            {
                DiagnosticsBag diagBag;

                // The bag is given kSetupThreshold, half a millisecond, for timing SetUp.
                diagBag = Diagnostics.Noop.NewBag("scoped injector setup", 0, 0, kSetupThreshold);
                setupDependant.SetUp();
                diagBag.Dispose();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitTearDown(object dependent)
        {
            ISetUp setupDependant = dependent as ISetUp;
            if (setupDependant != null)
            {
                DiagnosticsBag diagBag;

                diagBag = Diagnostics.Noop.NewBag("scoped injector tear down related", 0, 0, kSetupThreshold);
                setupDependant.TearDown();
                diagBag.Dispose();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitUnbind(object dependent, BindingInfo[] dependencies)
        {
            if (mState < State.BindAndSetUp)
            {
                Exceptions.Conditional(mState != State.BindAndSetUp,
                                       "method currently expects TearDownAndUnbindDependents and BindAndSetUpDependents to be called on the same object... keeps this object's dependency model simple.");
            }

            for (int boundIndex = 0; boundIndex < dependencies.Length; ++boundIndex)
            {
                BindingInfo prereq = dependencies[boundIndex];
                var service = GetService(prereq.ServiceType, true);
                // Unlike binding, Unbind is skipped when the service can no longer be found.
                if (!ReferenceEquals(service, null))
                {
                    prereq.Unbind(dependent, service);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private object GetService(Type dependencyType, bool consultParentContext)
        {
            object obj;
            if (mServices.TryGetValue(dependencyType, out obj))
            {
                var objType = obj.GetType();
                // The stored object must be assignable to the requested type: a service stored
                // under IFoo that implements IFoo passes.
                if (dependencyType == objType || dependencyType.IsAssignableFrom(objType))
                {
                    return mServices[dependencyType];
                }
            }

            // A miss here recurses up the parent chain until a context finds the type or has no
            // parent.
            if (ReferenceEquals(null, mParent) || !consultParentContext)
            {
                return null;
            }

            return consultParentContext ? mParent.GetService(dependencyType, consultParentContext) : null;
        }

        /// <summary>
        /// One service per key. The key is the type given to AddService, not every interface the
        /// service implements.
        /// </summary>
        private readonly Dictionary<Type, object> mServices =
            new Dictionary<Type, object>(50);

        // List of objects to set up *within* a subsystem.
        private readonly Collection<ServiceContext> mSetUpChildren = new Collection<ServiceContext>(kMaxExpectedChildren);

        private readonly Collection<ServiceContext> mSubsystemChildContexts = new Collection<ServiceContext>(kMaxExpectedChildren);

        /// <summary>
        /// The open generic IUse&lt;&gt; is compared with each interface's generic definition in
        /// GetDependencies.
        /// </summary>
        private static readonly Type kIUseInterfaceType = typeof(IUse<>);
    }
}
