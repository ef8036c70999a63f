/*
 * Turns an object's callback-marked methods into EventCallbackSubscriber entries by reflection.
 * GetEventSubscribers runs the lazy Build iterator to completion, so every check on every marked
 * method runs up front. Any unsupported signature therefore throws before a collection exists.
 * Build validates each method's return type, parameter count and attributes, then picks a delegate
 * shape. A method with no argument or an EventArgs argument gets a direct delegate; any other
 * parameter type gets a compiled expression lambda that casts an object argument. Methods
 * returning IEnumerator become coroutine subscribers hosted on the subscriber as a MonoBehaviour.
 */
namespace Ixvalin.ComponentModel.EventSystem
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    using Observable;

    using UnityEngine;

    internal static class EventSubscriberExtension
    {
        /// <summary>
        /// Scans the runtime type rather than T, across public and non-public, instance and static
        /// methods. GetMethods does not return private methods declared on base classes. Because
        /// this is an iterator, none of the checks run until it is enumerated.
        /// </summary>
        private static IEnumerable<EventSubscriber> Build<T>(T subscriber, BindingLevel level) where T : class
        {
            var methods = subscriber.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
            foreach (var method in methods)
            {
                // The inherit flag is true, so a marker on an overridden base declaration also
                // counts.
                if (!method.IsDefined(typeof (EventCallbackAttribute), true))
                    continue;

                if (method.IsGenericMethod || method.IsAbstract)
                    throw new ArgumentException("Generic/abstract method is not supported", string.Format("{0}.{1}", typeof (T).Name, method.Name));

                // A non-void method must return exactly IEnumerator. The level must include the
                // Coroutine flag; a level of Coroutine combined with other flags still passes the
                // mask test. The subscriber must be a MonoBehaviour that can host the coroutine.
                if (method.ReturnType != typeof (void))
                {
                    if (method.ReturnType != typeof (IEnumerator))
                        throw new ArgumentException("Only method with return type of void or IEnumerator is supported", string.Format("{0}.{1}", typeof (T).Name, method.Name));
                    if ((level & BindingLevel.Coroutine) != BindingLevel.Coroutine)
                        throw new ArgumentException("Coroutine support is not enabled", string.Format("{0}.{1}", typeof (T).Name, method.Name));
                    if (!(subscriber is MonoBehaviour))
                        throw new ArgumentException("Coroutine is supported on MonoBehaviour target only", string.Format("{0}.{1}", typeof (T).Name, method.Name));
                        
                }

                // Never empty here, since IsDefined above used the same attribute type and inherit
                // setting, so attributes[0] further down always exists.
                var attributes = Attribute.GetCustomAttributes(method, typeof (EventCallbackAttribute), true).Cast<EventCallbackAttribute>().ToArray();
                var parameters = method.GetParameters();
                if (parameters.Length > 1)
                    throw new ArgumentException("Only method with no arguments or one is supported", string.Format("{0}.{1}", typeof (T).Name, method.Name));
                if (parameters.Length == 1)
                {
                    // With several attributes one method receives several events, so only the
                    // general EventArgs parameter is accepted. With a single attribute whose
                    // EventValue is set, any parameter type passes and is bound through a casting
                    // lambda.
                    if (attributes.Length > 1)
                    {
                        // One to many
                        if (parameters[0].ParameterType != typeof (EventArgs))
                            throw new ArgumentException("Only method with no arguments or one argument of EventArgs can subscribe to multiple events", string.Format("{0}.{1}", typeof (T).Name, method.Name));
                    }
                    else
                    {
                        if (attributes[0].EventValue == null && parameters[0].ParameterType != typeof (EventArgs))
                            throw new ArgumentException("Only method with no arguments, one argument of EventArgs can subscribe to an event type", string.Format("{0}.{1}", typeof (T).Name, method.Name));
                    }
                }

                // One subscriber per attribute, each built with its own delegate. The parameter
                // shape picks the delegate: none gives Action, exactly EventArgs gives
                // Action<EventArgs>, and anything else, including a subclass of EventArgs, goes
                // through BuildLambda.
                if (method.ReturnType == typeof (void))
                {
                    foreach (var attribute in attributes)
                        yield return parameters.Length == 0 ? new EventCallbackSubscriber(attribute, BuildDelegate<T, Action>(subscriber, method))
                            : parameters[0].ParameterType == typeof (EventArgs) ? new EventCallbackSubscriber(attribute, BuildDelegate<T, Action<EventArgs>>(subscriber, method))
                                : new EventCallbackSubscriber(attribute, BuildLambda(subscriber, method, parameters[0].ParameterType));
                }
                else
                {
                    // Coroutine counterpart of the branch above; the subscriber is passed as the
                    // MonoBehaviour that will run the returned IEnumerator.
                    foreach (var attribute in attributes)
                        yield return parameters.Length == 0 ? new EventCallbackSubscriber(attribute, BuildDelegate<T, Func<IEnumerator>>(subscriber, method), subscriber as MonoBehaviour)
                            : parameters[0].ParameterType == typeof (EventArgs) ? new EventCallbackSubscriber(attribute, BuildDelegate<T, Func<EventArgs, IEnumerator>>(subscriber, method), subscriber as MonoBehaviour)
                                : new EventCallbackSubscriber(attribute, BuildLambdaCoroutine(subscriber, method, parameters[0].ParameterType), subscriber as MonoBehaviour);
                }
            }
        }

        /// <summary>
        /// Static methods get a null target, so the delegate is bound without an instance.
        /// CreateDelegate throws if the method's signature does not match TDelegate.
        /// </summary>
        private static TDelegate BuildDelegate<T, TDelegate>(T target, MethodInfo method) where T : class where TDelegate : class
        {
            return Delegate.CreateDelegate(typeof (TDelegate), method.IsStatic ? null : target, method) as TDelegate;
        }

        /// <summary>
        /// Compiles (target, value) =&gt; ((DeclaringType)target).Method((ParameterType)value) and
        /// closes it over target, yielding an Action&lt;object&gt;. A value of the wrong type fails
        /// the Convert with InvalidCastException when the callback runs.
        /// </summary>
        private static Action<object> BuildLambda<T>(T target, MethodInfo method, Type parameterType) where T : class
        {
            var targetParameter = Expression.Parameter(typeof (object), "target");
            var valueParameter = Expression.Parameter(typeof (object), "value");
            var methodExpression = Expression.Call(method.IsStatic ? null : Expression.Convert(targetParameter, method.DeclaringType), method, new Expression[] { Expression.Convert(valueParameter, parameterType) });
            var action = Expression.Lambda<Action<object, object>>(methodExpression, targetParameter, valueParameter).Compile();
            return arg => action(target, arg);
        }

        /// <summary>
        /// Same as BuildLambda, but the compiled body returns the method's IEnumerator, so a typed
        /// coroutine can be started from an object argument.
        /// </summary>
        private static Func<object, IEnumerator> BuildLambdaCoroutine<T>(T target, MethodInfo method, Type parameterType) where T : class
        {
            var targetParameter = Expression.Parameter(typeof (object), "target");
            var valueParameter = Expression.Parameter(typeof (object), "value");
            var methodExpression = Expression.Call(method.IsStatic ? null : Expression.Convert(targetParameter, method.DeclaringType), method, new Expression[] { Expression.Convert(valueParameter, parameterType) });
            var action = Expression.Lambda<Func<object, object, IEnumerator>>(methodExpression, targetParameter, valueParameter).Compile();
            return arg => action(target, arg);
        }

        /// <summary>
        /// Called by EventSubscriberPool.Add. ToArray forces the whole scan here, so no partially
        /// built collection is ever returned.
        /// </summary>
        public static EventSubscriberCollection GetEventSubscribers<T>(this T subscriber, BindingLevel level) where T : class
        {
            return new EventSubscriberCollection(Build(subscriber, level).ToArray());
        }
    }
}
