/*
 * Runs a polling loop for a set of devices on a background task. Each pass reads one due read
 * group and then drains up to a configured number of queued writes, until a stop signal clears the
 * running flag. Read groups are picked alternately from a short-lived priority list, filled by
 * PriorityRefreshSignalled, and from a round-robin scan over all devices whose cursor is kept
 * between passes. Writes arrive through QueueWriteElement into a write queue that the loop
 * dequeues. Callers add devices (directly or via ReadFrom) before StartExecution, then call a
 * SetStopSignal overload before Join or HasFinished, which watch the stopped flag set when the
 * loop exits.
 */
using RALROVO.Core.License;
using RALROVO.Core.Multithreading;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.JalmeDor.RT2Com.Shared {
	public abstract class AsyncDriverBase :RALROVO.Core.Persistence.Serialization.IRalrovoSerializable {
		protected static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();
		/// <summary>
		/// Static and shared by every driver; SleepOn20MsSleeper and SleepOn50MsSleeper pass each
		/// instance's own sleeper to them.
		/// </summary>
		protected static readonly AsyncSleep AsyncSleepTimeBase20ms = new AsyncSleep(TimeSpan.FromMilliseconds(20));
		protected static readonly AsyncSleep AsyncSleepTimeBase50ms = new AsyncSleep(TimeSpan.FromMilliseconds(50));

		protected internal volatile bool m_Running;//volatile = syncronized, synchronizovaný přístup k proměnné v paměti
		/// <summary>
		/// Set only in the loop's final finally block, after Destroy has run; Join and HasFinished
		/// poll it.
		/// </summary>
		protected internal volatile bool m_Stopped;
		/// <summary>
		/// Absolute UTC deadline for Join and HasFinished, null until a stop signal sets one. It is
		/// read and written only under m_StopTimeoutLock because a nullable DateTime is not written
		/// atomically.
		/// </summary>
		protected internal DateTime? m_StopTimeout;

		protected internal object m_StopTimeoutLock =new object();


		/// <summary>
		/// Per-instance sleeper handed to the shared time bases; both SetStopSignal overloads clear
		/// its Active flag.
		/// </summary>
		protected AsyncSleep.Sleeper m_Sleeper = new AsyncSleep.Sleeper();


		public AsyncDriverBase() {

		}


		/// <summary>
		/// Clears the running flag first so the loop ends after its current pass, then fixes the
		/// deadline as now plus timeout, e.g. a 5 s timeout gives UtcNow + 5 s.
		/// </summary>
		public virtual void SetStopSignal(TimeSpan timeout) {
			this.m_Running = false;
			this.m_Sleeper.Active = false;
			lock (this.m_StopTimeoutLock) {
				this.m_StopTimeout = DateTime.UtcNow.Add(timeout);
			}
		}

		/// <summary>
		/// Takes the deadline directly; passing null leaves Join with no time limit.
		/// </summary>
		public virtual void SetStopSignal(DateTime? stopTimeout) {
			this.m_Running = false;
			this.m_Sleeper.Active = false;
			lock (this.m_StopTimeoutLock) {
				this.m_StopTimeout = stopTimeout;
			}
		}

		/// <summary>
		/// Polls the stopped flag every 100 ms on the calling thread. With a null deadline,
		/// comparing UtcNow with it is false, so the wait has no limit; otherwise the method logs
		/// and throws once the deadline passes.
		/// </summary>
		public virtual void Join() {//počká až skončí vlákno driveru nebo vyprší timeout
			DateTime? bounce;
			lock (this.m_StopTimeoutLock) {
				bounce = this.m_StopTimeout;
			}

			while (!this.m_Stopped) {
				System.Threading.Thread.Sleep(100);
				if (DateTime.UtcNow > bounce) {
					Rt2TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Driver \"{0}\" cannot be Joined() - Timeout.", ToString());
					throw new System.Exception("Waiting for Join() - Timeout.");
				}
			}
		}

		/// <summary>
		/// Non-blocking counterpart of Join: true when the loop has stopped or the deadline has
		/// passed, with timeoutExceeded true only in the second case. For example, still running
		/// and past the deadline gives true and true. The name is returned only with a true result,
		/// otherwise null.
		/// </summary>
		public virtual bool HasFinished(out string driverName_OnlyOnFinished, out bool timeoutExceeded) {
			DateTime? bounce;
			lock (this.m_StopTimeoutLock) {
				bounce = this.m_StopTimeout;
			}
			bool result = this.m_Stopped;
			timeoutExceeded = !result && DateTime.UtcNow > bounce;
			result |= timeoutExceeded;
			driverName_OnlyOnFinished = result ? this.ToString() : null;
			return result;
		}





		/// <summary>
		/// Sleeps timeoutMs on the shared 50 ms time base using this instance's sleeper; the next
		/// helper does the same on the 20 ms base.
		/// </summary>
		protected async Task SleepOn50MsSleeper(int timeoutMs) {
			await AsyncSleepTimeBase50ms.Sleep(this.m_Sleeper, timeoutMs);
		}
		protected async Task SleepOn20MsSleeper(int timeoutMs) {
			await AsyncSleepTimeBase20ms.Sleep(this.m_Sleeper, timeoutMs);
		}



		public virtual string DefaultName {
			get {
				return "rt2drv";
			}
		}

		public Guid TypeId {
			get {
				return RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(this.GetType());
			}
		}

		/// <summary>
		/// AsyncDriver implements this by initialising its devices and launching the loop task.
		/// </summary>
		public abstract void StartExecution();
		public abstract void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader);
		public abstract void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer);

		[Obsolete("Pouzivat verzi s timestamp parametrem")]
		protected internal abstract void QueueWriteElement(IConversionContext conversionContext, WriteElement element, object value);
		/// <summary>
		/// Called from outside the loop to hand a value to the driver's write queue; a null
		/// timestamp means now.
		/// </summary>
		protected internal abstract void QueueWriteElement(IConversionContext conversionContext, WriteElement element, object value, DateTime? timestamp);

		/// <summary>
		/// AsyncDriver answers this by putting every read group that contains the element on its
		/// priority list.
		/// </summary>
		protected internal abstract void PriorityRefreshSignalled(ReadElement readElement);


	}



	/// <summary>
	/// The constraints tie the device, its read group, the group's read element and the write
	/// element types to one Device family.
	/// </summary>
	public abstract class AsyncDriver<DT, RGT, RGET, WET> : AsyncDriverBase, IDriverWithDevices
			where DT : Device<RGT, RGET, WET>
			where RGT : ReadGroup<RGET>
			where RGET : ReadElement
			where WET : WriteElement {
		/// <summary>
		/// Bounds for m_WriteItemsAtOnce, enforced in ReadFrom.
		/// </summary>
		private const uint MIN_WRITE_ITEMS_AT_ONCE = 1;
		private const uint MAX_WRITE_ITEMS_AT_ONCE = 10000;

		/// <summary>
		/// Exposes the device array for IDriverWithDevices; it is null until a device is added or
		/// read.
		/// </summary>
		public IEnumerable<Object> Devices {
			get {
				return this.m_Devices;
			}
		}


		protected DT[] m_Devices;
		/// <summary>
		/// Maximum writes dequeued per loop pass; 100 unless ReadFrom sets it.
		/// </summary>
		private uint m_WriteItemsAtOnce = 100;
		private WriteQueue<RGT, RGET, WET> m_WriteQueue;
		/// <summary>
		/// Device/group pairs with an active priority request. The list object is also the lock
		/// that guards it, taken by the loop and by PriorityRefreshSignalled.
		/// </summary>
		private List<Tuple<DT, RGT>> m_PriorityList_ReqLock;



		public AsyncDriver()
			: base() {
			this.m_WriteQueue = new WriteQueue<RGT, RGET, WET>();

			this.m_PriorityList_ReqLock = new List<Tuple<DT, RGT>>();
		}


		/// <summary>
		/// Non-generic entry point; any other type, including null, is rejected with
		/// ArgumentException.
		/// </summary>
		public void AddDevice(object device) {
			if (!(device is DT))
				throw new ArgumentException("Device has to be of type " + typeof(DT).ToString());

			this.AddDevice(device as DT);
		}
		public void AddDevice(DT device) {
			// Passed by ref so the helper can replace the array, which starts as null.
			Extensions.Add(ref this.m_Devices, device);
		}
		public bool ContainsDevice(DT device) {
			if (this.m_Devices != null) {
				for (int i = 0; i < this.m_Devices.Length; i++) {
					// Reference comparison, because == on a generic type parameter does not use
					// overloaded operators.
					if (this.m_Devices[i] == device)
						return true;
				}
			}

			return false;
		}



		/// <summary>
		/// Every device is initialised with this driver on the calling thread, so a failing device
		/// Init throws here before any task starts.
		/// </summary>
		public override void StartExecution() {
			if (this.m_Devices == null)
				throw new ArgumentNullException("m_Devices", "No device defined for this driver.");

			foreach (DT d in this.m_Devices) {
				d.Init(this);
			}

			// Set before the task is launched so that Join or HasFinished called right after start
			// see a running, unstopped driver.
			this.m_Stopped = false;
			this.m_Running = true;
#pragma warning disable 4014
			// Fire-and-forget: the task is not kept, and the loop reports its own exceptions
			// through the trace source.
			Task.Run(async () => await ExecuteCommunication());
#pragma warning restore 4014
		}

		private async Task ExecuteCommunication() {
			try {
				// An exception from Init skips the loop and reaches the outer catch, but Destroy
				// still runs and the stopped flag is still set.
				this.Init();

				// Starts false, so the first pass reads in sequence and later passes alternate
				// priority, sequence, priority.
				bool isPriorityCycle = false;
				int priorityIndex = 0;
				int deviceIndex = 0;
				int groupIndex = 0;

				RGT currentReadGroup = default(RGT);
				DT currentDevice = default(DT);

				while (this.m_Running) {
					bool sleepAfterCycle = false;
					//cteni - zacatek

					try {
						// The priority fetch clears both outputs first, so an empty priority list
						// leaves them null and the sequence fetch below takes over.
						if (isPriorityCycle)
							this.GetNextReadGroupFromPriorityList(ref priorityIndex, out currentReadGroup, out currentDevice);

						if (!isPriorityCycle || currentDevice == null || currentReadGroup == null)
							this.GetNextReadGroupInSequence(ref deviceIndex, ref groupIndex, out currentDevice, out currentReadGroup);

						isPriorityCycle = !isPriorityCycle;


						// Both are null when no group is due anywhere; the pass then still writes
						// and sleeps 2 s at its end.
						if (currentDevice != null && currentReadGroup != null) {
							// A group that refuses communication is not read; the loop waits 20 ms
							// instead.
							if (currentReadGroup.CommunicationAllowed()) {

								await this.ReadFromDevice(currentDevice, currentReadGroup);
								currentReadGroup.Update(false);
							}
							else {
								await SleepOn20MsSleeper(20);
							}

						}
						else {
							sleepAfterCycle = true;
						}






						//cteni - konec
						//zapis - zacatek

						if (this.m_WriteQueue.m_DataToWritePresent) {
							// Post-decrement runs the body at most m_WriteItemsAtOnce times: with
							// 100, the counts 100 down to 1 pass the test and 0 stops it. The loop
							// also ends as soon as the queue reports no data.
							for (uint writeItemsCount = this.m_WriteItemsAtOnce; writeItemsCount-- > 0 &&
								 this.m_WriteQueue.m_DataToWritePresent;) {
								WriteQueueItem<RGT, RGET, WET> elementToWrite = this.m_WriteQueue.Dequeue();
								await this.WriteToDevice(elementToWrite);
								// Notifies the element after its write completes; a throwing write
								// skips this and the rest of the batch.
								elementToWrite.WriteElement.LaunchOnWrittenToDevice();
							}
						}






						//zapis - konec
					}
					catch (System.Exception e) {
						// An error in one pass is logged as a warning, and the loop goes on after
						// a 2 s sleep.
						Rt2TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Driver execution error: {0}", e.ToString());
						sleepAfterCycle = true;
					}

					if (sleepAfterCycle) {
						await SleepOn50MsSleeper(2000);
					}
				}
			}

			catch (System.Exception e) {
				Rt2TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Driver error: {0}", e.ToString());
			}
			finally {
				try {
					// Runs after the loop ends for any reason; a failure here is only logged, so
					// m_Stopped is still set.
					this.Destroy();
				}
				catch (System.Exception e) {
					Rt2TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Driver execution error on closing: {0}", e.ToString());
				}
				finally {
					this.m_Stopped = true;
				}
			}
		}



		/// <summary>
		/// Returns the entry at priorityIndex and advances the cursor round-robin. An expired entry
		/// is still returned this time, then removed with its timestamp reset to MinValue so
		/// PriorityRefreshSignalled will add it again. The index then stays put, because the next
		/// entry shifts into that slot. Example: a list of 3 with index 2 expired leaves count 2,
		/// and index 2 wraps to 0.
		/// </summary>
		private void GetNextReadGroupFromPriorityList(ref int priorityIndex, out RGT readGroup, out DT device) {
			device = default(DT);
			readGroup = default(RGT);

			lock (this.m_PriorityList_ReqLock) {
				if (this.m_PriorityList_ReqLock.Count > 0) {
					device = this.m_PriorityList_ReqLock[priorityIndex].Item1;
					readGroup = this.m_PriorityList_ReqLock[priorityIndex].Item2;

					if (readGroup.PriorityExpirationTimeStamp < DateTime.UtcNow) {
						readGroup.PriorityExpirationTimeStamp = DateTime.MinValue;
						this.m_PriorityList_ReqLock.Remove(this.m_PriorityList_ReqLock[priorityIndex]);
					}
					else {
						priorityIndex++;
					}

					if (priorityIndex >= this.m_PriorityList_ReqLock.Count) {
						priorityIndex = 0;
					}

				}
			}
		}

		/// <summary>
		/// Scans from the saved cursor for the first group whose scheduled update time has passed,
		/// reschedules it, returns it and leaves the cursor just after it. Example: two devices
		/// with three due groups each and cursor (0,0) give device 0 group 0 with cursor (0,1),
		/// then group 1 with (0,2), then group 2, after which the group index wraps to 0 and the
		/// device index moves to 1.
		/// </summary>
		private void GetNextReadGroupInSequence(ref int deviceIndex, ref int groupIndex, out DT device, out RGT readGroup) {
			readGroup = default(RGT);
			device = default(DT);

			// With no devices, both outputs stay null.
			if (this.m_Devices == null || this.m_Devices.Length == 0)
				return;

			int devIndStart = deviceIndex;
			int groupIndStart = groupIndex;
			// One timestamp for the whole scan, so every group is judged against the same instant.
			DateTime now = DateTime.UtcNow;
			// Scans the start device from the saved group index to its last group, then each
			// further device from group 0, since the group index has wrapped to 0.
			do {//cyklus pres prisla zarizeni

				RGT[] groups = this.m_Devices[deviceIndex].m_ReadGroups;
				if (this.m_Devices[deviceIndex].ReadGroupsCount > 0) {
					do {//cyklus pres prisle skupiny v zarizeni
						RGT r = groups[groupIndex];
						groupIndex = (groupIndex + 1) % groups.Length;

						if (now > r.ScheduledUpdateTimeStamp) {
							r.ScheduleNextUpdate();
							readGroup = r;
							device = this.m_Devices[deviceIndex];

							// Returning a device's last group moves the cursor on to the next
							// device.
							if (groupIndex == 0)
								deviceIndex = (deviceIndex + 1) % this.m_Devices.Length;
							return;
						}

					} while (groupIndex != 0);//cyklus pres ctene skupiny
				}

				deviceIndex = (deviceIndex + 1) % this.m_Devices.Length;
			} while (deviceIndex != devIndStart);//cyklus pres zarizeni

			// Back at the start device, scans the groups before the saved group index that the
			// first pass skipped, stopping when the index returns to groupIndStart.
			if (this.m_Devices[deviceIndex].ReadGroupsCount > 0) {
				RGT[] groups = this.m_Devices[deviceIndex].m_ReadGroups;
				do {//cyklus pres prisle skupiny v zarizeni
					RGT r = groups[groupIndex];
					groupIndex = (groupIndex + 1) % groups.Length;

					if (now > r.ScheduledUpdateTimeStamp) {
						r.ScheduleNextUpdate();
						readGroup = r;
						device = this.m_Devices[deviceIndex];

						if (groupIndex == 0)
							deviceIndex = (deviceIndex + 1) % this.m_Devices.Length;
						return;
					}
				} while (groupIndex != groupIndStart);//cyklus pres ctene skupiny
			}
		}



		[Obsolete("Pouzivat verzi s timestamp parametrem")]
		protected internal sealed override void QueueWriteElement(IConversionContext conversionContext, WriteElement writeElement, object value) {
			// The old overload forwards a null timestamp, which the newer one turns into UtcNow.
			this.QueueWriteElement(conversionContext, writeElement, value, null);
		}

		/// <summary>
		/// Drops the value when the write element does not allow communication. Otherwise it queues
		/// one item for each device that contains the element, timestamped with the given time or
		/// with UtcNow.
		/// </summary>
		protected internal sealed override void QueueWriteElement(IConversionContext conversionContext, WriteElement writeElement, object value, DateTime? timestamp) {
			WET writeEl = writeElement as WET;
			if (writeEl != null && !writeEl.CommunicationAllowed())
				return;

			for (int i = 0; i < this.m_Devices.Length; i++) {
				if (this.m_Devices[i].Contains(writeEl)) {
					m_WriteQueue.Add(new WriteQueueItem<RGT, RGET, WET>() {
						ConversionContext = conversionContext,
						Device = this.m_Devices[i],
						WriteElement = writeEl,
						UtcTimestamp = timestamp != null ? timestamp.Value : DateTime.UtcNow,
						Value = value,
					});
				}
			}
		}

		/// <summary>
		/// For each group of each device that contains the element, adds the group to the priority
		/// list only when its expiry is MinValue, i.e. not yet listed, then sets the expiry to now
		/// plus 10 s. A repeated signal only extends the expiry, so a listed group is not added
		/// again.
		/// </summary>
		protected internal override void PriorityRefreshSignalled(ReadElement readElement) {
			TimeSpan timeout = TimeSpan.FromSeconds(10);

			lock (m_PriorityList_ReqLock) {
				for (int i = 0; i < this.m_Devices.Length; i++) {
					RGT[] groups = this.m_Devices[i].m_ReadGroups;

					for (int j = 0; j < groups.Length; j++) {
						if (groups[j].Contains(readElement as RGET)) {
							if (groups[j].PriorityExpirationTimeStamp == DateTime.MinValue)
								m_PriorityList_ReqLock.Add(Tuple.Create(this.m_Devices[i], groups[j]));

							groups[j].PriorityExpirationTimeStamp = DateTime.UtcNow + timeout;
						}
					}
				}
			}
		}



		#region IRalrovoSerializable members

		public override void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) {
			// Clamped to 1..10000: a stored 0 becomes 1, 20000 becomes 10000, and a missing
			// attribute gives 100.
			this.m_WriteItemsAtOnce = reader.ReadValueAsAttribute<uint>("http://dev.vendor.example/rt2com", "writeItems", 100);
			if (this.m_WriteItemsAtOnce < MIN_WRITE_ITEMS_AT_ONCE)
				this.m_WriteItemsAtOnce = MIN_WRITE_ITEMS_AT_ONCE;
			if (this.m_WriteItemsAtOnce > MAX_WRITE_ITEMS_AT_ONCE)
				this.m_WriteItemsAtOnce = MAX_WRITE_ITEMS_AT_ONCE;


			// Cleared first, so a missing devices list leaves null and StartExecution then throws.
			this.m_Devices = null;
			IList<RALROVO.Core.Persistence.Serialization.IRalrovoSerializable> lst = reader.ReadListOfAbstractObjects("http://dev.vendor.example/rt2com", "devices", "dev");
			if (lst != null) {
				// Items that are not of the device type are silently dropped.
				this.m_Devices = (from d in lst.OfType<DT>() select d).ToArray();
			}
		}

		public override void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) {
			writer.WriteValueAsAttribute<uint>("http://dev.vendor.example/rt2com", "writeItems", this.m_WriteItemsAtOnce);

			if (this.m_Devices != null) {
				// With no devices the list is not written, and ReadFrom reads that back as null.
				writer.WriteListOfAbstractObjects<DT>("http://dev.vendor.example/rt2com", "devices", "dev", this.m_Devices);
			}
		}
		#endregion IRalrovoSerializable members



		/// <summary>
		/// The loop awaits each call before making the next, so reads and writes of one driver
		/// never overlap.
		/// </summary>
		protected abstract System.Threading.Tasks.Task ReadFromDevice(DT device, RGT readGroup);
		protected abstract System.Threading.Tasks.Task WriteToDevice(WriteQueueItem<RGT, RGET, WET> elementToWrite);

		/// <summary>
		/// Init runs once at the start of the loop task and Destroy once after it ends, even after
		/// an error.
		/// </summary>
		protected abstract void Init();
		protected abstract void Destroy();

	}


	//comm channel
	public abstract class AsyncDriverWithImplicitChannel<DT, RGT, RGET, WET> : AsyncDriver<DT, RGT, RGET, WET>
		where DT : Device<RGT, RGET, WET>
		where RGT : ReadGroup<RGET>
		where RGET : ReadElement
		where WET : WriteElement {

		public AsyncDriverWithImplicitChannel() {

		}
	}




	/// <summary>
	/// Implemented by AsyncDriverWithAsyncChannel, which registers itself as the callback on its
	/// channel.
	/// </summary>
	public interface IAsyncChannelEvents {
		System.Threading.Tasks.Task OnConnect();
		void OnDisconnect();
	}//IAsyncChannelEvents

	public abstract class AsyncDriverWithAsyncChannel<DT, RGT, RGET, WET> : AsyncDriver<DT, RGT, RGET, WET>, IAsyncChannelEvents,  IDriverWithChannel
		where DT : Device<RGT, RGET, WET>
		where RGT : ReadGroup<RGET>
		where RGET : ReadElement
		where WET : WriteElement {
		/// <summary>
		/// May be null; every use in this class checks it first. Assigning a channel through the
		/// property or the constructor also registers this driver on it.
		/// </summary>
		protected IAsyncCommunicationChannel m_Channel;
		public IAsyncCommunicationChannel Channel {
			get {
				return this.m_Channel;
			}
			set {
				this.m_Channel = value;
				if (this.m_Channel != null) {
					this.m_Channel.RegisterDriverCallback(this);
				}
			}
		}


		public AsyncDriverWithAsyncChannel(IAsyncCommunicationChannel channel)
			: base() {
			this.m_Channel = channel;

			if (this.m_Channel != null) {
				this.m_Channel.RegisterDriverCallback(this);
			}
		}



		/// <summary>
		/// Runs on the loop task before the first pass, so the channel is initialised there rather
		/// than in StartExecution.
		/// </summary>
		protected override void Init() {
			if (this.m_Channel != null) {
				m_Channel.Init();
			}
		}


		/// <summary>
		/// Closes the channel after clearing the running flag; only this overload does so, while
		/// the TimeSpan overload is inherited unchanged.
		/// </summary>
		public override void SetStopSignal(DateTime? stopTimeout) {
			base.SetStopSignal(stopTimeout);
			if (m_Channel != null)
				m_Channel.Close(true);
		}

		/// <summary>
		/// Destroys the channel only after the loop has stopped; if the base throws on timeout, the
		/// channel is left as it is.
		/// </summary>
		public override void Join() {
			base.Join();
			if (m_Channel != null)
				m_Channel.Destroy();
		}

		/// <summary>
		/// Destroys the channel whenever the base reports finished, including on timeout, and again
		/// on each later call that returns true.
		/// </summary>
		public override bool HasFinished(out string driverName_OnlyOnFinished , out bool timeoutExceeded) {
			bool result = base.HasFinished(out driverName_OnlyOnFinished, out timeoutExceeded);
			if (result == true && m_Channel != null)
				m_Channel.Destroy();
			return result;
		}






		#region IRalrovoSerializable members

		/// <summary>
		/// Reads the channel before the base fields, matching the order WriteTo writes them; a
		/// missing or differently typed object leaves the channel null.
		/// </summary>
		public override void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) {
			this.m_Channel = reader.ReadAbstractObject("http://dev.vendor.example/rt2com", "ch") as IAsyncCommunicationChannel;
			if (this.m_Channel != null) {
				this.m_Channel.RegisterDriverCallback(this);
			}

			base.ReadFrom(reader);
		}

		public override void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) {
			if (this.m_Channel != null) {
				writer.WriteAbstractObject("http://dev.vendor.example/rt2com", "ch", this.m_Channel);
			}

			base.WriteTo(writer);
		}
		#endregion IRalrovoSerializable members



		//IAsyncChannelEvents
		public virtual System.Threading.Tasks.Task OnConnect() { return Task.FromResult(true); }
		/// <summary>
		/// Calls Update(true) and ScheduleUpdateNow on every read group of every device. m_Devices
		/// must already be set, because it is not checked for null here.
		/// </summary>
		public virtual void OnDisconnect() {
			for (int d = 0; d < this.m_Devices.Length; d++) {
				for (int g = 0; g < this.m_Devices[d].m_ReadGroups.Length; g++) {
					this.m_Devices[d].m_ReadGroups[g].Update(true);
					this.m_Devices[d].m_ReadGroups[g].ScheduleUpdateNow();
				}
			}
		}

	}


}
