/*
 * Installs start-up modules as components on this controller's object, chains them, and runs each
 * one as a coroutine on the module itself. When a run ends, its Success or Failure picks the next
 * module from the chain table and launches it. Launch, Stop and Run share the set of running
 * types, so a stopped or finished module's OnExit runs once and a stopped run follows no chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace IxvaLin.Core.Module
{
    /// <summary>
    /// Holds the modules of the app's start, the chains between them, and runs them. Several modules may run at
    /// once; launching a module that is running restarts it.
    /// </summary>
    public abstract class ModuleControllerBase : MonoBehaviour
    {
        /// <summary>
        /// Where a finished module goes next: next on Success, fallback on Failure; a null fallback
        /// ends the chain there.
        /// </summary>
        private sealed class Link
        {
            internal Type next;
            internal Type fallback;
        }

        private readonly Dictionary<Type, IModule> _modules = new Dictionary<Type, IModule>();
        /// <summary>
        /// One link per source type; chaining the same source again replaces its link.
        /// </summary>
        private readonly Dictionary<Type, Link> _chains = new Dictionary<Type, Link>();
        private readonly HashSet<Type> _running = new HashSet<Type>();

        /// <summary>
        /// Adds module T to this object; a module must be installed before it is chained or launched.
        /// </summary>
        protected void Install<T>() where T : MonoModule<T>
        {
            if (_modules.ContainsKey(typeof(T)))
            {
                return;
            }

            // An existing component of type T on this object is reused; otherwise one is added.
            T module = GetComponent<T>();
            _modules[typeof(T)] = module != null ? module : gameObject.AddComponent<T>();
        }

        /// <summary>
        /// After TFrom succeeds TNext is launched, after it fails TFallback.
        /// </summary>
        protected void Chain<TFrom, TNext, TFallback>() where TFrom : MonoModule<TFrom> where TNext : MonoModule<TNext> where TFallback : MonoModule<TFallback>
        {
            Chain(typeof(TFrom), typeof(TNext), typeof(TFallback));
        }

        /// <summary>
        /// After TFrom succeeds TNext is launched; a failure ends the chain.
        /// </summary>
        protected void Chain<TFrom, TNext>() where TFrom : MonoModule<TFrom> where TNext : MonoModule<TNext>
        {
            Chain(typeof(TFrom), typeof(TNext), null);
        }

        protected void Launch<T>() where T : MonoModule<T>
        {
            Launch(typeof(T));
        }

        /// <summary>
        /// Stops every running module (their OnExit still runs) and the chains they would have followed.
        /// </summary>
        protected void StopAll()
        {
            // Copied first, because Stop removes entries from the set being walked.
            foreach (Type type in new List<Type>(_running))
            {
                Stop(type);
            }
        }

        private void Chain(Type from, Type next, Type fallback)
        {
            CheckInstalled(from);
            CheckInstalled(next);
            if (fallback != null)
            {
                CheckInstalled(fallback);
            }

            _chains[from] = new Link { next = next, fallback = fallback };
        }

        private IModule CheckInstalled(Type type)
        {
            IModule module;
            if (!_modules.TryGetValue(type, out module))
            {
                throw new InvalidOperationException(type.Name + " is not installed");
            }

            return module;
        }

        private void Launch(Type type)
        {
            IModule module = CheckInstalled(type);
            // Stopping first turns a launch of a running module into a restart: its old run ends
            // with OnExit and follows no chain.
            Stop(type);
            _running.Add(type);
            // The coroutine runs on the module's own behaviour, so Stop can end it with
            // StopAllCoroutines without touching other modules.
            module.Behaviour.StartCoroutine(Run(type, module));
        }

        private void Stop(Type type)
        {
            if (!_running.Remove(type))
            {
                return;
            }

            IModule module = _modules[type];
            // This also ends Run before it reaches the chain step, so a stopped module launches
            // nothing next.
            module.Behaviour.StopAllCoroutines();
            Debug.LogFormat("Module {0} stopped", module.Name);
            Exit(module);
        }

        private IEnumerator Run(Type type, IModule module)
        {
            Debug.LogFormat("Module {0} started", module.Name);
            ModuleState state = ModuleState.Success;
            IEnumerator execution = null;

            // If OnEnter throws, OnExecute is never called, execution stays null, and the run ends
            // at once as Failure.
            try
            {
                module.Enter();
                execution = module.Execute();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                state = ModuleState.Failure;
            }

            while (execution != null)
            {
                object current;
                try
                {
                    // Stepped by hand inside try, since C# forbids yield return inside a try block
                    // that has a catch.
                    if (!execution.MoveNext())
                    {
                        break;
                    }

                    current = execution.Current;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    state = ModuleState.Failure;
                    break;
                }

                // For example, yielding a WaitForSeconds waits as in any coroutine, while yielding
                // ModuleState.Failure ends the run as Failure.
                if (current is ModuleState)
                {
                    state = (ModuleState)current;
                    break;
                }

                yield return current;
            }

            // Removed before Exit so that a later Stop finds the module not running and does not
            // call OnExit a second time.
            _running.Remove(type);
            Exit(module);
            Debug.LogFormat("Module {0} finished: {1}", module.Name, state);

            Link link;
            if (_chains.TryGetValue(type, out link))
            {
                // With Chain<A, B, C>, A ending in Success launches B and ending in Failure
                // launches C; with Chain<A, B>, a failed A launches nothing.
                Type next = state == ModuleState.Success ? link.next : link.fallback;
                if (next != null)
                {
                    Debug.LogFormat("Module {0} -> {1}", module.Name, next.Name);
                    Launch(next);
                }
            }
        }

        /// <summary>
        /// An exception from OnExit is logged and swallowed so that stopping or chaining goes on.
        /// </summary>
        private static void Exit(IModule module)
        {
            try
            {
                module.Exit();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
