/*
 * Runs registered cleanup handlers when the current application domain unloads or the process
 * exits. A single instance is created by the static constructor and is itself the stack that
 * stores the handlers. AddHandler pushes handlers under a shared lock, and SingletonDomainUnload
 * takes the same lock while it calls every stored handler, newest first.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;
namespace CrtImplementationDetails
{
	internal class ModuleUninitializer : Stack
	{
		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				try
				{
				}
				finally
				{
					// Taking the lock, preparing the delegate and pushing it all happen inside a
					// finally block of a constrained region, so a thread abort cannot interrupt
					// the thread between acquiring the lock and storing the handler.
					Monitor.Enter(@lock, ref lockTaken);
					// Prepares the handler ahead of time so that running it later during unload
					// does not depend on further JIT compilation.
					RuntimeHelpers.PrepareDelegate(handler);
					this.Push(handler);
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}
		[SecurityCritical]
		static ModuleUninitializer()
		{
			// The lock object is assigned before the singleton exists, so it is ready before any
			// event can reach SingletonDomainUnload.
			@lock = new object();
			ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
		}
		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			EventHandler value = new EventHandler(this.SingletonDomainUnload);
			// The same delegate is subscribed to both DomainUnload and ProcessExit.
			AppDomain.CurrentDomain.DomainUnload += value;
			AppDomain.CurrentDomain.ProcessExit += value;
		}
		[SecurityCritical, PrePrepareMethod]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				try
				{
				}
				finally
				{
					Monitor.Enter(@lock, ref lockTaken);
					IEnumerator enumerator = this.GetEnumerator();
					try
					{
						// Stack enumeration goes from top to bottom, so handlers run in reverse
						// order of registration.
						while (enumerator.MoveNext())
						{
							EventHandler handler = (EventHandler)enumerator.Current;
							handler(source, arguments);
						}
					}
					finally
					{
						IDisposable disposable;
						if ((disposable = (enumerator as IDisposable)) != null)
						{
							disposable.Dispose();
						}
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}
		private static object @lock;
		internal static ModuleUninitializer _ModuleUninitializer;
	}
}
