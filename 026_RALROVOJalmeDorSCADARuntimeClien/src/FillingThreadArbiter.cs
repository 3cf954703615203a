/*
 * Holds UpdaterEngine instances at a shared barrier between cycles. Engines register into a list,
 * and that list's lock guards every member. CreateHandlesArray takes a snapshot of each engine's
 * release event and of each cycle-executed event except the first engine's.
 * WaitForAllToComeToBarrierAndReleaseThem waits on those cycle events within a single deadline,
 * then signals all release events. Reset returns the arbiter to its empty, buildable state.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.ClientUpdater
{
	using System;
	using System.Collections;
	using System.Threading;

	internal class FillingThreadArbiter
	{		
		private ArrayList							mUpdaterEngines		= null;
		private WaitHandle[]					mWaitHandles			= null;
		private AutoResetEvent[]			  mReleaseEvents		= null;
		private bool								mCanCreateHandlesArray = true;
		

		public FillingThreadArbiter()
		{
			mUpdaterEngines			= new ArrayList();
			mWaitHandles			= null;
			mReleaseEvents			= null;
			mCanCreateHandlesArray	= true;
		}
		
		/// <summary>
		/// Returns true only for the engine that brings the count to one, that is, the first one
		/// since construction or Reset. A null engine is not added and returns false.
		/// </summary>
		public bool RegisterForArbitration(UpdaterEngine engine)
		{
			bool result;

			if (engine != null) 
			{

				lock(mUpdaterEngines)
				{
					mUpdaterEngines.Add(engine);
					result = (mUpdaterEngines.Count == 1);
				}
			}
			else 
			{
				return false;
			}

			return result;
		}
		
      internal void CreateHandlesArray()
      {
         lock (mUpdaterEngines)
         {
            // The flag allows one build per Reset.
            if (mCanCreateHandlesArray)
            {
               mCanCreateHandlesArray = false;
               int Cnt						= mUpdaterEngines.Count;
               // For example, three engines give two wait handles (engines 1 and 2) and three
               // release events.
               mWaitHandles         = new WaitHandle[Cnt - 1];
               mReleaseEvents       = new AutoResetEvent[Cnt];
               for (int i = 0; i < Cnt; i++) 
               {
                  if (i > 0) 
                  {
                     mWaitHandles[i - 1] = ((UpdaterEngine)mUpdaterEngines[i]).mCycleExecutedEvent;
                  }
                  mReleaseEvents[i] = ((UpdaterEngine)mUpdaterEngines[i]).mReleaseToNextCycleEvent;
                  // Each release event is signalled up front. Because it is an AutoResetEvent, the
                  // first wait on it passes at once.
                  mReleaseEvents[i].Set();
               }
            }
         }
      }
		
		public bool WaitForAllToComeToBarrierAndReleaseThem(TimeSpan timeout)
		{
			try
			{
				lock(mUpdaterEngines)
				{
					// With no snapshot, or with only one engine, nothing is waited on or released,
					// yet true is still returned.
					if (mWaitHandles != null && mReleaseEvents != null && mWaitHandles.Length > 0)
					{
						// One deadline covers all the waits. With a 100 ms timeout, if the first
						// wait takes 70 ms the next one gets at most 30 ms, and once the deadline
						// has passed the remaining waits are skipped.
						DateTime exit = DateTime.UtcNow.Add(timeout);

						for (int i = 0; i < mWaitHandles.Length; i++)
						{
							if (DateTime.UtcNow >= exit)
								break;

							mWaitHandles[i].WaitOne((int)(exit - DateTime.UtcNow).TotalMilliseconds, false);
						}
						
						// Release events are set whether or not the waits timed out. The lock is
						// held throughout, so Register and Reset block until this finishes.
						int Cnt = mReleaseEvents.Length;
						for (int i = 0; i < Cnt; i++)
							mReleaseEvents[i].Set();
					}
				}
			}
			catch
			{
				// Any exception raised while waiting or releasing is swallowed and reported as
				// false.
				return false;
			}
			return true;
		}

		public void Reset()
		{
			lock(mUpdaterEngines)
			{
				mUpdaterEngines.Clear();
				mWaitHandles			= null;
				mReleaseEvents			= null;
				mCanCreateHandlesArray	= true;	
			}
		}
	}

	
}
