/*
 * Invokes delegates of zero to four arguments one handler at a time. An exception from one
 * subscriber is logged through Unity's Debug.LogException, and the remaining subscribers still
 * run, whereas a plain multicast call stops at the first throw. A null delegate does nothing.
 */
using System;
using UnityEngine;

namespace ZENRIVAN.Common.Extensions
{
	public static class ActionExtensions
	{
		public static void InvokeSafe(this Action action)
		{
			if (action == null)
			{
				return;
			}

			InvokeAllDelegatesSafe<Action>(action.GetInvocationList(), callback => callback());
		}

		public static void InvokeSafe<T>(this Action<T> action, T value)
		{
			if (action == null)
			{
				return;
			}

			InvokeAllDelegatesSafe<Action<T>>(
				action.GetInvocationList(), callback => callback(value));
		}

		public static void InvokeSafe<T1, T2>(this Action<T1, T2> action, T1 t1, T2 t2)
		{
			if (action == null)
			{
				return;
			}

			InvokeAllDelegatesSafe<Action<T1, T2>>(
				action.GetInvocationList(), callback => callback(t1, t2));
		}

		public static void InvokeSafe<T1, T2, T3>(this Action<T1, T2, T3> action, T1 t1, T2 t2, T3 t3)
		{
			if (action == null)
			{
				return;
			}

			InvokeAllDelegatesSafe<Action<T1, T2, T3>>(
				action.GetInvocationList(), callback => callback(t1, t2, t3));
		}

		public static void InvokeSafe<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> action, T1 t1, T2 t2, T3 t3, T4 t4)
		{
			if (action == null)
			{
				return;
			}

			InvokeAllDelegatesSafe(
				action.GetInvocationList(), (Action<T1, T2, T3, T4> callback) => callback(t1, t2, t3, t4));
		}

		/// <summary>
		/// Nothing happens when condition is false. A null action is left to InvokeSafe, since an
		/// extension method can be called on a null reference.
		/// </summary>
		public static void InvokeSafeCondition<T>(this Action<T> action, bool condition, T value)
		{
			if (!condition)
			{
				return;
			}

			action.InvokeSafe(value);
		}

		private static void InvokeAllDelegatesSafe<TAction>(Delegate[] delegates, Action<TAction> invokeDelegate) where TAction : class
		{
			foreach (var del in delegates)
			{
				try
				{
					// Every entry of an invocation list has the delegate's own type, so this cast
					// yields the handler rather than null.
					invokeDelegate(del as TAction);
				}
				catch (Exception ex) 
				{
					Debug.LogException(ex);
				}
			}
		}
	}
}
