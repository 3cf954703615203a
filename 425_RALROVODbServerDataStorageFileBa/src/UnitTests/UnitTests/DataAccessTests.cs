/*
 * Benchmarks reading values for many time-line variables through two index formats over the same
 * data file, and checks that both return identical values. Each index is loaded once and timed,
 * then a shared loop wraps it in a ready PermanentFileItem and fills a fresh TimeLine for every
 * variable over the full DateTime range. The loop records a time per variable, a running total,
 * throughput and process memory. The fixed test uses a preset list of variables; the random test
 * draws batches of names from the disk index until they run out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RALROVO.Db.Server.DataStorage.FileBackend.Indexing;
using RALROVO.Db.Server.Infrastructure.FileBackend;
using NUnit.Framework;

namespace RALROVO.Db.Server.DataStorage.FileBackend.UnitTests.UnitTests
{
	[TestFixture]
	public class DataAccessTests
	{
		const string BasePath = @"c:\help\Indexes\Sample2015-08-13";
		const string DataFile = @"data_2014_07_18-12_58_49_000";
		const string FidxIndex = @"data_2014_07_18-12_58_49_000_fidx";
		const string PfdxIndex = @"data_2014_07_18-12_58_49_000_pfdx";

		const int CYCLES = 20;

		/// <summary>
		/// Both PermanentFile fields are built from the same arguments, one for each index format,
		/// so both runs read the same data file.
		/// </summary>
		private PermanentFile m_PF_fidx;
		private PermanentFile m_PF_pfdx;
		private string[] m_Variables;

		[SetUp]
		public void Init()
		{
			m_PF_fidx = new PermanentFile(BasePath, DataFile, BasePath);
			m_PF_pfdx = new PermanentFile(BasePath, DataFile, BasePath);
			m_Variables = new string[]
			{
			"004a5b40-b886-4f6a-bd39-94ce12746415.main",
			"009a203c-5a35-495a-82ba-f0b8ced1b268.main",
			"00e6652d-6101-46cf-b3bd-985b086c506b.main",
			"013005b1-c83c-4e2d-abc8-18aa3b05c8a5.main",
			"0179d2ae-9895-49b8-a4f7-ae49b1646378.main",
			"01c551f0-8ae5-4432-8c31-ea857114e072.main",
			"020e14a3-f06a-4c2c-8217-eb5fd6b98825.main",
			"0254d771-79f0-4ec2-a0c1-0574c669889f.main",
			"02a45bc9-3c4d-41c4-84a9-e08d3ee81f8a.main",
			"02efa1cc-664c-4fb1-8857-d7c25414900f.main",			
			"20830fe9-f75d-49d7-8d9b-a9e4745a9af2.main",
			"2374e80c-178e-42d0-b4bd-ac73a08345c2.main",
			"266ac95b-3faa-4ad1-9974-9eb3a2f98ca1.main",
			"295b75b3-6e2f-4218-b18c-c96dc7f291ba.main",
			"2c5446b4-4a66-4fbe-958f-94cbf0ba0e5d.main",
			"2f4f8c83-294b-46ea-9794-feee21d8261a.main",
			"32462bb0-a878-4909-944c-263bbf0538e6.main",
			"35393bd0-6554-46d3-bf92-44ea9bde9fe9.main",
			"382549f1-f563-4cf8-91e4-9c6bf821cb89.main",
			"3b220484-c3e4-41ac-81ed-c05476a526a1.main",
			"3e0fd03a-0968-4e91-a225-1f3e817eb278.main",
			"40fe9398-a026-4ce3-8ca8-cb7a77b36509.main",
			"43e66d7c-ea3b-49e0-b8bb-7bcf42d1c1a4.main",
			"46dbaa20-2769-4aa4-99ab-0bc22749f891.main",
			"49d4d703-a62e-4f00-8927-053187781bb6.main",
			"4ccde636-5ef4-4c00-8559-932de8451f1f.main",
			"4fbc012f-417c-443d-bfee-2afd9a193066.main",
			"52a8c551-9910-42b1-8a20-306629eb2832.main",
			"559ed74d-fd91-4aeb-ae8b-d923cdb0e091.main",
			"5896a358-bfa4-4061-aab2-4c63a5dbf011.main",
			"5b8e9072-0bc3-44ee-848e-658f34b9141c.main",
			"5e8dbb80-236c-423f-9745-9871a8eb20e6.main",
			"617f40d4-833a-49a6-a21c-d66278665937.main",
			"647177b8-1f2e-4de5-a35e-8bd71d837e7f.main",
			"67716a1c-b178-4d19-83a5-0f10121f06ea.main",
			"6a6d9d85-540a-4ef6-8be4-50ce653c11c6.main",
			"6d63aead-27b9-458a-8b3c-f06ada44f6c1.main",
			"7067ab02-3be2-4837-adb4-75803279af36.main",
			"735ef604-c227-40ba-88e8-27ec7477a8b8.main",
			"76507a03-a801-46e1-b5f4-9816203eb8b2.main",
			"794280d2-5624-4cc8-a130-65f5f3327c2e.main",
			"7c370415-4a39-40e8-91ae-0b2eb6e734ca.main",
			"7f3e38af-ad5f-449a-98eb-437a4bc79615.main",
			"8232e3d1-6e3e-435d-931d-a80c68140653.main",
			"85272281-cc92-4598-8994-f29e2202e689.main",
			"881c8a15-0809-4b8f-a4e5-8053d9fbafb9.main",
			"8b1d002a-1200-4a40-ae1a-daf8e30fba65.main",
			"8e119570-495e-4f8c-ab2f-d4c1e167b835.main",
			"9103e05a-aced-4b1f-bf14-b16142a2a0d6.main",
			"93f7c96f-eb78-47fd-926f-82f4705d4442.main"
			};
		}

		/// <summary>
		/// ToList copies the names into a separate list before the file set is disposed. The random
		/// test then shrinks that copy as it draws names.
		/// </summary>
		private IList<string> GetAllVariables()
		{
			using (PreallocatedFileSet fidx = new PreallocatedFileSet(BasePath, PfdxIndex, false))
			{
				IDataFileIndex index = new PermanentFileDiskIndex(fidx);
				return index.VariableNames.ToList();
			}
		}

		/// <summary>
		/// Removes each picked name from the given list, so repeated calls never return the same
		/// name twice. If fewer than count names remain, it returns all that are left, which the
		/// caller uses to stop.
		/// </summary>
		private string[] GetRandomVariables(IList<string> variables, int count)
		{
			Random random = new Random();
			var picked = new List<string>(count);

			while (variables.Count > 0)
			{
				int index = random.Next(0, variables.Count);
				if (index < variables.Count)
				{
					picked.Add(variables[index]);
					variables.RemoveAt(index);
				}

				if (picked.Count == count)
				{
					break;
				}
			}

			return picked.ToArray();
		}

		/// <summary>
		/// The stopwatch measures only ReadIndex, not opening the file set.
		/// </summary>
		private static PermanentFileIndex ReadFidxIndex(out TimeSpan loadTime)
		{
			PermanentFileIndex result;
			using (PreallocatedFileSet fidxIndexFileSet = new PreallocatedFileSet(BasePath, FidxIndex, false))
			{
				Stopwatch sw = new Stopwatch();
				sw.Start();
				result = PermanentFileIndex.ReadIndex(fidxIndexFileSet);
				sw.Stop();
				loadTime = sw.Elapsed;
			}
			return result;
		}

		/// <summary>
		/// Runs the fidx read loop and returns the total time over all cycles. After it ends,
		/// varTime and values hold the results of the last cycle only, and the memory figures are
		/// taken once for the whole process.
		/// </summary>
		private TimeSpan DataAccessViaFidxIndexTest(PermanentFileIndex fidxIndex, string[] variables, int cycles,
				TimeSpan[] varTime, TimeSpan[] varTimeSum, IList<StoredValue>[] values,
				out double recsPerSecond, out long usedMemory, out long usedPeakMemory)
		{
			Stopwatch sw = new Stopwatch();
			int dataCount = 0;

			PermanentFileItem item = new PermanentFileItem(m_PF_fidx, PermanentFileState.ContainsDataAndIsReadyToBeUsed, fidxIndex);
			TimeSpan fidxFinish;

			for (int i = 0; i < cycles; i++)
			{
				for (int j = 0; j < variables.Length; j++)
				{
					TimeLine result = new TimeLine(variables[j]);
					sw.Restart();
					PermanentFile.FillData(result, item, DateTime.MinValue, DateTime.MaxValue, true);
					sw.Stop();
					varTime[j] = sw.Elapsed;
					values[j] = result.Values;

					dataCount += result.Values.Count;

					// varTimeSum is a running total that carries over between cycles. The first
					// variable of a new cycle adds to the last slot of the previous cycle. For
					// example, two variables over two cycles taking 1, 2, 3 and 4 seconds give
					// sums 1, 3, 6 and 10, and the last slot, 10, is the total.
					if (i == 0 && j == 0)
					{
						varTimeSum[j] = varTime[j];
					}
					else if (j == 0)
					{
						varTimeSum[j] = varTimeSum[variables.Length - 1].Add(varTime[j]);
					}
					else
					{
						varTimeSum[j] = varTimeSum[j - 1].Add(varTime[j]);
					}
				}
			}

			usedMemory = Process.GetCurrentProcess().WorkingSet64;
			usedPeakMemory = Process.GetCurrentProcess().PeakWorkingSet64;

			fidxFinish = varTimeSum[variables.Length - 1];
			// Records per second is the number of values read across all cycles divided by the
			// total seconds; it falls back to 0 when no time was measured, so there is no division
			// by zero.
			recsPerSecond = fidxFinish.TotalSeconds > 0 ? dataCount/fidxFinish.TotalSeconds : 0;

			return fidxFinish;
		}

		/// <summary>
		/// The timing covers only building the disk index over the file set, not opening the set.
		/// </summary>
		private static PermanentFileDiskIndex ReadPfdxIndex(out TimeSpan loadTime)
		{
			PermanentFileDiskIndex result;
			using (PreallocatedFileSet pfdxIndexFileSet = new PreallocatedFileSet(BasePath, PfdxIndex, false))
			{
				Stopwatch sw = new Stopwatch();
				sw.Start();
				result = new PermanentFileDiskIndex(pfdxIndexFileSet);
				sw.Stop();
				loadTime = sw.Elapsed;
			}
			return result;
		}

		/// <summary>
		/// Same loop and running-total rules as the fidx version, but reading through the disk
		/// index.
		/// </summary>
		private TimeSpan DataAccessViaPfdxIndexTest(PermanentFileDiskIndex pfdxIndex, string[] variables, int cycles,
				TimeSpan[] varTime, TimeSpan[] varTimeSum, IList<StoredValue>[] values,
				out double recsPerSecond, out long usedMemory, out long usedPeakMemory)
		{
			Stopwatch sw = new Stopwatch();
			int dataCount = 0;

			PermanentFileItem item = new PermanentFileItem(m_PF_pfdx, PermanentFileState.ContainsDataAndIsReadyToBeUsed, pfdxIndex);
			TimeSpan pfdxFinish;

			for (int i = 0; i < cycles; i++)
			{
				for (int j = 0; j < variables.Length; j++)
				{
					TimeLine result = new TimeLine(variables[j]);
					sw.Restart();
					// The cast on null selects the FillData overload that takes a Stream.
					PermanentFile.FillData(result, (Stream) null, item, DateTime.MinValue, DateTime.MaxValue, true);
					sw.Stop();
					varTime[j] = sw.Elapsed;
					values[j] = result.Values;

					dataCount += result.Values.Count;

					if (i == 0 && j == 0)
					{
						varTimeSum[j] = varTime[j];
					}
					else if (j == 0)
					{
						varTimeSum[j] = varTimeSum[variables.Length - 1].Add(varTime[j]);
					}
					else
					{
						varTimeSum[j] = varTimeSum[j - 1].Add(varTime[j]);
					}
				}
			}

			usedMemory = Process.GetCurrentProcess().WorkingSet64;
			usedPeakMemory = Process.GetCurrentProcess().PeakWorkingSet64;
			pfdxFinish = varTimeSum[variables.Length - 1];
			recsPerSecond = pfdxFinish.TotalSeconds > 0 ? dataCount/pfdxFinish.TotalSeconds : 0;

			return pfdxFinish;
		}

		/// <summary>
		/// Runs the fidx and pfdx benchmarks one after the other over the preset variables, then
		/// asserts that each variable has the same count and the same values in both runs. Because
		/// the runs are sequential, the peak working set reported for pfdx also includes anything
		/// reached during the fidx run.
		/// </summary>
		public void FixedDataAccessPerformanceTest()
		{
			TimeSpan fidxLoad = default(TimeSpan);
			TimeSpan pfdxLoad = default(TimeSpan);
			TimeSpan[] fidxVarTime = new TimeSpan[m_Variables.Length];
			TimeSpan[] fidxVarTimeSum = new TimeSpan[m_Variables.Length];
			TimeSpan[] pfdxVarTime = new TimeSpan[m_Variables.Length];
			TimeSpan[] pfdxVarTimeSum = new TimeSpan[m_Variables.Length];
			TimeSpan fidxFinish = default(TimeSpan);
			TimeSpan pfdxFinish = default(TimeSpan);
			IList<StoredValue>[] fidxValues = new IList<StoredValue>[m_Variables.Length];
			IList<StoredValue>[] pfdxValues = new IList<StoredValue>[m_Variables.Length];

			double fidxRecsPerSecond = 0.0;
			double pfdxRecsPerSecond = 0.0;
			long fidxUsedMemory = 0;
			long fidxUsedPeakMemory = 0;
			long pfdxUsedMemory = 0;
			long pfdxUsedPeakMemory = 0;

			PermanentFileIndex fidxIndex = ReadFidxIndex(out fidxLoad);
			fidxFinish = DataAccessViaFidxIndexTest(fidxIndex, m_Variables, CYCLES, fidxVarTime, fidxVarTimeSum,
					fidxValues, out fidxRecsPerSecond, out fidxUsedMemory, out fidxUsedPeakMemory);

			PermanentFileDiskIndex pfdxIndex = ReadPfdxIndex(out pfdxLoad);
			pfdxFinish = DataAccessViaPfdxIndexTest(pfdxIndex, m_Variables, CYCLES, pfdxVarTime, pfdxVarTimeSum,
					pfdxValues, out pfdxRecsPerSecond, out pfdxUsedMemory, out pfdxUsedPeakMemory);

			for (int j = 0; j < pfdxValues.Length; j++)
			{
				Assert.AreEqual(fidxValues[j].Count, pfdxValues[j].Count);
				StoredValue[] fidxArray = fidxValues[j].ToArray();
				StoredValue[] pfdxArray = pfdxValues[j].ToArray();
				Assert.IsTrue(StoredValue.CompareArrays(fidxArray, pfdxArray));
			}

			Console.WriteLine("Index:   Fidx                   Pfdx                   Values");
			Console.WriteLine(@"-------------------------------------------------------------");
			Console.WriteLine(@"Load:    {0,-21}  {1,-21}",
					fidxLoad.ToString(@"ss\.fffffff"), pfdxLoad.ToString(@"ss\.fffffff"));
			Console.WriteLine(@"Finish:  {0,-21}  {1,-21}",
					fidxFinish.ToString(@"ss\.fffffff"), pfdxFinish.ToString(@"ss\.fffffff"));
			Console.WriteLine(@"Speed:   {0,-21}  {1,-21}",
					fidxRecsPerSecond.ToString("F1"), pfdxRecsPerSecond.ToString("F1"));
			Console.WriteLine(@"Memory:  {0,-21}  {1,-21}",
					fidxUsedPeakMemory.ToString("n0"), pfdxUsedPeakMemory.ToString("n0"));

			for (int j = 0; j < pfdxValues.Length; j++)
			{
				Console.WriteLine(@"Var {0}:  {1} {2}   {3} {4}  {5}",
						j.ToString("D2"),
						fidxVarTime[j].ToString(@"ss\.fffffff"), fidxVarTimeSum[j].ToString(@"ss\.fffffff"),
						pfdxVarTime[j].ToString(@"ss\.fffffff"), pfdxVarTimeSum[j].ToString(@"ss\.fffffff"),
						fidxValues[j] != null ? fidxValues[j].Count : pfdxValues[j].Count);
			}

		}

		/// <summary>
		/// Loads both indexes up front, then measures one cycle per batch of 100 names drawn
		/// without repetition. The loop stops at the first draw that returns fewer than 100, so the
		/// leftover names are never measured: 250 names give two batches, and the third draw of 50
		/// ends the loop.
		/// </summary>
		public void RandomDataAccessPerformanceTest()
		{
			TimeSpan fidxLoad;
			TimeSpan pfdxLoad;

			PermanentFileIndex fidxIndex = ReadFidxIndex(out fidxLoad);
			PermanentFileDiskIndex pfdxIndex = ReadPfdxIndex(out pfdxLoad);
			TimeSpan fidxFinish = default(TimeSpan);
			TimeSpan pfdxFinish = default(TimeSpan);
			TimeSpan[] fidxVarTime = new TimeSpan[100];
			TimeSpan[] fidxVarTimeSum = new TimeSpan[100];
			TimeSpan[] pfdxVarTime = new TimeSpan[100];
			TimeSpan[] pfdxVarTimeSum = new TimeSpan[100];
			TimeSpan fidxSum = default(TimeSpan);
			TimeSpan pfdxSum = default(TimeSpan);
			IList<StoredValue>[] fidxValues = new IList<StoredValue>[100];
			IList<StoredValue>[] pfdxValues = new IList<StoredValue>[100];

			double fidxRecsPerSecond = 0.0;
			double pfdxRecsPerSecond = 0.0;
			long fidxUsedMemory = 0;
			long fidxUsedPeakMemory = 0;
			long pfdxUsedMemory = 0;
			long pfdxUsedPeakMemory = 0;

			IList<string> variables = GetAllVariables();

			int count = 0;
			while (true)
			{
				string[] vars = GetRandomVariables(variables, 100);
				if (vars.Length < 100)
				{
					break;
				}

				fidxFinish = DataAccessViaFidxIndexTest(fidxIndex, vars, 1, fidxVarTime, fidxVarTimeSum,
						fidxValues, out fidxRecsPerSecond, out fidxUsedMemory, out fidxUsedPeakMemory);
				fidxSum = fidxSum.Add(fidxFinish);

				pfdxFinish = DataAccessViaPfdxIndexTest(pfdxIndex, vars, 1, pfdxVarTime, pfdxVarTimeSum,
						pfdxValues, out pfdxRecsPerSecond, out pfdxUsedMemory, out pfdxUsedPeakMemory);
				pfdxSum = pfdxSum.Add(pfdxFinish);

				Console.WriteLine(@"{0}:  {1,10} {2,8} {3,13} {4,13}   {5,10} {6,8} {7,13} {8,13}",
						count.ToString("D5"),
						fidxSum.ToString(@"mm\:ss\.fffffff"), fidxRecsPerSecond.ToString("F1"),
						fidxUsedMemory.ToString("n0"), fidxUsedPeakMemory.ToString("n0"),
						pfdxSum.ToString(@"mm\:ss\.fffffff"), pfdxRecsPerSecond.ToString("F1"),
						pfdxUsedMemory.ToString("n0"), pfdxUsedPeakMemory.ToString("n0"));

				count++;
			}
		}
	}
}
