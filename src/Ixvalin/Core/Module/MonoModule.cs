using System;
using System.Collections;
using UnityEngine;

namespace IxvaLin.Core.Module
{
    /// <summary>
    /// What <see cref="ModuleControllerBase"/> needs of a module.
    /// </summary>
    internal interface IModule
    {
        string Name { get; }

        MonoBehaviour Behaviour { get; }

        void Enter();

        IEnumerator Execute();

        void Exit();
    }

    /// <summary>
    /// A step of the app's start, installed on a <see cref="ModuleControllerBase"/>. A run calls OnEnter, runs
    /// OnExecute as a coroutine and calls OnExit. A <see cref="ModuleState"/> yielded from OnExecute ends the run
    /// with that result; any other yielded value is waited for as in a coroutine. Ending without a state counts as
    /// Success, an exception thrown by OnExecute as Failure.
    /// </summary>
    public abstract class MonoModule<T> : MonoBehaviour, IModule where T : MonoModule<T>
    {
        protected virtual void OnEnter()
        {
        }

        protected abstract IEnumerator OnExecute();

        protected virtual void OnExit()
        {
        }

        string IModule.Name
        {
            get { return typeof(T).Name; }
        }

        MonoBehaviour IModule.Behaviour
        {
            get { return this; }
        }

        void IModule.Enter()
        {
            OnEnter();
        }

        IEnumerator IModule.Execute()
        {
            return OnExecute();
        }

        void IModule.Exit()
        {
            OnExit();
        }
    }
}
