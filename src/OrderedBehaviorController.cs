/*
 * A scene component that collects delegates for six phases (Awake, OnEnable, Start, Update,
 * LateUpdate, FixedUpdate), sorts them into index buckets, and runs bucket 0 first, then 1, and so
 * on, from its own Unity callbacks. Register and unregister calls only queue a change, which
 * ProcessNewRegisteredCalls applies later. Awake and OnEnable sets run once, in Start, and are
 * then cleared. Start sets run at most once per frame, guarded by a flag that LateUpdate clears.
 * The static Instance points at the first controller that got enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ShipBuilder
{
    [AddComponentMenu("Eventing/Ordered Behavior Controller")]
    public class OrderedBehaviorController : MonoBehaviour
    {
        /// <summary>
        /// A queued add or remove. It holds the target bucket chosen when it was queued, and
        /// ProcessNewRegisteredCalls applies it later.
        /// </summary>
        private struct RegisteredCall
        {
            public readonly HashSet<OrderedEventCallWrapper> CallSet;
            public readonly OrderedEventCallWrapper CallWrapper;
            public readonly bool Remove;

            /// <summary>
            /// Each registration makes a new wrapper; wrappers of the same call compare equal, so an
            /// unregister finds its matching add.
            /// </summary>
            public RegisteredCall(HashSet<OrderedEventCallWrapper> callSet, OrderedEventCall call, bool remove)
            {
                CallSet = callSet;
                CallWrapper = new OrderedEventCallWrapper(call);
                Remove = remove;
            }
        }

        /// <summary>
        /// Caches the target cast and the profiler label, so per-frame calls don't rebuild the
        /// string. Equality and hash come from the wrapped delegate, so registering the same
        /// delegate twice in one bucket leaves a single entry.
        /// </summary>
        private class OrderedEventCallWrapper
        {
            public readonly OrderedEventCall Call;
            public readonly OrderedBehavior Target;
            public readonly string MethodNameForProfiler;

            public OrderedEventCallWrapper(OrderedEventCall call)
            {
                Call = call;
                // For a static method the delegate's Target is null. This cast then yields null,
                // and CallInOrder skips the call.
                Target = (OrderedBehavior)call.Target;
                MethodNameForProfiler = call.Method.DeclaringType + "." + call.Method.Name;
            }

            public override bool Equals(object obj)
            {
                var other = obj as OrderedEventCallWrapper;
                return other != null && Call.Equals(other.Call);
            }

            public override int GetHashCode()
            {
                return Call.GetHashCode();
            }
        }

        /// <summary>
        /// Only the lengths of these arrays are read. Each length sets how many index buckets a
        /// phase gets: three entries allow indices 0–2, and any other index throws
        /// IndexOutOfRangeException when registering.
        /// </summary>
        public string[] AwakeEvents = new[] { "Awake0", "Awake1", "Awake2" };
        public string[] OnEnableEvents = new[] { "OnEnable0", "OnEnable1", "OnEnable2" };
        public string[] StartEvents = new[] { "Start0", "Start1", "Start2" };
        public string[] UpdateEvents = new[] { "Update0", "Update1", "Update2" };
        public string[] LateUpdateEvents = new[] { "LateUpdate0", "LateUpdate1", "LateUpdate2" };
        public string[] FixedUpdateEvents = new[] { "FixedUpdate0", "FixedUpdate1", "FixedUpdate2" };

        private HashSet<OrderedEventCallWrapper>[] _awakeCalls;
        private HashSet<OrderedEventCallWrapper>[] _onEnableCalls;
        private HashSet<OrderedEventCallWrapper>[] _startCalls;
        private HashSet<OrderedEventCallWrapper>[] _updateCalls;
        private HashSet<OrderedEventCallWrapper>[] _lateUpdateCalls;
        private HashSet<OrderedEventCallWrapper>[] _fixedUpdateCalls;

        /// <summary>
        /// Set by whichever of Start, FixedUpdate or Update first runs the Start pass in a frame.
        /// LateUpdate clears it, so Start calls run at most once per frame.
        /// </summary>
        private bool _calledStartThisFrame;
        private bool _isLoading = true;
        public bool IsLoading
        {
            get { return _isLoading; }
        }

        private readonly List<RegisteredCall> _newRegisteredCalls = new List<RegisteredCall>();

        public bool ReadyForAwake { get; private set; }

        public static OrderedBehaviorController Instance { get; private set; }

        public void OnEnable()
        {
            try
            {
                // A second controller that gets enabled does not replace an existing Instance.
                // OnDisable clears Instance only when this controller holds it.
                if (Instance == null)
                    Instance = this;
            }
            catch (Exception ex) { Debug.LogError(ex); }
        }

        public void OnDisable()
        {
            try
            {
                if (Instance == this)
                    Instance = null;
            }
            catch (Exception ex) { Debug.LogError(ex); }
        }

        public void Start()
        {
            // Becomes true before any behavior's Awake is called below, so it already reads true
            // while they run.
            ReadyForAwake = true;

            // Call Awake and OnEnable for obsolete behaviors who inherit Monobehavior
            var original = FindObjectsOfType(typeof(OrderedBehavior));
            // Each OrderedBehavior found gets Awake, and OnEnable only if it is enabled. Any
            // registrations they make are queued, and ProcessNewRegisteredCalls applies them just
            // below.
            for (var i = 0; i < original.Length; ++i)
            {
                var behavior = (OrderedBehavior)original[i];
                behavior.Awake();

                if (behavior.enabled)
                    behavior.OnEnable();
            }

            // Now process both existing and waiting calls
            ProcessNewRegisteredCalls();
            // These sets are cleared after this single pass. Start is the only place Awake and
            // OnEnable sets are invoked.
            CallInOrder(_awakeCalls, clear: true);
            CallInOrder(_onEnableCalls, clear: true, checkIfEnabled: true);


            // IsLoading turns false only after every Awake and OnEnable call has run.
            _isLoading = false;

            // Runs the first Start pass right after loading. Setting the flag keeps this frame's
            // FixedUpdate and Update from repeating it.
            if (!_calledStartThisFrame)
            {
                ProcessNewRegisteredCalls();
                CallInOrder(_startCalls, clear: true, checkIfEnabled: true);

                _calledStartThisFrame = true;
            }
        }

        /// <summary>
        /// FixedUpdate can run zero or several times in a frame. The flag still limits the Start
        /// pass to once per frame, while the FixedUpdate sets run on every step and are never
        /// cleared.
        /// </summary>
        public void FixedUpdate()
        {
            // When it's a scene opened FixedUpdate isn't called once between Awake and Start
            // so the Start events never get called (because think's it's already called)
            if (!_calledStartThisFrame)
            {
                ProcessNewRegisteredCalls();
                CallInOrder(_startCalls, clear: true, checkIfEnabled: true);

                _calledStartThisFrame = true;
            }

            CallInOrder(_fixedUpdateCalls, checkIfEnabled: true);
        }

        public void Update()
        {
            // When it's a scene opened FixedUpdate isn't called once between Awake and Start
            // so the Start events never get called (because think's it's already called)
            if (!_calledStartThisFrame)
            {
                ProcessNewRegisteredCalls();
                CallInOrder(_startCalls, clear: true, checkIfEnabled: true);

                _calledStartThisFrame = true;
            }

            CallInOrder(_updateCalls, checkIfEnabled: true);
        }

        public void LateUpdate()
        {
            // Clearing the flag after the LateUpdate calls re-arms the Start pass for the next
            // frame's first FixedUpdate or Update.
            CallInOrder(_lateUpdateCalls, checkIfEnabled: true);

            // !!! This MUST be the last thing in this Update !!!
            _calledStartThisFrame = false;
        }

        public void RegisterAwakeCall(OrderedEventCall call, int index)
        {
            // The bucket array is created on the first registration for a phase, with its size
            // taken from the event-name array's length at that moment.
            RegisterCall(ref _awakeCalls, AwakeEvents.Length, call, index);
        }

        public void RegisterOnEnableCall(OrderedEventCall call, int index)
        {
            RegisterCall(ref _onEnableCalls, OnEnableEvents.Length, call, index);
        }

        public void RegisterStartCall(OrderedEventCall call, int index)
        {
            RegisterCall(ref _startCalls, StartEvents.Length, call, index);
        }

        public void RegisterUpdateCall(OrderedEventCall call, int index)
        {
            RegisterCall(ref _updateCalls, UpdateEvents.Length, call, index);
        }

        public void RegisterLateUpdateCall(OrderedEventCall call, int index)
        {
            RegisterCall(ref _lateUpdateCalls, LateUpdateEvents.Length, call, index);
        }

        public void RegisterFixedUpdateCall(OrderedEventCall call, int index)
        {
            RegisterCall(ref _fixedUpdateCalls, FixedUpdateEvents.Length, call, index);
        }

        public void UnregisterAwakeCall(OrderedEventCall call, int index)
        {
            // Needs an earlier registration for this phase. Until then the bucket array is null
            // and indexing it throws NullReferenceException.
            UnregisterCall(_awakeCalls, call, index);
        }

        public void UnregisterOnEnableCall(OrderedEventCall call, int index)
        {
            UnregisterCall(_onEnableCalls, call, index);
        }

        public void UnregisterStartCall(OrderedEventCall call, int index)
        {
            UnregisterCall(_startCalls, call, index);
        }

        public void UnregisterUpdateCall(OrderedEventCall call, int index)
        {
            UnregisterCall(_updateCalls, call, index);
        }

        public void UnregisterLateUpdateCall(OrderedEventCall call, int index)
        {
            UnregisterCall(_lateUpdateCalls, call, index);
        }

        public void UnregisterFixedUpdateCall(OrderedEventCall call, int index)
        {
            UnregisterCall(_fixedUpdateCalls, call, index);
        }

        /// <summary>
        /// Applies queued changes in the order they were queued. If a call is added and then
        /// removed in one batch, it ends up absent; if removed and then added, it ends up present.
        /// Calls registered while CallInOrder is enumerating a set land in this list, not in the
        /// HashSet being iterated.
        /// </summary>
        private void ProcessNewRegisteredCalls()
        {
            Profiler.BeginSample("OrderedBehaviorController.ProcessNewRegisteredCalls");

            foreach (var registeredCall in _newRegisteredCalls)
            {
                if (registeredCall.Remove)
                    registeredCall.CallSet.Remove(registeredCall.CallWrapper);
                else
                    registeredCall.CallSet.Add(registeredCall.CallWrapper);
            }

            // Clearing the list stops already-applied changes from being applied again on the next
            // pass.
            _newRegisteredCalls.Clear();

            Profiler.EndSample();
        }

        /// <summary>
        /// Buckets run from index 0 upward, so every index-0 call finishes before any index-1 call.
        /// Within one bucket, the order is the HashSet's enumeration order. The Target != null test
        /// uses Unity's overloaded equality, so behaviors that have been destroyed are skipped.
        /// </summary>
        private static void CallInOrder(HashSet<OrderedEventCallWrapper>[] callSets, bool clear = false, bool checkIfEnabled = false)
        {
            if (callSets != null)
            {
                for (var i = 0; i < callSets.Length; ++i)
                {
                    var set = callSets[i];
                    foreach (var callWrapper in set)
                    {
                        if (callWrapper.Target != null && (!checkIfEnabled || callWrapper.Target.enabled))  // Check if it's been destroyed or not
                        {
                            Profiler.BeginSample(callWrapper.MethodNameForProfiler);
                            callWrapper.Call();
                            Profiler.EndSample();
                        }
                    }

                    // Each bucket is cleared right after its own calls have run, before the next
                    // bucket starts.
                    if (clear)
                        set.Clear();
                }
            }
        }

        private void RegisterCall(ref HashSet<OrderedEventCallWrapper>[] callSets, int arraySize, OrderedEventCall call, int index)
        {
            if (callSets == null)
            {
                callSets = new HashSet<OrderedEventCallWrapper>[arraySize];
                for (var i = 0; i < arraySize; ++i)
                    callSets[i] = new HashSet<OrderedEventCallWrapper>();
            }

            // The bucket is looked up now, so the queued entry points at that exact set even
            // though the call is added to it only later.
            _newRegisteredCalls.Add(new RegisteredCall(callSets[index], call, false));
        }

        private void UnregisterCall(HashSet<OrderedEventCallWrapper>[] callSets, OrderedEventCall call, int index)
        {
            // Queues a remove wrapper. It compares equal to the wrapper that was added for the
            // same delegate, so the pending HashSet.Remove finds it.
            _newRegisteredCalls.Add(new RegisteredCall(callSets[index], call, true));
        }
    }
}
